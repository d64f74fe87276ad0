/*
 * Declares the shared codes and record layouts used to talk to the motion device: ladder opcodes,
 * I/O port indices, message codes, attribute indices, and two sequential-layout structures. The
 * structures can be marshaled to and from raw byte blocks. Their array lengths come from the
 * TelvoTixLib_Motion constants, so changing those constants changes the byte layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#region Enumerations
public enum OpCode
{
	/// Pseudo Opcodes
	NO_OPCODE = 0x00,
	GENERIC_OUTPUT_OPCODE = 0x01,
	FIRST_SCAN_OPCODE = 0x02,
	LATCH_OPCODE = 0x03,
	UNLATCH_OPCODE = 0x04,
	PULSE_OPCODE = 0x05,

	/// Comparator OpCodes
	CompareEqualOpCode = 0x06,
	CompareNotEqualOpCode = 0x07,
	CompareGreaterOrEqualOpCode = 0x08,
	CompareLessOrEqualOpCode = 0x09,
	CompareGreaterOpCode = 0x0A,
	CompareLessOpCode = 0x0B,

	// Stack OpCodes
	LifoPop = 0x0C,
	FifoPop = 0x0D,
	FifoReset = 0x0E,
	LTT_OPCODE = 20,
	LTF_OPCODE = 21,

	/// Arithmetic OpCodes
	FltIntOp = 0x80,
	/// <summary>
	/// The two arithmetic opcodes occupy separate high bits, and FltFltOp (0xC0) is exactly their
	/// combination (0x40 | 0x80).
	/// </summary>
	IntFltOp = 0x40,
	FltFltOp = 0xC0,
}
public enum MCI_IO_Port
{
	P11 = 0x0,
	P12 = 0x1,
	P13 = 0x2,
	P14 = 0x3,
	PortCount = 5,
}
public enum LON_MCI_Error
{
	PROG_DL_ERROR = 0x0,
}
public enum LON_MCI_Msg
{
	/// <summary>
	/// This resolves to 0x9090, so the two firmware-upgrade codes after it are 0x9091 and 0x9092.
	/// </summary>
	FWUPG_MSG_BASE = 0x9050/*36944*/ + 0x40,
	FWUPG_IPFW_INFO = FWUPG_MSG_BASE + 1,
	FWUPG_FW_STATS = FWUPG_MSG_BASE + 2,

	MOVE_MSG_BASE = 0xC0C0,

	/// <summary>
	/// This resolves to 0xC0C0 + 95 = 0xC11F.
	/// </summary>
	MOVE_STATUS = MOVE_MSG_BASE + 95,

	MCI_DEVICE_MSG_SIGN = 180150000,
	
	PROG_DL_START = MCI_DEVICE_MSG_SIGN+1,
	PROG_DL_CONT = MCI_DEVICE_MSG_SIGN+2,
	PROG_DL_END = MCI_DEVICE_MSG_SIGN+3,

	/// <summary>
	/// Each flag is a single bit above every other value in this enum; even MCI_DEVICE_MSG_SIGN + 3
	/// stays below 0x20000000. That means neither flag overlaps the message codes.
	/// </summary>
	REPLY_MSG_FLAG = 0x40000000,
	ERROR_MSG_FLAG	= 0x20000000,
};
public enum MCI_Attribute
{
	MAXVEL, 	// maximum motion velocity
	ACC, 		// motion acceleration
	CNTPU, 		// encoder cnt per unit
	MFE, 		// max following error
	CPOS, 		// command position
	APOS, 		// actual position
	VEL, 		// motion velocity
	AFE, 		// following error
	MSQ, 		// active motion sequence ID
	HOMED, 		// homed bit
	MOVING, 	// moving bit
	ARMED,		// ARM bit
	/// <summary>
	/// This equals 12, the number of attributes declared before it; NoMCAttribute comes after it
	/// and so falls outside that count.
	/// </summary>
	ATTB_COUNT,
	NoMCAttribute,
}
#endregion

#region Structures
/// <summary>
/// The eight UInt32 fields take 32 bytes, and the two UInt16 fields add 4 more, so with Pack = 4
/// the first Int32 array starts 4-aligned at offset 36.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
public struct LON_MCI_DeviceStatus
{
	// HiCON DSP Debugging Registers		
	public UInt32 dspMCSign;
	public UInt32 MsgType;
	public UInt32 DigiIn0;
	public UInt32 DigiIn1;
	public UInt32 DigiOut;
	public UInt32 StatusBits;
	public UInt32 StatusBitsEx;

	public UInt32 PIDLoopCounter;

	public UInt16 DRIVE_ON;
	public UInt16 AxisSeqActiveBits;

	/// <summary>
	/// Each array is marshaled inline with a fixed element count: eight per axis, or ten for
	/// EncoderCounter.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Int32[] CommandPosition;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Int32[] ActualPosition;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Int32[] ADCCount;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_ENC)]
	public Int32[] EncoderCounter;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Int32[] FollowError;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Int32[] StepGenCntr;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Int32[] MotionSeqID;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Single[] CountsPerUnit;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Single[] Accel;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = TelvoTixLib_Motion.TELVOTIX_MAX_AXIS)]
	public Single[] Velocity;
}
#endregion

namespace ObroVel
{
	#region Enumerations
	public enum ConfigResult
	{
		FAILED = 0,
		SUCCESS,
		REBOOT,
	}
	public enum ActivatedFeature
	{
		Arm_Enable = 15,
		Extended_Lookup = 25,
		Modbus_Client	= 35,
		Bootloader_Activation = 170,
	}
	public enum CompilePhase
	{
		SUBROUTINE	= 0,
		MAIN,
		DONE,
	}
	#endregion

	#region Structures
	/// <summary>
	/// With Pack = 1 there is no padding, so the record is 2 + 2 + 4 + 8 = 16 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
	public struct LDRMsgENet
	{
		public UInt16 LdrMsgSign;
		public UInt16 Len;
		public UInt32 SessionID;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] LdrData;
	};
	#endregion
}
