/*
 * Tests for scanning the simulated network and for the device menu actions on the main window.
 * Each test starts Devices from spec strings; a device with id n answers at 127.0.0.n behind the
 * adapter 127.0.0.1. Suffixes such as run, boot, ext, noarm, mute and twice set its state. Results
 * are read from Network.Found, the device icons and the project's device list. Actions that ask
 * for confirmation need their Reply answers queued before the handler is called, in the order the
 * prompts appear.
 */
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ObroVel;
using Xunit;

namespace VallaRio.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ScanShowsEachDeviceWithItsIDAndVersion()
        {
            // Device 9 answers every request twice.
            using (new Devices("5:5733:8.11", "9:8732:8.11:twice"))
            using (var app = new AppSession())
            {
                app.Scan();

                // An icon's text is the id, then the ladder checksum in hex (0 for no program),
                // then "v" with the firmware version. Device 9 answers twice yet still shows one
                // icon.
                Assert.Equal(new[] { "5 : 0\nv8.11", "9 : 0\nv8.11" }, app.Icons().Select(icon => icon.Text));
                Assert.Equal(new[] { 0, 6 }, app.Icons().Select(icon => icon.ImageIndex));
            }
        }

        [Fact]
        public void ScanReadsTheModeAndFeatureFlagsTheBadgesAreDrawnFrom()
        {
            using (new Devices("5:5733:8.11:ext,run", "6:5733:8.10", "7:5733:8.11:boot", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                app.Scan();

                // A 573x below firmware 8.11 is drawn faded (restricted ladder download).
                Assert.Equal(new[] { false, true, false, false }, app.Icons().Select(icon => icon.Group != null));

                Assert.True(Network.Found[5].ActivationExtendedLookup);
                Assert.False(Network.Found[5].ProgramMode || Network.Found[5].BootloaderMode || Network.Found[5].RemoteIO);
                Assert.True(Network.Found[7].BootloaderMode);
                // In bootloader mode the second line of the icon shows the bootloader text instead
                // of the firmware version.
                Assert.Equal("7 : 0\nBL 2.03", app.Icon(7).Text);
                Assert.True(Network.Found[9].ProgramMode);
                Assert.False(Network.Found[9].BootloaderMode || Network.Found[9].ActivationExtendedLookup);
            }
        }

        [Fact]
        public void ScanColoursProjectDevicesByMismatchAndWarnsAboutMissingOnes()
        {
            using (new Devices("5:5733:8.11", "6:5733:8.11", "7:5733:8.11", "8:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                var remoteIO = Project.Config("127.0.0.9");
                remoteIO.RemoteIO = true;
                Assert.Equal(0, Device.s3gSetDeviceConfig(IPAddress.Parse(Network.Adapter), IPAddress.Parse("127.0.0.9"), remoteIO));
                app.AddToProject(5, 6, 7, 8, 9);
                app.Do(() =>
                {
                    // A remote IO device runs no program: its zero checksum is no mismatch.
                    Project.Active.GetDevice(9).LadderProgramFileName = "Conveyor";
                    Project.Active.GetDevice(6).Config.ZoneCount = 3;
                    Project.Active.GetDevice(7).LadderProgramFileName = "Conveyor";
                    Project.Active.GetDevice(8).Config.ZoneCount = 3;
                    Project.Active.GetDevice(8).LadderProgramFileName = "Conveyor";
                    Project.Active.AddDevice(new XMLDevice { Config = Project.Config("127.0.0.20") });
                });

                app.Scan();

                // Expected in icon order 5 to 9: lime for no difference, magenta for
                // configuration, orange for program and gray for both. Device 9 is lime again
                // because it runs remote IO.
                Assert.Equal(new[] { Color.Lime, Color.Magenta, Color.Orange, Color.Gray, Color.Lime }, app.Icons().Select(icon => icon.BackColor));
                Assert.True(app.Saw("Device Mismatch: Device(s): 20, were not found on the network."));
            }
        }

        [Fact]
        public void RemoteConnectShowsTheOneDeviceAskedFor()
        {
            using (new Devices("5:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                app.RemoteConnect("127.0.0.5");

                Assert.Equal(new[] { "5 : 0\nv8.11\n127.0.0.5" }, app.Icons().Select(icon => icon.Text));
                Assert.Equal(Color.Yellow, app.Icon(5).BackColor);
            }
        }

        [Fact]
        public void RemoteConnectToADeviceThatDoesNotAnswerSaysNoneWasFound()
        {
            using (new Devices("5:5733:8.11:mute"))
            using (var app = new AppSession())
            {
                app.RemoteConnect("127.0.0.5");

                Assert.Empty(app.Icons());
                // The message names both the address asked for and the adapter's network.
                Assert.True(app.Saw("No remote devices found with ip: 127.0.0.5 on network: 127.0.0.1"));
            }
        }

        [Fact]
        public void CancelledRemoteConnectLeavesTheLocalNetwork()
        {
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                app.Scan();
                // No answer is queued for the remote connect dialog, so the connect is left
                // unfinished.
                app.Call("btnRemoteConnect_Click");

                app.SelectDevices(5);
                app.Call("programModeToolStripMenuItem_Click");
                // The later action still targets the local device, whose icon carries no address
                // line.
                Assert.Equal(new[] { "5 : 0\nv8.11" }, app.Icons().Select(icon => icon.Text));
            }
        }

        [Fact]
        public void AnalyzeCountsOfflineNewAndMismatchedDevices()
        {
            using (new Devices("5:5733:8.11", "6:5733:8.11", "7:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                app.AddToProject(5, 6, 7);
                app.Do(() =>
                {
                    foreach (var device in Project.Active.DeviceList)
                        device.Config.ZoneCount = 3;
                    Project.Active.GetDevice(6).LadderProgramFileName = "Conveyor";
                    Project.Active.GetDevice(7).LadderProgramFileName = "Conveyor";
                    Project.Active.AddDevice(new XMLDevice { Config = Project.Config("127.0.0.20") });
                });

                string[] counts = null;
                // Reads the four count boxes when the analysis dialog opens, then closes it.
                app.Answer(Dialog.With<AnalyzeDevices>(form =>
                {
                    counts = new[] { "numOfflineDevices", "numDeviceNotInProj", "numDevMisProg", "numDevMisConf" }.Select(box => Dialog.Control<TextBox>(form, box).Text).ToArray();
                    form.Close();
                }));
                app.Call("OnAnalyzeDevicesButtonClicked");

                // Worked counts: offline is 1, device 20; not in project is 1, device 9; program
                // mismatch is 2, devices 6 and 7, which are assigned Conveyor; configuration
                // mismatch is 3, devices 5, 6 and 7, all set to zone count 3.
                Assert.Equal(new[] { "1", "1", "2", "3" }, counts);
            }
        }

        [Fact]
        public void AddToProjectTakesTheDeviceConfigurationAndRefusesItTwice()
        {
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.AddToProject(5);

                Assert.Equal(new[] { "127.0.0.5", "NOT ASSIGNED", "0", "NO" }, app.Rows("lvDeviceList").Single());
                Assert.Equal("255.0.0.0", new IPAddress(Project.Active.GetDevice(5).Config.NetworkMask).ToString());

                // The device is still selected from AddToProject, so this second add is refused
                // and the list keeps one device.
                app.Call("addToProjectToolStripMenuItem_Click");
                Assert.True(app.Saw("ERROR: Device: 5 is already on project"));
                Assert.Single(Project.Active.DeviceList);
            }
        }

        [Fact]
        public void UploadConfigurationCopiesTheDeviceConfigurationIntoTheProject()
        {
            using (new Devices("5:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.AddToProject(5);
                app.Do(() => Project.Active.GetDevice(5).Config.ZoneCount = 3);

                app.SelectDevices(5, 9);
                app.Call("uploadCardConfigurationToolStripMenuItem_Click");

                // The project's zone count of 3 is replaced by the device's own value. Device 9 is
                // reported and skipped, and the upload still reports completion.
                Assert.Equal(0, Project.Active.GetDevice(5).Config.ZoneCount);
                Assert.True(app.Saw("Upload Error: Device: 9 not found in the project"));
                Assert.True(app.Saw("Configuration Upload Complete"));
            }
        }

        [Fact]
        public void JobsReportADeviceThatStopsAnswering()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                using (new Devices("5:5733:8.11", "6:5733:8.11"))
                    app.AddToProject(5);
                using (new Devices("5:5733:8.11:mute", "6:5733:8.11:mute"))
                {
                    app.SelectDevices(6);
                    app.Call("addToProjectToolStripMenuItem_Click");
                    app.SelectDevices(5);
                    app.Call("uploadCardConfigurationToolStripMenuItem_Click");
                    // Factory reset asks once. Remote IO asks twice, and here it is answered Yes,
                    // then No.
                    app.Reply(DialogResult.Yes);
                    app.Call("factoryResetToolStripMenuItem_Click");
                    app.Reply(DialogResult.Yes).Reply(DialogResult.No);
                    app.Call("setRemoteIO_ONToolStripMenuItem_Click");
                }

                // Messages are checked after the silent devices are disposed, since the session
                // keeps what it saw.
                Assert.True(app.Saw("No or bad reply from device(s): 6, "));
                Assert.True(app.Saw("Failed to retrieve device configuration.\n\nDeviceIP: 127.0.0.5\nNetwork Adapter: 127.0.0.1\nError Code: 2710"));
                Assert.False(app.Saw("Configuration Upload Complete"));
                Assert.True(app.Saw("Device(s) 5,  failed to reset."));
                Assert.True(app.Saw("Download failed on device(s): 5, "));
            }
        }

        [Fact]
        public void DownloadConfigurationWritesTheProjectCopyToTheDevicesFound()
        {
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.AddToProject(5);
                app.Do(() =>
                {
                    Project.Active.GetDevice(5).Config.ZoneCount = 3;
                    Project.Active.AddDevice(new XMLDevice { Config = Project.Config("127.0.0.20") });
                });

                app.Select("lvDeviceList", 0, 1);
                app.Call("downloadConfigurationToolStripMenuItem1_Click");

                Assert.True(app.Saw("Download Success"));
                Assert.Equal(Color.Lime, app.Icon(5).BackColor);
            }
        }

        [Fact]
        public void DownloadConfigToMismatchDevicesWritesTheProjectConfigurations()
        {
            using (new Devices("5:5733:8.11", "6:5733:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.AddToProject(5, 6);
                app.Do(() => Project.Active.GetDevice(5).Config.ZoneCount = 3);

                // Sync writes device 5's changed zone count from the project, and both icons
                // become lime.
                app.Call("btnSyncConfigDownload_Click");

                Assert.True(app.Saw("Download Success"));
                Assert.Equal(new[] { Color.Lime, Color.Lime }, app.Icons().Select(icon => icon.BackColor));
            }
        }

        [Fact]
        public void OperationModeShowsOnTheNextScan()
        {
            using (new Devices("5:5733:8.11", "9:8732:8.11:run"))
            using (var app = new AppSession())
            {
                app.Scan();

                app.SelectDevices(5);
                app.Call("runModeToolStripMenuItem_Click");
                Assert.False(Network.Found[5].ProgramMode);

                app.SelectDevices(5);
                app.Call("programModeToolStripMenuItem_Click");
                Assert.True(Network.Found[5].ProgramMode);

                app.SelectDevices(5);
                app.Call("OnSetBootloaderModeClick");
                Assert.True(Network.Found[5].BootloaderMode);
                // Device 9 was not selected and keeps its running state.
                Assert.False(Network.Found[9].ProgramMode || Network.Found[9].BootloaderMode);
            }
        }

        [Fact]
        public void RemoteIOIsSetOnTheDevicesAndOnlyOnRequestInTheProject()
        {
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.AddToProject(5);

                app.SelectDevices(5);
                app.Reply(DialogResult.Yes).Reply(DialogResult.Yes);
                app.Call("setRemoteIO_ONToolStripMenuItem_Click");
                // The program stops for remote IO and runs again once it is off.
                Assert.True(Network.Found[5].RemoteIO && Network.Found[5].ProgramMode);
                Assert.True(Project.Active.GetDevice(5).Config.RemoteIO);

                app.SelectDevices(5);
                app.Reply(DialogResult.Yes).Reply(DialogResult.No);
                app.Call("setRemoteIO_OFFToolStripMenuItem_Click");
                Assert.False(Network.Found[5].RemoteIO || Network.Found[5].ProgramMode);
                Assert.True(Project.Active.GetDevice(5).Config.RemoteIO);
            }
        }

        [Fact]
        public void FactoryResetStopsTheDevice()
        {
            using (new Devices("5:5733:8.11:run"))
            using (var app = new AppSession())
            {
                app.Scan();
                app.SelectDevices(5);
                app.Reply(DialogResult.Yes);
                app.Call("factoryResetToolStripMenuItem_Click");

                Assert.True(app.Saw("Factory Reset Success"));
                app.Scan();
                // A device that was running is found in program mode by the next scan after the
                // reset.
                Assert.True(Network.Found[5].ProgramMode);
            }
        }

        [Fact]
        public void AutoConfigureMovesTheDevicesOntoTheAdapterNetwork()
        {
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                app.Scan();
                Assert.Equal(0, Device.s3gSetDeviceConfig(IPAddress.Parse(Network.Adapter), IPAddress.Parse("127.0.0.5"), Project.Config("192.168.1.5")));

                // The call passes no ids.
                app.SelectDevices();
                app.Reply(DialogResult.Yes);
                app.Call("OnAutoConfigureNetworkClicked");

                Device.Config config;
                Assert.Equal(0, Device.GetConfiguration(IPAddress.Parse(Network.Adapter), 5, out config));
                Assert.Equal("127.0.0.5", new IPAddress(config.NetworkIP).ToString());
            }
        }

        [Fact]
        public void EditAndDownloadConfigurationWritesTheEditAndReboots()
        {
            using (var devices = new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                app.Scan();
                app.SelectDevices(5);
                // The editor dialog sets the zone count to 3 and confirms with OK. The device must
                // then log the config write with its own address and a reboot.
                app.Answer(Dialog.With<DeviceConfigEditor>(editor =>
                {
                    Dialog.Control<NumericUpDown>(editor, "zoneCount").Value = 3;
                    Dialog.Click(editor, "OK");
                }));
                app.Call("Edit_DownloadConfigurationToolStripMenuItem_Click");

                Assert.True(devices.Handled("reboot"));
                Assert.True(devices.Handled("config set, NetworkIP 127.0.0.5,"));
                Device.Config config;
                Assert.Equal(0, Device.GetConfiguration(IPAddress.Parse(Network.Adapter), 5, out config));
                Assert.Equal(3, config.ZoneCount);
            }
        }

        [Fact]
        public void CreateFromNetworkUploadsEachDeviceProgramOnce()
        {
            using (new Devices("5:5733:8.11", "6:5733:8.11", "7:5733:8.11:noarm"))
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                app.AddToProject(5, 6, 7);
                app.Do(() =>
                {
                    foreach (var device in Project.Active.DeviceList)
                        device.LadderProgramFileName = "Conveyor";
                });
                // Device 7 lacks Arm Enable and refuses the download (NACK 200).
                string[] log = null;
                app.Answer(Dialog.With<LogWindow>(window =>
                {
                    log = Dialog.Control<ListView>(window, "logListView").Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
                    window.Close();
                }));
                app.SelectDevices(5, 6, 7);
                app.Call("downloadLadderCodeToolStripMenuItem_Click");
                Assert.Equal(new[] { "Device[7] download failed. Error code: 200" }, log);
                var checksum = Network.Found[5].LadderChecksum;
                Assert.NotEqual(0, checksum);
                Assert.Equal("5 : " + checksum.ToString("X") + "\nv8.11", app.Icon(5).Text);

                // No answers the prompt that the snapshot opens.
                app.Reply(DialogResult.No);
                app.Call("OnSnapshotProjectClick");

                Assert.Equal(new[] { "Conveyor", "Conveyor", null }, new byte[] { 5, 6, 7 }.Select(id => Project.Active.GetDevice(id).LadderProgramFileName));
                Assert.Equal(checksum, Project.Active.LadderLibrary.Single().Checksum);
            }
        }
    }
}
