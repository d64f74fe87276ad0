/*
 * Builds and exchanges UDP messages with ObroVel cards. Fixed-layout classes are marshalled to
 * byte arrays with StructureToByteArray and sent from a socket bound to a local adapter to port
 * 21630; replies are polled and parsed back with ByteArrayToStruct, matched by the reply flag OR'd
 * onto the request type. Scans fill the shared networkDevices dictionary, keyed by device IPv4.
 * Firmware programming, factory reset, config and ladder transfers each run as an action under a
 * ProgressDialog, and the static actionProgress reports progress and acts as a busy guard. Each of
 * these resets actionProgress to zero once its dialog returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using TelvoTix;
using VallaRio;

namespace ObroVel
{
    // -------------------------------------------------------
    //		This class is generates the necessary socket messages
    // to communicate with the ObroVel cards. It also contains
    // routines for manipulating the socket objects.
    // -------------------------------------------------------
    public class Comms
    {
        /// <summary>
        /// Smallest message: sign, type and one 32-bit word, 12 bytes in sequence. Requests put a
        /// key, a session ID or a version in that third word, and GetResponse reads a NACK's device
        /// error code from the same word.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct msgCmd
        {
            public UInt32 MsgSign;
            public UInt32 MsgType;
            public UInt32 ErrorCode;
        }
        
        /// <summary>
        /// Header plus four 32-bit arguments and eight bytes, 32 bytes when marshalled. It is used
        /// for FWUPG_START and FWUPG_NEW_IP_ADDR, and as the leading header of msgDeviceInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class msgGeneric
        {
            public UInt32 MsgSign;
            public UInt32 MsgType;
            public UInt32 dwArg1;
            public UInt32 dwArg2;
            public UInt32 dwArg3;
            public UInt32 dwArg4;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] bArg = new Byte[8];
        };

        /// <summary>
        /// Extended layout: header, eight 32-bit integers, eight floats and eight bytes, 80 bytes
        /// in all. FirmwareConfig carries its data in this form, and GetFirmwareConfig parses the
        /// device's reply into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class msgGenericEx
        {
            public UInt32 MsgSign;
            public UInt32 MsgType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt32[] iArg = new UInt32[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public float[] fArg = new float[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] bArg = new Byte[8];
        };

        /// <summary>
        /// Wrapper class for Firmware Config options on 3G device
        /// </summary>
        public struct FirmwareConfig
        {
            /// <summary>
            /// data refers to a class instance, so copies of a FirmwareConfig share one
            /// msgGenericEx. SetFirmwareConfig writes the sign and type into that shared object,
            /// and the caller sees the change too.
            /// </summary>
            public msgGenericEx data;

            /// <summary>
            /// Some device firmwares support using hexidecimal seletion pins, this gets and sets those boards config option
            /// </summary>
            public bool UseHexSwitch
            {
                // Reads true only when the first integer argument holds this exact marker; any
                // other value, zero included, reads false. The setter writes either the marker or
                // zero.
                get { return data.iArg[0] == 0xF8883355; }
                set { data.iArg[0] = value ? 0xF8883355 : 0x00000000; }
            }

            /// <summary>
            /// Only this constructor allocates data. A FirmwareConfig made with the parameterless
            /// default has data null until it is assigned, as GetFirmwareConfig does right after
            /// creating one.
            /// </summary>
            public FirmwareConfig(uint messageType)
            {
                data = new msgGenericEx();
                data.MsgSign = OBROVEL_MSG_SIGN;
                data.MsgType = messageType;
            }
        };

        /// <summary>
        /// Reply layout for the FWUPG_IPFW_INFO query: a msgGeneric header, then a data format
        /// word, five ladder-spec words, a six-byte serial and a 16-bit status. Scans check the
        /// header's sign and type before passing the whole parsed object to NetworkDevice.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class msgDeviceInfo
        {
            public Comms.msgGeneric generic = new Comms.msgGeneric();
            public UInt32 dataFormat;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public UInt32[] ladderSpec = new UInt32[5];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Byte[] serial = new Byte[6];
            public UInt16 status;
        };


        //	Send an FWUPG msg
        //	--------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        public class msgFWUPG
        {
            /// <summary>
            /// One data chunk of a firmware upgrade. MsgCntr numbers chunks from 1, and BfrWordSize
            /// says how many of the 256 words are real; ProgramFirmware pads the rest with 0xFFFF.
            /// The sign is preset here, so a sender only sets the type, counter and size.
            /// </summary>
            public UInt32 MsgSign = OBROVEL_MSG_SIGN;
            public UInt32 MsgType;
            public UInt32 MsgCntr;
            public UInt32 BfrWordSize;
            /// <summary>
            /// SizeConst fixes the marshalled array at MAX_PROG_WORDS (256) words, 512 bytes, after
            /// the 16-byte header.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)MAX_PROG_WORDS)]
            public UInt16[] upgBfr = new UInt16[MAX_PROG_WORDS];
        }


        // Send Text file up to 1K long
        //	-----------------------------
        [StructLayout(LayoutKind.Sequential)]
        public class msgCharString
        {
            /// <summary>
            /// The sign sits at offset 0 as in every other header. ByteCount is a 16-bit field at
            /// offset 8, and the 1000-byte text follows it at offset 10.
            /// </summary>
            public UInt32 dspMCSign;
            public UInt32 MsgType;
            public UInt16 ByteCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public Byte[] StrData = new Byte[1000];
        }

        /// <summary>
        /// Explicit layout: sign, type, file type and index sit at offsets 0, 4, 8 and 12. Four
        /// fields share the single slot at offset 16, so whichever of valueBin, valueInt, extraSize
        /// or valueFloat is written last decides those bytes. Setting valueFloat changes what
        /// valueInt reads.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public class msgSetRegisterValue
        {
            [FieldOffset(0)]
            public UInt32 MsgSign;
            [FieldOffset(4)]
            public UInt32 MsgType;

            [FieldOffset(8)]
            public UInt32 fileType;
            [FieldOffset(12)]
            public UInt32 fileIndex;
            [FieldOffset(16)]
            public bool valueBin;
            [FieldOffset(16)]
            public int valueInt;
            [FieldOffset(16)]
            public int extraSize;
            [FieldOffset(16)]
            public float valueFloat;
        };

        /// <summary>
        /// A 1200-byte raw buffer viewed through typed properties. Each getter parses a new object
        /// from the start of messageData, so changing the returned object does not touch the
        /// buffer. Each setter marshals its value over the leading bytes and leaves any later bytes
        /// as they were.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ObroVelMsg
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1200)]
            public Byte[] messageData = new Byte[1200];
            /// <summary>
            /// The header words are read and written at offsets 0, 4 and 8 in the machine's byte
            /// order through BitConverter. This is the same order the marshalled classes use.
            /// </summary>
            public UInt32 MsgSign { get { return BitConverter.ToUInt32(messageData, 0); } set { byte[] temp = BitConverter.GetBytes(value); messageData[0] = temp[0]; messageData[1] = temp[1]; messageData[2] = temp[2]; messageData[3] = temp[3]; } }
            public UInt32 MsgType { get { return BitConverter.ToUInt32(messageData, 4); } set { byte[] temp = BitConverter.GetBytes(value); messageData[4] = temp[0]; messageData[5] = temp[1]; messageData[6] = temp[2]; messageData[7] = temp[3]; } }
            public UInt32 ErrorCode { get { return BitConverter.ToUInt32(messageData, 8); } set { byte[] temp = BitConverter.GetBytes(value); messageData[8] = temp[0]; messageData[9] = temp[1]; messageData[10] = temp[2]; messageData[11] = temp[3]; } }
            public Comms.msgGeneric gpMsg { get { return ByteArrayToStruct<Comms.msgGeneric>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Comms.msgGenericEx gpMsgEx { get { return ByteArrayToStruct<Comms.msgGenericEx>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Comms.msgFWUPG fwUpgrade { get { return ByteArrayToStruct<Comms.msgFWUPG>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Comms.msgCharString msgString { get { return ByteArrayToStruct<Comms.msgCharString>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Comms.msgSetRegisterValue SetRegister { get { return ByteArrayToStruct<Comms.msgSetRegisterValue>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Device.HWInfo deviceInfo { get { return ByteArrayToStruct<Device.HWInfo>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Device.Status status { get { return ByteArrayToStruct<Device.Status>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
            public Comms.msgDeviceInfo msgDevInfo { get { return ByteArrayToStruct<Comms.msgDeviceInfo>(messageData); } set { Comms.StructureToByteArray(value).CopyTo(messageData, 0); } }
        };

        //-------------------- Public Static Data ----------------------
        //--------------------------------------------------------------

        public static Dictionary<uint, NetworkDevice> networkDevices = new Dictionary<uint, NetworkDevice>();

        /// <summary>
        /// Progress of whichever long operation is running. Zero means idle, and each public
        /// operation returns at once when it is not zero. Values grow towards 1 as work proceeds,
        /// and -1 is stored when ProgramFirmware stops early and when FactoryResetDevice ends.
        /// </summary>
        static float actionProgress;
        /// <summary>
        /// Invoked, when set, after the receive window of ScanNetworkDevices closes and after
        /// QueryRemote3GDeviceInfo's wait, once networkDevices holds the result.
        /// </summary>
        public static System.Action OnScanDevicesEnd;

        /// <summary>
        /// Results returned by ProgramFirmware. ERROR_LOAD_FILE covers a file that cannot be read,
        /// is shorter than its 160-byte header, or throws while being checked.
        /// ERROR_PARTIAL_PROGRAM means some broadcast targets never confirmed the end of data.
        /// </summary>
        public const int ERROR_NONE = 0;
        public const int ERROR_LOAD_FILE = 10;
        public const int ERROR_FLASH_PROGRAM_FAILED = 20;
        public const int ERROR_PARTIAL_PROGRAM = 30;

        /// <summary>
        /// GetResponse reports ERROR_NO_RESPONSE on timeout. ProgramFirmware returns
        /// ERROR_FILE_UNKNOWN_PLATFORM when no profile sign is found in the image, and
        /// ERROR_FLASH_PROGRAM_FAILED_2 when SetBootloaderMode reports failure.
        /// </summary>
        public const int ERROR_NO_RESPONSE = 10000;
        public const int ERROR_FILE_UNKNOWN_PLATFORM = 10005;
        public const int ERROR_FLASH_PROGRAM_FAILED_2 = 10010;
        public const int ERROR_FLASH_PROGRAM_FAILED_3 = 10015;
        public const int ERROR_NO_REPONSE_2 = 10020;
        

        public const int ERROR_MSG_UNDEF = 100;
        public const int ERROR_CHANNEL_RANGE = 101;
        /// <summary>
        /// ProgramFirmware returns ERROR_SIGN_MISMATCH when the compatibility check removes every
        /// target device.
        /// </summary>
        public const int ERROR_SIGN_MISMATCH = 102;
        public const int ERROR_COMMAND_FAILED = 103;
        public const int FLASH_PROG_ERROR_0 = 110;
        public const int FLASH_PROG_ERROR_1 = 111;
        public const int FLASH_PROG_ERROR_2 = 112;
        public const int FLASH_PROG_ERROR_3 = 113;
        public const int FLASH_PROG_ERROR_4 = 114;
        public const int FLASH_PROG_ERROR_5 = 115;
        public const int FLASH_PROG_ERROR_6 = 116;
        public const int FLASH_PROG_ERROR_7 = 117;
        public const int FLASH_PROG_ERROR_8 = 118;
        /// <summary>
        /// ProgramFirmware returns ERROR_ODD_ADDRESS for a file of odd byte length, because the
        /// image is sent as whole 16-bit words.
        /// </summary>
        public const int ERROR_ODD_ADDRESS = 150;
        public const int ERROR_OVER_MAX_LEN = 151;
        public const int ERROR_DATA_MISMATCH = 155;
        public const int ERROR_NO_ARM_ENABLE = 200;
        public const int ERROR_NO_EXTENDED_LOOKUP = 205;
        public const int ERROR_NO_MODBUS_CLIENT = 210;
        public const int ERROR_GENUINE_ID_MISMATCH = 355;


        /// <summary>
        /// Firmware profiles, searched in order by ProgramFirmware; the first whose revision sign
        /// appears in the decoded image is chosen. The first two list the hardware revisions they
        /// accept and carry a program key. The last lists none and has key 0, so with it, devices
        /// that pass the known-revision test are dropped and all others are kept. All three share
        /// one bootloader signature.
        /// </summary>
        public static List<DeviceProfile> deviceProfiles = new List<DeviceProfile>
        {
            new DeviceProfile (new uint[]{0x5732, 0x5733, 0x5734}, 0x57330032 /*"PIC32++5733"*/, new string[]{"PIC32++5733"}, "DCO_HP+5733", "##BL_SIGN##"),
            new DeviceProfile (new uint[]{0x8732}, 0x8732ABCD /*"PIC32++8732"*/,  new string[]{"PIC32++8732", "PIC32+C8732"}, "DCO_HP+8732", "##BL_SIGN##"),
            new DeviceProfile (new uint [0], 0x00000000, new string[]{"3GFW+++REV"}, "DCO_HP+5735", "##BL_SIGN##"),
        };

        /// <summary>
        /// UDP port the cards listen on. The host side binds to port 0 so the system picks a free
        /// local port, and replies come back to that port.
        /// </summary>
        public const int OBROVEL_LISTENING_PORT = 21630;
        /// <summary>
        /// First word of every message; the scan loops and Disect_RxGenericPacket compare it before
        /// using a reply.
        /// </summary>
        public const UInt32 OBROVEL_MSG_SIGN = 0xAA4321BB;
        /// <summary>
        /// Flag bits OR'd onto a command code: a reply to FWUPG_IPFW_INFO (0x9091) has type
        /// 0x40009091, and a NACK also adds 0x20000000. NO_RESPONSE marks sends that expect no
        /// answer. DELAYED_RESPONSE is set on the info queries and on the broadcast data end. Some
        /// code adds flags with + instead of |, which gives the same value because these bits are
        /// clear in every command code.
        /// </summary>
        public const UInt32 REPLY_MSG_TYPE = 0x40000000;
        public const UInt32 ERROR_MSG_TYPE = 0x20000000;
        public const UInt32 NO_RESPONSE_MSG = 0x10000000;
        public const UInt32 DELAYED_RESPONSE_MSG = 0x08000000;
        public const UInt32 VB_PROG_MSG_TYPE = 0x7070;
        public const UInt32 BASE_MSG_TYPE = 0xB0B0;

        /// <summary>
        /// Command codes in the 0x70xx range. LDR_PROG_STOP and LDR_PROG_RUN back the MSGTYPE names
        /// for ladder stop and run.
        /// </summary>
        public const UInt32 OBROVEL_CAPS = 0x70AC;
        public const UInt32 LDR_PROG_STOP = 0x70B6;
        public const UInt32 LDR_PROG_RUN = 0x70CA;

        /// <summary>
        /// Status request message
        /// </summary>
        public const UInt32 OBROVEL_STATUS = 0x70D4;
        public const UInt32 BASIC_PROG_DISP_STR = 0x70DE;
        public const UInt32 OBROVEL_GET_PLATFORM = 0x70F2;
        public const UInt32 OBROVEL_GET_CONFIG = 0x70FC;
        public const UInt32 OBROVEL_SET_CONFIG = 0x7101;
        public const UInt32 OBROVEL_SET_REGISTER = 0x7106;
        public const UInt32 OBROVEL_LADDER_SPECS = 0x7110;

        //	OBROVEL Device Configuration Messages
        //	-------------------------------------

        public const UInt32 DEVCFG_MSG_TYPE = 0x9090;
        /// <summary>
        /// FWUPG_IPFW_INFO doubles as the discovery query. Scans send it with DELAYED_RESPONSE_MSG
        /// and parse the replies as msgDeviceInfo, and SetBootloaderMode sends it with a session ID
        /// after the reboot.
        /// </summary>
        public const UInt32 FWUPG_IPFW_INFO = 0x9091;
        public const UInt32 EXT_FORMAT_1 = 0x945D393F;
        public const UInt32 FWUPG_FW_STATS = 0x9092;
        /// <summary>
        /// ProgramFirmware sends these in order: FWUPG_START, then FWUPG_DATA_CONT chunks, then
        /// FWUPG_DATA_END, followed by FWUPG_REBOOT.
        /// </summary>
        public const UInt32 FWUPG_START = 0x9094;
        public const UInt32 VB_DNLD_START = 0x9095;
        public const UInt32 FWUPG_DATA_CONT = 0x9097;
        public const UInt32 FWUPG_DATA_END = 0x9099;
        /// <summary>
        /// FWUPG_PROGRAM_ERASE is the request FactoryResetDevice sends to each device, with a fixed
        /// value in its third word.
        /// </summary>
        public const UInt32 FWUPG_PROGRAM_ERASE = 0x90D1;
        public const UInt32 FWUPG_READ_FLASH = 0x909C;
        public const UInt32 VBPROG_READ_FLASH = 0x909C;
        public const UInt32 FWUPG_REBOOT = 0x90A4;
        /// <summary>
        /// Sent in the third word of FWUPG_REBOOT requests and also of GET_FIRMWARE_CFG requests.
        /// </summary>
        public const UInt32 FW_REBOOT_KEY = 0xABCDEF99;
        /// <summary>
        /// SetBootloaderMode sends FWUPG_SWITCH_TO_BL with NO_RESPONSE_MSG, so no acknowledgement
        /// is awaited.
        /// </summary>
        public const UInt32 FWUPG_SWITCH_TO_BL = 0x90A9;
        /// <summary>
        /// NormalizeNetworkDevices broadcasts FWUPG_NEW_IP_ADDR with the adapter's packed address
        /// in dwArg2.
        /// </summary>
        public const UInt32 FWUPG_NEW_IP_ADDR = 0x90CC;
        public const UInt32 UNLOCK_FEATURE = 0x90D6;
        public const UInt32 FEATURE_STATUS = 0x90E0;
        public const UInt32 SAVE_FLASH_CFG = 0x90E5;

        /// <summary>
        /// Sent to a device to tell it to send back a message with the selector pin configuration
        /// </summary>
        public const UInt32 GET_FIRMWARE_CFG = 0x90E7;

        /// <summary>
        /// Sent to a device to tell it to change the selector pin configuration
        /// </summary>
        public const UInt32 SET_FIRMWARE_CFG = 0x90E9;

        public const UInt32 CLEAR_EXCEPTION_DATA = 0x90EF;

        /// <summary>
        /// The commands Device sends, by the names it uses for them.
        /// </summary>
        public enum MSGTYPE : uint
        {
            /// <summary>
            /// Each name is an alias of a constant above, so a received type cast to MSGTYPE shows
            /// these names for the same numbers.
            /// </summary>
            FWUPG_LADDER_RUN = LDR_PROG_RUN,
            FWUPG_LADDER_STOP = LDR_PROG_STOP,
            GET_HARDWARE_INFO = FWUPG_IPFW_INFO,
            FWUPG_DEVICE_CONFIG = OBROVEL_GET_CONFIG,
            FWUPG_SET_DEVICE_CONFIG = OBROVEL_SET_CONFIG,
            FWUPG_ACTIVATE_FEATURE = UNLOCK_FEATURE,
            FWUPG_RUNTIME_CLEAR = CLEAR_EXCEPTION_DATA,
        }
        public const UInt32 NETWORK_TEST = 0x9117;
        public const UInt32 NETWORK_TEST_REPORT = 0x9119;

        /// <summary>
        /// Receive buffer size for GetAllResponses; single-reply reads use their own 500- or
        /// 700-byte buffers.
        /// </summary>
        public const UInt32 MAX_MSG_SIZE = 1024;  // Bytes

        /// <summary>
        /// Words per FWUPG_DATA_CONT chunk: 256 words carry 512 image bytes.
        /// </summary>
        public const UInt32 MAX_PROG_WORDS = 256;
        /// <summary>
        /// Size of the receive buffer handed to s3gUploadFile by both UploadLadderProgram
        /// overloads. The whole buffer, unused tail included, is turned into the string that gets
        /// parsed.
        /// </summary>
        public const UInt32 PROG_BFR_SZ = 131122;

        public const string ZIP_MAGIC_KEY = "Z1pSt@Rt";
        public const string MACRO_FILE_END = "\0@Cr0EnD";

        /// <summary>
        /// Resolves the host's own name through DNS and keeps only the IPv4 entries.
        /// ScanNetworkDevices opens one socket per address returned.
        /// </summary>
        public static IPAddress[] GetNetworkAdapters()
        {
            // Get a list of all network interfaces (usually one per network card, dialup, and VPN connection)
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            List<IPAddress> network_adapters = new List<IPAddress>();

            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    network_adapters.Add(ip);
                }
            }
            return network_adapters.ToArray();
        }

        /// <summary>
        /// Walks every interface's unicast addresses for an IPv4 one equal to adapterIP and returns
        /// its mask. Throws ArgumentException when none matches.
        /// </summary>
        private static IPAddress GetSubnetMask(IPAddress adapterIP)
        {
            foreach (System.Net.NetworkInformation.NetworkInterface netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                {
                    if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (adapterIP.Equals(addrInfo.Address))
                        {
                            return addrInfo.IPv4Mask;
                        }
                    }
                }
            }
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", adapterIP));
        }

        private static IPAddress GetBroadcastIP(IPAddress adapterIP)
        {
            return new IPAddress(0xFFFFFFFF);
        }


        public void Dispose()
        {
        }

        /// <summary>
        /// Broadcasts one FWUPG_NEW_IP_ADDR request from a socket bound to adapterIP, then shows a
        /// three-second wait; no reply is read. Returns quietly when the socket cannot be bound.
        /// </summary>
        public static void NormalizeNetworkDevices(IPAddress adapterIP)
        {
            using (Socket pSocket = CreateObroVelSocket(adapterIP, 0))
            {
                if (pSocket == null) return;
                pSocket.EnableBroadcast = true;

                IPEndPoint BroadcastEP = new IPEndPoint(GetBroadcastIP(adapterIP), OBROVEL_LISTENING_PORT);
                // Packs the adapter's four octets into one 32-bit value in byte order. On a
                // little-endian host, octets a.b.c.d become d<<24 | c<<16 | b<<8 | a, with the
                // first octet in the low byte.
                uint adapterAddress = BitConverter.ToUInt32(IPAddress.Parse(adapterIP.ToString()).GetAddressBytes(), 0);

                Byte[] TxBytes = StructureToByteArray(new Comms.msgGeneric()
                {
                    MsgSign = Comms.OBROVEL_MSG_SIGN,
                    MsgType = Comms.FWUPG_NEW_IP_ADDR,
                    dwArg1 = 0xFFAACC55,
                    dwArg2 = adapterAddress
                });
                
                pSocket.SendTo(TxBytes, TxBytes.Length, SocketFlags.None, BroadcastEP);
                ProgressDialog.MonitorWaitProgress(3000, "Configuring Network...");
            }
        }


        //	Scan for Network ObroVel Cards using Network Broadcast msg
        //  --> Report found cards in networkDevices list
        //	------------------------------------------------------
        public static void ScanNetworkDevices(int timePeriod)
        {
            if (actionProgress != 0.0f) return;  //Incase one thread comes in here while we are scanning
            
            Byte[] RxBytes = new Byte[500];
            

            EndPoint DevAddr = new IPEndPoint(0, 0);
            actionProgress = 0.0f;
            var adapterList = GetNetworkAdapters();

            // The listening window grows with the number of adapters: 2000 ms with three adapters
            // gives 2000*3/2 = 3000 ms, and with one adapter 1000 ms.
            timePeriod *= adapterList.Length;
            timePeriod /= 2;

            // Previous results are dropped before the action starts, so networkDevices holds only
            // this scan's replies.
            networkDevices.Clear();

            // Runs under the progress dialog. It sends one info query per adapter from that
            // adapter's own socket, polls all sockets every 20 ms until the window ends, then
            // disposes them and raises OnScanDevicesEnd.
            System.Action action = () => {
                List<Socket> sockets = new List<Socket>();

                for (int i = 0; i < adapterList.Length; i++)
                {
                    Socket pSocket = CreateObroVelSocket(adapterList[i], 0);

                    // An adapter that cannot be bound yields null and is skipped, so the scan
                    // still covers the others.
                    if (pSocket != null)
                    {
                        pSocket.EnableBroadcast = true;

                        IPEndPoint BroadcastEP = new IPEndPoint(GetBroadcastIP(adapterList[i]), OBROVEL_LISTENING_PORT);

                        //Send broadcast msg
                        Byte[] TxBytes = StructureToByteArray(new Comms.msgCmd()
                        {
                            MsgSign = Comms.OBROVEL_MSG_SIGN,
                            MsgType = FWUPG_IPFW_INFO + DELAYED_RESPONSE_MSG,
                            ErrorCode = 0
                        });

                        pSocket.SendTo(TxBytes, TxBytes.Length, SocketFlags.None, BroadcastEP);
                        sockets.Add(pSocket);
                    }
                }

                Int32 timeLeft = timePeriod;

                do
                {
                    //Check for replies from ObroVel cards
                    foreach (var pSocket in sockets)
                    {
                        // Drains every queued datagram before moving to the next socket. RxBytes
                        // and DevAddr are shared by all sockets and overwritten by each receive.
                        while (pSocket.Available > 0)
                        {
                            try
                            {
                                pSocket.ReceiveFrom(RxBytes, SocketFlags.None, ref DevAddr);
                            }
                            catch (SocketException e)
                            {
                                Console.WriteLine(e.Message);
                            }

                            // The socket's local address names the adapter the reply came in on.
                            // It is passed to NetworkDevice as that device's adapter, which later
                            // operations bind to.
                            var localAdapterIP = ((IPEndPoint)pSocket.LocalEndPoint).Address;
                            var IPE = (IPEndPoint)DevAddr;
                            uint deviceIP = IPAddressExtension.IPv4(IPE.Address);

                            Comms.msgDeviceInfo rxMsg = Comms.ByteArrayToStruct<Comms.msgDeviceInfo>(RxBytes);
                            if (rxMsg.generic.MsgSign == Comms.OBROVEL_MSG_SIGN && rxMsg.generic.MsgType == (Comms.FWUPG_IPFW_INFO + Comms.REPLY_MSG_TYPE))
                            {
                                // IPAddress.Address packs the first octet into the low byte, so
                                // the 0x00FFFFFF mask compares the first three octets. A reply is
                                // kept only from a device on the adapter's /24 network, and only
                                // the first reply per device IP is stored.
                                if (!networkDevices.ContainsKey(deviceIP) && (IPE.Address.Address & 0x00FFFFFF) == (localAdapterIP.Address & 0x00FFFFFF))
                                {
                                    NetworkDevice device = new NetworkDevice(localAdapterIP, new IPAddress(deviceIP), rxMsg);
                                    networkDevices.Add(deviceIP, device);
                                }
                            }
                        }
                    }

                    // Each pass sleeps 20 ms and adds 20/timePeriod to the progress, so
                    // actionProgress approaches 1 as the window ends; a 3000 ms window takes 150
                    // passes.
                    Thread.Sleep(20);

                    timeLeft -= 20;
                    actionProgress += 20.0f / timePeriod;
                } while (timeLeft > 0);

                foreach (var pSocket in sockets)
                    pSocket.Dispose();

                if (OnScanDevicesEnd != null)
                    OnScanDevicesEnd();
            };

            // Handed to the dialog together with the action; it only reads the shared value.
            System.Func<float> progressFunction = () => {
                return actionProgress;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Scanning Available Networks ...");
            // Reset after the dialog returns, which clears the busy guard for the next operation.
            actionProgress = 0.0f;
        }

        /// <summary>
        /// When remoteIPConnection is set, the operations that end with a rescan query the device
        /// at remote3GIPAddr through remote3GAdapter instead of broadcasting on every adapter.
        /// </summary>
        public static bool remoteIPConnection { get; set; }
        public static System.Net.IPAddress remote3GIPAddr { get; set; }
        public static System.Net.IPAddress remote3GAdapter { get; set; }

        //	Search for the 3G Card with a specific IP address (Ignore broadcast msgs)
        //	----------------------------------------
        public static bool QueryRemote3GDeviceInfo(IPAddress adapterIP, IPAddress deviceIP, int timePeriod)
        {
            Byte[] RxBytes = new Byte[500];
            EndPoint DevAddr = new IPEndPoint(0, 0);

            msgCmd cmdMessage = new msgCmd();
            cmdMessage.MsgSign = OBROVEL_MSG_SIGN;
            cmdMessage.MsgType = FWUPG_IPFW_INFO + DELAYED_RESPONSE_MSG;
            cmdMessage.ErrorCode = 0;

            using (Socket pSocket = CreateObroVelSocket(adapterIP, 0))
            {
                // Returns false when the socket cannot be bound or the send throws. In every other
                // case it returns true, even when no device answered, after telling the user.
                if (pSocket == null) return false;

                // Send query to expected IP address
                Byte[] TxBytes = StructureToByteArray(cmdMessage);
                IPEndPoint DevEP = new IPEndPoint(deviceIP, OBROVEL_LISTENING_PORT);

                try
                {
                    pSocket.SendTo(TxBytes, TxBytes.Length, SocketFlags.None, DevEP);                
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to connect to IP Address. Please enter a valid IP for the chosen network adapter.");
                    return false;
                }
                
                Int32 timeLeft = timePeriod;
                
                // The shared table is cleared only after the send succeeds, so a failed send
                // leaves the previous scan's devices in place.
                networkDevices.Clear();

                do
                {
                    // A received datagram is handled and the loop goes on without sleeping, so
                    // queued replies are read at once. The loop stops as soon as exactly one
                    // device is stored, or when the time runs out in 20 ms steps.
                    if (pSocket.Available > 0)
                    {
                        try
                        {
                            pSocket.ReceiveFrom(RxBytes, SocketFlags.None, ref DevAddr);
                        }
                        catch (SocketException e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        // The device is keyed by its IPv4 value as IPAddress.Address packs it.
                        // Unlike the broadcast scan, replies are not filtered by network, and
                        // adapterIP is stored as the device's adapter.
                        uint devIP = (uint)((IPEndPoint)DevAddr).Address.Address;
                        Comms.msgDeviceInfo rxMsg = Comms.ByteArrayToStruct<Comms.msgDeviceInfo>(RxBytes);
                        if (rxMsg.generic.MsgSign == OBROVEL_MSG_SIGN && rxMsg.generic.MsgType == (FWUPG_IPFW_INFO + REPLY_MSG_TYPE))
                        {
                            if (!networkDevices.ContainsKey(devIP))
                            {
                                NetworkDevice device = new NetworkDevice(adapterIP, new IPAddress(devIP), rxMsg);
                                networkDevices.Add(devIP, device);
                            }
                        }
                        continue;
                    }

                    Thread.Sleep(20);
                    timeLeft -= 20;
                } while (timeLeft > 0 && networkDevices.Count != 1);            
            }

            if (OnScanDevicesEnd != null)
                OnScanDevicesEnd();

            if (networkDevices.Count == 0)
            {
                MessageBox.Show(String.Format("No remote devices found with ip: {0} on network: {1}", deviceIP.ToString(), adapterIP.ToString()));
            }
            
            return true;
        }

        //	Upgrade firmware on connected ObroVel card(s)
        //	-----------------------------
        public static int ProgramFirmware(string fullPath, List<NetworkDevice> devices, List<NetworkDevice> failedDevices = null)
        {
            if (actionProgress != 0.0f) return 0;  //Incase one thread comes in here while we are scanning
            // Returns 0, the same value as success, when there is nothing to program.
            if (devices == null || devices.Count == 0) return 0;

            
            Byte[] ProgramBuffer = null;
            int checksum = 0;

            string firmwareVersion = "";
            string BLSign = "";

            int errorCode = 0;
            actionProgress = 0.0f;

            // All devices are reached through the first device's adapter. With more than one
            // device the upgrade is broadcast, and data goes out without per-chunk
            // acknowledgements.
            var adapterIP = devices[0].AdapterIP;
            var broadcastIP = GetBroadcastIP(adapterIP);
            bool broadcastProgram = devices.Count > 1;

            // IDs of devices dropped for hardware mismatch, reported to the user after the dialog
            // closes.
            var incompatDevices = new List<int>();

            System.Action action = () =>
            {
                DeviceProfile currentProfile = null;

                // failedDevices starts as the full target list and is cleared only once all data
                // chunks have been sent, so any earlier exit leaves every device listed as failed.
                if (failedDevices != null)
                {
                    failedDevices.Clear();
                    failedDevices.AddRange(devices);
                }

                //Load and verify program
                try
                {
                    actionProgress = 0.05f;
                    ProgramBuffer = System.IO.File.ReadAllBytes(fullPath);

                    // Files shorter than the 160-byte header, or of odd length, are rejected with
                    // actionProgress -1 before any traffic.
                    if (ProgramBuffer == null || ProgramBuffer.Length < 160)
                    {
                        errorCode = ERROR_LOAD_FILE;
                        actionProgress = -1;
                        return;
                    }

                    if ((ProgramBuffer.Length & 1) == 1)
                    {
                        errorCode = ERROR_ODD_ADDRESS;
                        actionProgress = -1;
                        return;
                    }

                    // The 160-byte header is removed before decoding, so the checksum, word count
                    // and chunks cover only the image after it.
                    var fileLst = ProgramBuffer.ToList();
                    fileLst.RemoveRange(0, 160);            //Strip off file header 
                    ProgramBuffer = fileLst.ToArray();

                    // The image is stored scrambled. Decoding it here exposes the ASCII signs
                    // searched for below, and it is scrambled again before sending.
                    ScrambleBuffer(ProgramBuffer, false);

                    //Find profile based firmware signs in ProgBuffer
                    foreach (var deviceProfile in deviceProfiles)
                    {
                        var deviceSigns = deviceProfile.FirmwareRevisionSigns;

                        foreach (var fwRevSign in deviceSigns)
                        {
                            var signArray = fwRevSign.ToArray();
                            var bytesArray = Encoding.ASCII.GetBytes(signArray);
                            // A sign counts only when found at a positive index. The version is
                            // the five bytes after it, trimmed and then cut at the first NUL,
                            // because Trim leaves NUL characters in place: the bytes 1, ., 2, 5,
                            // NUL give 1.25.
                            int idx = ProgramBuffer.StartingIndex(bytesArray);
                            if (idx > 0)
                            {
                                //Firmware matches device profile !!!
                                currentProfile = deviceProfile;
                                //Scan firmware revision
                                firmwareVersion = Encoding.ASCII.GetString(ProgramBuffer, idx + deviceProfile.FirmwareRevisionSigns[0].Length, 5).Trim();
                                idx = firmwareVersion.IndexOf('\0');
                                if (idx > 0)
                                    firmwareVersion = firmwareVersion.Substring(0, idx);
                                break;
                            }
                        }

                        if (currentProfile != null) break;
                    }

                    // An image with no known sign is refused with ERROR_FILE_UNKNOWN_PLATFORM
                    // before any device is contacted.
                    if (currentProfile == null)
                    {
                        errorCode = ERROR_FILE_UNKNOWN_PLATFORM;
                        return;
                    }

                    // Up to eight characters after the bootloader signature, cut at NUL, become
                    // BLSign. That text is later read as hexadecimal for dwArg1 of FWUPG_START,
                    // and when it is empty the profile's ProgramKey is sent instead. All profiles
                    // share the signature, so the first search decides.
                    foreach (var deviceProfile in deviceProfiles)
                    {
                        var deviceSigns = deviceProfile.BootloaderSignature.ToArray();
                        var bytesArray = Encoding.ASCII.GetBytes(deviceSigns);
                        int idx = ProgramBuffer.StartingIndex(bytesArray);
                        if (idx > 0)
                        {
                            BLSign = Encoding.ASCII.GetString(ProgramBuffer, idx + deviceProfile.BootloaderSignature.Length, 8).Trim();
                            idx = BLSign.IndexOf('\0');
                            if (idx > 0)
                                BLSign = BLSign.Substring(0, idx);
                            break;
                        }
                    }

                    // Iterates a copy because incompatible devices are removed from the caller's
                    // own list, which changes as a side effect. A device passing the
                    // known-revision test must be listed in the profile's CompatibleHardware. Any
                    // other device is dropped whenever that list is not empty.
                    foreach (var device in devices.ToArray())
                    {
                        //Check if device was found
                        if ((device.HardwareRevision - 0x5732 <= 2) || device.HardwareRevision == 0x8732)
                        {
                            if (!currentProfile.CompatibleHardware.Contains(device.HardwareRevision))
                            {
                                devices.Remove(device);
                                incompatDevices.Add((int)device.ID);
                            }
                        }
                        else if (currentProfile.CompatibleHardware.Length > 0)
                        {
                            devices.Remove(device);
                            incompatDevices.Add((int)device.ID);
                        }
                    }

                    // The checksum is taken over the decoded image (see CalcFirmwareCSum for the
                    // arithmetic), and only then is the buffer scrambled back for transmission.
                    checksum = CalcFirmwareCSum(ProgramBuffer);

                    ScrambleBuffer(ProgramBuffer, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    errorCode = ERROR_LOAD_FILE;
                    actionProgress = -1;
                    return;
                }

                // If every target was dropped as incompatible, nothing is sent.
                if (devices.Count == 0)
                {
                    errorCode = ERROR_SIGN_MISMATCH;
                    actionProgress = -1;
                    return;
                }

                Socket pSocket = null;
                IPEndPoint RemoteEP = null;
                actionProgress = 0.1f;

                
                // The same random session ID goes to the devices in SetBootloaderMode's info
                // request and in dwArg4 of FWUPG_START.
                UInt32 sessionID = (UInt32)new Random().Next(1, Int32.MaxValue);
                msgCmd cmdMessage = new msgCmd();
                // FWUPG_START announces the image. dwArg2 is its length in 16-bit words, so a
                // 4096-byte image gives 2048, and dwArg3 is the checksum. In broadcast mode
                // NO_RESPONSE_MSG is set so devices do not answer.
                Byte[] TxMsgBytes = Comms.StructureToByteArray(
                    new Comms.msgGeneric()
                    {
                        MsgSign = Comms.OBROVEL_MSG_SIGN,
                        MsgType = Comms.FWUPG_START | (broadcastProgram ? Comms.NO_RESPONSE_MSG : 0),
                        dwArg1 = BLSign.Length > 0 ? 
                                    Convert.ToUInt32(BLSign.ToString(), 16) : currentProfile.ProgramKey,
                        dwArg2 = (uint)ProgramBuffer.Length / 2,
                        dwArg3 = (uint)checksum,
                        dwArg4 = sessionID
                    }
                );

                int retryCount = 5;
                int errCode = -1;

                // Devices are switched to the bootloader before FWUPG_START is sent; a failure
                // here returns ERROR_FLASH_PROGRAM_FAILED_2.
                if (!SetBootloaderMode(devices, sessionID))
                {
                    errorCode = Comms.ERROR_FLASH_PROGRAM_FAILED_2;
                    return;
                }
                
                // Send Start Programming command
                pSocket = Comms.CreateObroVelSocket(adapterIP, 0);
                // Broadcast mode sends the start once and treats it as accepted. Unicast mode
                // sends it up to three times, waiting up to a second each time for the
                // acknowledgement.
                if (broadcastProgram){
                    RemoteEP = new IPEndPoint(broadcastIP, Comms.OBROVEL_LISTENING_PORT);
                    pSocket.EnableBroadcast = true;
                    pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, RemoteEP);
                    errCode = 0;
                }
                else
                {
                    RemoteEP = new IPEndPoint(devices[0].DeviceIP, Comms.OBROVEL_LISTENING_PORT);
                    retryCount = 3;
                    while (retryCount-- > 0)
                    {
                        pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, RemoteEP);

                        //Wait for ACK from 3G BL
                        errCode = Comms.GetResponse<msgCmd>(pSocket, ref cmdMessage, Comms.FWUPG_START, 1000, out errorCode);
                        if (errCode == 0) break;
                    }

                    // errCode is still negative only when every attempt got a NACK or no reply.
                    // errorCode then holds the device's code or ERROR_NO_RESPONSE from
                    // GetResponse.
                    if (errCode < 0)
                    {
                        actionProgress = -1;
                        pSocket.Dispose();
                        return;
                    }
                }

                actionProgress = 0.2f;

                uint remainingWordsToProgram = (uint)ProgramBuffer.Length / 2;
                uint wordBufferSize = 0;
                uint msgCntr = 1;

                Comms.msgFWUPG txMsg = new Comms.msgFWUPG();
                txMsg.upgBfr = new UInt16[512];
                // Unused words of a chunk are sent as 0xFFFF. The buffer is refilled with that
                // value after every send, so a short final chunk is padded.
                for (int i = 0; i < MAX_PROG_WORDS; i++) txMsg.upgBfr[i] = 0xFFFF;

                for (int j = 0; j < remainingWordsToProgram; j++)
                {
                    // Two bytes form one little-endian word: 0x34 followed by 0x12 gives 0x1234.
                    txMsg.upgBfr[wordBufferSize++] = (UInt16)(ProgramBuffer[j * 2] | (ProgramBuffer[j * 2 + 1] << 8));

                    // A chunk goes out when it holds 256 words or the last word has been placed. A
                    // 600-word image sends chunks of 256, 256 and 88 words with counters 1, 2 and
                    // 3, and BfrWordSize tells the device how many words are real.
                    if (wordBufferSize == MAX_PROG_WORDS || j == remainingWordsToProgram - 1)
                    {
                        txMsg.MsgSign = Comms.OBROVEL_MSG_SIGN;
                        txMsg.MsgType = Comms.FWUPG_DATA_CONT | (broadcastProgram ? Comms.NO_RESPONSE_MSG : 0);
                        txMsg.BfrWordSize = wordBufferSize;
                        txMsg.MsgCntr = msgCntr++;
                        wordBufferSize = 0;

                        TxMsgBytes = Comms.StructureToByteArray(txMsg);
                        pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, RemoteEP);
                        // Broadcast chunks are paced by a 70 ms pause instead of acknowledgements.
                        // Unicast chunks wait up to a second for one, and a NACK or silence aborts
                        // the whole upgrade.
                        if(broadcastProgram)
                        {
                            Thread.Sleep(70);
                        }
                        else
                        {
                            errCode = Comms.GetResponse<msgCmd>(pSocket, ref cmdMessage, Comms.FWUPG_DATA_CONT, 1000, out errorCode);
                            if (errCode == -1)      //Received error NACK
                            {
                                actionProgress = -1;
                                return;
                            }
                            else if (errCode == -2) //Received NO response
                            {
                                actionProgress = -1;
                                return;
                            }
                        }

                        // Data transfer fills the progress range 0.2 to 0.9 in proportion to the
                        // words sent.
                        actionProgress = (j / (float)remainingWordsToProgram) * 0.7f + 0.2f;
                        for (int i = 0; i < MAX_PROG_WORDS; i++) txMsg.upgBfr[i] = 0xFFFF;
                        Thread.Sleep(1);
                    }
                }

                // After broadcast data, any datagrams already queued on the socket are discarded
                // before the DATA_END replies are collected.
                if (broadcastProgram)
                {
                    Thread.Sleep(70);
                    PurgeSocketRx(pSocket);
                }

                if (failedDevices != null)
                    failedDevices.Clear();

                //Fw Upg Data End
                float fwReading;
                float.TryParse(firmwareVersion, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fwReading);

                cmdMessage.MsgSign = OBROVEL_MSG_SIGN;
                cmdMessage.MsgType = Comms.FWUPG_DATA_END | (broadcastProgram ? Comms.DELAYED_RESPONSE_MSG : 0);
                // The version is sent as the major number shifted left 8, OR'd with the
                // hundredths: 1.25 gives (1<<8)|25 = 0x119. A version that does not parse reads as
                // 0.
                cmdMessage.ErrorCode = (UInt32)(((int)fwReading << 8) | (int)Math.Round(fwReading * 100) % 100);
                TxMsgBytes = Comms.StructureToByteArray(cmdMessage);
                pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, RemoteEP);

                //Must determine that ALL original programmed device devices are still in program mode
                List<NetworkDevice> dev = new List<NetworkDevice>();
                dev.AddRange(devices);
                // In broadcast mode, each DATA_END acknowledgement carries its sender's address in
                // deviceIP, and that device is removed from dev. Up to 100 quiet attempts of about
                // 12 ms each are allowed, and each reply resets the count, so collection ends
                // after about 1.2 seconds with no reply.
                if (broadcastProgram)
                {
                    int deviceIP = 0;
                    retryCount = 100;
                    while((retryCount--) > 0)
                    {
                        errCode = Comms.GetResponse<msgCmd>(pSocket, ref cmdMessage, Comms.FWUPG_DATA_END, 10 , out deviceIP);
                        if (errCode >= 0)
                        {
                            retryCount = 100;
                            for (int i = 0; i < dev.Count; i++)
                            {
                                if (dev[i].DeviceIP.Address == (uint)deviceIP)
                                {
                                    dev.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }

                    // Devices that never confirmed go into failedDevices, the result becomes
                    // ERROR_PARTIAL_PROGRAM, and only the confirmed devices stay in dev to be
                    // rebooted.
                    if (dev.Count > 0)
                    {
                        if (failedDevices != null)
                            failedDevices.AddRange(dev);
                        var failedList = new List<NetworkDevice>(dev);
                        dev.Clear();
                        foreach (var device in devices)
                            if (!failedList.Contains(device))
                                dev.Add(device);

                        // remove failed devices from further program action
                        errorCode = Comms.ERROR_PARTIAL_PROGRAM;
                    }
                    else
                        dev = devices;
                }
                else
                {
                    // Unicast mode waits up to two seconds for the single acknowledgement; any
                    // failure returns without rebooting.
                    errCode = Comms.GetResponse<msgCmd>(pSocket, ref cmdMessage, Comms.FWUPG_DATA_END, 2000, out errorCode);

                    if (errCode < 0)      //Received error NACK or No Response
                    {
                        actionProgress = -1;
                        return;
                    }
                    errorCode = 0;
                }

                //Reboot Cards
                RebootDevice(dev);

                //Clean up

                pSocket.Dispose();
            
                // Fifty 100 ms steps, five seconds in all, each adding 0.002 to the progress,
                // before the action ends.
                retryCount = 50;
                while ((retryCount--) > 0)
                {
                    actionProgress += 0.002f;
                    System.Threading.Thread.Sleep(100);
                }
            };

            System.Func<float> progressFunction = () => {
                return actionProgress;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Programming devices...");
            actionProgress = 0.0f;
            // A rescan runs after success, and after any broadcast programming whatever its
            // result; the single | evaluates both operands.
            if (errorCode == 0 | broadcastProgram)
            {
                if (remoteIPConnection)
                    QueryRemote3GDeviceInfo(remote3GAdapter, remote3GIPAddr, 2000);
                else
                    ScanNetworkDevices(2000);
            }

            // Incompatible device IDs are sorted and listed in one error notice.
            if (incompatDevices.Count > 0)
            {
                incompatDevices.Sort();
                string errorString = "Devices are incompatible with the selected firmware: ";
                foreach (var idx in incompatDevices)
                    errorString += string.Format("{0}, ", idx);
                TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.ERROR_MISC, errorString);
            }

            return errorCode;
        }

        public static void SetDeviceRunMode(NetworkDevice networkDevice, bool state)
        {
            Device.s3gSetLadderRun(networkDevice.AdapterIP, networkDevice.DeviceIP, state);
        }

        public static bool SetDeviceRemoteIO(NetworkDevice networkDevice, bool state)
        {
            // Reads the current config first, so only RemoteIO changes. The ladder is stopped
            // before the write and restarted afterwards only when RemoteIO is being turned off;
            // turning it on leaves the ladder stopped. Returns false if reading or writing the
            // config fails.
            Device.Config config = new Device.Config();
            if (Device.s3gGetDeviceConfig(networkDevice.AdapterIP, networkDevice.DeviceIP, ref config) != 0)
            {
                return false;
            }
            config.RemoteIO = state;
            Device.s3gSetLadderRun(networkDevice.AdapterIP, networkDevice.DeviceIP, false);
            Thread.Sleep(10);
            int res = Device.s3gSetDeviceConfig(networkDevice.AdapterIP, networkDevice.DeviceIP, config);
            if (state == false)
            {
                Device.s3gSetLadderRun(networkDevice.AdapterIP, networkDevice.DeviceIP, true);
            }
            if (res != 0)
            {
                return false;
            }

            return true;
        }

        public static bool FactoryResetDevice(List<NetworkDevice> networkDevices)
        {
            // An empty list counts as success; when another operation is busy the result is false.
            if (networkDevices == null || networkDevices.Count == 0) return true;
            if (actionProgress != 0.0f) return false;

            string failedDevices = "";

            msgCmd commandMessage = new msgCmd();
            commandMessage.MsgSign = Comms.OBROVEL_MSG_SIGN;
            commandMessage.MsgType = Comms.FWUPG_PROGRAM_ERASE;
            commandMessage.ErrorCode = 0x57333375;
            Byte[] messageBytes = Comms.StructureToByteArray(commandMessage);

            var adapterIP = networkDevices[0].AdapterIP;

            System.Action action = () =>
            {
                // The endpoint starts on the adapter address, and each device's address replaces
                // it in turn; the port stays OBROVEL_LISTENING_PORT.
                var RemoteEP = new IPEndPoint(adapterIP, Comms.OBROVEL_LISTENING_PORT);
                // Progress moves 10/estimatedTime per device and per 10 ms of the closing
                // 2.5-second wait; with one device estimatedTime is 5010.
                float estimatedTime = 5000 + 10 * networkDevices.Count;
                int dummy = 0;

                using (var pSocket = Comms.CreateObroVelSocket(adapterIP, 0))
                {
                    foreach (var device in networkDevices)
                    {
                        RemoteEP.Address = device.DeviceIP;
                        pSocket.SendTo(messageBytes, RemoteEP);
                        // A NACK, or no acknowledgement within 100 ms, marks that device as
                        // failed; the remaining devices are still sent the request.
                        if (Comms.GetResponse<msgCmd>(pSocket, ref commandMessage, FWUPG_PROGRAM_ERASE, 100, out dummy) < 0)
                        {
                            failedDevices += device.DeviceIP.ToString() + ", ";
                        }
                        actionProgress += 10.0f / estimatedTime;
                    }
                    pSocket.Dispose();
                }

                int t = 0;
                while (t++ < 250)
                {
                    Thread.Sleep(10);
                    actionProgress += 10.0f / estimatedTime;
                }
                actionProgress = -1;
            };

            System.Func<float> progressFunction = () => {
                return actionProgress;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Performing Factory Reset...");

            // Success is judged only by the acknowledgements collected during the action.
            if (string.IsNullOrEmpty(failedDevices))
            {
                IDE.NotifyUser(NotifyType.INFO_MISC, "Factory Reset Success");
            }
            else
            {
                IDE.NotifyUser(NotifyType.ERROR_MISC, "Device(s) " + failedDevices + " failed to reset.");
            }

            actionProgress = 0.0f;

            return string.IsNullOrEmpty(failedDevices);
        }

        public static void DownloadProjectConfig(
            ProjectConfiguration project,
            List<NetworkDevice> networkDevices,
            bool unsyncedOnly = false)
        {
            if (actionProgress != 0.0f) return;
            string downloadFailures = "";
            bool fileTransferring = true;
            float currentDownloadCount = 0;

            System.Action action =  () =>
            {
                // Every selected device's ladder is stopped first. Each device with an entry in
                // the project then gets that entry's config, and its ladder is restarted only if
                // the write succeeded; a device with no entry stays stopped.
                foreach (var device in networkDevices)
                {
                    Device.s3gSetLadderRun(device.AdapterIP, device.DeviceIP, false);
                }
                Thread.Sleep(10);
                foreach (var device in networkDevices)
                {
                    uint localIP = System.BitConverter.ToUInt32(IPAddress.Parse(device.AdapterIP.ToString()).GetAddressBytes(), 0);
                    uint remoteIP = System.BitConverter.ToUInt32(IPAddress.Parse(device.DeviceIP.ToString()).GetAddressBytes(), 0);
                    // Counted before the write, so progress is the share of devices already
                    // started.
                    currentDownloadCount++;
                    var xmlDevice = project.GetDevice(device.ID);

                    if (xmlDevice != null)
                    {
                        if (Device.s3gSetDeviceConfig(device.AdapterIP, device.DeviceIP, xmlDevice.Config) != 0)
                        {
                            downloadFailures += device.DeviceIP.ToString() + ", ";
                        }
                        else
                        {
                            Device.s3gSetLadderRun(device.AdapterIP, device.DeviceIP, true);
                        }
                    }
                }

                fileTransferring = false;
            };

            // Returns devices started over total, or -1 once the action has finished.
            System.Func<float> progressFunction = () => 
            {
                actionProgress = currentDownloadCount / networkDevices.Count;
                return fileTransferring ? actionProgress : -1;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Downloading Config to Devices...");

            if (string.IsNullOrEmpty(downloadFailures))
            {
                TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.INFO_MISC, "Download Success");
            }
            else
            {
                TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.ERROR_MISC,  "Device(s) " + downloadFailures + " failed to download device config");
            }

            actionProgress = 0.0f;

            // Afterwards the device list is refreshed: from the remote device when
            // remoteIPConnection is set, otherwise by a full scan.
            if (remoteIPConnection)
                QueryRemote3GDeviceInfo(remote3GAdapter, remote3GIPAddr, 2000);
            else
                ScanNetworkDevices(2000);
        }

        /// <summary>
        /// Reads the ladder project stored on a device and parses it. Returns null when busy, when
        /// connecting or uploading fails, or when the text does not parse. errorCode decides
        /// whether a final failure notice is shown.
        /// </summary>
        public static TelvoTix_Project UploadLadderProgram(NetworkDevice networkDevice)
        {
            if (actionProgress != 0.0f) return null;
            int errorCode = 0;
            bool fileTransferring = true;

            TelvoTix_Project project = null;
            System.Action action = () =>
            {
                var hwInfo = new Device.HWInfo();
                
                // A nonzero result from s3gConnect skips the upload, though s3gDisconnect still
                // runs afterwards.
                errorCode = Device.s3gConnect(networkDevice.AdapterIP, networkDevice.DeviceIP, 100, ref hwInfo);

                if (errorCode == 0)
                {
                    string fileContents = "";
                    errorCode = 0;

                    var buffer = new byte[PROG_BFR_SZ];
                    // The device's file is read into a PROG_BFR_SZ buffer and decoded as ASCII in
                    // full. A result of 20000 is treated as a failed upload.
                    errorCode = Device.s3gUploadFile(buffer);

                    fileContents = System.Text.Encoding.ASCII.GetString(buffer);
                    if (errorCode == 20000)
                    {
                        IDE.NotifyUser(NotifyType.ERROR_MISC, "Could not upload data from device");
                    }
                    else
                    {
                        // 40000 stands as the failure code until the text parses into a project,
                        // and it is cleared only then.
                        errorCode = 40000;

                        Exception e = null;
                        project = TelvoTix.FileManager.LoadXMLText(fileContents, ref e);

                        if (e != null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, e);
                        }
                        else if(project == null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, "Uploaded project was not in the correct file format");
                        }
                        else
                        {
                            errorCode = 0;
                        }
                    }
                }

                Device.s3gDisconnect();
                
                fileTransferring = false;
            };

            System.Func<float> progressFunction = () =>
            {
                // Transfer progress comes from s3gGetFileTransmitProgress as a percentage, scaled
                // to 0–1, with negative readings shown as 0.
                actionProgress = ((float)Device.s3gGetFileTransmitProgress())/100.0f;
                if (actionProgress < 0) 
                    actionProgress = 0;
                return fileTransferring ? actionProgress : -1;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Uploading Ladder Program...");

            // A nonzero code from connecting, uploading or parsing adds a general failure notice
            // after any specific one shown inside the action.
            if (errorCode != 0)
            {
                TelvoTix.IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception("Failed to upload ladder program from device"));
            }

            actionProgress = 0.0f;

            return project;
        }

        /// <summary>
        /// Same upload, but saves the project in directoryPath as its name plus .ldr and returns
        /// whether that worked. uploadSuccessAction then receives the saved path.
        /// </summary>
        public static bool UploadLadderProgram(NetworkDevice networkDevice, string directoryPath, System.Action<string> uploadSuccessAction = null)
        {
            if (actionProgress != 0.0f) return false;
            string filepath = "";
            int errorCode = 0;
            bool fileTransferring = true;

            System.Action action = () =>
            {
                var hwInfo = new Device.HWInfo();
                errorCode = Device.s3gConnect(networkDevice.AdapterIP, networkDevice.DeviceIP, 100, ref hwInfo);

                if (errorCode == 0)
                {
                    string fileContents = "";
                    errorCode = 0;
                    var buffer = new byte[PROG_BFR_SZ];

                    errorCode = Device.s3gUploadFile(buffer);
                    fileContents = System.Text.Encoding.ASCII.GetString(buffer);
                    if (errorCode == 20000)
                    {
                        IDE.NotifyUser(NotifyType.ERROR_MISC, "Could not upload data from device");
                    }
                    else
                    {
                        errorCode = 40000;

                        Exception e = null;
                        TelvoTix_Project project = TelvoTix.FileManager.LoadXMLText(fileContents, ref e);

                        if (e != null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, e);
                        }
                        else if (project == null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, "Uploaded project was not in the correct file format");
                        }
                        else if (!IsPlainFileName(project.Name + ".ldr"))
                        {
                            // The project name comes from uploaded text; a name that fails
                            // IsPlainFileName, such as one holding a path separator, is refused
                            // instead of being joined to directoryPath.
                            IDE.NotifyUser(NotifyType.ERROR_MISC, "Uploaded project name is not a valid file name");
                        }
                        else
                        {
                            // Reached only after project.Name plus .ldr passed IsPlainFileName, so
                            // the joined path names a file directly inside directoryPath.
                            filepath = directoryPath + "\\" + project.Name + ".ldr";

                            // An existing file is overwritten unless the user answers No to the
                            // overwrite request; any other answer proceeds.
                            if (!System.IO.File.Exists(filepath)
                                || TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.REQUEST_FILE_OVERWRITE, filepath) != (int)System.Windows.Forms.DialogResult.No)
                            {
                                if (!TelvoTix.FileManager.SaveXMLFile(filepath, project))
                                {
                                    IDE.NotifyUser(NotifyType.ERROR_MISC, "ERROR: Could not open the target file for writing.\n\n" + filepath);
                                }
                                else
                                {
                                    errorCode = 0;
                                }
                            }
                        }
                    }
                }

                Device.s3gDisconnect();

                fileTransferring = false;
            };

            System.Func<float> progressFunction = () =>
            {
                actionProgress = ((float)Device.s3gGetFileTransmitProgress()) / 100.0f;
                if (actionProgress < 0)
                    actionProgress = 0;
                return fileTransferring ? actionProgress : -1;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Uploading Ladder Program...");

            if (errorCode != 0)
            {
                TelvoTix.IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception("Failed to upload ladder program from device"));
            }
            else if (uploadSuccessAction != null && !string.IsNullOrEmpty(filepath))
            {
                uploadSuccessAction(filepath);
            }

            actionProgress = 0.0f;

            return errorCode == 0;
        }

        /// <summary>
        /// Compiles and flashes each device's ladder program from the project, returning one log
        /// message per refusal or failure, or null when busy. Devices are grouped by hardware
        /// revision and then by program. A program is compiled once per group and recompiled only
        /// when a device's hardware parameters differ from the compiler's current ones.
        /// </summary>
        public static List<TelvoTix.DebugLocator> DownloadLadderPrograms(
            ProjectConfiguration project,
            List<NetworkDevice> networkDevices,
            bool unsyncedOnly = false)
        {
            if (actionProgress != 0.0f) return null;
            bool fileTransferring = true;
            float currentDownloadCount = 0;
            float totalDownloadCount = 0;

            List<TelvoTix.DebugLocator> logMessages = new List<TelvoTix.DebugLocator>();

            System.Action action = () =>
            {
                Dictionary<uint, List<NetworkDevice>> devices = new Dictionary<uint, List<NetworkDevice>>();

                foreach (var device in networkDevices)
                {
                    // Devices flagged RestrictedLadderDownload are logged and left out of every
                    // later step, including the progress total.
                    if (device.RestrictedLadderDownload)
                    {
                        logMessages.Add(new TelvoTix.DebugLocator(
                                    TelvoTix.CompileMsg.ERROR,
                                    "Device["+(device.DeviceIP.ToString())+"] download RESTRICTED. Upgrade the firmware or use VallaRio 2015"));

                        continue;
                    }

                    if (!devices.ContainsKey(device.HardwareRevision))
                    {
                        devices.Add(device.HardwareRevision, new List<NetworkDevice>());
                    }
                    devices[device.HardwareRevision].Add(device);
                }

                foreach (var pair in devices)
                {
                    Dictionary<string, HashSet<NetworkDevice>> devicesByProgram = new Dictionary<string, HashSet<NetworkDevice>>();
                    foreach (var device in pair.Value)
                    {
                        var xmlDevice = project.GetDevice(device.ID);

                        // Devices without a project entry or ladder file name are skipped
                        // silently; with unsyncedOnly set, so are devices whose config has
                        // RemoteIO on.
                        if ((xmlDevice != null) && !string.IsNullOrEmpty(xmlDevice.LadderProgramFileName))
                        {
                            if (unsyncedOnly && xmlDevice.Config.RemoteIO == true) continue;

                            if (devicesByProgram.ContainsKey(xmlDevice.LadderProgramFileName))
                            {
                                devicesByProgram[xmlDevice.LadderProgramFileName].Add(device);
                                // totalDownloadCount counts each device queued for download and is
                                // the denominator of the progress.
                                totalDownloadCount++;
                            }
                            else
                            {
                                // The first device naming a file resolves it to a ladder program,
                                // and devices are then grouped under its ProgramName. A file that
                                // cannot be resolved is logged for that device.
                                var ladderProgram = project.GetLadderProgram(xmlDevice.LadderProgramFileName);

                                if (ladderProgram == null)
                                {
                                    logMessages.Add(new TelvoTix.DebugLocator(CompileMsg.ERROR,
                                        "Device[" + device.DeviceIP.ToString() +
                                        "] download failed. Could not obtain Ladder Program \""+xmlDevice.LadderProgramFileName+"\" from the project"));
                                    continue;
                                }

                                if (!devicesByProgram.ContainsKey(ladderProgram.ProgramName))
                                    devicesByProgram.Add(ladderProgram.ProgramName, new HashSet<NetworkDevice>());

                                devicesByProgram[ladderProgram.ProgramName].Add(device);
                                totalDownloadCount++;
                            }
                        }
                    }

                    foreach (var kvp in devicesByProgram)
                    {
                        // Each program is compiled once up front with whatever hardware parameters
                        // the compiler currently holds; the per-device check below recompiles only
                        // when they differ.
                        var ladderProgram = project.GetLadderProgram(kvp.Key);
                        
                        //Compile one program per hardware
                        Compiler.Instance.Compile(
                            ladderProgram.Project.LadderLibrary.Programs[0],
                            ladderProgram.Project);
                        
                    
                        foreach (NetworkDevice device in kvp.Value)
                        {
                            // With unsyncedOnly, a device whose stored ladder checksum already
                            // equals the program's checksum is skipped.
                            if (unsyncedOnly && (device.LadderChecksum == ladderProgram.Checksum))
                                continue;

                            
                            CompilerParameters cp = (Compiler.Instance.Parameters as CompilerParameters);
                            // When a device's ladder program model or hardware revision differs
                            // from the compiler's parameters, the compiler takes that device's
                            // HardwareInfo and recompiles. Following devices with the same values
                            // reuse that compile.
                            if (cp.HardwareParameters.LadderProgramModel != device.HardwareInfo.LadderProgramModel
                                || cp.HardwareParameters.HardwareRevision != device.HardwareInfo.HardwareRevision)
                            {
                                cp.HardwareParameters = device.HardwareInfo;
                                Compiler.Instance.Compile(
                                    ladderProgram.Project.LadderLibrary.Programs[0],
                                    ladderProgram.Project);
                            }

                            
                            // A failed compile is logged and counted as done, so progress still
                            // advances.
                            if (!ladderProgram.Project.LadderLibrary.Programs[0].compiled)
                            {
                                logMessages.Add(new TelvoTix.DebugLocator(CompileMsg.ERROR, "Device[" + device.DeviceIP.ToString() + "] download failed. Ladder Program \"" + ladderProgram.ProgramName + "\" compile failed"));
                                currentDownloadCount++;
                                continue;
                            }

                            var hwInfo = new Device.HWInfo();
                            // The flash runs only after a successful connect, and run mode is set
                            // only after a successful flash; disconnect always follows. Any
                            // nonzero code is logged with its value.
                            int errorCode = Device.s3gConnect(device.AdapterIP, device.DeviceIP, 100, ref hwInfo);
                            if(errorCode == 0)
                            {
                                errorCode = Device.s3gProgramFlash();
                            }
                            if (errorCode == 0)
                            {
                                SetDeviceRunMode(device, true);
                            }
                            Device.s3gDisconnect();
                            if(errorCode != 0)
                            {
                                logMessages.Add(new TelvoTix.DebugLocator(CompileMsg.ERROR, "Device[" + device.DeviceIP.ToString() + "] download failed. Error code: "+errorCode));
                            }

                            currentDownloadCount++;
                        }
                    }
                }
                fileTransferring = false;
            };

            System.Func<float> progressFunction = () =>
            {
                // Progress is finished devices over total plus the current transfer's share: with
                // 4 queued, 1 done and the transfer at 50 percent, 0.25 + 0.5/4 = 0.375.
                actionProgress = currentDownloadCount / totalDownloadCount;

                var percentage = ((float)Device.s3gGetFileTransmitProgress()) / 100.0f;
                if(percentage >= 0)
                    actionProgress += percentage / totalDownloadCount;

                return fileTransferring ? actionProgress : -1;
            };

            ProgressDialog.MonitorActionProgress(action, progressFunction, "Downloading Ladder Programs...");

            // Success is announced only when nothing was logged; otherwise the caller receives the
            // messages.
            if (logMessages.Count == 0)
            {
                TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.INFO_MISC, "Download Success");
            }

            actionProgress = 0.0f;

            if (remoteIPConnection)
                QueryRemote3GDeviceInfo(remote3GAdapter, remote3GIPAddr, 2000);
            else
                ScanNetworkDevices(2000);

            return logMessages;
        }


        /// <summary>
        /// Switch the devices to bootloader mode
        /// </summary>
        public static bool SetBootloaderMode(List<NetworkDevice> devices)
        {
            // Picks a random session ID for callers that have none; ProgramFirmware passes its
            // own, so the same ID also appears in FWUPG_START.
            UInt32 sessionID = (UInt32)new Random().Next(0, Int32.MaxValue);
            return SetBootloaderMode(devices, sessionID);
        }
        static bool SetBootloaderMode(List<NetworkDevice> devices, UInt32 sessionID)
        {
            // Sends FWUPG_SWITCH_TO_BL to each device without expecting replies and waits four
            // seconds while they restart. It then sends each device an FWUPG_IPFW_INFO request
            // carrying the session ID, again without replies. Returns true for an empty list and
            // whenever it reaches the end.
            if (devices == null || devices.Count == 0) return true;

            msgCmd cmdMessage = new msgCmd();
            cmdMessage.MsgSign = OBROVEL_MSG_SIGN;
            cmdMessage.MsgType = FWUPG_SWITCH_TO_BL + NO_RESPONSE_MSG;
            cmdMessage.ErrorCode = 0;
            Byte[] TxMsgBytes = Comms.StructureToByteArray(cmdMessage);

            using (Socket pSocket = Comms.CreateObroVelSocket(devices[0].AdapterIP, 0))
            {
                //Send a reset to all devices
                for (int i = 0; i < devices.Count; i++)
                {
                    IPEndPoint RemoteEP = new IPEndPoint(devices[i].DeviceIP, Comms.OBROVEL_LISTENING_PORT);
                    pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, RemoteEP);
                    // A 1 ms pause separates sends to consecutive devices.
                    Thread.Sleep(1);
                }
                
                ProgressDialog.MonitorWaitProgress(4000, "Rebooting Cards...");

                using (Socket headlessSocket = Comms.CreateObroVelSocket(devices[0].AdapterIP, 0))
                {
                    cmdMessage.MsgSign = OBROVEL_MSG_SIGN;
                    cmdMessage.MsgType = FWUPG_IPFW_INFO + NO_RESPONSE_MSG;
                    cmdMessage.ErrorCode = sessionID;
                    TxMsgBytes = Comms.StructureToByteArray(cmdMessage);

                    for (int i = 0; i < devices.Count; i++)
                    {
                        IPEndPoint RemoteEP = new IPEndPoint(devices[i].DeviceIP, Comms.OBROVEL_LISTENING_PORT);
                        pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, RemoteEP);
                        Thread.Sleep(1);
                    }

                    headlessSocket.Dispose();
                }

                pSocket.Dispose();
            }

            // Leaves actionProgress at 0; ProgramFirmware overwrites it with its next stage right
            // after this call.
            actionProgress = 0.0f;

            return true;
        }

        //Request a reboot to the device
        //----------------------------------------------------
        public static int RebootDevice(NetworkDevice device) { return RebootDevice(new List<NetworkDevice>() { device }); }
        /// <summary>
        /// With a single device, it waits 100 ms for an acknowledgement and returns 0. On a NACK or
        /// silence it notifies the user and returns the device's error code or ERROR_NO_RESPONSE.
        /// With several devices the request carries NO_RESPONSE_MSG, nothing is read, and the
        /// result is -1.
        /// </summary>
        public static int RebootDevice(List<NetworkDevice> devices)
        {
            if (devices == null || devices.Count == 0) return 0;

            int errorCode = 0;
            int errCode = -1;
            bool singleDevice = devices.Count == 1;

            msgCmd txCmdMessage = new msgCmd();
            txCmdMessage.MsgSign = OBROVEL_MSG_SIGN;
            txCmdMessage.MsgType = FWUPG_REBOOT | (singleDevice?0: Comms.NO_RESPONSE_MSG);
            txCmdMessage.ErrorCode = FW_REBOOT_KEY;
            
            Byte[] TxMsgBytes = Comms.StructureToByteArray(txCmdMessage);

            //Reboot Cards
            using (Socket pSocket = Comms.CreateObroVelSocket(devices[0].AdapterIP, 0))
            {
                foreach(var device in devices)
                {
                    IPEndPoint remoteEP = new IPEndPoint(device.DeviceIP, Comms.OBROVEL_LISTENING_PORT);
                    pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, remoteEP);
                    if (singleDevice)
                    {
                        errCode = Comms.GetResponse<msgCmd>(pSocket, ref txCmdMessage, Comms.FWUPG_REBOOT, 100, out errorCode);
                        if (errCode < 0)      //Received error NACK
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, 
                                new Exception("Error Rebooting, No response from Board"));
                            return errorCode;
                        }
                    }
                }
               
                pSocket.Dispose();
            }

            return errCode;
        }

        /// <summary>
        /// Given a list of devices and a new firmware configuration, will send whatever that change is to all on the network
        /// </summary>
        /// <param name="devices">List of devices to send the messageto</param>
        /// <param name="config"><see cref="FirmwareConfig"/> with the new configuration to send</param>
        public static void SetFirmwareConfig(List<NetworkDevice> devices, FirmwareConfig config)
        {
            // Sends the same config to each device through the first device's adapter and reads no
            // replies. Because data is shared by reference, the caller's config object also ends
            // up with the sign and the SET_FIRMWARE_CFG type.
            if (devices == null || devices.Count == 0) return;

            config.data.MsgSign = OBROVEL_MSG_SIGN;
            config.data.MsgType = SET_FIRMWARE_CFG;

            Byte[] TxMsgBytes = Comms.StructureToByteArray(config.data);
            using (Socket pSocket = Comms.CreateObroVelSocket(devices[0].AdapterIP, 0))
            {

                foreach(var device in devices)
                {
                    IPEndPoint remoteEP = new IPEndPoint(device.DeviceIP, Comms.OBROVEL_LISTENING_PORT);
                    pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, remoteEP);
                }
            
                pSocket.Dispose();
            }
        }
        
        /// <summary>
        /// Sends a 3G device a request for configuration message, and parses data into <see cref="FirmwareConfig"/>
        /// </summary>
        /// <param name="device">A <see cref="NetworkDevice"/> to request the configuration from</param>
        /// <param name="config">Receives the <see cref="FirmwareConfig"/> sent back by the device</param>
        public static int GetFirmwareConfig(NetworkDevice device, ref FirmwareConfig config)
        {
            // Asks one device for its firmware config and waits up to a second for a reply of type
            // GET_FIRMWARE_CFG with the reply flag. config is replaced with a wrapper around the
            // received message only on an acknowledgement; otherwise it is left as passed. Returns
            // 0, -1 or -2, as GetResponse does.
            msgCmd txCmdMessage = new msgCmd();
            txCmdMessage.MsgSign = OBROVEL_MSG_SIGN;
            txCmdMessage.MsgType = GET_FIRMWARE_CFG;
            txCmdMessage.ErrorCode = FW_REBOOT_KEY;

            msgGenericEx rxMessage = new msgGenericEx();

            Byte[] TxMsgBytes = Comms.StructureToByteArray(txCmdMessage);

            
            int errCode = 0; //The return code to be sent if succeeded
            int dummy = 0;   //Just a dummy variable to satisfy GetResponse arguments

            using (Socket pSocket = Comms.CreateObroVelSocket(device.AdapterIP, 0))
            {
                IPEndPoint remoteEP = new IPEndPoint(device.DeviceIP, Comms.OBROVEL_LISTENING_PORT);
                pSocket.SendTo(TxMsgBytes, TxMsgBytes.Length, SocketFlags.None, remoteEP);

                errCode = Comms.GetResponse<msgGenericEx>(pSocket, ref rxMessage, GET_FIRMWARE_CFG, 1000, out dummy);

                if (errCode == 0){
                    config = new FirmwareConfig();
                    config.data = rxMessage;
                }

                pSocket.Dispose();
            }

            return errCode;
        }

        //Extract Receive msgGeneric packet from OBROVEL card
        //	--------------------------------------------------
        public static bool Disect_RxGenericPacket(Byte[] RxBytes, UInt32 MsgCode, ref msgGeneric msgGP)
        {
            // msgGP is overwritten from RxBytes whatever the outcome. The result says whether it
            // carries the sign and the reply type for MsgCode.
            msgGP = Comms.ByteArrayToStruct<Comms.msgGeneric>(RxBytes);
            if (msgGP.MsgSign == Comms.OBROVEL_MSG_SIGN && msgGP.MsgType == (MsgCode | REPLY_MSG_TYPE))
                return true;
            return false;
        }

        // Used instead of SendTo, to handle errors
        //	-----------------------------------------
        static public int SendMessage<T>(Socket pSocket, T _struct, EndPoint endPoint)
        {
            // Marshals the value and sends it. Any exception becomes -1 plus a console line; a
            // send that does not throw returns 0.
            var buffer = StructureToByteArray(_struct);
            int errorCode = 0;
            try
            { 
                pSocket.SendTo(buffer, SocketFlags.None, endPoint);
            }
            catch
            {
                errorCode = -1;
                Console.WriteLine("Failed to send message to: " + endPoint.ToString() );
            }
            return errorCode;
    }

        // Receive a message from the 3G
        //	--------------------------------------------------
        static public int GetResponse<T>(Socket pSocket, ref T _struct, UInt32 MsgCode, int waitMS, out int errorCode)
        {
            // Polls without blocking. A reply typed REPLY_MSG_TYPE|MsgCode fills _struct and
            // returns 0, with errorCode set to the sender's address as IPAddress.Address packs it.
            // A reply that also has the error flag returns -1 with the device's error code. Other
            // datagrams are read and dropped.
            Byte[] RxBytes = new Byte[700];

            Comms.msgCmd msgGP = new msgCmd();
            EndPoint DevAddr = new IPEndPoint(0, 0);

            errorCode = 0;
            int sleepTimeMS = 0;
            while (true)
            {
                try
                {
                    if (pSocket.Available > 0)
                    {
                        pSocket.ReceiveFrom(RxBytes, SocketFlags.None, ref DevAddr);

                        msgGP = Comms.ByteArrayToStruct<Comms.msgCmd>(RxBytes);

                        if (msgGP.MsgType == (Comms.REPLY_MSG_TYPE | MsgCode))
                        {
                            _struct = Comms.ByteArrayToStruct<T>(RxBytes);
                            errorCode = (int)((IPEndPoint)DevAddr).Address.Address;                            
                            return 0;  // Device Acknowledged
                        }
                        else if (msgGP.MsgType == (REPLY_MSG_TYPE | ERROR_MSG_TYPE | MsgCode))
                        {
                            errorCode = (int)msgGP.ErrorCode;
                            return -1;  // Device NAcknowledged
                        }
                    }                    
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                // Pauses grow 0, 2, 4 … up to 20 ms and are subtracted from waitMS. A 100 ms wait
                // sleeps 0 through 18 ms (90 ms in all), then one 20 ms pause takes it below zero,
                // so it times out after 110 ms with ERROR_NO_RESPONSE and result -2.
                Thread.Sleep(sleepTimeMS);
                //Wait this long
                waitMS -= sleepTimeMS;
                if (waitMS <= 0) { errorCode = ERROR_NO_RESPONSE; return -2; }//Attempt failed

                if (sleepTimeMS < 20)
                    sleepTimeMS += 2;
            }
        }

        /// <summary>
        /// Collects every signed reply of type REPLY_MSG_TYPE|MsgCode until the timeout, using the
        /// same growing pauses as GetResponse. Its only exit is the timeout, so it always returns
        /// -2. errorCode is 0 once at least one reply arrived and ERROR_NO_RESPONSE otherwise, and
        /// messages holds the replies in arrival order.
        /// </summary>
        static public int GetAllResponses<T>(Socket pSocket, out List<T> messages, UInt32 MsgCode, int timeout, out int errorCode)
        {
            messages = new List<T>();
            Byte[] RxBytes = new Byte[MAX_MSG_SIZE];
            
            EndPoint DevAddr = new IPEndPoint(0, 0);

            errorCode = ERROR_NO_RESPONSE;
            int SleepTimeMS = 0;
            while (true)
            {
                try
                {
                    while (pSocket.Available > 0)
                    {
                        pSocket.ReceiveFrom(RxBytes, SocketFlags.None, ref DevAddr);
                        uint sign = BitConverter.ToUInt32(RxBytes, 0);
                        uint type = BitConverter.ToUInt32(RxBytes, 4);
                        if (sign == Comms.OBROVEL_MSG_SIGN && type == (Comms.REPLY_MSG_TYPE | MsgCode))
                        {
                            var msg = Comms.ByteArrayToStruct<T>(RxBytes);
                            messages.Add(msg);
                            errorCode = 0;
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(SleepTimeMS);
                //Wait this long
                timeout -= SleepTimeMS;
                if (timeout <= 0) { return -2; }//Attempt failed

                if (SleepTimeMS < 20)
                    SleepTimeMS += 2;
            }
        }

        private static bool IsPlainFileName(string fileName)
        {
            // Accepts only a non-empty name with no character from Path.GetInvalidFileNameChars, a
            // set that includes the path separators, and whose file-name part is the whole string;
            // sub\prog.ldr fails.
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            return fileName == Path.GetFileName(fileName);
        }

        static public IPEndPoint GetEndPoint(IPAddress address)
        {
            return new IPEndPoint(address, OBROVEL_LISTENING_PORT);
        }

        //	Generate checksum of firmware code before programming into
        //  the ObroVel cards.
        //	---------------------------------------------------
        static public unsafe int CalcFirmwareCSum(Byte[] ProgBfr)
        {
            // Adds the bitwise complement of each 16-bit word, in machine byte order, as an int
            // and complements the total. The result equals the word sum plus the word count minus
            // one, wrapping at 32 bits: words 0x0001 and 0x0002 give -2 + -3 = -5, and ~(-5) = 4.
            // An odd trailing byte is ignored.
            if (ProgBfr == null || ProgBfr.Length == 0) return 0;

            int checksum = 0;

            fixed (byte* ptrByteArray = ProgBfr)
            {
                UInt16* pBfr1 = (UInt16*)ptrByteArray;

                for (int j = 0; j < ProgBfr.Length / 2; j++)
                {
                    checksum += (int)~pBfr1[j];
                }
            }

            return ~checksum;

        }

        /// <summary>
        /// Swaps 0x00 and 0xFF and moves the bits of every other byte. Scrambling sends bits 0–2 to
        /// 1–3, bit 3 to 0, bit 4 to 7 and bits 5–7 to 4–6, and the false branch moves them back,
        /// so 0x01 becomes 0x02 and returns to 0x01. Moving bits never turns another value into
        /// 0x00 or 0xFF, so the two modes are exact inverses.
        /// </summary>
        static void ScrambleBuffer(Byte[] ProgBfr, bool Scram)
        {
            for (int j = 0; j < ProgBfr.Length; j++)
            {
                Byte TB = ProgBfr[j];

                if (TB == 0) TB = 0xFF;
                else
                    if (TB == 0xFF) TB = 0;
                else
                        if (Scram)
                {
                    TB = (Byte)(((TB << 1) & 0x0E) | ((TB >> 1) & 0x70) | ((TB >> 3) & 0x01) | ((TB << 3) & 0x80));
                }
                else
                {
                    TB = (Byte)(((TB >> 1) & 0x07) | ((TB << 1) & 0xE0) | ((TB << 3) & 0x08) | ((TB >> 3) & 0x10));
                }
                ProgBfr[j] = TB;
            }
        }

        static void PurgeSocketRx(Socket pSocket)
        {
            Byte[] RxBytes = new Byte[700];

            EndPoint DevAddr = new IPEndPoint(0, 0);

            while (true)
            {
                // Reads only while data is waiting, so it discards queued datagrams without ever
                // blocking.
                if (pSocket.Available <= 0) break;
                pSocket.ReceiveFrom(RxBytes, SocketFlags.None, ref DevAddr);
            }
        }

        /// <summary>
        /// Compares two values by their marshalled bytes, so they are equal when their wire forms
        /// match, array contents included.
        /// </summary>
        public static bool MemoryCompare(object arg1, object arg2)
        {
            var fwBytes1 = Comms.StructureToByteArray(arg1);
            var fwBytes2 = Comms.StructureToByteArray(arg2);
            return Enumerable.SequenceEqual(fwBytes1, fwBytes2);
        }

        /// <summary>
        /// Copies up to the marshalled size of T into unmanaged memory, zero-fills the rest when
        /// the array is shorter, and builds a new T from it. A 12-byte msgCmd read from a 500-byte
        /// buffer uses bytes 0–11, and one read from 8 bytes gets a zero ErrorCode.
        /// </summary>
        public static T ByteArrayToStruct<T>(byte[] bytearray)
        {
            int objsize = Marshal.SizeOf(typeof(T));
            IntPtr buff = Marshal.AllocHGlobal(objsize);

            Marshal.Copy(bytearray, 0, buff, Math.Min(bytearray.Length, objsize));
            //zero left over buffer
            for(int lp = bytearray.Length; lp < objsize; lp ++)
            {
                Marshal.WriteByte(buff, lp, 0);
            }

            T obj = (T)Marshal.PtrToStructure(buff, typeof(T));
            Marshal.FreeHGlobal(buff);

            return obj;
        }

        /// <summary>
        /// Marshals obj into newly allocated unmanaged memory and copies out exactly Marshal.SizeOf
        /// bytes, so the result has the fixed wire length, for example 12 bytes for msgCmd.
        /// </summary>
        public static byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, ptr, true);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        public static ushort[] ByteArrayToWordArray(byte[] byteArray)
        {
            // Rounds up to whole words: 3 bytes give 2 words. On a little-endian host an odd final
            // byte fills the low half of the last word, and its high half stays 0.
            var wordArray = new ushort[(int)Math.Ceiling((float)byteArray.Length / 2)];

            Buffer.BlockCopy(byteArray, 0, wordArray, 0, byteArray.Length);

            return wordArray;
        }

        public static byte[] WordArrayToByteArray(ushort[] wordArray)
        {
            // Copies two bytes per word in machine byte order.
            byte[] byteArray = new byte[wordArray.Length*2];

            Buffer.BlockCopy(wordArray, 0, byteArray, 0, byteArray.Length);

            return byteArray;
        }    

        /// <summary>
        /// Raw Deflate with no header. The DeflateStream is disposed before ToArray so its final
        /// block is written out. Any exception returns an empty array.
        /// </summary>
        public static byte[] Compress(byte[] data) 
        {
            try
            {
                MemoryStream output = new MemoryStream();
                using (DeflateStream dstream = new DeflateStream(output, CompressionMode.Compress))
                {
                    dstream.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
            catch
            {
                return new byte[0];
            }
        }

        /// <summary>        
        /// Decompresses the specified input by using the Deflate algorithm.        
        /// </summary>         
        /// <param name="data">The data compressed.</param>        
        /// <returns>The binary decompressed data.</returns>        
        public static byte[] Decompress(byte[] data)         
        { 
            // Expects raw Deflate data of the kind Compress produces; corrupt input or any other
            // exception returns an empty array.
            try
            {
                MemoryStream input = new MemoryStream(data);
                MemoryStream output = new MemoryStream(); 
                using (DeflateStream dstream = new DeflateStream(input, CompressionMode.Decompress)) 
                { 
                    dstream.CopyTo(output);
                }                
                return output.ToArray(); 
            }
                catch
            {
                return new byte[0];
            }

        }

        //Socket Support Methods
        //--------------------------------------------------------

        // Create a socket, Bind to Source IP and Port
        //	-------------------------------------
        public static Socket CreateObroVelSocket(IPAddress ipAddress, int port)
        {
            // Creates a UDP socket in the address's family and binds it to ipAddress and port,
            // where 0 lets the system choose. When the bind fails, the socket is disposed, the
            // error printed and null returned, which callers must check.
            IPEndPoint ipep = new IPEndPoint(ipAddress, port);

            Socket pSocket = new Socket(ipep.Address.AddressFamily, SocketType.Dgram,
                           ProtocolType.Udp);
            try
            {
                pSocket.Bind(ipep);
            }
            catch (Exception e)
            {
                Console.WriteLine("Winsock error: " + e.ToString());

                pSocket.Dispose();
                return null;
            }

            return pSocket;
        }

        // Calculate checksum of Flash bytes
        //	---------------------------------
        public static unsafe int CalcFlashCSum(Byte[] ProgBfr)
        {
            // Words with bit 7 set add their complement, -word-1, and other words add themselves;
            // the total keeps its low 20 bits. Words 0x0080 and 0x0001 give -129 + 1 = -128,
            // masked to 0xFFF80.
            if (ProgBfr == null || ProgBfr.Length == 0) return 0;

            int checksum = 0;
            UInt16 TS;

            fixed (byte* ptrByteArray = ProgBfr)
            {
                UInt16* pBfr1 = (UInt16*)ptrByteArray;

                for (int j = 0; j < ProgBfr.Length / 2; j++)
                {
                    TS = pBfr1[j];
                    if ((TS & 0x0080) != 0) checksum += ~TS;
                    else
                        checksum += TS;
                }
            }

            return (checksum & 0x000FFFFF);
        }

        // Generate a string from mac address and feature ID
        //	-------------------------------------------------
        public static string CreateFeatureKey(string macAddr, UInt16 featureID)
        {
            return "";
        }

    }
}
