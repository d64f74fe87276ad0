/*
 * Sends fixed-format command packets to a device with Socket.SendTo on port 44818 and, for status
 * queries, reads replies back. Each command fills an 8-byte payload whose first byte is the device
 * ID and second a command code. SendMessage2Device wraps that payload in an LDRMsgENet header and
 * marshals the struct to bytes. Replies are unmarshalled with ByteArrayToStructure and recognised
 * by their command code with the response bit set.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using VallaRio;

namespace ObroVel
{
   public class NetworkInterface
   {
     private const int DNT_SYS_CMDS       = 60;            // #define DNT_SYS_CMDS       60 
     private const int LDR_RUN_MODE       = 7;             // #define LDR_RUN_MODE       7
     private const int LDR_PROGRAM_MODE   = 8;             // #define LDR_PROGRAM_MODE   8
     private const int DNT_DNLOAD_CMDS    = 63;            // #define DNT_DNLOAD_CMDS    63

     private const int LDR_DNLOAD_START   = 1;             // #define LDR_DNLOAD_START   1
     private const int LDR_DNLOAD_STATUS  = 3;             // #define LDR_DNLOAD_STATUS  3
     private const int LDR_DNLOAD_TIMESTAMP = 2;           // #define LDR_DNLOAD_TIMESTAMP 2

     /// <summary>
     /// Replies carry the request's command code with this bit ORed in; for example, 60 | 128 = 188
     /// for DNT_SYS_CMDS.
     /// </summary>
     private const int RESPONCE_MSK       = 128;           // #define RESPONCE_MSK       128

     private const int DNT_DNLOAD_SECTOR  = 62;            // #define DNT_DNLOAD_SECTOR  62

     private const int DNT_GET_CFG1       = 55;            // #define DNT_GET_CFG1       55
     private const int DNT_GET_CFG2       = 56;            // #define DNT_GET_CFG2       56

     private const int DNT_GET_NET_MASK   = 70;            // #define DNT_GET_NET_MASK   70
     private const int DNT_GET_NET_GATE   = 72;            // #define DNT_GET_NET_GATE   72

     private const int DNT_FpVersion      = 54;            // #define DNT_FpVersion      54

     /// <summary>
     /// Copies a struct's marshalled layout into a byte array through unmanaged memory. The size
     /// and layout come from the struct's marshalling attributes.
     /// </summary>
     public static byte[] StructureToByteArray(object obj)
      {
         int len = Marshal.SizeOf(obj);
         byte[] arr = new byte[len];
         System.IntPtr ptr = Marshal.AllocHGlobal(len);
         Marshal.StructureToPtr(obj, ptr, true);
         Marshal.Copy(ptr, arr, 0, len);
         Marshal.FreeHGlobal(ptr);
         return arr;
      }
      /// <summary>
      /// Reads exactly SizeOf(T) bytes from the start of the array, so the array must be at least
      /// that long or Marshal.Copy throws.
      /// </summary>
      private T ByteArrayToStructure<T>(byte[] bytearray)
      {
         int len = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
         System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
         System.Runtime.InteropServices.Marshal.Copy(bytearray, 0, ptr, len);
         T temp = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T));
         System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
         return temp;
      }   

      public void SendMessage2Device(Socket socket, IPAddress deviceIP, LDRMsgENet pTxStruct, ushort PktLen)
      {
         System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
         IPEndPoint deviceEndPoint = new IPEndPoint(deviceIP, 44818);

         // Only LdrData is taken from the caller; the signature, session ID and length are set
         // here for every packet.
         LDRMsgENet tempLdr = new LDRMsgENet();
         tempLdr.LdrMsgSign = 0xDABA;
         tempLdr.SessionID = 0x9A8A7B6B;
         // The callers in this class pass 8, their payload length.
         tempLdr.Len = PktLen;                      // data package length
         tempLdr.LdrData = pTxStruct.LdrData;

         byte[] sb = StructureToByteArray(tempLdr);
         socket.SendTo(sb, sb.Length, SocketFlags.None, deviceEndPoint);
      }   

      public void queryDeviceStatus(Socket socket, NetworkDevice networkDevice, ref byte[] stream)
      {
         LDRMsgENet ldrm = new LDRMsgENet();
         byte[] data = new byte[100];
         // ReceiveFrom overwrites this endpoint with each reply's sender.
         EndPoint deviceEndPoint = new IPEndPoint(0, 0);

         LDRMsgENet outLdrm = new LDRMsgENet();
         outLdrm.LdrData = new byte[8];
         outLdrm.LdrData[0] = Convert.ToByte(networkDevice.ID);
         outLdrm.LdrData[1] = DNT_SYS_CMDS;
         outLdrm.LdrData[2] = 9;

         this.SendMessage2Device(socket, networkDevice.DeviceIP, outLdrm, (ushort) outLdrm.LdrData.Length);
         // The 1 ms pause gives a reply a chance to arrive before Available is checked. If none
         // has arrived yet, the loop is skipped and stream is left unchanged.
         Thread.Sleep(1);
         while (socket.Available > 0)
         {
            try
            {
               socket.ReceiveFrom(data, SocketFlags.None, ref deviceEndPoint);
            }
            catch (System.Net.Sockets.SocketException soctEx)
            {
               Console.WriteLine(soctEx);
               // After a receive error, the loop tests Available again rather than stopping.
               continue;
            }

            ldrm = ByteArrayToStructure<LDRMsgENet>(data);

            // Only replies to DNT_SYS_CMDS are kept, and when several arrive, the last one wins.
            if (ldrm.LdrData[1] == (DNT_SYS_CMDS | RESPONCE_MSK))
            {
               stream = ldrm.LdrData;
            }
         }
      }

      public void ResetDevice(Socket socket, NetworkDevice networkDevice)
      {
         LDRMsgENet outLdrm = new LDRMsgENet();

         outLdrm.LdrData = new byte[8];
         outLdrm.LdrData[0] = Convert.ToByte(networkDevice.ID);
         // Bytes 1 to 3 form a fixed command sequence for this request, and bytes 4 to 7 stay
         // zero.
         outLdrm.LdrData[1] = 0x40;
         outLdrm.LdrData[2] = 0x60;
         outLdrm.LdrData[3] = 0xA6;

         this.SendMessage2Device(socket, networkDevice.DeviceIP, outLdrm, (ushort)outLdrm.LdrData.Length);
         Thread.Sleep(1);
      }

      public void ForceOutput(Socket socket, NetworkDevice networkDevice, byte[] data)
      {
         LDRMsgENet outLdrm = new LDRMsgENet();

         outLdrm.LdrData = new byte[8];
         outLdrm.LdrData[0] = Convert.ToByte(networkDevice.ID);
         outLdrm.LdrData[1] = 73;   //Force Output
         outLdrm.LdrData[2] = 75;
         outLdrm.LdrData[3] = 225;
         // data must hold at least two bytes; they are copied into payload bytes 4 and 5.
         outLdrm.LdrData[4] = data[0];    //Selected 3G modules
         outLdrm.LdrData[5] = data[1];    //50 or 60 hz

         this.SendMessage2Device(socket, networkDevice.DeviceIP, outLdrm, (ushort)outLdrm.LdrData.Length);
         Thread.Sleep(1);
      }

   }




}
