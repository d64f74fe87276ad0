/*
 * Tests for moving ladder programs between the project and simulated devices: download, sync
 * download, the log of refused downloads, and upload back to an .ldr file. Each test starts
 * Devices with a list of device specs. The leading number of each spec is the id that
 * Network.Found, app.Icon and SelectDevices use. ProjectWithConveyorOn builds the common starting
 * state before a menu handler is called. Device logs, icon colours and the device's ladder
 * checksum are compared with the project afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroVel;
using TelvoTix;
using Xunit;

namespace VallaRio.Tests
{
    public class LadderTransferTests
    {
        /// <summary>A new project holding Conveyor and the scanned devices, each assigned Conveyor.</summary>
        private static void ProjectWithConveyorOn(AppSession app, params byte[] ids)
        {
            // Imports Conveyor, scans, adds the chosen devices to the project and assigns Conveyor
            // to every device in the project. It then selects the devices again, so the caller's
            // next menu call starts with them selected.
            app.NewProject();
            app.Import(TestFiles.Data("Conveyor.ldr"));
            app.Scan();
            app.SelectDevices(ids);
            app.Call("addToProjectToolStripMenuItem_Click");
            app.Do(() =>
            {
                foreach (var device in Project.Active.DeviceList)
                    device.LadderProgramFileName = "Conveyor";
            });
            app.SelectDevices(ids);
        }

        /// <summary>Reads the messages of the log window the download opens, then closes it.</summary>
        private static Func<Form, bool> ReadLog(Action<string[]> read) => Dialog.With<LogWindow>(window =>
        {
            // The text of the second column of each log row is the message itself.
            read(Dialog.Control<ListView>(window, "logListView").Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray());
            Dialog.Click(window, "Close");
        });

        /// <summary>
        /// Counts device log lines that start with the bracketed id and contain "ladder download
        /// start"; for id 5 these are lines starting "[5]".
        /// </summary>
        private static int Downloads(Devices devices, byte id) => devices.Log.Count(line => line.StartsWith("[" + id + "]") && line.Contains("ladder download start"));

        [Fact]
        public void DownloadedProgramRunsAndMatchesTheProject()
        {
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                ProjectWithConveyorOn(app, 5);

                app.Call("downloadLadderCodeToolStripMenuItem_Click");

                Assert.True(app.Saw("Download Success"));
                Assert.Equal(Project.Active.GetLadderProgram("Conveyor").Checksum, Network.Found[5].LadderChecksum);
                Assert.False(Network.Found[5].ProgramMode);
                Assert.Equal(Color.Lime, app.Icon(5).BackColor);
            }
        }

        [Fact]
        public void SyncDownloadsOnlyToDevicesWhoseChecksumDiffers()
        {
            using (var devices = new Devices("5:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                ProjectWithConveyorOn(app, 5, 9);
                // Only device 5 gets the first download, so device 9 is shown orange as differing
                // from the project.
                app.SelectDevices(5);
                app.Call("downloadLadderCodeToolStripMenuItem_Click");
                Assert.Equal(Color.Orange, app.Icon(9).BackColor);

                app.Call("btnSyncDwnload_Click");

                // Sync left device 5 alone, so its count stays at the one earlier download, while
                // device 9 received exactly one.
                Assert.Equal(1, Downloads(devices, 5));
                Assert.Equal(1, Downloads(devices, 9));
                Assert.Equal(new[] { Color.Lime, Color.Lime }, app.Icons().Select(icon => icon.BackColor));
            }
        }

        [Fact]
        public void RestrictedUnresolvedAndUncompilableDevicesEachGetTheirLogLine()
        {
            using (var devices = new Devices("6:5733:8.10", "7:8732:8.11", "8:5733:8.11"))
            using (var app = new AppSession())
            {
                ProjectWithConveyorOn(app, 6, 7, 8);
                // Device 7 is pointed at a program name the project lacks. With the failing tool
                // chain, Conveyor cannot compile for device 8.
                app.Do(() => Project.Active.GetDevice(7).LadderProgramFileName = "Missing");
                string[] log = null;
                app.Answer(ReadLog(lines => log = lines));
                using (WrappedToolChain.Failing())
                    app.Call("downloadLadderCodeToolStripMenuItem_Click");

                // The log lines are sorted because the order of the per-device jobs is not part of
                // the check. Device 6 runs firmware 8.10 and gets the restricted line.
                Assert.Equal(new[]
                {
                    "Device[6] download RESTRICTED. Upgrade the firmware or use VallaRio 2015",
                    "Device[7] download failed. Could not obtain Ladder Program \"Missing\" from the project",
                    "Device[8] download failed. Ladder Program \"Conveyor\" compile failed",
                }, log.OrderBy(line => line));
                // No device reached the start of a download.
                Assert.False(devices.Handled("ladder download start"));
                Assert.False(app.Saw("Download Success"));
            }
        }

        [Fact]
        public void ADeviceWithoutArmEnableRefusesTheDownload()
        {
            // The noarm flag makes the device refuse the download.
            using (new Devices("9:8732:8.11:noarm"))
            using (var app = new AppSession())
            {
                ProjectWithConveyorOn(app, 9);
                string[] log = null;
                app.Answer(ReadLog(lines => log = lines));
                app.Call("downloadLadderCodeToolStripMenuItem_Click");

                Assert.Equal(new[] { "Device[9] download failed. Error code: 200" }, log);
                // The refused device keeps a zero ladder checksum.
                Assert.Equal(0, Network.Found[9].LadderChecksum);
            }
        }

        [Fact]
        public void UploadedProgramIsSavedAndImportsAsTheSameProgram()
        {
            var folder = TestFiles.NewFolder();
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                ProjectWithConveyorOn(app, 5);
                // The program is downloaded first, so the device has one to upload.
                app.Call("downloadLadderCodeToolStripMenuItem_Click");
                var checksum = Project.Active.GetLadderProgram("Conveyor").Checksum;

                app.SelectDevices(5);
                app.Answer(Dialog.Folder(folder));
                app.Reply(DialogResult.Yes);
                app.Call("uploadLadderProgramToolStripMenuItem_Click");

                var path = Path.Combine(folder, "Conveyor.ldr");
                Assert.True(app.Saw("File saved at: "));
                Assert.True(File.Exists(path));
                // Clears the project's modified flag before a new project is started.
                app.Do(() => FileManager.ProjectModified = false);
                app.NewProject();
                app.Import(path);
                // Importing the uploaded file gives the checksum of the program that was
                // downloaded.
                Assert.Equal(checksum, Project.Active.GetLadderProgram("Conveyor").Checksum);
            }
        }

        [Fact]
        public void UploadFromADeviceWithoutAProgramFailsAndSavesNothing()
        {
            var folder = TestFiles.NewFolder();
            using (new Devices("5:5733:8.11"))
            using (var app = new AppSession())
            {
                // Only a scan takes place, with no project and no download, so the device holds no
                // program to upload.
                app.Scan();
                app.SelectDevices(5);
                app.Answer(Dialog.Folder(folder));
                app.Call("uploadLadderProgramToolStripMenuItem_Click");

                Assert.True(app.Saw("ERROR: Could not upload data from device"));
                Assert.True(app.Saw("ERROR: Failed to upload ladder program from device"));
                Assert.False(app.Saw("View the file in folder?"));
                // Nothing is written to the chosen folder when the upload fails.
                Assert.Empty(Directory.GetFiles(folder));
            }
        }
    }
}
