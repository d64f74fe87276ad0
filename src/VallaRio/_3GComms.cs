/*
 * Finds ObroVel devices over UDP, then programs their firmware, switches them to the bootloader,
 * reboots, factory-resets and configures them, and moves projects to and from them. Discovery
 * broadcasts an info request from a socket on each local IPv4 adapter and keys each replying
 * device in networkDevices by the last octet of its address. Packed structs are marshaled to
 * bytes; a reply carries its request code plus a reply bit, and GetResponse polls for it. Long
 * operations run under ObroVel.ProgressDialog with actionProgress as both progress and busy flag:
 * the action sets it to -1 at its end and the caller resets it to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

using TelvoTix;
using static ObroVel.ArrayExtensions;

namespace VallaRio
{
    ///<summary>
    /// Communication and device firmware programming interface for ObroVel devices
    /// </summary>
    public class _3GComms
    {
        #region Public Delegates and fields

        ///<summary>
        /// True if remote 3G device IP is being used
        /// </summary>
        public static bool remoteIPConnection { get; set; }

        ///<summary>
        /// IP address of the remote 3G device
        /// </summary>
        public static IPAddress remote3GIPAddr { get; set; }

        ///<summary>
        /// Network Adapter IP that is connected to the remote 3G device
        /// </summary>
        public static IPAddress remote3GAdapter { get; set; }

        ///<summary>
        /// List of currently connected ObroVel devices
        /// </summary>
        public static Dictionary<byte, NetworkDevice> networkDevices = new Dictionary<byte, NetworkDevice>();

        ///<summary>
        /// Progress of the currently running device action
        /// </summary>
        private static float actionProgress = 0f;

        ///<summary>
        /// Known device profiles keyed by hardware revision
        /// </summary>
        public static Dictionary<uint, DeviceProfile> deviceProfiles = new Dictionary<uint, DeviceProfile>()
        {
            { 22323u, new DeviceProfile(new uint[] { 22322u, 22323u, 22324u }, 1462960178u, "PIC32++5733", "DCO_HP+5733") },
            { 34610u, new DeviceProfile(34610u, 2268244941u, "PIC32++8732", "DCO_HP+8732") }
        };

        ///<summary>
        /// Delegate that is called at the end of ScanDevices if successfully completed
        /// </summary>
        public static Action OnScanDevicesEnd;
        #endregion
        
        #region Public Methods and Properties

        ///<summary>
        /// Gets a list of all network adapter IPs and their corresponding subnetmasks
        /// </summary>
        public static Dictionary<IPAddress,IPAddress> GetNetworkAdapters()
        {
            // Only IPv4 addresses from the host's DNS entry are kept, and each is paired with its
            // mask from GetSubnetMask. That call throws when no interface carries the address, so
            // one unmatched address aborts the whole list, and Dictionary.Add throws if the same
            // address appears twice.
            IPHostEntry host =  Dns.GetHostEntry(Dns.GetHostName());
            Dictionary<IPAddress, IPAddress> ipAddrs = new Dictionary<IPAddress, IPAddress>();
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddrs.Add(ip, GetSubnetMask(ip));
                }
            }
            return ipAddrs;
        }

        ///<summary>
        /// Get the subnetmask that corresponds with a particular IP address
        /// </summary>
        private static IPAddress GetSubnetMask(IPAddress adapterIP)
        {
            // Walks the unicast addresses of every interface and returns the mask of the first
            // IPv4 entry equal to adapterIP.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork && adapterIP.Equals(unicastIPAddressInformation.Address))
                    {
                        return unicastIPAddressInformation.IPv4Mask;
                    }
                }
            }
            // Reached only when no interface owns the address; the exception propagates through
            // GetNetworkAdapters into ScanNetworkDevices.
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", adapterIP));
        }

        ///<summary>
        /// Gets the broadcast IP for a given network adapter IP
        /// </summary>
        private static IPAddress GetBroadcastIP(IPAddress adapterIP)
        {
            return new IPAddress(0xFFFFFFFF);
        }

        ///<summary>
        /// Creates a UDP socket bound to the given local adapter IP and port
        /// </summary>
        public static Socket CreateObroVelSocket(IPAddress ipAddress, int port)
        {
            // Port 0 lets the OS pick a free local port. Replies are read back on this same
            // socket, so callers keep it open until their replies are in. Binding to a specific
            // adapter address ties the socket's traffic to that adapter.
            IPEndPoint localEp = new IPEndPoint(ipAddress, port);
            Socket socket = new Socket(localEp.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(localEp);
            return socket;
        }
        #region IDispose

        ///<summary>
        /// Default CTOR
        /// </summary>
        public _3GComms()
        {
        }

        ///<summary>
        /// Default DTOR
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
        #endregion

        #region ScanDevices Operations

        ///<summary>
        /// Forces all devices on a given network to re-negotiate their IP address if their IP is already in use.
        /// </summary>
        public static void NormalizeNetworkDevices(IPAddress adapterIP)
        {
            // Sends one broadcast FWUPG_NEW_IP_ADDR from the adapter, waits 5 s under the progress
            // dialog and then rescans. No reply is read and no retry is made.
            using (Socket s3GSocket = CreateObroVelSocket(adapterIP, 0))
            {
                s3GSocket.EnableBroadcast = true;
                IPEndPoint s3GEp = new IPEndPoint(GetBroadcastIP(adapterIP), OBROVEL_LISTENING_PORT);

                //Send a FWUPG_NEW_IP_ADDR
                uint adapterIPInt = BitConverter.ToUInt32(IPAddress.Parse(adapterIP.ToString()).GetAddressBytes(), 0);
                byte[] s3GTxBuffer = StructureToByteArray(new msgGeneric()
                {
                    MsgSign = OBROVEL_MSG_SIGN,
                    MsgType = FWUPG_NEW_IP_ADDR,
                    dwArg1 = 0xFFAACC55,
                    dwArg2 = adapterIPInt
                });

                s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);
                // Blocks for 5000 ms so devices have that long before the rescan reads their
                // replies.
                ObroVel.ProgressDialog.MonitorWaitProgress(5000, "Configuring Network...");

                s3GSocket.Dispose();
            }
            // ScanNetworkDevices clears networkDevices and returns at once if actionProgress is
            // nonzero; nothing above changes it.
            ScanNetworkDevices(2000);
        }

        ///<summary>
        /// Sends out a request to all available ObroVel devices on all available network adapters to announce themselves.<br></br>
        /// All response messages from ObroVel devices will be processed and saved into networkDevices.
        /// </summary>
        public static void ScanNetworkDevices(int timePeriod = 2000)
        {
            // A nonzero actionProgress means another guarded operation is running, so the scan is
            // skipped and networkDevices keeps its old contents.
            if (actionProgress != 0) { return; }

            // All sockets share this buffer, and each datagram overwrites it.
            // Disect_RxGenericPacket reads only its first 32 bytes.
            byte[] RxBytes = new byte[500];
            EndPoint DevAddr = new IPEndPoint(0, 0);
            actionProgress = 0;
            //Dictionary<adapter IP, subnetmask>
            Dictionary<IPAddress, IPAddress> adapterList = GetNetworkAdapters();
            //multiply by adapterlist count because networkdevice aggregation may take this long due to multiple adapters;
            timePeriod *= adapterList.Count;

            // The table is emptied before the dialog starts, so any code reading networkDevices
            // during the scan sees a partial set. The timePeriod scaling above means two adapters
            // with the default 2000 ms give a 4000 ms listening window.
            networkDevices.Clear();
            // Runs in two phases. First, one request goes out per adapter, all at once. Then every
            // socket is polled every 20 ms until the window has passed. After that the sockets are
            // closed, OnScanDevicesEnd runs and actionProgress is set to -1.
            Action deviceAction = () =>
            {
                List<Tuple<Socket, IPAddress, IPAddress>> s3GSockets = new List<Tuple<Socket, IPAddress, IPAddress>>();
                foreach (KeyValuePair<IPAddress, IPAddress> kp in adapterList)
                {

                    // One socket per adapter is kept open in s3GSockets, because replies arrive on
                    // the socket that sent the request.
                    Socket s3GSocket = CreateObroVelSocket(kp.Key, 0);
                    s3GSocket.EnableBroadcast = true;
                    IPEndPoint s3GEp = new IPEndPoint(GetBroadcastIP(kp.Key), OBROVEL_LISTENING_PORT);

                    //Send a general info request message query for ObroVel devices
                    byte[] s3GTxBuffer = StructureToByteArray(new msgCmd()
                    {
                        MsgSign = OBROVEL_MSG_SIGN,
                        MsgType = FWUPG_IPFW_INFO | DELAYED_RESPONSE_MSG,
                        ErrorCode = 0
                    });
                    // The request has DELAYED_RESPONSE_MSG set. A device's answer is accepted only
                    // with type FWUPG_IPFW_INFO | REPLY_MSG_TYPE, which is 0x40009091.
                    s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);

                    s3GSockets.Add(Tuple.Create(s3GSocket, kp.Key, kp.Value));
                }
                // With a 4000 ms window the do-while makes 200 passes of 20 ms. Replies still
                // queued after the last pass are dropped when the sockets are disposed.
                int waitTime = timePeriod;
                do
                {
                    foreach (Tuple<Socket, IPAddress, IPAddress> s3GSocketBundle in s3GSockets)
                    {
                        // Drains every datagram already queued before moving to the next adapter's
                        // socket.
                        while (s3GSocketBundle.Item1.Available > 0)
                        {
                            // handle possible exception for WSAECONNRESET
                            try { s3GSocketBundle.Item1.ReceiveFrom(RxBytes, SocketFlags.None, ref DevAddr); }
                            catch (SocketException ex) { Console.WriteLine(ex.Message); continue; }
                            IPEndPoint s3GEndPoint = (IPEndPoint)DevAddr;
                            //byte or ID of the device
                            byte deviceID = s3GEndPoint.Address.GetAddressBytes()[3];
                            msgGeneric deviceInfoMessage = new msgGeneric();
                            // Datagrams without the ObroVel signature, or with a different message
                            // type, are skipped.
                            if (Disect_RxGenericPacket(RxBytes, FWUPG_IPFW_INFO, ref deviceInfoMessage))
                            {
                                s3GSocketBundle.Item3.Address = (IPAddress.Parse("255.255.255.0")).Address;
                                if ((s3GEndPoint.Address.Address & s3GSocketBundle.Item3.Address) == (s3GSocketBundle.Item2.Address & s3GSocketBundle.Item3.Address))
                                {
                                    // The socket's local address is the adapter IP, and it is
                                    // stored on the device so later unicast commands can bind to
                                    // the right adapter.
                                    NetworkDevice newDevice = new NetworkDevice(((IPEndPoint)s3GSocketBundle.Item1.LocalEndPoint).Address, deviceID, deviceInfoMessage);
                                    // The first reply for an ID wins; repeated replies from the
                                    // same device during the window are ignored.
                                    if (!networkDevices.ContainsKey(deviceID))
                                        networkDevices.Add(deviceID, newDevice);
                                }
                            }
                        }
                    }
                    // Each pass adds 20/timePeriod to the progress. With 4000 ms that is 0.005 per
                    // pass, and the 200 passes bring it to 1.0.
                    Thread.Sleep(20);
                    waitTime -= 20;
                    actionProgress += 20.0f / timePeriod;
                }
                while (waitTime > 0);
                foreach (Tuple<Socket, IPAddress, IPAddress> s3GSocketBundle in s3GSockets)
                {
                    s3GSocketBundle.Item1.Dispose();
                }
                // The callback runs inside the action, before actionProgress becomes -1.
                if (OnScanDevicesEnd != null)
                {
                    OnScanDevicesEnd();
                }
                // The progress getter returns this -1 once the scan has finished.
                actionProgress = -1;
            };
            Func<float> getprogress = () => { return actionProgress; };
            // The code after this call reads results the action produced, so it relies on the call
            // returning only after the action has ended.
            ObroVel.ProgressDialog.MonitorActionProgress(deviceAction, getprogress, "Scanning Available Networks ...");
            // Clearing the flag reopens the guard for the next guarded operation.
            actionProgress = 0;
        }

        ///<summary>
        /// Sends out a request to a single ObroVel device on a specific network adapter to announce itself.<br></br>
        /// All response messages from ObroVel devices will be processed and saved into networkDevices.
        /// </summary>
        public static bool QueryRemote3GDeviceInfo(IPAddress netIP, IPAddress deviceIP, int timePeriod = 2000)
        {
            // Unlike the scan, this query has no busy guard and no progress dialog: it blocks the
            // calling thread for up to timePeriod and sends a single request to one known device
            // address.
            byte[] rxBytes = new byte[500];
            EndPoint devAddr = new IPEndPoint(0, 0);

            //Send a general info request message query for ObroVel devices
            msgCmd txMsgCmd = new msgCmd();
            txMsgCmd.MsgSign = OBROVEL_MSG_SIGN;
            txMsgCmd.MsgType = FWUPG_IPFW_INFO | DELAYED_RESPONSE_MSG;
            txMsgCmd.ErrorCode = 0;
            // The socket is bound to the adapter given by netIP, and the reply is read on that
            // socket.
            Socket s3GSocket = CreateObroVelSocket(netIP, 0);
            byte[] s3GTxBuffer = StructureToByteArray(txMsgCmd);
            IPEndPoint s3GEp = new IPEndPoint(deviceIP, OBROVEL_LISTENING_PORT);
            s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);

            int waitTime = timePeriod;
            // The table is cleared after the request is sent. A reply that arrives in between
            // waits in the socket queue and is not lost.
            networkDevices.Clear();
            do
            {
                while (s3GSocket.Available > 0)
                {
                    try { s3GSocket.ReceiveFrom(rxBytes, SocketFlags.None, ref devAddr); }
                    catch (SocketException ex) { Console.WriteLine(ex.Message); continue; }
                    IPEndPoint s3GEndPoint = (IPEndPoint)devAddr;
                    //ID of the device
                    byte deviceID = s3GEndPoint.Address.GetAddressBytes()[3];
                    msgGeneric deviceInfoMessage = new msgGeneric();
                    if (Disect_RxGenericPacket(rxBytes, FWUPG_IPFW_INFO, ref deviceInfoMessage))
                    {
                        if (!networkDevices.ContainsKey(deviceID))
                        {
                            // The device is recorded with the queried deviceIP rather than the
                            // socket's local address, and AdapterIP is set separately to netIP.
                            NetworkDevice newDevice = new NetworkDevice(deviceIP, deviceID, deviceInfoMessage);
                            newDevice.AdapterIP = netIP;
                            networkDevices.Add(deviceID, newDevice);
                        }
                    }
                }

                //mSec
                Thread.Sleep(20);
                // The loop ends as soon as one device is recorded, or when the time runs out. The
                // default 2000 ms allows up to 100 passes of 20 ms.
                waitTime -= 20;
            }
            while (waitTime > 0 && networkDevices.Count != 1);
            s3GSocket.Dispose();
            if (OnScanDevicesEnd != null)
            {
                OnScanDevicesEnd();
            }
            if(networkDevices.Count == 0) {
                MessageBox.Show(string.Format("No remote devices found with ip: {0} on network: {1}", deviceIP.ToString(), netIP.ToString()));
            }

            // The result is true in every case; only networkDevices.Count shows whether the device
            // answered.
            return true;
        }
        #endregion

        #region ProgramFirmware Operations

        ///<summary>
        /// Program ObroVel devices with new firmware
        /// </summary>
        /// <param name="fullPath">path to the hex file</param>
        /// <param name="devices">devices that you want to program</param>
        /// <param name="failedDevices">list of devices that failed for user/UI use</param>
        public static uint ProgramFirmware(string fullPath, List<NetworkDevice> devices, List<NetworkDevice> failedDevices = null)
        {
            // Returns 0, the same value as ERROR_NONE, both when another operation is running and
            // when the list is empty, so 0 alone does not prove anything was programmed.
            if (actionProgress != 0) { return 0; }
            if (devices == null || devices.Count == 0) { return 0; }
            // A local list stands in when the caller passes none, so the later AddRange and
            // Contains calls always have a list to work on.
            if (failedDevices == null) { failedDevices = new List<NetworkDevice>(); }
            byte[] programBuffer = null;
            int checksum = 0;
            string firmwareVersion = "";
            uint errorCode = 0;
            actionProgress = 0;
            // need to do this here because this function may have multiple entrances
            IPAddress adapterIP = devices[0].AdapterIP;
            IPAddress broadcastIP = GetBroadcastIP(adapterIP);
            // With more than one device the START and data packets are broadcast without
            // per-packet acknowledgements, and success is collected per device only at the end.
            bool broadcastProgram = devices.Count > 1;
            Action programAction = () =>
            {
                #region verify firmware file

                DeviceProfile customDeviceProfile = null;
                // Every device is marked as failed up front, so any early return leaves the
                // caller's failedDevices listing all of them. The list is cleared only after all
                // data has been sent.
                if (failedDevices != null)
                {
                    failedDevices.Clear();
                    failedDevices.AddRange(devices);
                }
                try
                {
                    // Progress milestones: 0.05 while the file loads, 0.1 once it is verified, 0.2
                    // after START, then 0.2 to 0.9 during the data transfer, with the reboot wait
                    // added at the end.
                    actionProgress = 0.05f;
                    // read file into a buffer
                    programBuffer = File.ReadAllBytes(fullPath);

                    // file length of the hex file cannot be lower than 160bytes
                    if (programBuffer == null || programBuffer.Length < 160)
                    {
                        // Covers a missing read result and any file too short to hold the 160-byte
                        // header.
                        errorCode = ERROR_LOAD_FILE;
                        return;
                    }

                    // the file must hold whole 16-bit words
                    if ((programBuffer.Length & 1) == 1)
                    {
                        errorCode = ERROR_ODD_ADDRESS;
                        return;
                    }

                    // remove the first 160 header bytes from the byte buffer
                    List<byte> buffer = programBuffer.ToList();
                    // The first 160 bytes are dropped; the rest is the firmware image that is
                    // checked, summed and sent.
                    buffer.RemoveRange(0, 160);
                    // The stored image is scrambled. It is descrambled in place here so the
                    // revision sign can be searched and the checksum taken over plain bytes, and
                    // it is scrambled again before transmission.
                    programBuffer = buffer.ToArray();

                    // descramble it back
                    ScrambleBuffer(programBuffer, false);
                    
                    // with these given bytes, verify with each device to see if this is a valid firmware and get the firmware revision
                    foreach (DeviceProfile devProf in deviceProfiles.Values)
                    {
                        // The profile's FirmwareRevisionSign is turned into ASCII bytes and
                        // searched for in the descrambled image.
                        char[] signArr = devProf.FirmwareRevisionSign.ToArray();
                        byte[] signBfr = Encoding.ASCII.GetBytes(signArr);
                        int sOffset = programBuffer.StartingIndex(signBfr);
                        // The first profile whose sign is found at an offset greater than 0 is
                        // chosen; the rest are not checked.
                        if (sOffset > 0) //found it
                        {
                            customDeviceProfile = devProf;
                            // Reads the 5 bytes that follow the sign. Trim does not strip NUL
                            // characters, so the IndexOf step below cuts them: the bytes "1.2"
                            // followed by two NULs yield "1.2".
                            firmwareVersion = Encoding.ASCII.GetString(programBuffer, sOffset + devProf.FirmwareRevisionSign.Length, 5).Trim();
                            //get rid of unicode trailing white space
                            sOffset = firmwareVersion.IndexOf('\0');
                            if (sOffset > 0)
                            {
                                firmwareVersion = firmwareVersion.Substring(0, sOffset);
                            }
                            break;
                        }
                    }

                    //new firmware is not recognized
                    if (customDeviceProfile == null)
                    {
                        // The image matches no known profile, so no device is touched.
                        errorCode = ERROR_FILE_UNKNOWN_PLATFORM;
                        return;
                    }

                    // make sure these devices can be programmed by this file, otherwise, don't program them.
                    for (int i = 0; i < devices.Count; i++)
                    {
                        // Incompatible devices are removed from the caller's own list, so the
                        // caller sees the reduced list afterwards. If all are removed, nothing is
                        // programmed.
                        if (!customDeviceProfile.CompatibleHardware.Contains(devices[i].HardwareRevision))
                        {
                            devices.RemoveAt(i);
                            i--;
                        }
                    }
                    if (devices.Count == 0)
                    {
                        // Every device was removed as incompatible, so nothing is programmed and
                        // ERROR_SIGN_MISMATCH is returned.
                        errorCode = ERROR_SIGN_MISMATCH;
                        return;
                    }

                    //calculate checksum to be sent with the hex file
                    checksum = CalcFirmwareCSum(programBuffer);

                    //scramble the buffer again for transmission
                    ScrambleBuffer(programBuffer, true);
                }
                catch (Exception e)
                {
                    // Any exception from reading, descrambling or checksumming is reported as
                    // ERROR_LOAD_FILE.
                    Console.WriteLine(e.Message);
                    //failed to read file
                    errorCode = ERROR_LOAD_FILE;
                    return;
                }

                #endregion

                actionProgress = 0.1f;
                #region setup firmware for upgrade

                //send request to first device to enter bootloader mode
                // note: UDP protocol does not support reliable sending and receiving of 100% of the data, so we will have to do multiple messages and retransmission on several.
                Socket s3GSocket = null;
                IPEndPoint s3GEp = null;
                // The session ID is a random number from 1 to int.MaxValue - 1. The same ID goes
                // into the bootloader switch and into START's dwArg4.
                uint progSessID = (uint)new Random().Next(1, int.MaxValue);
                msgCmd errorMsg = new msgCmd();


                #region setup progname
                // Counts 16-bit words; the header check guarantees an even byte count, so 10240
                // image bytes give 5120 words. START carries the matched profile's ProgramKey,
                // this word count, the checksum and the session ID.
                uint programWordCount = (uint)programBuffer.Length / sizeof(ushort);
                //Send firmware programming request for all devices on the network
                byte[] s3GTxBuffer = StructureToByteArray(new msgGeneric()
                {
                    MsgSign = OBROVEL_MSG_SIGN,
                    MsgType = FWUPG_START | (broadcastProgram ? NO_RESPONSE_MSG : 0),
                    dwArg1 = customDeviceProfile.ProgramKey,
                    dwArg2 = programWordCount,
                    dwArg3 = (uint)checksum,
                    dwArg4 = progSessID
                });

                #endregion
                int retryCount = 5;
                int errorResponse = -1;
                //Set all connected devices into bootloader mode based on the firmware key
                if (!SetBootloaderMode(devices, progSessID))
                {
                    // The devices are switched to the bootloader before any START is sent; a
                    // failure aborts before the programming socket is opened.
                    errorCode = ERROR_FLASH_PROGRAM_FAILED_2;
                    return;
                }
                // This socket carries START, all data packets and DATA_END, and is disposed on
                // every exit path after this point.
                s3GSocket = CreateObroVelSocket(adapterIP, 0);

                // In broadcast mode START is sent once, with NO_RESPONSE_MSG set and without any
                // retry; errorResponse is set to 0 so the data phase goes ahead.
                if (broadcastProgram)
                {
                    s3GEp = new IPEndPoint(broadcastIP, OBROVEL_LISTENING_PORT);
                    s3GSocket.EnableBroadcast = true;
                    s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);
                    //indicate no response to be handled;
                    errorResponse = 0;
                }
                else
                {
                    // In unicast mode START goes to the single device's address, and its reply is
                    // awaited.
                    s3GEp = new IPEndPoint(devices[0].DeviceIP, OBROVEL_LISTENING_PORT);
                    retryCount = 10;
                    // The loop sends up to 10 times with a 100 ms wait each. Only a normal reply
                    // stops it early; an error reply is retried just like a timeout.
                    while (retryCount-- > 0)
                    {
                        s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);
                        errorResponse = GetResponse<msgCmd>(s3GSocket, ref errorMsg, FWUPG_START, 100, out errorCode);
                        if (errorResponse == 0) { break; }
                    }
                    // Whatever error code GetResponse gave is replaced by
                    // ERROR_FLASH_PROGRAM_FAILED_3.
                    if (errorResponse < 0)
                    {
                        errorCode = ERROR_FLASH_PROGRAM_FAILED_3;
                        s3GSocket.Dispose();
                        return;
                    }
                }

                actionProgress = 0.2f;
                #endregion
                #region send firmware
                //send actual firmware data
                uint numWordsLeft = (uint)programBuffer.Length / sizeof(ushort);
                uint bfrOffset = 0;
                uint msgCntr = 1;
                msgFWUPG msgFW = new msgFWUPG();
                // bfrOffset is reset whenever it reaches MAX_PROG_WORDS, so only the first 256
                // entries of this array are ever filled.
                msgFW.upgBfr = new ushort[MAX_PROG_WORDS * 2];
                // Prefills with 0xffff so that a short final packet carries 0xffff after its real
                // words.
                for (int i = 0; i < MAX_PROG_WORDS; i++) { msgFW.upgBfr[i] = 0xffff; }

                // Words are sent in packets of up to 256. For example, 1000 words go as four
                // packets of 256, 256, 256 and 232 words, with MsgCntr values 1 to 4.
                for (int ii = 0; ii < numWordsLeft; ii++)
                {
                    // Builds each word little-endian from two bytes: the bytes 0x34 and 0x12 give
                    // 0x1234.
                    msgFW.upgBfr[bfrOffset++] = (ushort)(programBuffer[ii * sizeof(ushort)] | (programBuffer[ii * sizeof(ushort) + 1] << 8));
                    // A packet is sent when the buffer is full or when the last word of the image
                    // has been added.
                    if (bfrOffset == MAX_PROG_WORDS || ii == numWordsLeft - 1)
                    {
                        msgFW.MsgSign = OBROVEL_MSG_SIGN;
                        msgFW.MsgType = FWUPG_DATA_CONT | (broadcastProgram ? NO_RESPONSE_MSG : 0);
                        // BfrWordSize gives the receiver the count of real words; the 0xffff
                        // padding after them is not counted.
                        msgFW.BfrWordSize = bfrOffset;
                        msgFW.MsgCntr = msgCntr++;
                        bfrOffset = 0;
                        s3GTxBuffer = StructureToByteArray(msgFW);
                        s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);
                        // Broadcast packets get no acknowledgement, only a 70 ms gap. 5120 words
                        // make 20 packets, so at least 1.4 s is spent here.
                        if (broadcastProgram)
                        { 
                            //give it a delay
                            System.Threading.Thread.Sleep(70);
                        }
                        else
                        {
                            // In unicast mode each packet waits up to 3000 ms for its reply. On
                            // failure the action returns with the device's error code or
                            // ERROR_NO_REPONSE, and failedDevices still lists every device.
                            errorResponse = GetResponse<msgCmd>(s3GSocket, ref errorMsg, FWUPG_DATA_CONT, 3000, out errorCode);
                            if (errorResponse < 0)
                            {
                                 s3GSocket.Dispose();
                                 return;
                            }
                        }
                        // Maps the transfer to the 0.2 to 0.9 range: after word 511 of 1000 the
                        // progress is 0.2 + 0.511 × 0.7, about 0.558.
                        actionProgress = (ii / (float)numWordsLeft) * 0.7f + 0.2f;
                        // Restores the padding before the next packet is filled.
                        for (int i = 0; i < MAX_PROG_WORDS; i++) { msgFW.upgBfr[i] = 0xffff; }
                    }
                }
                if (broadcastProgram)
                {
                    //give it a delay
                    System.Threading.Thread.Sleep(70);
                    // Drains replies that piled up during the broadcast, so the DATA_END
                    // collection below starts with an empty queue.
                    PurgeSocketRx(s3GSocket);
                }
                #endregion
                #region verify and setup finish firmware upgrade
                // Reaching this point means all data was sent, so only devices that miss DATA_END
                // are listed as failed from here on.
                failedDevices.Clear();
                float versionNum;
                // If parsing fails, versionNum stays 0 and the version sent below is 0.
                float.TryParse(firmwareVersion, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out versionNum);
                msgCmd firmwareInfo = new msgCmd();
                firmwareInfo.MsgSign = OBROVEL_MSG_SIGN;
                firmwareInfo.MsgType = (FWUPG_DATA_END) | (broadcastProgram ? DELAYED_RESPONSE_MSG : 0);
                // Packs the version as the whole part shifted left by 8 plus the two-digit
                // fraction: "1.25" gives 256 | 25 = 281 (0x119).
                firmwareInfo.ErrorCode = (uint)(((int)versionNum << 8) | ((int)Math.Round(versionNum * 100) % 100));
                s3GTxBuffer = StructureToByteArray(firmwareInfo);
                s3GSocket.SendTo(s3GTxBuffer, s3GTxBuffer.Length, SocketFlags.None, s3GEp);
                List<NetworkDevice> postDevEntries = new List<NetworkDevice>();
                postDevEntries.AddRange(devices);
                // Broadcast replies are gathered one by one and struck off postDevEntries,
                // matching each device ID against the last octet of the replying address.
                if (broadcastProgram)
                {
                    uint devID = 0;
                    retryCount = 100;
                    // Each poll waits 10 ms, which takes about 12 ms with GetResponse's backoff.
                    // Every normal reply restarts the count, so collection ends after 99 empty
                    // polls in a row, roughly 1.2 s of silence.
                    while (--retryCount > 0)
                    {
                        // An error reply returns -1 and is neither counted as a confirmation nor
                        // resets the counter.
                        errorResponse = GetResponse<msgCmd>(s3GSocket, ref errorMsg, FWUPG_DATA_END, 10, out devID);
                        if (errorResponse >= 0)
                        {
                            //found a responding device; reset counter
                            retryCount = 100;
                            for (int i = 0; i < postDevEntries.Count; i++)
                            {
                                if (postDevEntries[i].ID == devID)
                                {
                                    // Only the first entry with a matching ID is removed.
                                    postDevEntries.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                    if (postDevEntries.Count > 0)
                    {
                        if (failedDevices != null)
                        {
                            // Devices that never confirmed DATA_END become the caller's failed
                            // list.
                            failedDevices.AddRange(postDevEntries);
                        }
                        postDevEntries.Clear();
                        // postDevEntries is rebuilt as the confirmed devices only, so the reboot
                        // below skips the failed ones.
                        foreach (NetworkDevice dev in devices)
                        {
                            if (!failedDevices.Contains(dev))
                            { 
                                postDevEntries.Add(dev);
                            }
                        }
                        errorCode = ERROR_PARTIAL_PROGRAM;
                    }
                    else
                    {
                        // Every device confirmed, so all of them are rebooted.
                        postDevEntries = devices;
                    }
                }
                else
                {
                    // A single device gets up to 2000 ms to confirm DATA_END; without that, it is
                    // not rebooted.
                    errorResponse = GetResponse<msgCmd>(s3GSocket, ref errorMsg, FWUPG_DATA_END, 2000, out errorCode);
                    if (errorResponse < 0)
                    {
                        s3GSocket.Dispose();
                        return;
                    }
                    errorCode = ERROR_NONE;
                }

                #endregion

                #region return firmware to run mode
                // reboot all devices
                RebootDevice(postDevEntries);
                #endregion

                // RebootDevice has just run on postDevEntries. With one entry it waits for a
                // reply, and with several it only sends.
                s3GSocket.Dispose();

                // quick loop to jack up the progress to simulate the device reboot
                retryCount = 50;
                // The loop runs 49 times at 100 ms each, about 4.9 s, and adds 0.098 to the
                // progress while the devices restart.
                while (--retryCount > 0)
                {
                    actionProgress += 0.002f;
                    System.Threading.Thread.Sleep(100);
                }
                actionProgress = -1;
            };
            Func<float> getprogress = () => { return actionProgress; };
            // errorCode, failedDevices and the caller's devices list are all written inside the
            // action and read after this call.
            ObroVel.ProgressDialog.MonitorActionProgress(programAction, getprogress, "Programming devices...");
            // The flag must be 0 before the refresh below, because ScanNetworkDevices would
            // otherwise return at once.
            actionProgress = 0;
            //error none or partial program
            if (errorCode == ERROR_NONE || broadcastProgram)
            {
                // The table is refreshed after a clean run, and after any multi-device run even if
                // it failed.
                if (remoteIPConnection)
                {
                    QueryRemote3GDeviceInfo(remote3GAdapter, remote3GIPAddr, 2000);
                }
                else
                {
                    ScanNetworkDevices(2000);
                }
            }
            // Returns ERROR_NONE, ERROR_PARTIAL_PROGRAM, one of the file or flash errors set
            // above, or an error code a device put in its reply.
            return errorCode;
        }
        #endregion

        #region Device Misc Functions

        #region Misc
        ///<summary>
        /// Enable or disable the Ladder Program on a particular networkDevice
        /// </summary>
        public static void SetDeviceRunMode(NetworkDevice networkDevice, bool state)
        {
            // The addresses are passed to the ObroVel.Device calls as uints built from their bytes
            // in host order.
            uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.AdapterIP.ToString()).GetAddressBytes(), 0);
            uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.DeviceIP.ToString()).GetAddressBytes(), 0);
            ObroVel.Device.s3gSetLadderRun(adapterIP, deviceIP, state);
        }

        ///<summary>
        /// Set an individual remote IO device to local or remote, and check if it actually changes
        /// </summary>
        public static bool SetDeviceRemoteIO(NetworkDevice networkDevice, bool state)
        {
            ObroVel.Device.Config devConfig = new ObroVel.Device.Config();
            uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.AdapterIP.ToString()).GetAddressBytes(), 0);
            uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.DeviceIP.ToString()).GetAddressBytes(), 0);
            // If the current config cannot be read, the method returns false and changes nothing
            // on the device.
            if (ObroVel.Device.s3gGetDeviceConfig(adapterIP, deviceIP, ref devConfig) != 0)
            {
                return false;
            }
            devConfig.RemoteIO = state;
            // The ladder program is stopped and given 10 ms before the config is written.
            ObroVel.Device.s3gSetLadderRun(adapterIP, deviceIP, false);
            Thread.Sleep(10);
            int error = ObroVel.Device.s3gSetDeviceConfig(adapterIP, deviceIP, devConfig);
            // The ladder program is restarted only when remote IO is switched off; switching it on
            // leaves the program stopped.
            if (!state)
            { 
                ObroVel.Device.s3gSetLadderRun(adapterIP, deviceIP, true);
            }
            if (error != 0)
            {
                return false;
            }
            return true;
        }

        ///<summary>
        /// Hard reset on all devices that are currently listening
        /// </summary>
        public static bool FactoryResetDevice(List<NetworkDevice> networkDevices)
        {
            // An empty list counts as success even while another operation is running, because the
            // busy check comes second.
            if (networkDevices == null || networkDevices.Count == 0) { return true; }
            if (actionProgress != 0) { return false; }

            string failedDevices = "";

            msgCmd commandMessage = new msgCmd();
            commandMessage.MsgSign = OBROVEL_MSG_SIGN;
            commandMessage.MsgType = FWUPG_PROGRAM_ERASE;
            // The erase command carries a fixed value in ErrorCode; the sender has no other
            // argument.
            commandMessage.ErrorCode = 0x57333375;
            byte[] messageBytes = StructureToByteArray(commandMessage);
            // Every reset is sent from a socket on the first device's adapter.
            IPAddress adapterIP = networkDevices[0].AdapterIP;
            Action factoryResetAction = () =>
            {
                // One endpoint object is reused, with only its Address changed for each device.
                IPEndPoint s3GEp = new IPEndPoint(adapterIP, OBROVEL_LISTENING_PORT);
                // Progress adds up to exactly 1.0: each device contributes 10/waitTime and the 500
                // wait steps add 5000/waitTime. With 3 devices, waitTime is 5030 and 30 + 5000 =
                // 5030.
                float waitTime = 5000 + 10*networkDevices.Count;
                uint currentDeviceID = 0;
                using (Socket s3GSocket = CreateObroVelSocket(adapterIP, 0))
                { 
                    //send out reset commands
                    foreach (NetworkDevice dev in networkDevices)
                    {
                        s3GEp.Address = dev.DeviceIP;
                        s3GSocket.SendTo(messageBytes, s3GEp);
                        //throwaway error code
                        if (GetResponse<msgCmd>(s3GSocket, ref commandMessage, FWUPG_PROGRAM_ERASE, 100, out currentDeviceID) < 0)
                        {
                            // Both an error reply and no reply within 100 ms put the device ID in
                            // the failure text.
                            failedDevices += dev.ID + ", ";
                        }
                        actionProgress += 10.0f / waitTime;
                    }
                    s3GSocket.Dispose();
                }
                // wait around 5 seconds for the devices to reboot
                int counter = 0;
                // Waits 500 × 10 ms, about 5 s, after the last command before the result is
                // reported.
                while (counter++ < 500)
                {
                    System.Threading.Thread.Sleep(10);
                    actionProgress += 10.0f / waitTime;
                }
                actionProgress = -1;
            };
            Func<float> getprogress = () => { return actionProgress; };
            ObroVel.ProgressDialog.MonitorActionProgress(factoryResetAction, getprogress, "Performing Factory Reset...");
            // Success means every device answered its erase command with a normal reply.
            if (string.IsNullOrEmpty(failedDevices))
            {
                IDE.NotifyUser(NotifyType.INFO_MISC, "Factory Reset Success");
            }
            else
            {
                IDE.NotifyUser(NotifyType.ERROR_MISC, "Device(s) " + failedDevices + " failed to reset.");
            }
            actionProgress = 0;
            return string.IsNullOrEmpty(failedDevices);
        }
        #endregion

        #region ProjectSync Functions

        ///<summary>
        /// Push project from IDE onto connected ObroVel devices
        /// </summary>
        public static void DownloadProjectConfig(List<NetworkDevice> networkDevices, bool unsyncedOnly = false)
        {
            // A busy flag makes the call return without any notice, refresh or change.
            if (actionProgress != 0) { return; }
            string downloadFailures = "";
            bool fileTransferring = true;
            float currentDownloadCount = 0;
            Action fileUploadAction = () =>
            {
                //disable all devices first to prevent run errors while download is happening
                foreach (NetworkDevice device in networkDevices)
                {
                    // Every device's ladder program is stopped before any config is written.
                    uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(device.AdapterIP.ToString()).GetAddressBytes(), 0);
                    uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(device.DeviceIP.ToString()).GetAddressBytes(), 0);
                    ObroVel.Device.s3gSetLadderRun(adapterIP, deviceIP, false);
                }
                Thread.Sleep(10);
                //write to their config
                foreach (NetworkDevice device in networkDevices)
                {
                    uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(device.AdapterIP.ToString()).GetAddressBytes(), 0);
                    uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(device.DeviceIP.ToString()).GetAddressBytes(), 0);
                    currentDownloadCount += 1;
                    // Devices with no matching entry in the active project are skipped and stay
                    // stopped.
                    XMLDevice iDevice = FileManager.ActiveProject.GetDevice(device.ID);
                    if (iDevice != null)
                    {
                        // Only devices whose config write succeeds get their ladder program
                        // restarted; failed ones stay stopped and are named in the notice.
                        if (ObroVel.Device.s3gSetDeviceConfig(adapterIP, deviceIP, iDevice.Config) != 0)
                        {
                            downloadFailures += device.ID + ", ";
                        }
                        else
                        {
                            ObroVel.Device.s3gSetLadderRun(adapterIP, deviceIP, true);
                        }
                    }
                }
                fileTransferring = false;
            };
            Func<float> getprogress = () =>
            {
                // Progress is the share of devices handled so far: after 2 of 4 it is 0.5. The
                // getter returns -1 once the action has finished.
                actionProgress = currentDownloadCount / networkDevices.Count;
                if (!fileTransferring)
                {
                    return -1;
                }
                return actionProgress;
            };
            ObroVel.ProgressDialog.MonitorActionProgress(fileUploadAction, getprogress, "Downloading Config to Devices...");
            if (downloadFailures == "")
            { 
                IDE.NotifyUser(NotifyType.INFO_MISC, "Download Success"); 
            }
            else 
            { 
                IDE.NotifyUser(NotifyType.ERROR_MISC, "Device(s) " + downloadFailures + " failed to download device config"); 
            }
            // The flag is cleared before the refresh, so the scan's busy guard lets it run.
            actionProgress = 0;
            if (remoteIPConnection)
            {
                QueryRemote3GDeviceInfo(remote3GAdapter, remote3GIPAddr, 2000);
            }
            else
            {
                ScanNetworkDevices(2000);
            }
        }

        ///<summary>
        /// Pull project from device into the IDE
        /// </summary>
        public static LadderProgram UploadLadderProgram(NetworkDevice networkDevice)
        {
            // Returns null when busy or on any failure; the user is told of a failure through
            // IDE.NotifyUser.
            if (actionProgress != 0) { return null; }
            int errorCode = 0;
            bool fileTransferring = true;
            LadderProgram ladderProject = null;
            Action fileDownloadAction = () =>
            {
                ObroVel.Device.HWInfo hardwareInfo = new ObroVel.Device.HWInfo();
                uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.AdapterIP.ToString()).GetAddressBytes(), 0);
                uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.DeviceIP.ToString()).GetAddressBytes(), 0);
                // When the connect fails, that error code is kept and reported after the dialog,
                // and no upload is attempted.
                errorCode = ObroVel.Device.s3gConnect(adapterIP, deviceIP, 100, ref hardwareInfo);
                if (errorCode == 0)
                {
                    string fileContents = "";
                    errorCode = 0;
                    // The whole PROG_BFR_SZ buffer is decoded as UTF-8, so the text includes
                    // whatever bytes follow the file, zeros included.
                    byte[] fileBuffer = new byte[ObroVel.Comms.PROG_BFR_SZ];
                    errorCode = ObroVel.Device.s3gUploadFile(fileBuffer);
                    fileContents = Encoding.UTF8.GetString(fileBuffer);
                    // Only the result 0x4E20 is reported as unreadable data; any other nonzero
                    // result still goes on to the parse attempt.
                    if (errorCode == 0x4E20)
                    {
                        IDE.NotifyUser(NotifyType.ERROR_MISC, "ERROR: Could not upload data from device");
                    }
                    else
                    {
                        // errorCode stays nonzero (0x9c40) unless the text parses into a project,
                        // so any parse problem is reported as a failed upload after the dialog.
                        errorCode = 0x9c40;
                        Exception fileError = null;
                        TelvoTix_Project project = TelvoTix.FileManager.LoadXMLText(fileContents, ref fileError);
                        if (fileError != null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, fileError);
                        }
                        else if (project == null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, "ERROR: Uploaded project was not in the correct file format");
                        }
                        else
                        {
                            ladderProject = new LadderProgram();
                            ladderProject.Project = project;
                            errorCode = 0;
                        }
                    }
                }
                // The disconnect runs whether the connect succeeded or not.
                ObroVel.Device.s3gDisconnect();

                fileTransferring = false;
            };
            Func<float> getprogress = () =>
            {
                // The transfer percentage from the device layer becomes a fraction; negative
                // values are held at 0.
                actionProgress = ObroVel.Device.s3gGetFileTransmitProgress() / 100.0f;
                if (actionProgress < 0)
                {
                    actionProgress = 0;
                }
                if (!fileTransferring)
                {
                    return -1;
                }
                return actionProgress;
            };
            ObroVel.ProgressDialog.MonitorActionProgress(fileDownloadAction, getprogress, "Uploading Ladder Program...");
            // The generic failure notice comes on top of any specific notice already shown inside
            // the action.
            if (errorCode != 0)
            { 
                IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception("Failed to upload ladder program from device")); 
            }
            actionProgress = 0;
            return ladderProject;
        }

        ///<summary>
        /// Pull project from device and write it to a directory
        /// </summary>
        public static bool UploadLadderProgram(NetworkDevice networkDevice, string directoryPath, Action<string> uploadSuccessAction = null)
        {
            // Same upload and parse steps as the other overload, but the project is saved as a
            // file instead of being returned.
            if (actionProgress != 0) { return false; }
            string filepath = "";

            int errorCode = 0;
            bool fileTransferring = true;
            Action fileDownloadAction = () =>
            {
                ObroVel.Device.HWInfo hardwareInfo = new ObroVel.Device.HWInfo();
                uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.AdapterIP.ToString()).GetAddressBytes(), 0);
                uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(networkDevice.DeviceIP.ToString()).GetAddressBytes(), 0);
                errorCode = ObroVel.Device.s3gConnect(adapterIP, deviceIP, 100, ref hardwareInfo);
                if (errorCode == 0)
                {
                    string fileContents = "";
                    errorCode = 0;
                    byte[] fileBuffer = new byte[ObroVel.Comms.PROG_BFR_SZ];
                    errorCode = ObroVel.Device.s3gUploadFile(fileBuffer);
                    fileContents = Encoding.UTF8.GetString(fileBuffer);
                    if (errorCode == 0x4E20)
                    {
                        IDE.NotifyUser(NotifyType.ERROR_MISC, "ERROR: Could not upload data from device");
                    }
                    else
                    {
                        errorCode = 0x9c40;
                        Exception fileError = null;
                        TelvoTix_Project project = TelvoTix.FileManager.LoadXMLText(fileContents, ref fileError);
                        if (fileError != null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, fileError);
                        }
                        else if (project == null)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, "ERROR: Uploaded project was not in the correct file format");
                        }
                        else
                        {
                            // The project name is made file-safe and given an .ldr extension:
                            // "Line A/B" saved into C:\out becomes C:\out\Line A_B.ldr.
                            filepath = directoryPath + "\\" + ToFileName(project.Name) + ".ldr";
                            // The file is written when it does not exist yet, or when the user
                            // answers anything other than No. Declining leaves errorCode nonzero,
                            // so it is reported as a failure.
                            if (!File.Exists(filepath) || IDE.NotifyUser(NotifyType.REQUEST_FILE_OVERWRITE, filepath) != (int)DialogResult.No)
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
                ObroVel.Device.s3gDisconnect();

                fileTransferring = false;
            };
            Func<float> getprogress = () =>
            {
                actionProgress = ObroVel.Device.s3gGetFileTransmitProgress() / 100.0f;
                if (actionProgress < 0)
                {
                    actionProgress = 0;
                }
                if (!fileTransferring)
                {
                    return -1;
                }
                return actionProgress;
            };
            ObroVel.ProgressDialog.MonitorActionProgress(fileDownloadAction, getprogress, "Uploading Ladder Program...");
            if (errorCode != 0)
            {
                IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception("Failed to upload ladder program from device"));
            }
            else if (uploadSuccessAction != null && !string.IsNullOrEmpty(filepath))
            {
                // The callback receives the written path, and only after a successful save.
                uploadSuccessAction(filepath);
            }
            actionProgress = 0;
            return errorCode == 0;
        }

        ///<summary>
        /// Push an individual ladder program to a connected ObroVel device
        /// </summary>
        public static List<DebugLocator> DownloadLadderPrograms(List<NetworkDevice> networkDevices, bool unsyncedOnly = false)
        {
            // Returns null when busy; otherwise it returns the list of error entries, which is
            // empty on full success.
            if (actionProgress != 0) { return null; } //already running one
            bool fileTransferring = true;
            float currentDownloadCount = 0;
            float totalDownloadCount = 0;
            List<DebugLocator> logMessages = new List<DebugLocator>();
            Action fileUploadAction = () =>
            {
                // pre-compile same types and HW versions of ladder program for faster download

                //only compile each HW type once in order to minimize compile time
                Dictionary<uint, List<NetworkDevice>> hwsToUpload = new Dictionary<uint, List<NetworkDevice>>();
                // Devices are grouped by hardware revision so programs are compiled per hardware
                // type; restricted devices are only logged and never downloaded to.
                foreach (NetworkDevice device in networkDevices)
                {
                    if (device.RestrictedLadderDownload)
                    {
                        logMessages.Add(new DebugLocator(CompileMsg.ERROR, "Device["+device.ID+"] download RESTRICTED. Upgrade the firmware or use VallaRio 2015", null, null));
                    }
                    else
                    {
                        if (!hwsToUpload.ContainsKey(device.HardwareRevision))
                        {
                            hwsToUpload.Add(device.HardwareRevision, new List<NetworkDevice>());
                        }
                        hwsToUpload[device.HardwareRevision].Add(device);
                    }
                }

                // Within each hardware group, devices that share a ladder program are gathered so
                // that program is compiled once.
                foreach (KeyValuePair<uint, List<NetworkDevice>> HwToUpload in hwsToUpload)
                {
                    //store compiled ladder programs in their own category; since there can be mulitple of the at the same HW category 
                    Dictionary<string, HashSet<NetworkDevice>> ladderProgramsToCompile = new Dictionary<string, HashSet<NetworkDevice>>();
                    foreach (NetworkDevice device in HwToUpload.Value)
                    {
                        //find its corresponding XML device entry
                        XMLDevice xmlDevice = FileManager.ActiveProject.GetDevice(device.ID);
                        // Devices with no project entry or no assigned program are skipped
                        // silently and are not counted toward the total.
                        if (xmlDevice == null || string.IsNullOrEmpty(xmlDevice.LadderProgramFileName))
                        {
                            continue;
                        }
                        // With unsyncedOnly set, devices configured for remote IO are skipped.
                        if (unsyncedOnly && xmlDevice.Config.RemoteIO)
                        {
                            continue;
                        }
                        // A program already queued just gains this device; the lookup below is not
                        // repeated.
                        if (ladderProgramsToCompile.ContainsKey(xmlDevice.LadderProgramFileName))
                        {
                            ladderProgramsToCompile[xmlDevice.LadderProgramFileName].Add(device);
                            totalDownloadCount++;
                            continue;
                        }
                        LadderProgram ladderProg = FileManager.ActiveProject.GetLadderProgram(xmlDevice.LadderProgramFileName);
                        if (ladderProg == null)
                        {
                            // A program missing from the project is logged, and the device is not
                            // counted toward the total.
                            logMessages.Add(new DebugLocator(CompileMsg.ERROR, "Device["+device.ID+"] download failed. Could not obtain Ladder Program \"" + xmlDevice.LadderProgramFileName + "\" from the project", null, null));
                            continue;
                        }
                        if (!ladderProgramsToCompile.ContainsKey(ladderProg.ProgramName))
                        {
                            ladderProgramsToCompile.Add(ladderProg.ProgramName, new HashSet<NetworkDevice>());
                        }
                        ladderProgramsToCompile[ladderProg.ProgramName].Add(device);
                        totalDownloadCount++;
                    }

                    foreach (KeyValuePair<string, HashSet<NetworkDevice>> ladderProgData in ladderProgramsToCompile)
                    {
                        // Compiling here gives the program its compiled state before the
                        // per-device checks below.
                        LadderProgram ladderProg = FileManager.ActiveProject.GetLadderProgram(ladderProgData.Key);

                        //compile once
                        //compile to get alpha and descriptions
                        ObroVel.Compiler.Instance.Compile(ladderProg.Project.LadderLibrary.Programs[0], ladderProg.Project);

                        //upload afterwards to save time
                        foreach (NetworkDevice device in ladderProgData.Value)
                        {
                            // With unsyncedOnly set, a device whose checksum already matches is
                            // skipped, and it does not advance currentDownloadCount.
                            if (unsyncedOnly && device.LadderChecksum == ladderProg.Checksum)
                            {
                                continue;
                            }
                            ObroVel.CompilerParameters compilerParameters = ObroVel.Compiler.Instance.Parameters as ObroVel.CompilerParameters;
                            // The compiler keeps the last hardware parameters. It recompiles only
                            // when this device's model or revision differs, which the hardware
                            // grouping keeps rare.
                            if (compilerParameters.HardwareParameters.LadderProgramModel != device.HardwareInfo.LadderProgramModel ||
                                compilerParameters.HardwareParameters.HardwareRevision != device.HardwareInfo.HardwareRevision)
                            {
                                compilerParameters.HardwareParameters = device.HardwareInfo;
                                ObroVel.Compiler.Instance.Compile(ladderProg.Project.LadderLibrary.Programs[0], ladderProg.Project);
                            }
                            // A failed compile is logged and counted as handled, so progress still
                            // advances.
                            if (!ladderProg.Project.LadderLibrary.Programs[0].compiled)
                            {
                                logMessages.Add(new DebugLocator(CompileMsg.ERROR, "Device["+device.ID+"] download failed. Ladder Program \"" + ladderProg.ProgramName + "\" compile failed", null, null));
                                currentDownloadCount++;
                                continue;
                            }
                            ObroVel.Device.HWInfo hardwareInfo = new ObroVel.Device.HWInfo();
                            uint adapterIP = BitConverter.ToUInt32(IPAddress.Parse(device.AdapterIP.ToString()).GetAddressBytes(), 0);
                            uint deviceIP = BitConverter.ToUInt32(IPAddress.Parse(device.DeviceIP.ToString()).GetAddressBytes(), 0);
                            // Programming flash needs a successful connect, and the device is set
                            // back to run mode only when flashing succeeded.
                            int err = ObroVel.Device.s3gConnect(adapterIP, deviceIP, 100, ref hardwareInfo);
                            if (err == 0)
                            {
                                err = ObroVel.Device.s3gProgramFlash();
                            }
                            //try to restart the device
                            if (err == 0)
                            {
                                SetDeviceRunMode(device, true);
                            }
                            // The disconnect runs whatever happened before it.
                            ObroVel.Device.s3gDisconnect();
                            if (err != 0)
                            {
                                logMessages.Add(new DebugLocator(CompileMsg.ERROR,"Device["+device.ID+"] download failed. Error code: "+err, null, null));
                            }
                            currentDownloadCount++;
                        }
                    }
                }
                fileTransferring = false;
            };
            Func<float> getprogress = () =>
            {
                // Combines finished devices with the current transfer: 1 of 4 done and a transfer
                // at 50% gives 0.25 + 0.125 = 0.375.
                actionProgress = currentDownloadCount / totalDownloadCount;
                float transferProgress = ObroVel.Device.s3gGetFileTransmitProgress() / 100.0f;
                if (transferProgress >= 0)
                {
                    actionProgress += transferProgress / totalDownloadCount;
                }
                if (!fileTransferring)
                {
                    return -1;
                }
                return actionProgress;
            };
            ObroVel.ProgressDialog.MonitorActionProgress(fileUploadAction, getprogress, "Downloading Ladder Programs...");
            // Only an empty log counts as success; any entries are returned for the caller to
            // show.
            if (logMessages.Count == 0)
            { 
                IDE.NotifyUser(NotifyType.INFO_MISC, "Download Success"); 
            }
            actionProgress = 0;
            if (remoteIPConnection)
            {
                QueryRemote3GDeviceInfo(remote3GAdapter, remote3GIPAddr, 2000);
            }
            else
            {
                ScanNetworkDevices(2000);
            }
            return logMessages;
        }
        #endregion

        #region Firmware Configs
        ///<summary>
        /// Set device into bootloader mode
        /// </summary>
        public static bool SetBootloaderMode(List<NetworkDevice> devices)
        {
            // The session ID is a random number from 0 to int.MaxValue - 1. The list must hold at
            // least one device, because the first one supplies the adapter.
            uint progSessID = (uint)new Random().Next(0, int.MaxValue);
            bool success = true;
            // One socket serves every device, and each device is tried even after an earlier one
            // has failed.
            using (Socket devSocket = CreateObroVelSocket(devices[0].AdapterIP, 0))
            {
                foreach (NetworkDevice device in devices)
                {
                    if (!SetBootloaderMode(devSocket, device, progSessID))
                    {
                        success = false;
                    }
                }
                devSocket.Dispose();
            }
            return success;
        }

        ///<summary>
        /// Set a single device into bootloader mode
        /// </summary>
        /// <param name="device">network device</param>
        /// <param name="sessionID">session ID that the device is expecting to communicate back to the host with</param>
        private static bool SetBootloaderMode(NetworkDevice device, uint sessionID)
        {
            // Opens a socket on the device's own adapter for a single switch attempt.
            bool success = false;
            using (Socket devSocket = CreateObroVelSocket(device.AdapterIP, 0))
            {
                success = SetBootloaderMode(devSocket, device, sessionID);
                devSocket.Dispose();
            }
            return success;
        }
        private static bool SetBootloaderMode(Socket socket, NetworkDevice device, uint sessionID)
        {
            //Switch into bootloader mode
            msgCmd errorMsg = new msgCmd();
            // The switch request carries the session ID in its ErrorCode field.
            errorMsg.MsgSign = OBROVEL_MSG_SIGN;
            errorMsg.MsgType = FWUPG_SWITCH_TO_BL;
            errorMsg.ErrorCode = sessionID;
            byte[] progBtldrBuffer = StructureToByteArray(errorMsg);
            IPEndPoint s3GEp = new IPEndPoint(device.DeviceIP, OBROVEL_LISTENING_PORT);
            int retryCount = 0;
            int errorResponse = -1;
            uint devID = 0;
            // Sends up to 10 times, waiting 100 ms each time; a normal reply moves on to the
            // bootloader check below.
            while (retryCount++ < 10)
            {
                socket.SendTo(progBtldrBuffer, progBtldrBuffer.Length, SocketFlags.None, s3GEp);
                errorResponse = GetResponse<msgCmd>(socket, ref errorMsg, FWUPG_SWITCH_TO_BL, 100, out devID);
                if (errorResponse == 0)
                {
                    break;
                }
                else if (errorResponse == -1 && devID == 0xAA55AA55) 
                {
                    // already in bootloader mode, try to get bootloader status from previous attempts
                    errorResponse = 0;
                    // An error reply carrying that fixed value in devID counts as success at once,
                    // and the bootloader check below is skipped.
                    return errorResponse >= 0;
                }
            }
            // A timeout or any other error reply on the last try means failure.
            if (errorResponse < 0)
            {
                return false;
            }
            //determine if we are in bootloader mode
            errorMsg.MsgSign = OBROVEL_MSG_SIGN;
            // The device is asked for its info with the session ID, to confirm it now reports
            // bootloader mode.
            errorMsg.MsgType = FWUPG_IPFW_INFO;
            errorMsg.ErrorCode = sessionID;
            progBtldrBuffer = StructureToByteArray(errorMsg);
            msgGeneric errorGeneric = new msgGeneric();
            retryCount = 0;
            while (retryCount++ < 10)
            {
                socket.SendTo(progBtldrBuffer, progBtldrBuffer.Length, SocketFlags.None, s3GEp);
                errorResponse = GetResponse<msgGeneric>(socket, ref errorGeneric, FWUPG_IPFW_INFO, 500, out devID);
                if (errorResponse >= 0)
                {
                    // The reply counts only when bArg[6] and bArg[7] hold the two tested values;
                    // anything else is treated as a failed try.
                    if (errorGeneric.bArg[6] == 0xAA && errorGeneric.bArg[7] == 0x55)
                        break;
                    else
                        errorResponse = -1;
                }
            }
            // True only when a qualifying info reply came back within 10 tries of up to 500 ms
            // each.
            return errorResponse >= 0;
        }

        ///<summary>
        /// Set multiple devices into bootloader mode
        /// </summary>
        /// <param name="devices">network devices</param>
        /// <param name="sessionID">session ID that the device is expecting to communicate back to the host with</param>
        private static bool SetBootloaderMode(List<NetworkDevice> devices, uint sessionID)
        {
            // An empty list succeeds; a single device goes through the acknowledged path instead
            // of the no-reply sweep.
            if (devices == null || devices.Count == 0) { return true; }
            if (devices.Count == 1) { return SetBootloaderMode(devices[0], sessionID); }

            /* Force all devices on the network to enable the bootloader
             * Use a brute force switch where a device will reject an unknown or ill code. */
            msgCmd errorMsg = new msgCmd();
            // The switch is sent with NO_RESPONSE_MSG set and a zero ErrorCode, so no reply is
            // read.
            errorMsg.MsgSign = OBROVEL_MSG_SIGN;
            errorMsg.MsgType = FWUPG_SWITCH_TO_BL | NO_RESPONSE_MSG;
            errorMsg.ErrorCode = 0;
            byte[] progBtldrBuffer = StructureToByteArray(errorMsg);
            using (Socket progBrdCstSocket = CreateObroVelSocket(devices[0].AdapterIP, 0))
            {
                // One unicast per device, with a 1 ms gap between sends.
                for (int i = 0; i < devices.Count; i++)
                {
                    IPEndPoint s3GEp = new IPEndPoint(devices[i].DeviceIP, OBROVEL_LISTENING_PORT);
                    progBrdCstSocket.SendTo(progBtldrBuffer, progBtldrBuffer.Length, SocketFlags.None, s3GEp);
                    System.Threading.Thread.Sleep(1);
                }
                // Waits 49 × 100 ms, about 4.9 s, adding 0.098 to the shared progress.
                int waitTime = 50;
                while (--waitTime > 0)
                {
                    actionProgress += 0.002f;
                    System.Threading.Thread.Sleep(100);
                }

                #region look for devices in bootloader mode
                // ask for their ip with boot loader
                using (Socket s3GBootSocket = CreateObroVelSocket(devices[0].AdapterIP, 0))
                {
                    // An info request with the session ID and NO_RESPONSE_MSG set follows; again
                    // no reply is read.
                    errorMsg.MsgSign = OBROVEL_MSG_SIGN;
                    errorMsg.MsgType = FWUPG_IPFW_INFO | NO_RESPONSE_MSG;
                    errorMsg.ErrorCode = sessionID;
                    progBtldrBuffer = StructureToByteArray(errorMsg);
                    for (int i = 0; i < devices.Count; i++)
                    {
                        //Send a general info request message query for ObroVel devices
                        IPEndPoint s3GEp = new IPEndPoint(devices[i].DeviceIP, OBROVEL_LISTENING_PORT);
                        // These requests go out on progBrdCstSocket, the socket used for the
                        // switch.
                        progBrdCstSocket.SendTo(progBtldrBuffer, progBtldrBuffer.Length, SocketFlags.None, s3GEp);
                        System.Threading.Thread.Sleep(1);
                    }
                    s3GBootSocket.Dispose();
                }
                #endregion
                progBrdCstSocket.Dispose();
            }
            // Returns true regardless of how the devices responded.
            return true;
        }

        ///<summary>
        /// Reboot a particular network device based on its IP so that it will load the new firmware
        /// </summary>
        public static int RebootDevice(NetworkDevice device)
        {
            // Wraps the single device in a list, so it takes the unicast path that waits for a
            // reply.
            return RebootDevice(new List<NetworkDevice>() { device });
        }
        public static int RebootDevice(List<NetworkDevice> devices)
        {
            // An empty list returns 0 without sending anything.
            if (devices == null || devices.Count == 0)
            {
                return 0;
            }

            uint errorID = 0;
            int generalErrorCode = -1;

            // One device gets a reply check; several get NO_RESPONSE_MSG set and no check.
            bool unicastMode = devices.Count == 1;
            msgCmd rebootCmd = new msgCmd();
            rebootCmd.MsgSign = OBROVEL_MSG_SIGN;
            rebootCmd.MsgType = FWUPG_REBOOT | (unicastMode ? 0 : NO_RESPONSE_MSG);
            // The reboot command carries FW_REBOOT_KEY in ErrorCode.
            rebootCmd.ErrorCode = FW_REBOOT_KEY;
            byte[] bytesToSend = StructureToByteArray(rebootCmd);
            using (Socket s3GSocket = CreateObroVelSocket(devices[0].AdapterIP, 0))
            {
                //Uni cast the reboot signal
                foreach (NetworkDevice dev in devices)
                {
                    IPEndPoint s3GEp = new IPEndPoint(dev.DeviceIP, OBROVEL_LISTENING_PORT);
                    s3GSocket.SendTo(bytesToSend, bytesToSend.Length, SocketFlags.None, s3GEp);
                    if (unicastMode)
                    {
                        // Waits 100 ms for the single device's reply.
                        generalErrorCode = GetResponse<msgCmd>(s3GSocket, ref rebootCmd, FWUPG_REBOOT, 100, out errorID);
                        if (generalErrorCode < 0)
                        {
                            IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception("Error Rebooting, No response from Board"));
                            // Returns the device's error code, or ERROR_NO_REPONSE (10000) when
                            // nothing arrived.
                            return (int)errorID;
                        }
                    }
                }
                s3GSocket.Dispose();
            }
            // Returns 0 after a confirmed single reboot; with several devices no reply is read and
            // the initial -1 is returned.
            return generalErrorCode;
        }
        #region Firmware Configuration Commands
        /// <summary>
        /// Sets a device's firmware configuration
        /// </summary>
        public static void SetFirmwareConfig(List<NetworkDevice> devices, FirmwareConfig config)
        {
            // An empty or null list sends nothing.
            if (devices == null || devices.Count == 0) { return; }
            // Only the signature and message type are stamped; every other field goes out as it
            // came in config.data.
            config.data.IP_Msg_Sign = OBROVEL_MSG_SIGN;
            config.data.MsgType = SET_FIRMWARE_CFG;
            byte[] bytesToSend = StructureToByteArray(config.data);
            using (Socket s3GSocket = CreateObroVelSocket(devices[0].AdapterIP, 0))
            {
                //UniCast firmware config setter command
                foreach (NetworkDevice dev in devices)
                {
                    IPEndPoint s3GEp = new IPEndPoint(dev.DeviceIP, OBROVEL_LISTENING_PORT);
                    // One unicast per device; no reply is read.
                    s3GSocket.SendTo(bytesToSend, bytesToSend.Length, SocketFlags.None, s3GEp);
                }
                s3GSocket.Dispose();
            }
        }

        ///<summary>
        /// Gets a device's firmware configuration
        /// </summary>
        public static int GetFirmwareConfig(NetworkDevice device, ref FirmwareConfig config)
        {
            // The request carries FW_REBOOT_KEY in its ErrorCode field, just like the reboot
            // command.
            msgCmd errorMsg = new msgCmd();
            errorMsg.MsgSign = OBROVEL_MSG_SIGN;
            errorMsg.MsgType = GET_FIRMWARE_CFG;
            errorMsg.ErrorCode = FW_REBOOT_KEY;
            msgGenericEx msgExReply = new msgGenericEx();
            byte[] bytesToSend = StructureToByteArray(errorMsg);
            int error = 0;
            uint devID = 0;
            using (Socket s3GSocket = CreateObroVelSocket(device.AdapterIP, 0))
            {
                //UniCast firmware config getter command
                IPEndPoint s3GEp = new IPEndPoint(device.DeviceIP, OBROVEL_LISTENING_PORT);
                s3GSocket.SendTo(bytesToSend, bytesToSend.Length, SocketFlags.None, s3GEp);
                // Waits up to 1000 ms for a reply laid out as msgGenericEx.
                error = GetResponse<msgGenericEx>(s3GSocket, ref msgExReply, GET_FIRMWARE_CFG, 1000, out devID);
                if (error == 0)
                {
                    // config is replaced only on a normal reply; after an error reply or a timeout
                    // the caller's value stays as it was.
                    config = new FirmwareConfig();
                    config.data = msgExReply;
                }
                s3GSocket.Dispose();
            }
            return error;
        }
        #endregion
        #endregion

        #region Misc Functions
        ///<summary>
        /// Decasts a byte array into into the data struct for a msgGeneric
        /// </summary>
        public static bool Disect_RxGenericPacket(byte[] RxBytes, uint MsgCode, ref msgGeneric msgGP)
        {
            // Reads the first 32 bytes as msgGeneric and accepts them only if the signature
            // matches and the type is MsgCode with the reply bit set. For FWUPG_IPFW_INFO that
            // type is 0x40009091.
            msgGP = ByteArrayToStruct<msgGeneric>(RxBytes);
            //Is this our device
            return (msgGP.MsgSign == OBROVEL_MSG_SIGN && msgGP.MsgType == (MsgCode | REPLY_MSG_TYPE));
        }

        ///<summary>
        /// Retrieves an returned message from an expected device. 
        /// Attempts to reset any previous received messages so the next call doesn't retrieve a previous state.
        /// </summary>
        /// <param name="pSocket">socket to listen to</param>
        /// <param name="_struct">Data structure that is expected back from host</param>
        /// <param name="MsgCode">Firmware code that identifies the host's response</param>
        /// <param name="waitMS">Time in miliseconds that it will wait for a response</param>
        /// <param name="errorCode">ID of the responding device, or the error code on failure</param>
        /// <returns>0: Normal response on the expected port.<br></br>
        /// -1: Error response from host<br></br>
        /// -2 No response from host within time</returns>
        private static int GetResponse<T>(Socket pSocket, ref T _struct, uint MsgCode, int waitMS, out uint errorCode)
        {
            // 700 bytes hold the largest struct read here, the 80-byte msgGenericEx.
            byte[] s3GRxBuffer = new byte[700];
            msgCmd errorMsg = new msgCmd();
            EndPoint devEndPt = new IPEndPoint(0, 0);
            errorCode = 0;
            // algorithm to backoff the polling time of retrieving the state
            int increment = 0;
            while (true)
            {
                try
                {
                    // Only an already-queued datagram is read, so the call never blocks inside
                    // ReceiveFrom.
                    if (pSocket.Available > 0)
                    {
                        // A datagram of any other type is read and discarded, so stale replies do
                        // not stop the wait.
                        pSocket.ReceiveFrom(s3GRxBuffer, SocketFlags.None, ref devEndPt);
                        errorMsg = ByteArrayToStruct<msgCmd>(s3GRxBuffer);
                        // A normal reply has the type MsgCode | 0x40000000; the error form below
                        // has 0x20000000 set as well, so an error reply to START is 0x60009094.
                        if (errorMsg.MsgType == (REPLY_MSG_TYPE | MsgCode))
                        { 
                            _struct = ByteArrayToStruct<T>(s3GRxBuffer);
                            // On success errorCode becomes the last octet of the replier's
                            // address, the same value used as a device ID.
                            errorCode = ((IPEndPoint)devEndPt).Address.GetAddressBytes()[3];
                            return 0; // normal success response
                        }
                        else if (errorMsg.MsgType == (REPLY_MSG_TYPE | ERROR_MSG_TYPE | MsgCode))
                        {
                            // error response
                            errorCode = errorMsg.ErrorCode;
                            // An error reply hands back the device's own ErrorCode.
                            return -1; //error on expected port
                        }
                    }
                }
                catch { }
                // The wait grows from 0 ms in steps of 2 up to 20. A 100 ms limit runs out after
                // sleeps of 0, 2, 4 and so on up to 20 ms, about 110 ms in 11 polls.
                System.Threading.Thread.Sleep(increment);
                waitMS -= increment;
                if (waitMS <= 0)
                { 
                    errorCode = ERROR_NO_REPONSE;
                    return -2; 
                } //time exceeded
                // The step is capped at 20 ms.
                if (increment < 20)
                {
                    increment += 2;
                }
            }
        }

        ///<summary>
        /// Calculates the sum of all shorts in the given buffer
        /// </summary>
        /// <param name="ProgBfr">date pointer and the number of char(s)/bytes(s) passed</param>
        unsafe private static int CalcFirmwareCSum(byte[] ProgBfr)
        {
            // A null or empty buffer yields 0.
            if (ProgBfr == null || ProgBfr.Length == 0) { return 0; }
            int Result = 0;
            fixed (byte* bPtr = ProgBfr)
            {
                // The bytes are read as native-order 16-bit words; an odd last byte is ignored.
                ushort* iPtr = (ushort*)bPtr;
                for (int i = 0; i < (ProgBfr.Length >> 1); i++)
                {
                    // Each word is complemented after being widened to int, which gives -word - 1;
                    // complementing the total then yields the word sum plus the word count minus
                    // 1. For the words 1 and 2, Result is -5 and the method returns 4.
                    Result += ~iPtr[i];
                }
            }
            return ~Result;
        }

        ///<summary>
        /// Scrambles or descrambles a byte buffer
        /// </summary>
        /// <param name="ProgBfr">date pointer and the number of char(s)/bytes(s) passed</param>
        /// <param name="Scram">true to scramble, false to descramble</param>
        private static void ScrambleBuffer(byte[] ProgBfr, bool Scram)
        {
            // A self-inverse pair of transforms applied byte by byte in place: 0x00 and 0xFF swap,
            // and every other byte has its bits permuted.
            for (int i = 0; i < ProgBfr.Length; i++)
            {
                byte mask = ProgBfr[i];
                // The bit permutation maps 0x00 and 0xFF onto themselves, so these two values are
                // swapped explicitly.
                if (mask == 0) { mask = 0xff; }
                else if (mask == 0xff) { mask = 0; }
                else if (Scram) { mask = (byte)((((mask << 1) & 0x0e) | ((mask >> 1) & 0x70) | ((mask >> 3) & 0x01) | ((mask << 3) & 0x80))); }
                else { mask = (byte)(((mask >> 1) & 0x07) | ((mask << 1) & 0xe0) | ((mask << 3) & 0x08) | ((mask >> 3) & 0x10)); }
                // Scrambling moves bits 0–2 up to 1–3, bits 5–7 down to 4–6, bit 3 to 0 and bit 4
                // to 7; descrambling reverses this, so 0x01 scrambles to 0x02 and back.
                ProgBfr[i] = mask;
            }
        }

        ///<summary>
        /// Replaces characters that are not allowed in a file name
        /// </summary>
        /// <param name="name">name to turn into a file name</param>
        private static string ToFileName(string name)
        {
            // A null or empty name is returned as it came.
            if (string.IsNullOrEmpty(name)) { return name; }
            char[] invalidChars = Path.GetInvalidFileNameChars();
            StringBuilder fileName = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                // Each character that is invalid in a file name becomes '_', so the length never
                // changes.
                fileName.Append(Array.IndexOf(invalidChars, c) >= 0 ? '_' : c);
            }
            return fileName.ToString();
        }

        ///<summary>
        /// Purges the receiving buffer of any pending response packets
        /// </summary>
        /// <param name="pSocket">socket to purge</param>
        private static void PurgeSocketRx(Socket pSocket)
        {
            // Reads and discards datagrams until none is queued; it does not wait for late
            // arrivals.
            byte[] s3GRxBuffer = new byte[700];
            EndPoint devEndPt = new IPEndPoint(0, 0);
            while (true)
            {
                if (pSocket.Available <= 0)
                {
                    break;
                }
                pSocket.ReceiveFrom(s3GRxBuffer, SocketFlags.None, ref devEndPt);
            }
        }
        #endregion
        #region UDP Protocol Codes
        /// <summary>
        /// The UDP port every device request is sent to.
        /// </summary>
        private const int OBROVEL_LISTENING_PORT = 21630;
        private const uint OBROVEL_MSG_SIGN = 0xAA4321BB;
        /// <summary>
        /// Reply flag that a device ORs into the request code.
        /// </summary>
        private const uint REPLY_MSG_TYPE = 0x40000000;
        private const uint ERROR_MSG_TYPE = 0x20000000;
        /// <summary>
        /// Request flags: NO_RESPONSE_MSG is used where no reply is read, and DELAYED_RESPONSE_MSG
        /// for broadcast requests whose replies are collected over time.
        /// </summary>
        private const uint NO_RESPONSE_MSG = 0x10000000;
        private const uint DELAYED_RESPONSE_MSG = 0x08000000;
        private const uint DEVCFG_MSG_TYPE = 0x9090;
        /// <summary>
        /// Request codes used for the MsgType field; only some of them are sent by this class.
        /// </summary>
        public const uint FWUPG_IPFW_INFO = 0x9091;
        private const uint FWUPG_FW_STATS = 0x9092;
        private const uint FWUPG_START = 0x9094;
        private const uint VB_DNLD_START = 0x9095;
        private const uint FWUPG_DATA_CONT = 0x9097;
        private const uint FWUPG_DATA_END = 0x9099;
        private const uint FWUPG_READ_FLASH = 0x909C;
        private const uint VBPROG_READ_FLASH = 0x909C;
        private const uint FWUPG_REBOOT = 0x90A4;
        /// <summary>
        /// Key carried in ErrorCode by both the reboot command and the firmware-config read.
        /// </summary>
        private const uint FW_REBOOT_KEY = 0xABCDEF99;
        private const uint FWUPG_SWITCH_TO_BL = 0x90A9;
        private const uint FWUPG_NEW_IP_ADDR = 0x90CC;
        private const uint UNLOCK_FEATURE = 0x90D6;
        private const uint FEATURE_STATUS = 0x90E0;
        private const uint SAVE_FLASH_CFG = 0x90E5;
        private const uint GET_FIRMWARE_CFG = 0x90E7;
        private const uint SET_FIRMWARE_CFG = 0x90E9;
        private const uint FWUPG_PROGRAM_ERASE = 0x90D1;
        #endregion

        #region UDP Status Codes
        //UDP Result Codes
        public const uint ERROR_NONE = 0;

        /// <summary>
        /// Host-side results that ProgramFirmware returns.
        /// </summary>
        public const uint ERROR_LOAD_FILE = 10;
        public const uint ERROR_FLASH_PROGRAM_FAILED = 20;
        public const uint ERROR_PARTIAL_PROGRAM = 30;
        /// <summary>
        /// GetResponse's timeout result, also returned by ProgramFirmware and RebootDevice.
        /// </summary>
        public const uint ERROR_NO_REPONSE = 10000;
        public const uint ERROR_FILE_UNKNOWN_PLATFORM = 10005;
        public const uint ERROR_FLASH_PROGRAM_FAILED_2 = 10010;
        public const uint ERROR_FLASH_PROGRAM_FAILED_3 = 10015;
        public const uint ERROR_NO_REPONSE_2 = 10020;

        /// <summary>
        /// Further result codes, one of which, ERROR_SIGN_MISMATCH, ProgramFirmware returns when no
        /// device is compatible.
        /// </summary>
        public const uint ERROR_MSG_UNDEF = 100;
        public const uint ERROR_CHANNEL_RANGE = 101;
        public const uint ERROR_SIGN_MISMATCH = 102;
        public const uint ERROR_COMMAND_FAILED = 103;
        public const uint FLASH_PROG_ERROR_0 = 110;
        public const uint FLASH_PROG_ERROR_1 = 111;
        public const uint FLASH_PROG_ERROR_2 = 112;
        public const uint FLASH_PROG_ERROR_3 = 113;
        public const uint FLASH_PROG_ERROR_4 = 114;
        public const uint FLASH_PROG_ERROR_5 = 115;
        public const uint FLASH_PROG_ERROR_6 = 116;
        public const uint FLASH_PROG_ERROR_7 = 117;
        public const uint FLASH_PROG_ERROR_8 = 118;
        const uint ERROR_ODD_ADDRESS = 150;
        const uint ERROR_OVER_MAX_LEN = 151;
        const uint ERROR_DATA_MISMATCH = 155;
        #endregion

        #region Data structure conversions
        /// <summary>
        /// Pack = 1 gives a 32-byte wire layout: six uints and then 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct msgGeneric
        {
            public uint MsgSign;
            public uint MsgType;
            public uint dwArg1;
            public uint dwArg2;
            public uint dwArg3;
            public uint dwArg4;
            /// <summary>
            /// bArg is marshaled as exactly 8 bytes; SetBootloaderMode checks its indices 6 and 7.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] bArg;
        };

        /// <summary>
        /// The 12-byte command and reply header, with ErrorCode also used for keys, session IDs and
        /// version values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct msgCmd
        {
            public UInt32 MsgSign;
            public UInt32 MsgType;
            public UInt32 ErrorCode;
        };

        /// <summary>
        /// The largest number of 16-bit words one data packet carries.
        /// </summary>
        private const uint MAX_PROG_WORDS = 256;

        /// <summary>
        /// A 16-byte header followed by 256 words, 528 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct msgFWUPG
        {
            public UInt32 MsgSign;
            public UInt32 MsgType;
            public UInt32 MsgCntr;
            public UInt32 BfrWordSize;
            /// <summary>
            /// The marshaled size is fixed at MAX_PROG_WORDS words no matter how many are real;
            /// BfrWordSize gives that count.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)MAX_PROG_WORDS)]
            public UInt16[] upgBfr;
        };

        /// <summary>
        /// An 80-byte layout: two uints and then three 8-element arrays of uint, float and byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct msgGenericEx
        {
            public UInt32 IP_Msg_Sign;
            public UInt32 MsgType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public uint[] iArg;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public float[] fArg;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] bArg;
        };

        /// <summary>
        /// Wraps the raw msgGenericEx that GetFirmwareConfig and SetFirmwareConfig exchange.
        /// </summary>
        public struct FirmwareConfig
        {
            public msgGenericEx data;
            public bool UseHexSwitch
            {
                get
                {
                    // The flag is on only when iArg[0] holds the exact tested value; any other
                    // content reads as off.
                    return (data.iArg[0] == 0xF8883355 ? true : false); 
                }
                set
                {
                    data.iArg[0] = (value ? 0xF8883355 : 0);
                }
            }
            /// <summary>
            /// Gives all three arrays their fixed 8-element size, so data marshals to the full 80
            /// bytes.
            /// </summary>
            public FirmwareConfig(uint messageType)
            {
                data = new msgGenericEx();
                data.iArg = new uint[8];
                data.bArg = new byte[8];
                data.fArg = new float[8];
                data.IP_Msg_Sign = OBROVEL_MSG_SIGN;
                data.MsgType = messageType;
            }

        }
        /// <summary>
        /// Two values are equal when their marshaled bytes match exactly.
        /// </summary>
        public static bool MemoryCompare(object arg1, object arg2)
        {
            byte[] bytes1 = _3GComms.StructureToByteArray(arg1);
            byte[] bytes2 = _3GComms.StructureToByteArray(arg2);
            return bytes1.SequenceEqual(bytes2);
        }

        /// <summary>
        /// Converts bytearray into its corresponding data struct
        /// </summary>
        /// <typeparam name="T">Data structure</typeparam>
        /// <param name="bytearray">bytes to be encoded</param>
        /// <returns>desired data structure</returns>
        public static T ByteArrayToStruct<T>(byte[] bytearray)
        {
            // Exactly Marshal.SizeOf(T) bytes are copied from the start of the array, so the array
            // must be at least that long.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            // Bytes past the struct size are ignored, and any bytes left over from an earlier
            // message are read as well.
            Marshal.Copy(bytearray, 0, ptr, size);
            T result = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);
            return result;
        }

        /// <summary>
        /// StructureToByteArray
        /// </summary>
        /// <param name="obj">Packet structure to convert to byte array</param>
        public static byte[] StructureToByteArray(object obj)
        {
            // The output length is the marshaled size of the struct, so the fixed array sizes set
            // the wire length.
            int size = Marshal.SizeOf(obj);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            // The bytes are copied into a managed array before the unmanaged block is freed.
            Marshal.StructureToPtr(obj, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
        #endregion

        #endregion
    }
}
