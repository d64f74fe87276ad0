/*
 * Programs firmware into simulated devices through the main window's Firmware menu, using .bin
 * files built on the spot. It checks the success message, the version on each device icon and what
 * the devices logged. A file for an unknown platform, a device of another platform and a file
 * shorter than its header are all refused before any device enters bootloader mode.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace VallaRio.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// A .bin: a 160-byte header, then an image holding the signature and version text,
        /// scrambled so that _3GComms.ScrambleBuffer(image, false) gives it back.
        /// </summary>
        private static string FirmwareFile(string signature, string version)
        {
            // The trailing NUL ends the version text; an odd length gets one more NUL so the image
            // has an even byte count.
            var text = "FW" + signature + version + "\0";
            var image = Encoding.ASCII.GetBytes(text.Length % 2 == 0 ? text : text + "\0");
            // 0x00 and 0xFF swap, and every other byte has its bits moved: bits 0-2 to 1-3, bit 3
            // to 0, bit 4 to 7 and bits 5-7 to 4-6. For 'F' (0x46) this gives 0x0C | 0x20 = 0x2C.
            var scrambled = image.Select(b => b == 0 ? (byte)0xFF : b == 0xFF ? (byte)0 :
                (byte)((b << 1 & 0x0E) | (b >> 1 & 0x70) | (b >> 3 & 0x01) | (b << 3 & 0x80)));
            var path = Path.Combine(TestFiles.NewFolder(), "firmware.bin");
            File.WriteAllBytes(path, new byte[160].Concat(scrambled).ToArray());
            return path;
        }

        /// <summary>
        /// The open-file answer and then Yes are queued before the menu call, because that call
        /// does not return until its dialogs close.
        /// </summary>
        private static void Program(AppSession app, string file, params byte[] ids)
        {
            app.Scan();
            app.SelectDevices(ids);
            app.Answer(Dialog.Files(file));
            app.Reply(DialogResult.Yes);
            app.Call("firmwareToolStripMenuItem_Click");
        }

        [Fact]
        public void OneDeviceIsProgrammedAndRescannedWithTheNewVersion()
        {
            using (var devices = new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                Program(app, FirmwareFile("PIC32++5733", "08.12"), 5);

                Assert.True(app.Saw("Firmware Programming Success"));
                // The icon shows "ID : 0" over the version, with the leading zero of "08.12" gone.
                Assert.Equal("5 : 0\nv8.12", app.Icon(5).Text);
                // Version 08.12 appears in the device log as 0x80C: 8 in the high byte, 12 in the
                // low.
                Assert.True(devices.Handled("(host sent 0x80C)"));

                // The version is read the same way where a comma is the decimal separator.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Program(app, FirmwareFile("PIC32++5733", "08.13"), 5);
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = null;
                }
                Assert.True(devices.Handled("(host sent 0x80D)"));
            }
        }

        [Fact]
        public void SeveralDevicesAreProgrammedTogetherAndOtherPlatformsAreLeftOut()
        {
            using (new Devices("5:5733:8.11", "6:5732:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                Program(app, FirmwareFile("PIC32++5733", "08.12"), 5, 6, 9);

                Assert.True(app.Saw("Firmware Programming Success"));
                // Devices 5 and 6 are programmed, while 9, on another platform, keeps v8.11.
                Assert.Equal(new[] { "5 : 0\nv8.12", "6 : 0\nv8.12", "9 : 0\nv8.11" }, app.Icons().Select(icon => icon.Text));
            }
        }

        [Fact]
        public void AFileThatIsNoFirmwareForAKnownPlatformIsRefused()
        {
            using (var devices = new Devices("5:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                Program(app, FirmwareFile("PIC32++9999", "08.12"), 5);
                Assert.True(app.Saw("The selected firmware file is not valid for any known platform"));

                Program(app, FirmwareFile("PIC32++5733", "08.12"), 9);
                Assert.True(app.Saw("Device(s): 9  firmware programming error. (ERROR CODE=102)"));

                var tooShort = Path.Combine(TestFiles.NewFolder(), "short.bin");
                // 158 bytes is shorter than the 160-byte header that FirmwareFile writes.
                File.WriteAllBytes(tooShort, new byte[158]);
                Program(app, tooShort, 5);
                Assert.True(app.Saw("Device(s): 5  firmware programming error. (ERROR CODE=10)"));

                // None of the refused attempts put any device into bootloader mode.
                Assert.False(devices.Handled("bootloader mode"));
                Assert.Equal("5 : 0\nv8.11", app.Icon(5).Text);
            }
        }
    }
}
