/*
 * Exercises a project's life through the main window: creating, saving, reopening, closing,
 * opening from the command line and converting legacy .d3g files. Tests arrange dialog answers and
 * message box replies with Answer and Reply before calling a button handler by name. They then
 * check Project.Active, FileManager.ProjectModified, the list views and the messages the session
 * saw. Some tests rewrite a project file on disk between opens to check how the loader reads
 * hand-made or altered content.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroVel;
using TelvoTix;
using Xunit;

namespace VallaRio.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void NewProjectIsOpenAndEmpty()
        {
            using (var app = new AppSession())
            {
                app.NewProject();

                Assert.Empty(Project.Active.LadderLibrary);
                Assert.Empty(Project.Active.DeviceList);
                // A project that has never been saved is labelled <new project> instead of a path.
                Assert.Equal("Active Project: <new project>", app.Get(() => app.Field<Label>("ActiveProjectLabel").Text));
                Assert.True(app.Get(() => app.Field<Button>("btnSaveProject").Enabled));
            }
        }

        [Fact]
        public void SavedProjectReopensWithItsProgramsAndDevices()
        {
            var folder = TestFiles.NewFolder();
            var path = Path.Combine(folder, "Line1.d3gx");
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                app.Do(() => Project.Active.AddDevice(new XMLDevice { Config = Project.Config("192.168.1.20"), LadderProgramFileName = "Conveyor" }));

                app.Answer(Dialog.Files(path));
                // The Save dialog answer supplies the target path, and a successful save clears
                // the modified flag.
                app.Call("btnSaveProject_Click");

                Assert.True(File.Exists(path));
                Assert.True(app.Saw("Project Saved"));
                Assert.False(FileManager.ProjectModified);
                app.Call("btnCloseProject_Click");
                // Closing an unmodified project asks nothing and clears Project.Active.
                Assert.Null(Project.Active);

                // Opening over a modified project asks to save it first.
                app.NewProject();
                app.Do(() => FileManager.ProjectModified = true);
                app.Answer(Dialog.Files(path));
                // No declines saving the modified project, after which the file chosen in the Open
                // dialog is loaded.
                app.Reply(DialogResult.No);
                app.Call("btnActiveProject_Click");
                Assert.True(app.Saw("Project is modified, do you want to save ?"));

                // Only the first two columns are compared: the IP and the program name restored
                // from the saved file.
                Assert.Equal(new[] { "192.168.1.20", "Conveyor" }, app.Rows("lvDeviceList").Single().Take(2));
                var program = Project.Active.GetLadderProgram("Conveyor");
                Assert.NotEqual(0, program.Checksum);
                // The program row holds the name, the checksum in hex and the first entry of
                // program.Text.
                Assert.Equal(new[] { "Conveyor", program.Checksum.ToString("X"), program.Text[0] }, app.Rows("lvProgramList").Single());

                // A device's configuration is stored in its DeviceConfig element.
                File.WriteAllText(path, "<ProjectConfiguration><DeviceList><XMLDevice LadderProgramFileName=\"\"><DeviceConfig NetworkIP=\""
                    + IPAddressExtension.IPv4(System.Net.IPAddress.Parse("192.168.1.7")) + "\" /></XMLDevice></DeviceList></ProjectConfiguration>");
                // The address is written in the form IPAddressExtension.IPv4 yields, and the
                // loader shows it as dotted text again in the list.
                app.Answer(Dialog.Files(path));
                app.Call("btnActiveProject_Click");
                Assert.Equal("192.168.1.7", app.Rows("lvDeviceList").Single()[0]);
            }
        }

        [Fact]
        public void ProjectNamedOnTheCommandLineIsOpened()
        {
            var folder = TestFiles.NewFolder();
            // Copy returns the copied file's path, which the session is started with.
            var path = TestFiles.Copy("Legacy.d3g", folder);
            using (var app = new AppSession(path))
            {
                Assert.NotNull(Project.Active);
                Assert.Equal("Active Project: " + path, app.Get(() => app.Field<Label>("ActiveProjectLabel").Text));
            }

            // A file without an extension is no project.
            using (var app = new AppSession(TestFiles.Copy("Legacy.d3g", folder, "Legacy")))
            {
                // The copy without an extension is not opened, and the cursor is left at Default.
                Assert.Null(Project.Active);
                Assert.Equal(Cursors.Default, app.Get(() => Cursor.Current));
            }
        }

        [Fact]
        public void LegacyProjectIsConvertedIntoTheCurrentModel()
        {
            var folder = TestFiles.NewFolder();
            var path = TestFiles.Copy("Legacy.d3g", folder);
            using (var app = new AppSession())
            {
                app.Answer(Dialog.Files(path));
                app.Call("btnActiveProject_Click");

                var program = Project.Active.GetLadderProgram("LegacyConveyor");
                Assert.True(program.Project.LadderLibrary.Programs[0].compiled);
                // Rung 1 holds a single timer contact, whose preset of 500 must survive
                // conversion.
                var timer = program.Project.LadderLibrary.Programs[0].Rungs[1].Contacts.Single(c => c.ContactType == (int)EnumContactType.TC_Contact);
                Assert.Equal(500, timer.TCPreset);

                var device = Project.Active.DeviceList.Single();
                Assert.Equal("LegacyConveyor", device.LadderProgramFileName);
                Assert.Equal("192.168.1.5", new System.Net.IPAddress(device.Config.NetworkIP).ToString());
                Assert.Equal("255.255.255.0", new System.Net.IPAddress(device.Config.NetworkMask).ToString());
                // The expected bytes map in order: upstream 0, downstream 6, merge 254, divert
                // left 253, divert right 12, host 1, zone count 3.
                Assert.Equal(new byte[] { 0, 6, 254, 253, 12, 1, 3 }, new[] { device.Config.UpstreamID, device.Config.DownstreamID, device.Config.MergeID,
                    device.Config.DivertLeftID, device.Config.DivertRightID, device.Config.HostID, device.Config.ZoneCount });
                Assert.True(device.Config.RemoteIO);
                Assert.False(device.Config.SingulationMode);

                // Saved under the current extension, beside the old file.
                app.Call("btnSaveProject_Click");
                // No Save dialog is answered here, and the new file takes the opened file's name
                // with the .d3gx extension in the same folder.
                Assert.True(File.Exists(Path.Combine(folder, "Legacy.d3gx")));

                // A program text may end at its last rung's end marker.
                File.WriteAllText(path, File.ReadAllText(path).Replace("rungEnd\n</Code>", "rungEnd</Code>"));
                app.Answer(Dialog.Files(path));
                app.Call("btnActiveProject_Click");
                Assert.True(Project.Active.GetLadderProgram("LegacyConveyor").Project.LadderLibrary.Programs[0].compiled);
            }
        }

        [Fact]
        public void ClosingAModifiedProjectAsksToSaveAndCancelKeepsItOpen()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Do(() => FileManager.ProjectModified = true);

                // Cancel on the save prompt leaves the project open.
                app.Reply(DialogResult.Cancel);
                app.Call("btnCloseProject_Click");
                Assert.True(app.Saw("Project is modified, do you want to save ?"));
                Assert.NotNull(Project.Active);

                // Yes, then cancelling the Save dialog, keeps it open too.
                app.Reply(DialogResult.Yes);
                app.Call("btnCloseProject_Click");
                Assert.NotNull(Project.Active);

                // No discards the changes, closes the project and disables the save button.
                app.Reply(DialogResult.No);
                app.Call("btnCloseProject_Click");
                Assert.Null(Project.Active);
                Assert.False(app.Get(() => app.Field<Button>("btnSaveProject").Enabled));
            }
        }

        [Fact]
        public void ClosingTheWindowAsksToSaveAModifiedProject()
        {
            // Not wrapped in using, so the session can still be checked after the disposal that
            // closes the window.
            var app = new AppSession();
            app.NewProject();
            app.Do(() => FileManager.ProjectModified = true);

            app.Dispose();

            // Disposing the session closed the window, which raised the save prompt and left no
            // active project.
            Assert.True(app.Saw("Project is modified, do you want to save ?"));
            Assert.Null(Project.Active);
        }

        [Fact]
        public void AFileThatIsNotAProjectLeavesTheOpenProjectInPlace()
        {
            var folder = TestFiles.NewFolder();
            var path = Path.Combine(folder, "Broken.d3gx");
            // Truncated XML that cannot be read as a whole project.
            File.WriteAllText(path, "<ProjectConfiguration><LadderLibrary>");
            using (var app = new AppSession())
            {
                app.NewProject();
                // Kept to prove that a failed open leaves this same instance active, not a new or
                // null one.
                var before = Project.Active;

                app.Answer(Dialog.Files(path));
                app.Call("btnActiveProject_Click");

                Assert.Same(before, Project.Active);
                // The failure is reported through a message matched by "ERROR: ", and the cursor
                // is restored afterwards.
                Assert.True(app.Saw("ERROR: "));
                Assert.Equal(Cursors.Default, app.Get(() => Cursor.Current));
            }
        }
    }
}
