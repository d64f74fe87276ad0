/*
 * Marshals three fixed-length arrays between managed code and native memory in sequential,
 * 4-byte-packed layout: transmit data, receive data and status bits per 3G device.
 */
using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Sequential, Pack = 4)]
  public struct LON_MCI_3GDeviceStatus
  {
    /// <summary>
    /// ByValArray places MAX_3G_DEVICES elements inline in the struct instead of a pointer, so each
    /// array is marshalled at that fixed length.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.MAX_3G_DEVICES)]
    public uint[] TxData;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.MAX_3G_DEVICES)]
    public uint[] RxData;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.MAX_3G_DEVICES)]
    public byte[] StatusBits;
  }
