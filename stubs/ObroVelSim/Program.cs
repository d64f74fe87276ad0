// Stand-in for ObroVel controller hardware, which is not available here.
// Simulates one or more ObroVel devices on loopback addresses 127.0.0.ID for VallaRio to talk to.
// Run it only inside a private network namespace (unshare -n), like the program itself, so that
// no broadcast ever leaves the machine.
//
//   ObroVelSim.exe ID:HW:FW[:flag,...] ...      e.g.  ObroVelSim.exe 5:5733:8.11 9:8732:8.11:noarm
//     ID  device ID 2..254 (127.0.0.ID; 1 is the program's adapter address)
//     HW  hardware revision in hex (5732..5734, 8732, ...)
//     FW  firmware version, e.g. 8.11
//     flags: noarm (no Arm Enable: ladder download NACK 200), ext (Extended Lookup), modbus (Modbus Client),
//            hex (hex switch on), run (start in run mode), boot (start in bootloader mode),
//            mute (binds its addresses but never answers), twice (sends every answer twice)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ObroVelSim
{
    static class Program
    {
        const int DevicePort = 21630, LegacyPort = 44818;

        static int Main(string[] args)
        {
            var devices = new List<SimDevice>();
            foreach (string a in args)
            {
                SimDevice dev = Parse(a, out string error);
                if (dev == null)
                {
                    Console.Error.WriteLine("bad device argument '" + a + "': " + error);
                    Console.Error.WriteLine("usage: ObroVelSim.exe ID:HW:FW[:noarm,ext,modbus,hex,run,boot,mute,twice] ...   e.g. 5:5733:8.11 9:8732:8.11");
                    return 2;
                }
                if (devices.Exists(d => d.Id == dev.Id)) { Console.Error.WriteLine("device ID " + dev.Id + " given twice"); return 2; }
                devices.Add(dev);
            }
            if (devices.Count == 0)
            {
                Console.Error.WriteLine("usage: ObroVelSim.exe ID:HW:FW[:noarm,ext,modbus,hex,run,boot,mute,twice] ...   e.g. 5:5733:8.11 9:8732:8.11");
                return 2;
            }

            try
            {
                foreach (SimDevice dev in devices)
                {
                    dev.Udp = Bind(dev.Address, DevicePort);
                    dev.Legacy = Bind(dev.Address, LegacyPort);
                }
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot bind device addresses: " + e.Message);
                return 1;
            }

            // Broadcasts to 255.255.255.255:21630 are received by a socket bound to that very address:
            // it gets the broadcasts on lo but holds no unicast address, so the program can still bind
            // 127.0.0.1:21630 with a plain Bind (Device.s3gSetDeviceConfig does).
            Socket broadcast = null;
            try { broadcast = Bind(IPAddress.Broadcast, DevicePort); }
            catch (SocketException e) { Console.Error.WriteLine("warning: no broadcast listener (" + e.Message + "); scans will find nothing"); }

            foreach (SimDevice dev in devices)
            {
                SimDevice d = dev;
                Start(d.Udp, (buf, len, from) => Reply(d, d.Udp, from, () => d.Handle(buf, len, from, false)));
                Start(d.Legacy, (buf, len, from) => Reply(d, d.Legacy, from, () => d.HandleLegacy(buf, len, from)));
            }
            if (broadcast != null)
                Start(broadcast, (buf, len, from) => { foreach (SimDevice d in devices) Reply(d, d.Udp, from, () => d.Handle(buf, len, from, true)); });

            foreach (SimDevice d in devices)
                Console.WriteLine("ready {0} hw={1:X4} fw={2} bl={3} mac={4} features=0x{5:X2}{6}{7}", d.Address, d.HwRev, SimDevice.Version(d.FwVersion),
                    SimDevice.Version(d.BlVersion), BitConverter.ToString(d.Mac).Replace('-', ':'), d.Features,
                    d.InBootloader ? " bootloader" : "", d.Mute ? " mute" : "");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static SimDevice Parse(string arg, out string error)
        {
            error = null;
            string[] parts = arg.Split(':');
            if (parts.Length < 3 || parts.Length > 4) { error = "expected ID:HW:FW[:flags]"; return null; }
            if (!byte.TryParse(parts[0], out byte id) || id < 2 || id > 254) { error = "ID must be 2..254"; return null; }
            if (!ushort.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort hw)) { error = "hardware revision must be hex"; return null; }
            if (!decimal.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal fw) || fw <= 0 || fw >= 256) { error = "firmware version like 8.11"; return null; }
            var dev = new SimDevice(id, hw, (ushort)((int)fw << 8 | (int)Math.Round((fw - (int)fw) * 100)));
            if (parts.Length == 4)
                foreach (string flag in parts[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    switch (flag)
                    {
                        case "noarm": dev.Features &= unchecked((byte)~SimDevice.FeatArmEnable); break;
                        case "ext": dev.Features |= SimDevice.FeatExtLookup; break;
                        case "modbus": dev.Features |= SimDevice.FeatModbus; break;
                        case "hex": dev.HexSwitch = true; break;
                        case "run": dev.Running = true; break;
                        case "boot": dev.InBootloader = true; break;
                        case "mute": dev.Mute = true; break;
                        case "twice": dev.Twice = true; break;
                        default: error = "unknown flag " + flag; return null;
                    }
            return dev;
        }

        static Socket Bind(IPAddress address, int port)
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.Bind(new IPEndPoint(address, port));
            return s;
        }

        static void Start(Socket socket, Action<byte[], int, IPEndPoint> handler)
        {
            var t = new Thread(() =>
            {
                var buf = new byte[4096];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int len;
                    try { len = socket.ReceiveFrom(buf, ref from); }
                    catch (SocketException) { continue; }
                    byte[] copy = new byte[Math.Max(len, 600)];     // zero-padded, so short requests read as zeros
                    Array.Copy(buf, copy, len);
                    try { handler(copy, len, (IPEndPoint)from); }
                    catch (Exception e) { Console.WriteLine("error handling datagram from " + from + ": " + e.Message); }
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        static void Reply(SimDevice dev, Socket socket, IPEndPoint to, Func<byte[]> handle)
        {
            byte[] reply;
            lock (dev) reply = handle();
            if (reply != null) socket.SendTo(reply, to);
            if (reply != null && dev.Twice) socket.SendTo(reply, to);
        }
    }
}
