/*
 * Talks to one device over two sockets on the adapter address. The event socket carries
 * request/reply exchanges: the info handshake in the constructor, reading the program back,
 * setting registers, and writing and verifying flash. The timer socket is used only by
 * MonitorStatus for status polling. Online is set by the constructor's handshake and by
 * MonitorStatus, and the other operations return DeviceEchoFailure while it is false. The transfer
 * methods share eventMsgBuffer as their receive buffer and report progress through
 * fileTransferProgress.
 */
using System.Net;

namespace ObroVel
{
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System;
    using System.Threading;
    using System.Collections.Generic;

    // implements the communication layer
    internal class DeviceSession
    {
        /// <summary>
        /// Written into MsgSign of every request this class builds.
        /// </summary>
        private const uint CmdSignature = 0xAA4321BB;
        private const uint CmdReadBuffer = 0x909C;
        private const uint CmdGetStatus = 0x70D4;
        /// <summary>
        /// MonitorStatus matches incoming status replies against this value rather than
        /// CmdGetStatus.
        /// </summary>
        private const uint CmdStatusResponse = 0x400070D4;
        private const uint CmdGetVariable = 0x70DE;
        private const uint CmdSetVariable = 0x7106;
        private const uint CmdUploadFirmware = 0x9095;
        private const uint CmdUploadFWBlock = 0x9097;
        private const uint CmdUploadFWComplete = 0x9099;
        /// <summary>
        /// Sent as dwArg1 of the firmware upload start request.
        /// </summary>
        private const uint WriteFlashRange = 0x20161201;
        /// <summary>
        /// Return codes sit at 10000 and 20000, above the small codes passed back from deviceError,
        /// so callers can tell the sources apart.
        /// </summary>
        private const int DeviceEchoFailure = 10000;
        private const int TransferFailure = 20000;

        /// <summary>
        /// Request/reply socket used by the constructor, UploadFile, SetRegister, ProgramFlash and
        /// VerifyFlash.
        /// </summary>
        private Socket pEventSocket;
        private Socket pTimerSocket;
        /// <summary>
        /// Receive buffer reused by every GetResponse call on the event socket, so each call
        /// overwrites the previous reply.
        /// </summary>
        private Comms.ObroVelMsg eventMsgBuffer;

        private Device.HWInfo deviceInfo;

        private int ladderProgramChecksum;
        private int deviceProgramChecksum;

        /// <summary>
        /// Copied from RunMode of the last status reply seen by MonitorStatus.
        /// </summary>
        private bool ladderRunning;

        /// <summary>
        /// Volatile so a polling thread can read progress while a transfer runs on another thread.
        /// </summary>
        private volatile float fileTransferProgress;

        public bool Online { get; set; }

        // General Status.
        public bool MacroAutorun { get; set; }
        public bool MacroEnabled { get; set; }

        // Hardware Info.
        public string Hardware { get; set; }
        public string SerialNumber { get; set; }

        // Device IP info.
        public uint PollRate { get; set; }
        /// <summary>
        /// MonitorStatus divides this by PollRate to get how many unanswered polls are allowed.
        /// </summary>
        public uint TimeoutThreshold { get; set; } = 5000;
        public uint TimeoutCounter { get; set; }
        public IPAddress DeviceIP { get; set; }
        public byte DeviceID => DeviceIP?.GetAddressBytes()[3] ?? 0;

        public IPAddress AdapterIP { get; set; }

        public IPEndPoint DeviceEndPoint => Comms.GetEndPoint(DeviceIP);
        public IPEndPoint AdapterEndPoint => Comms.GetEndPoint(AdapterIP);

        public Device.HWInfo DeviceInfo
        {
            get
            {
                return deviceInfo;
            }
        }

        // Device status (10 pt local copy)
        public Device.Status DeviceStatus { get; private set; }

        /// return 0-100 if in progress, -1 when finished
        // Gets the progress of upload and download from the ObroVel
        public float FileTransferProgress
        {
            get
            {
                return fileTransferProgress;
            }
        }

        /// <summary>
        /// Sends the info request and waits up to 2000 ms. On a reply it sets Online, and errorCode
        /// comes from HWInfo.Create. On failure Online stays false.
        /// </summary>
        public DeviceSession(IPAddress adapterIP, IPAddress deviceIP, uint devicePollRate, out int errorCode)
        {
            pEventSocket = Comms.CreateObroVelSocket(adapterIP, 0);
            pTimerSocket = Comms.CreateObroVelSocket(adapterIP, 0);

            DeviceIP = deviceIP;
            AdapterIP = adapterIP;

            Thread.Sleep(10);

            PollRate = devicePollRate;

            int deviceError = 0;
            int deviceResponse = 0;

            Comms.msgCmd msg = new Comms.msgCmd();
            msg.MsgSign = CmdSignature;
            msg.MsgType = Comms.FWUPG_IPFW_INFO;

            Comms.SendMessage(pEventSocket, msg, DeviceEndPoint);
            deviceResponse = Comms.GetResponse<Comms.ObroVelMsg>(pEventSocket, ref eventMsgBuffer, Comms.FWUPG_IPFW_INFO, 2000, out deviceError);
            // handle device response
            if (deviceResponse < 0)
            {
                // A negative response leaves the error code in deviceError; -2 means no echo, which
                // is reported as DeviceEchoFailure.
                errorCode = deviceError;

                if (deviceResponse == -2)
                    errorCode = DeviceEchoFailure;
            }
            else
            {
                Online = true;

                deviceInfo = Device.HWInfo.Create(eventMsgBuffer.msgDevInfo, out errorCode);
            }
        }

        /// <summary>
        /// Releases both sockets when the session is collected.
        /// </summary>
        ~DeviceSession()
        {
            pEventSocket.Dispose();
            pTimerSocket.Dispose();
        }

        // Uploads a file to the ObroVel.
        // Arguments: xmlFileBuffer --> byte buffer to store ladder and subroutine/function contents.
        // Returns 0 on success, 10000 when no handshake, 20000 on error
        public int UploadFile(byte[] xmlFileBuffer)
        {
            if (!Online)
                return DeviceEchoFailure;

            int deviceResponse = 0;
            int markerIndex = 0;
            int compSize = 0;

            // STEP 1: Download uploadable xml content.
            Comms.msgGeneric msgUpload = new Comms.msgGeneric
            {
                MsgSign = CmdSignature
            };

            int offset = 0;
            int fileSize = 0;

            byte[] compFileBuffer = new byte[Comms.PROG_BFR_SZ];

            fileTransferProgress = 0;
            // The loop ends on the end marker, after fileSize bytes, or on a receive or bounds
            // failure (offset -1).
            do
            {
                // dwArg1 is the word offset to read from and dwArg2 the number of words requested.
                msgUpload.dwArg1 = (uint)offset;
                msgUpload.dwArg2 = Comms.MAX_PROG_WORDS;
                msgUpload.MsgType = CmdReadBuffer;

                Comms.SendMessage(pEventSocket, msgUpload, DeviceEndPoint);

                deviceResponse = 0;
                if (Comms.GetResponse<Comms.ObroVelMsg>(pEventSocket, ref eventMsgBuffer, CmdReadBuffer, 5000, out deviceResponse) != 0)
                {
                    offset = -1;
                    break;
                }

                // Compared with offset*2 below, so it is the total file size in bytes.
                fileSize = (int)eventMsgBuffer.fwUpgrade.MsgCntr;

                byte[] blockBytes = Comms.WordArrayToByteArray(eventMsgBuffer.fwUpgrade.upgBfr);
                long blockLength = (long)eventMsgBuffer.fwUpgrade.BfrWordSize * 2;

                // Rejects a block that claims more bytes than it carries, or that would run past
                // compFileBuffer.
                if (blockLength > blockBytes.Length || offset * 2L + blockLength > compFileBuffer.Length)
                {
                    offset = -1;
                    break;
                }

                Array.Copy(blockBytes, 0, compFileBuffer, offset * 2, (int)blockLength);
                offset += (int)eventMsgBuffer.fwUpgrade.BfrWordSize;

                // For example, a first block of 256 words with fileSize 2048 gives 512/2048*100 =
                // 25.
                fileTransferProgress = (float)(offset * 2) / (float)fileSize * 100;

                // The whole buffer is decoded again each round. ASCII gives one char per byte, so
                // the index is a byte position.
                markerIndex = Encoding.ASCII.GetString(compFileBuffer).IndexOf("\0@Cr0EnD");

            } while (markerIndex == -1 && offset * 2 < fileSize);
            // Turns the word offset into bytes; when the marker was not found markerIndex is -1,
            // giving offset*2-2.
            offset *= 2;
            // An error offset of -1 stays non-positive here. markerIndex is then 0 or -1, giving
            // -3 or -4, so the result is still TransferFailure.
            offset += markerIndex - 1;

            fileTransferProgress = -1;

            if (offset > 0)
            {
                // After the 8-character marker come a 4-byte size read with BitConverter in
                // machine byte order, then 2 skipped bytes, then the compressed data.
                markerIndex = Encoding.ASCII.GetString(compFileBuffer).IndexOf("Z1pSt@Rt");

                if (markerIndex == -1)
                {
                    offset = -1;
                }
                else
                {
                    // Z1p Start
                    markerIndex += 8;

                    if (markerIndex + sizeof(int) > compFileBuffer.Length)
                    {
                        compSize = -1;
                    }
                    else
                    {
                        compSize = BitConverter.ToInt32(compFileBuffer, markerIndex);
                        compSize -= sizeof(int); //remove crc32 from compressed size
                    }
                    markerIndex += 4;

                    // skip checksum
                    markerIndex += 2;

                    // Protection against overflow
                    if (compSize < 0 || (long)compSize + markerIndex >= compFileBuffer.Length)
                    {
                        offset = -1;
                    }
                    else
                    {
                        byte[] compressedData = new byte[compSize];
                        Array.Copy(compFileBuffer, markerIndex, compressedData, 0, compSize);

                        var xmlFile = Comms.Decompress(compressedData);

                        // Fills the caller's buffer from index 0.
                        Array.Copy(xmlFile, 0, xmlFileBuffer, 0, xmlFile.Length);
                    }
                }
            }

            // A non-positive offset means the marker search failed or a block failed.
            return (offset <= 0 ? TransferFailure : 0);
        }

        // Monitors the status of the ObroVel
        // Status --> device status returned back to caller
        // Return --> -1 error, otherwise number of updates received
        public int MonitorStatus(ref Device.Status pDeviceStatus, bool monitorRuntime)
        {
            // Update Device Status (get status)
            Comms.ObroVelMsg msg = new Comms.ObroVelMsg();

            Comms.msgCmd msgCmd = new Comms.msgCmd();
            msgCmd.MsgSign = CmdSignature;
            msgCmd.MsgType = CmdGetStatus;
            // monitorRuntime selects the ErrorCode value sent with the request.
            msgCmd.ErrorCode = (uint)(monitorRuntime ? 0xAA55 : 0);

            // send GetRegister message
            Comms.SendMessage(pTimerSocket, msgCmd, DeviceEndPoint);

            // With TimeoutThreshold 5000 and PollRate 100 the limit is 50, so the 51st call
            // without received data marks the device offline. The counter is reset so the next
            // window starts again. The division is integer, so 5000/3000 gives 1.
            if (++TimeoutCounter > TimeoutThreshold / PollRate)
            {
                Online = false;
                pDeviceStatus = Device.Status.Empty;
                TimeoutCounter = 0;
            }

            int dataTx = 0;

            while (pTimerSocket.Available > 0)
            {
                // Get message structure
                byte[] devMsg = Comms.StructureToByteArray(msg);

                int bytesRead = pTimerSocket.Receive(devMsg, devMsg.Length, SocketFlags.None);

                msg = Comms.ByteArrayToStruct<Comms.ObroVelMsg>(devMsg);

                if (bytesRead <= 0)
                    break;

                // Any received datagram resets the count, not only status replies.
                TimeoutCounter = 0;

                // check response type
                if (msg.MsgType == CmdGetVariable)
                {
                    // force null terminated string
                    if (msg.msgString.ByteCount < msg.msgString.StrData.Length)
                        msg.msgString.StrData[msg.msgString.ByteCount] = 0;
                    else
                        msg.msgString.StrData[msg.msgString.StrData.Length - 1] = 0;
                }
                else if (msg.MsgType == CmdStatusResponse)
                {
                    Online = true;

                    pDeviceStatus = msg.status;
                    ladderRunning = msg.status.RunMode;
                    // The loop stops after the first status reply, so dataTx is 0 here. A
                    // plcDataSize not smaller than updates.Length drops the session offline.
                    if (msg.status.plcDataSize > 0)
                    {
                        if (dataTx + msg.status.plcDataSize < pDeviceStatus.updates.Length)
                        {
                            msg.status.updates.CopyTo(pDeviceStatus.updates, dataTx);
                            dataTx += msg.status.plcDataSize;
                        }
                        else
                        {
                            Online = false;
                            pDeviceStatus = Device.Status.Empty;
                            TimeoutCounter = 0;
                        }
                    }
                    break;
                }
            }

            // Returns the update count of the status reply, 0 if none arrived, or -1 once offline.
            return (Online ? dataTx : -1);
        }

        public int CreateDownloadBuffer(string projectPath, out int checksum, out int downloadSize)
        {
            checksum = 0;
            downloadSize = 0;

            return 0;
        }

        // Sets a Register value
        public int SetRegister(byte fileType, byte index, double value)
        {
            if (!Online)
                return DeviceEchoFailure;

            Comms.msgSetRegisterValue tempMsg = new Comms.msgSetRegisterValue();
            tempMsg.MsgSign = CmdSignature;
            tempMsg.MsgType = CmdSetVariable;

            tempMsg.fileType = fileType;
            tempMsg.fileIndex = index;

            switch (fileType)
            {
                case 1: // ALR
                    tempMsg.valueFloat = (float)value;
                    break;
                case 7: // TMR
                case 12: // CTR
                    tempMsg.valueInt = (short)(value);
                    break;
                default: // BIN
                    tempMsg.valueBin = value == 0 ? false : true;
                    break;
            }

            // send GetRegister message, no errors reported by device
            Comms.SendMessage(pEventSocket, tempMsg, DeviceEndPoint);

            return 0;
        }

        // Programs the Flash
        // Handles the communication from device - sends 256 halfwords at a time
        // Return --> 0 on success
        public unsafe int ProgramFlash(Device.FirmwareProgram pProgram)
        {
            // check for handshake
            if (!Online)
                return DeviceEchoFailure;

            // check if image is available
            if (pProgram.size == 0)
                return TransferFailure;

            Comms.msgGeneric msgUpload = new Comms.msgGeneric();
            Comms.msgFWUPG msgProg = new Comms.msgFWUPG();

            msgUpload.MsgSign = CmdSignature;
            msgUpload.MsgType = CmdUploadFirmware;

            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.ToLocalTime();
            // Seconds since 1970-01-01, both in local time, truncated to uint.
            TimeSpan span = dateTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local));

            uint progTime = 0;

            progTime = (uint)span.TotalSeconds;

            msgUpload.dwArg1 = WriteFlashRange;
            // The byte size is halved to a word count, e.g. 1024 bytes gives 512.
            msgUpload.dwArg2 = pProgram.size / 2;
            msgUpload.dwArg3 = (uint)pProgram.checksum;

            msgUpload.dwArg4 = progTime;

            Comms.SendMessage(pEventSocket, msgUpload, DeviceEndPoint);

            int deviceResponse = 0;
            int deviceError = 0;

            deviceResponse = Comms.GetResponse<Comms.ObroVelMsg>(pEventSocket, ref eventMsgBuffer, CmdUploadFirmware, 1000, out deviceError);

            if (deviceResponse < 0) // Error from GetResponse indicates that the handshake timed out.
            {
                if (deviceResponse == -1)
                    return deviceError; // Return error code (cast to int).
                else
                    return DeviceEchoFailure;
            }

            fixed (byte* pFlashData = pProgram.buffer)
            {
                // Pins the byte array and reads it as 16-bit words in machine byte order.
                ushort* pBuffer = (ushort*)pFlashData;
                uint msgIndex = 1;
                uint i = 0;
                uint bufferSize = pProgram.size / 2;
                fileTransferProgress = 0.0f;

                // Go through entire buffer and build UPGBUfrs.
                for (int j = 0; j < bufferSize; j++)
                {
                    msgProg.upgBfr[i++] = pBuffer[j];

                    // A block is sent when it is full or at the last word. With MAX_PROG_WORDS of
                    // 256 and 600 words, blocks of 256, 256 and 88 go out, numbered 1 to 3.
                    if (i != Comms.MAX_PROG_WORDS && j != bufferSize - 1)
                        continue;

                    msgProg.BfrWordSize = i;
                    msgProg.MsgCntr = msgIndex++;
                    msgProg.MsgType = CmdUploadFWBlock;
                    msgProg.MsgSign = CmdSignature;
                    i = 0;

                    deviceResponse = -1;

                    int retry = 100;
                    byte[] arrMsg = Comms.StructureToByteArray(msgProg);

                    // deviceResponse starts at -1, so each block is sent at least once. The send
                    // is repeated only while SendTo returns a negative count, up to 100 tries.
                    while (deviceResponse < 0 && retry-- > 0)
                    {
                        deviceResponse = pEventSocket.SendTo(arrMsg, arrMsg.Length, SocketFlags.None, DeviceEndPoint);
                        Thread.Sleep(10);
                    }

                    deviceResponse = Comms.GetResponse<Comms.ObroVelMsg>(pEventSocket, ref eventMsgBuffer, CmdUploadFWBlock, 2000, out deviceError);

                    if (deviceResponse < 0)
                        break;

                    // Based on the last word index, so the final block shows 599/600 rather than
                    // 100.
                    fileTransferProgress = (j / (float)bufferSize) * 100.0f;
                    Thread.Sleep(20);
                }
            }
            // Send end program message.
            if (deviceResponse >= 0)
            {
                // Sent only when every block was acknowledged.
                msgUpload = new Comms.msgGeneric();
                msgUpload.MsgSign = CmdSignature;
                msgUpload.MsgType = CmdUploadFWComplete;
                msgUpload.dwArg1 = pProgram.xmlOffset;

                Comms.SendMessage(pEventSocket, msgUpload, DeviceEndPoint);
                deviceResponse = Comms.GetResponse<Comms.ObroVelMsg>(pEventSocket, ref eventMsgBuffer, CmdUploadFWComplete, 2000, out deviceError);
            }

            if (deviceResponse < 0)
            {
                if (deviceResponse == -1)
                    return deviceError; // Return error code (cast to int).
                return DeviceEchoFailure;
            }

            // -1 tells progress readers the transfer has finished.
            fileTransferProgress = -1;
            System.Threading.Thread.Sleep(10);
            return 0;
        }

        // Verifies the download
        public int VerifyFlash(Device.FirmwareProgram pProgram)
        {
            if (!Online)
                return DeviceEchoFailure;

            if (pProgram.size == 0)
                return 0;

            eventMsgBuffer.MsgSign = CmdSignature;
            // Rounds up to whole words, e.g. 5 bytes gives 3.
            int bufferSize = (int)Math.Ceiling(pProgram.size / 2.0f);
            var upgBuffer = Comms.ByteArrayToWordArray(pProgram.buffer); // Create buffer for verification.
            int deviceError = 0;
            int deviceResponse = 0;
            int i = 0;
            fileTransferProgress = 0.0f;

            while (i < bufferSize)
            {
                Comms.msgGeneric verifyMsg = new Comms.msgGeneric();
                verifyMsg.MsgSign = CmdSignature;
                verifyMsg.MsgType = CmdReadBuffer;
                // i advances through the comparison loop below, so each request starts where the
                // last comparison stopped.
                verifyMsg.dwArg1 = (uint)i;
                verifyMsg.dwArg2 = Comms.MAX_PROG_WORDS;

                Comms.SendMessage(pEventSocket, verifyMsg, DeviceEndPoint);

                deviceResponse = Comms.GetResponse<Comms.ObroVelMsg>(pEventSocket, ref eventMsgBuffer, CmdReadBuffer, 2000, out deviceError);

                if (deviceResponse < 0)
                    break;

                fileTransferProgress = (i / (float)bufferSize) * 100;

                for (uint j = 0; j < Comms.MAX_PROG_WORDS && i < bufferSize; j++, i++)
                {
                    // Check for upgBfr matches and take flash filler into account.
                    if (upgBuffer[i] != eventMsgBuffer.fwUpgrade.upgBfr[j] && i < bufferSize - 1)
                    {
                        deviceResponse = -1;
                        break;
                    }
                }
                if (deviceResponse < 0)
                    break;

                Thread.Sleep(100);
            }

            fileTransferProgress = -1;
            // Success needs every word reached and no failed response.
            return (i == bufferSize && deviceResponse >= 0) ? 0 : deviceResponse;
        }
    }


}
