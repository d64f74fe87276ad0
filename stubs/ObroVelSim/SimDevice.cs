// Stand-in for ObroVel controller hardware, which is not available here.
// One simulated device: its state and its answers to the UDP requests that VallaRio sends
// (port 21630, and the legacy I/O status protocol on port 44818). Written from what the
// program's callers send and expect; see shared/PROTOCOL.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ObroVelSim
{
    class SimDevice
    {
        const uint Sign = 0xAA4321BB, ReplyFlag = 0x40000000, ErrorFlag = 0x20000000, NoResponse = 0x10000000;
        const uint Info = 0x9091, FwStart = 0x9094, LadderStart = 0x9095, Data = 0x9097, End = 0x9099, ReadFlash = 0x909C,
            Reboot = 0x90A4, ToBootloader = 0x90A9, NewIp = 0x90CC, Erase = 0x90D1, Unlock = 0x90D6, GetFwCfg = 0x90E7,
            SetFwCfg = 0x90E9, ClearRuntime = 0x90EF, Run = 0x70CA, Stop = 0x70B6, Status = 0x70D4, GetCfg = 0x70FC,
            SetCfg = 0x7101, SetRegister = 0x7106;
        // Error codes as the program names them (ObroVel.Comms ERROR_*).
        const uint ErrMsgUndef = 100, ErrRange = 101, ErrSign = 102, ErrFailed = 103, ErrSequence = 111, ErrIncomplete = 112,
            ErrOverMax = 151, ErrMismatch = 155, ErrNoArmEnable = 200, ErrGenuineId = 355, AlreadyInBootloader = 0xAA55AA55;
        public const byte FeatExtLookup = 0x01, FeatArmEnable = 0x20, FeatModbus = 0x40;
        const int MaxLadderBytes = 131122;

        public readonly byte Id;
        public readonly ushort HwRev;
        public ushort FwVersion;                 // major << 8 | hundredths
        public ushort BlVersion = 0x0203;        // bootloader 2.03
        public readonly byte[] Mac;
        public byte Features = FeatArmEnable;
        public bool Mute;                        // receives everything, answers nothing
        public bool Twice;                       // sends every answer twice
        public bool Running, InBootloader, HexSwitch, RuntimeError;
        public uint SessionId;
        byte[] config = new byte[72];            // msgGenericEx payload: iArg[8], fArg[8], bArg[8]
        byte[] ladder;                           // stored ladder image, as downloaded
        int ladderChecksum;
        uint ladderDate;
        byte inputs, outputs;
        readonly Dictionary<ulong, uint> registers = new Dictionary<ulong, uint>();
        ushort pendingFw;

        enum Transfer { None, Firmware, Ladder }
        Transfer xfer;
        byte[] xferBuf;
        int xferBytes;
        uint xferNextCntr, xferChecksum, xferArg4;

        public Socket Udp, Legacy;

        public SimDevice(byte id, ushort hwRev, ushort fwVersion)
        {
            Id = id; HwRev = hwRev; FwVersion = fwVersion;
            Mac = new byte[] { 0x02, 0x4F, 0x42, 0x56, 0x00, id };
            DefaultConfig();
        }

        public IPAddress Address => new IPAddress(new byte[] { 127, 0, 0, Id });

        void DefaultConfig()
        {
            config = new byte[72];
            SetIArg(2, BitConverter.ToUInt32(new byte[] { 127, 0, 0, Id }, 0));
            SetIArg(3, BitConverter.ToUInt32(new byte[] { 255, 0, 0, 0 }, 0));
            SetIArg(4, BitConverter.ToUInt32(new byte[] { 127, 0, 0, 1 }, 0));
        }

        uint IArg(int i) => BitConverter.ToUInt32(config, i * 4);
        void SetIArg(int i, uint v) => BitConverter.GetBytes(v).CopyTo(config, i * 4);
        bool RemoteIO => (IArg(5) & 0x02) != 0;

        byte StatusBits => (byte)((Features & (FeatExtLookup | FeatArmEnable | FeatModbus)) | (RemoteIO ? 0x02 : 0) | 0x04
            | (RuntimeError ? 0x08 : 0) | (HexSwitch ? 0x10 : 0));

        uint LadderModel => (HwRev >= 0x5732 && HwRev <= 0x5734 && FwVersion < 0x0806) ? 0x20150521u : 0x20161201u;

        public static string Version(ushort v) => string.Format("{0}.{1:00}", v >> 8, v & 0xFF);

        void Log(string text) => Console.WriteLine("[{0}] {1}", Id, text);

        // ---- replies ----
        static byte[] Build(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) write(w);
            return ms.ToArray();
        }
        static byte[] Ack(uint code, uint arg = 0) => Build(w => { w.Write(Sign); w.Write(ReplyFlag | code); w.Write(arg); });
        static byte[] Nack(uint code, uint err) => Build(w => { w.Write(Sign); w.Write(ReplyFlag | ErrorFlag | code); w.Write(err); });

        byte[] InfoReply() => Build(w =>
        {
            w.Write(Sign); w.Write(ReplyFlag | Info);
            w.Write((uint)ladderChecksum);
            w.Write((uint)HwRev << 16 | BlVersion);
            w.Write((uint)FwVersion);
            w.Write(LadderModel);
            if (InBootloader) w.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0xAA, 0x55 });
            else { w.Write((byte)(Running ? 1 : 0)); w.Write(StatusBits); w.Write(Mac); }
            w.Write(0x945D393Fu);                                  // dataFormat (Comms.EXT_FORMAT_1)
            bool pic5733 = HwRev >= 0x5732 && HwRev <= 0x5734;     // ladderSpec: CPU, flash base/size, RAM base/size
            w.Write(0u);
            w.Write(pic5733 ? 0x9D033000u : 0x9D078000u); w.Write(pic5733 ? 0x40000u : 0x8000u);
            w.Write(pic5733 ? 0xA0007800u : 0x8001FC00u); w.Write(pic5733 ? 0x800u : 0x400u);
            w.Write(Mac);                                          // serial
            w.Write((ushort)0);                                    // status bit0 = bootloader activation (not set)
        });

        byte[] ConfigReply(uint code) => Build(w => { w.Write(Sign); w.Write(ReplyFlag | code); w.Write(config); });

        // ---- checksums, as the program computes them ----
        static int FlashChecksum(byte[] b, int start, int end)      // Comms.CalcFlashCSum over b[start, end)
        {
            int sum = 0;
            for (int i = start; i + 1 < end; i += 2)
            {
                ushort w = (ushort)(b[i] | b[i + 1] << 8);
                sum += (w & 0x80) != 0 ? ~w : w;
            }
            return sum & 0xFFFFF;
        }
        static int FirmwareChecksum(byte[] b)                        // Comms.CalcFirmwareCSum
        {
            int sum = 0;
            for (int i = 0; i + 1 < b.Length; i += 2) sum += ~(int)(ushort)(b[i] | b[i + 1] << 8);
            return ~sum;
        }
        static void Descramble(byte[] b)                              // Comms.ScrambleBuffer(b, false)
        {
            for (int i = 0; i < b.Length; i++)
            {
                int t = b[i];
                b[i] = t == 0 ? (byte)0xFF : t == 0xFF ? (byte)0 :
                    (byte)(((t >> 1) & 0x07) | ((t << 1) & 0xE0) | ((t << 3) & 0x08) | ((t >> 3) & 0x10));
            }
        }
        static int IndexOf(byte[] hay, string needle)
        {
            byte[] n = Encoding.ASCII.GetBytes(needle);
            for (int i = 0; i + n.Length <= hay.Length; i++)
            {
                int j = 0;
                while (j < n.Length && hay[i + j] == n[j]) j++;
                if (j == n.Length) return i;
            }
            return -1;
        }
        string[] FirmwareSigns => HwRev >= 0x5732 && HwRev <= 0x5734 ? new[] { "PIC32++5733" }
            : HwRev == 0x8732 ? new[] { "PIC32++8732", "PIC32+C8732" } : new[] { "3GFW+++REV" };

        // ---- UDP 21630 ----
        public byte[] Handle(byte[] d, int len, IPEndPoint from, bool broadcast)
        {
            if (len < 12 || BitConverter.ToUInt32(d, 0) != Sign) { Log("ignored datagram without signature from " + from); return null; }
            uint type = BitConverter.ToUInt32(d, 4);
            if ((type & ReplyFlag) != 0) return null;
            uint code = type & 0xFFFF, arg = BitConverter.ToUInt32(d, 8);
            bool quiet = (type & NoResponse) != 0;
            string tag = string.Format("0x{0:X8}{1} from {2}", type, broadcast ? " (broadcast)" : "", from);
            if (Mute) { Log(tag + ": muted, no answer"); return null; }
            if (broadcast && xfer == Transfer.None && (code == Data || code == End)) return null;
            if (InBootloader && code != Info && code != ToBootloader && code != FwStart && code != Data && code != End && code != Reboot)
            {
                Log(tag + ": ignored in bootloader mode");
                return null;
            }
            string what; byte[] reply;
            switch (code)
            {
                case Info:
                    if (InBootloader && arg != 0) SessionId = arg;
                    what = InBootloader ? "info (bootloader form, session " + SessionId.ToString("X") + ")" : "info";
                    reply = InfoReply();
                    break;
                case GetCfg: what = "config get"; reply = ConfigReply(GetCfg); break;
                case SetCfg:
                    Array.Clear(config, 0, config.Length);
                    Array.Copy(d, 8, config, 0, Math.Min(72, len - 8));
                    what = "config set, NetworkIP " + new IPAddress(IArg(2)) + ", mode 0x" + IArg(5).ToString("X") + ", remote IO " + RemoteIO;
                    // The device's ID (the last address octet) is its own; only the network part is taken.
                    config[11] = Id;
                    reply = ConfigReply(SetCfg);
                    break;
                case Run: Running = true; what = "ladder run"; reply = null; quiet = true; break;
                case Stop: Running = false; what = "ladder stop"; reply = null; quiet = true; break;
                case Erase:
                    if (arg != 0x57333375) { what = "factory reset, wrong key"; reply = Nack(code, ErrFailed); break; }
                    DefaultConfig(); ladder = null; ladderChecksum = 0; ladderDate = 0; Running = false; RuntimeError = false;
                    registers.Clear(); inputs = outputs = 0; xfer = Transfer.None;
                    what = "factory reset"; reply = Ack(code);
                    break;
                case Reboot:
                    if (arg != 0xABCDEF99) { what = "reboot, wrong key"; reply = Nack(code, ErrFailed); break; }
                    InBootloader = false; SessionId = 0; xfer = Transfer.None;
                    if (pendingFw != 0) { FwVersion = pendingFw; pendingFw = 0; }
                    Running = ladder != null;
                    what = "reboot, firmware " + Version(FwVersion); reply = Ack(code);
                    break;
                case ToBootloader:
                    if (InBootloader)
                    {
                        if (arg != 0) SessionId = arg;
                        what = "bootloader: already there"; reply = Nack(code, AlreadyInBootloader);
                        break;
                    }
                    InBootloader = true; SessionId = arg; Running = false; xfer = Transfer.None;
                    what = "bootloader mode, session " + arg.ToString("X"); reply = Ack(code);
                    break;
                case FwStart: reply = FirmwareStart(d, out what); break;
                case LadderStart: reply = LadderDownloadStart(d, out what); break;
                case Data: reply = DataBlock(d, len, out what); break;
                case End:
                    if (xfer == Transfer.Firmware) reply = FirmwareEnd(arg, out what);
                    else if (xfer == Transfer.Ladder) reply = LadderEnd(arg, out what);
                    else { what = "end without a transfer"; reply = Nack(code, ErrMsgUndef); }
                    break;
                case ReadFlash: reply = Upload(d, out what); break;
                case Status:
                    what = "status" + (arg == 0xAA55 ? " (monitor)" : "");
                    uint bits = (Running ? 0u : 1u) | ((Features & FeatExtLookup) != 0 ? 2u : 0u) | (arg == 0xAA55 ? 4u : 0u) | (RemoteIO ? 8u : 0u) | 0x10u;
                    reply = Build(w => { w.Write(Sign); w.Write(ReplyFlag | Status); w.Write(ladderChecksum); w.Write(ladderDate); w.Write(bits); w.Write((ushort)0); });
                    break;
                case SetRegister:
                    {
                        uint file = len >= 20 ? BitConverter.ToUInt32(d, 8) : 0, index = len >= 20 ? BitConverter.ToUInt32(d, 12) : 0, value = len >= 20 ? BitConverter.ToUInt32(d, 16) : 0;
                        registers[(ulong)file << 32 | index] = value;
                        if ((file == 0x0A || file == 0x0B) && index < 8)
                        {
                            byte mask = (byte)(1 << (int)index);
                            if (file == 0x0A) inputs = (byte)(value != 0 ? inputs | mask : inputs & ~mask);
                            else outputs = (byte)(value != 0 ? outputs | mask : outputs & ~mask);
                        }
                        what = string.Format("set register file {0} index {1} = 0x{2:X}", file, index, value); reply = null; quiet = true;
                        break;
                    }
                case ClearRuntime:
                    if (arg == 0x57399375) RuntimeError = false;
                    what = "runtime error clear"; reply = null; quiet = true; break;
                case GetFwCfg:
                    what = "hex switch get (" + HexSwitch + ")";
                    reply = Build(w => { w.Write(Sign); w.Write(ReplyFlag | GetFwCfg); w.Write(HexSwitch ? 0xF8883355u : 0u); w.Write(new byte[68]); });
                    break;
                case SetFwCfg:
                    HexSwitch = arg == 0xF8883355; what = "hex switch set " + HexSwitch; reply = null; quiet = true; break;
                case NewIp:
                    if (arg == 0xFFAACC55 && len >= 16)
                    {
                        byte[] a = BitConverter.GetBytes(BitConverter.ToUInt32(d, 12));
                        SetIArg(2, BitConverter.ToUInt32(new byte[] { a[0], a[1], a[2], Id }, 0));
                    }
                    what = "auto-configure, NetworkIP " + new IPAddress(IArg(2)); reply = null; quiet = true; break;
                case Unlock:
                    what = string.Format("feature activation {0} (key of {1} chars): refused", len >= 16 ? BitConverter.ToUInt32(d, 8) : 0, len >= 16 ? BitConverter.ToUInt32(d, 12) : 0);
                    reply = Nack(code, ErrGenuineId);
                    break;
                default: what = "unknown command"; reply = broadcast ? null : Nack(code, ErrMsgUndef); break;
            }
            if (quiet) reply = null;
            string result = reply == null ? "no reply" : (BitConverter.ToUInt32(reply, 4) & ErrorFlag) != 0 ? "NACK " + (BitConverter.ToUInt32(reply, 8) > 0xFFFF ? "0x" + BitConverter.ToUInt32(reply, 8).ToString("X8") : BitConverter.ToUInt32(reply, 8).ToString()) : "ACK";
            Log(tag + ": " + what + " -> " + result);
            return reply;
        }

        byte[] FirmwareStart(byte[] d, out string what)
        {
            uint key = BitConverter.ToUInt32(d, 8), words = BitConverter.ToUInt32(d, 12), session = BitConverter.ToUInt32(d, 20);
            if (!InBootloader) { what = "firmware start outside bootloader mode"; return Nack(FwStart, ErrFailed); }
            if (SessionId != 0 && session != SessionId) { what = "firmware start, session " + session.ToString("X") + " is not " + SessionId.ToString("X"); return Nack(FwStart, ErrFailed); }
            if (words == 0 || words > 0x200000) { what = "firmware start, bad size"; return Nack(FwStart, ErrOverMax); }
            BeginTransfer(Transfer.Firmware, words, BitConverter.ToUInt32(d, 16), session);
            what = string.Format("firmware start, key 0x{0:X8}, {1} words, checksum 0x{2:X8}", key, words, xferChecksum);
            return Ack(FwStart);
        }

        byte[] LadderDownloadStart(byte[] d, out string what)
        {
            uint words = BitConverter.ToUInt32(d, 12);
            if ((Features & FeatArmEnable) == 0) { what = "ladder download start refused: no Arm Enable"; return Nack(LadderStart, ErrNoArmEnable); }
            if (words == 0 || words * 2 > MaxLadderBytes) { what = "ladder download start, bad size"; return Nack(LadderStart, ErrOverMax); }
            Running = false;
            BeginTransfer(Transfer.Ladder, words, BitConverter.ToUInt32(d, 16), BitConverter.ToUInt32(d, 20));
            what = string.Format("ladder download start, model 0x{0:X8}, {1} bytes, checksum 0x{2:X}", BitConverter.ToUInt32(d, 8), words * 2, xferChecksum);
            return Ack(LadderStart);
        }

        void BeginTransfer(Transfer kind, uint words, uint checksum, uint arg4)
        {
            xfer = kind; xferBuf = new byte[words * 2]; xferBytes = 0; xferNextCntr = 1; xferChecksum = checksum; xferArg4 = arg4;
        }

        byte[] DataBlock(byte[] d, int len, out string what)
        {
            if (xfer == Transfer.None) { what = "data without a transfer"; return Nack(Data, ErrMsgUndef); }
            uint cntr = BitConverter.ToUInt32(d, 8), words = len >= 16 ? BitConverter.ToUInt32(d, 12) : 0;
            what = string.Format("{0} data block {1}, {2} words", xfer == Transfer.Firmware ? "firmware" : "ladder", cntr, words);
            if (cntr + 1 == xferNextCntr) return Ack(Data, cntr);                 // repeated block
            if (cntr != xferNextCntr) { what += ", expected block " + xferNextCntr; return Nack(Data, ErrSequence); }
            if (words == 0 || words > 256 || len < 16 + words * 2 || xferBytes + words * 2 > xferBuf.Length) { what += ", bad length"; return Nack(Data, ErrOverMax); }
            Array.Copy(d, 16, xferBuf, xferBytes, (int)words * 2);
            xferBytes += (int)words * 2;
            xferNextCntr++;
            return Ack(Data, cntr);
        }

        byte[] FirmwareEnd(uint versionArg, out string what)
        {
            if (xferBytes != xferBuf.Length) { what = string.Format("firmware end after {0} of {1} bytes", xferBytes, xferBuf.Length); return Nack(End, ErrIncomplete); }
            byte[] image = (byte[])xferBuf.Clone();
            Descramble(image);
            int sum = FirmwareChecksum(image);
            if (sum != (int)xferChecksum) { what = string.Format("firmware end, checksum 0x{0:X8} is not 0x{1:X8}", sum, xferChecksum); return Nack(End, ErrMismatch); }
            int at = -1; string sign = null;
            foreach (string s in FirmwareSigns) if ((at = IndexOf(image, s)) > 0) { sign = s; break; }
            if (sign == null) { what = "firmware end, image has no signature for hardware " + HwRev.ToString("X"); return Nack(End, ErrSign); }
            // Version text: the 5 characters after the signature, cut at a NUL (as ProgramFirmware reads it).
            string text = Encoding.ASCII.GetString(image, at + sign.Length, Math.Min(5, image.Length - at - sign.Length)).Trim();
            if (text.IndexOf('\0') >= 0) text = text.Substring(0, text.IndexOf('\0'));
            pendingFw = decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal v) && v > 0 && v < 256
                ? (ushort)((int)v << 8 | (int)Math.Round((v - (int)v) * 100)) : (ushort)versionArg;
            xfer = Transfer.None;
            what = string.Format("firmware end, checksum ok, {0} \"{1}\" -> {2} after reboot (host sent 0x{3:X})", sign, text, Version(pendingFw), versionArg);
            return Ack(End);
        }

        byte[] LadderEnd(uint xmlOffset, out string what)
        {
            if (xferBytes != xferBuf.Length) { what = string.Format("ladder end after {0} of {1} bytes", xferBytes, xferBuf.Length); return Nack(End, ErrIncomplete); }
            if (xmlOffset > xferBuf.Length) { what = "ladder end, xmlOffset past the image"; return Nack(End, ErrRange); }
            int sum = FlashChecksum(xferBuf, (int)xmlOffset, xferBuf.Length);
            if (sum != (int)xferChecksum) { what = string.Format("ladder end, checksum 0x{0:X} is not 0x{1:X}", sum, xferChecksum); return Nack(End, ErrMismatch); }
            ladder = xferBuf; ladderChecksum = sum; ladderDate = xferArg4; xfer = Transfer.None;
            what = string.Format("ladder end, {0} bytes stored, checksum 0x{1:X}", ladder.Length, sum);
            return Ack(End);
        }

        byte[] Upload(byte[] d, out string what)
        {
            uint offset = BitConverter.ToUInt32(d, 8), want = BitConverter.ToUInt32(d, 12);
            int total = ladder == null ? 0 : (ladder.Length + 1) / 2;
            what = string.Format("ladder upload, word {0}", offset);
            if (ladder == null || offset >= total || want == 0) { what += ladder == null ? ", no ladder stored" : ", out of range"; return Nack(ReadFlash, ErrRange); }
            int count = (int)Math.Min(Math.Min(want, 256u), (uint)(total - offset));
            return Build(w =>
            {
                w.Write(Sign); w.Write(ReplyFlag | ReadFlash); w.Write((uint)ladder.Length); w.Write((uint)count);
                for (int i = 0; i < 256; i++)
                {
                    int b = (int)(offset + i) * 2;
                    w.Write(i < count ? (ushort)(ladder[b] | (b + 1 < ladder.Length ? ladder[b + 1] << 8 : 0)) : (ushort)0xFFFF);
                }
            });
        }

        // ---- legacy I/O status, UDP 44818 (LDRMsgENet: u16 0xDABA, u16 Len, u32 SessionID, LdrData[8]) ----
        public byte[] HandleLegacy(byte[] d, int len, IPEndPoint from)
        {
            if (len < 16 || BitConverter.ToUInt16(d, 0) != 0xDABA) { Log("44818: ignored datagram from " + from); return null; }
            if (Mute) { Log("44818: muted, no answer"); return null; }
            byte[] ld = new byte[8];
            Array.Copy(d, 8, ld, 0, 8);
            if (ld[1] == 60)
            {
                byte mode = (byte)((Running ? 1 : 0) | (InBootloader ? 2 : 0));
                Log(string.Format("44818: I/O status query from {0} -> inputs {1:X2} outputs {2:X2}", from, inputs, outputs));
                return Build(w =>
                {
                    w.Write((ushort)0xDABA); w.Write((ushort)8); w.Write(BitConverter.ToUInt32(d, 4));
                    w.Write(new byte[] { Id, 60 | 128, ld[2], mode, inputs, outputs, StatusBits, 0 });
                });
            }
            if (ld[1] == 0x40 && ld[2] == 0x60 && ld[3] == 0xA6) { outputs = 0; Log("44818: legacy reset, outputs cleared"); }
            else if (ld[1] == 73 && ld[2] == 75 && ld[3] == 225) { outputs = ld[4]; Log(string.Format("44818: force output modules {0:X2}, {1} Hz", ld[4], ld[5])); }
            else Log("44818: unknown command " + ld[1]);
            return null;
        }
    }
}
