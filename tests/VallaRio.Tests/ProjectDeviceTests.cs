/*
 * Drives the main window's device list: each test starts a new project, arranges the answer for
 * the dialog a handler will open, calls that handler by name, then checks the list view rows and
 * Project.Active.DeviceList. The last test carries one device through editing, program assignment,
 * export and removal in order, so each step relies on the state the previous one left.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroVel;
using Xunit;

namespace VallaRio.Tests
{
    public class ProjectDeviceTests
    {
        /// <summary>
        /// Turns a fill action into an answer for DeviceConfigEditor that sets the fields and then
        /// presses OK, so callers supply only the values.
        /// </summary>
        private static System.Func<Form, bool> Edit(System.Action<DeviceConfigEditor> fill)
        {
            return Dialog.With<DeviceConfigEditor>(editor =>
            {
                fill(editor);
                Dialog.Click(editor, "OK");
            });
        }

        /// <summary>
        /// Sets the text of the editor's TextBox found by its control name.
        /// </summary>
        private static void Type(DeviceConfigEditor editor, string field, string text)
        {
            Dialog.Control<TextBox>(editor, field).Text = text;
        }

        [Fact]
        public void AddedDeviceIsListedWithoutAProgram()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                // The answer is arranged before the handler runs, because the handler is what
                // opens the editor.
                app.Answer(Edit(editor =>
                {
                    Type(editor, "networkIPTextbox", "192.168.1.20");
                    Type(editor, "networkMaskTextbox", "255.255.255.0");
                    Dialog.Control<NumericUpDown>(editor, "downstreamID").Value = 21;
                }));
                app.Call("btnAddDevice_Click");

                // A fresh device has no program, so its row reads the IP, NOT ASSIGNED, checksum 0
                // and RemoteIO NO.
                Assert.Equal(new[] { "192.168.1.20", "NOT ASSIGNED", "0", "NO" }, app.Rows("lvDeviceList").Single());
                Assert.Equal(20, Project.Active.DeviceList.Single().Config.DeviceID);
                Assert.Equal(21, Project.Active.DeviceList.Single().Config.DownstreamID);
            }
        }

        [Fact]
        public void AnAddressThatIsNotAnIPAddressIsRefused()
        {
            using (var app = new AppSession())
            {
                app.NewProject();
                // Captured inside the answer, because the editor's visibility can only be read
                // while it is still open.
                var stayedOpen = false;
                app.Answer(Dialog.With<DeviceConfigEditor>(editor =>
                {
                    Type(editor, "networkIPTextbox", "192.168.1.x");
                    Dialog.Click(editor, "OK");
                    stayedOpen = editor.Visible;
                    // Cancelling closes the editor, so the add is abandoned and no device is
                    // created.
                    editor.DialogResult = DialogResult.Cancel;
                }));
                app.Call("btnAddDevice_Click");

                Assert.True(stayedOpen);
                Assert.True(app.Saw("'192.168.1.x' is not a valid IP address."));
                Assert.Empty(Project.Active.DeviceList);
            }
        }

        [Fact]
        public void DevicesAreModifiedAssignedExportedAndRemoved()
        {
            var folder = TestFiles.NewFolder();
            using (var app = new AppSession())
            {
                app.NewProject();
                app.Import(TestFiles.Data("Conveyor.ldr"));
                app.Do(() => Project.Active.AddDevice(new XMLDevice { Config = Project.Config("192.168.1.20") }));
                // Read before assignment so the device row can later be compared with the
                // program's own checksum.
                var checksum = Project.Active.GetLadderProgram("Conveyor").Checksum;

                app.Select("lvDeviceList", 0);
                app.Answer(Edit(editor => Dialog.Control<CheckBox>(editor, "remoteIO").Checked = true));
                app.Call("updateProgramToolStripMenuItem_Click");
                Assert.Equal("YES", app.Rows("lvDeviceList").Single()[3]);

                app.Select("lvDeviceList", 0);
                app.Answer(Dialog.With<LadderProgramSelection>(selection =>
                {
                    // Index 0 is Conveyor, the only program imported into this project.
                    Dialog.Control<ListBox>(selection, "ladderprogramList").SelectedIndex = 0;
                    Dialog.Click(selection, "Select");
                }));
                app.Call("assignLadderFromProjectToolStripMenuItem_Click");
                // The list view shows the checksum in hexadecimal through ToString("X").
                Assert.Equal(new[] { "192.168.1.20", "Conveyor", checksum.ToString("X"), "YES" }, app.Rows("lvDeviceList").Single());

                app.Select("lvDeviceList", 0);
                app.Answer(Dialog.Folder(folder));
                app.Call("exportConfigurationToolStripMenuItem_Click");
                Assert.True(app.Saw("Ladder Programs exported to " + folder));
                // Export writes the assigned program's code to a file named after the program in
                // the chosen folder.
                Assert.Equal(Project.Active.GetLadderProgram("Conveyor").Code, File.ReadAllText(Path.Combine(folder, "Conveyor.ldr")));

                var csv = Path.Combine(folder, "Devices.csv");
                app.Answer(Dialog.Files(csv));
                app.Call("exportDeviceListToolStripMenuItem_Click");
                // Unlike the list view, the CSV holds the checksum in decimal, because string
                // concatenation uses the default ToString, and RemoteIO as TRUE.
                Assert.Equal(new[] { "Device IP,Ladder Program,CheckSum,RemoteIO", "192.168.1.20,Conveyor," + checksum + ",TRUE" }, File.ReadAllLines(csv));

                app.Select("lvDeviceList", 0);
                app.Reply(DialogResult.Yes);
                app.Call("removeDeviceFromProjectToolStripMenuItem_Click");
                Assert.Empty(app.Rows("lvDeviceList"));
                // Removing a device marks the project as modified.
                Assert.True(TelvoTix.FileManager.ProjectModified);
            }
        }
    }
}
