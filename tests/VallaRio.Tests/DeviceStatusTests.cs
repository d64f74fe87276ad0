/*
 * Drives the main window's device menu against simulated devices. The properties window must show
 * the device's identity and its polled I/O status, and only one may be open per device. Feature
 * activation must list the device's features and leave them unchanged when the device refuses a
 * key.
 */
using System.Linq;
using System.Windows.Forms;
using ObroVel;
using Xunit;

namespace VallaRio.Tests
{
    public class DeviceStatusTests
    {
        /// <summary>
        /// Text of one column for each row, in list order.
        /// </summary>
        private static string[] Texts(ListView list, int column) => list.Items.Cast<ListViewItem>().Select(item => item.SubItems[column].Text).ToArray();

        [Fact]
        public void PropertiesWindowShowsTheDeviceAndPollsItsIOStatusOncePerDevice()
        {
            using (new Devices("5:5733:8.11:run"))
            using (var app = new AppSession())
            {
                app.Scan();
                app.SelectDevices(5);
                app.Call("devicePropertiesToolStripMenuItem_Click");

                // MainForm.propertiesList is static and is read on the UI thread; Single also
                // checks that exactly one window is open.
                var window = app.Get(() => MainForm.propertiesList.Single());
                Assert.True(app.Get(() => window.Visible));
                var properties = app.Get(() => Dialog.Control<ListView>(window, "propertiesListView").Items.Cast<ListViewItem>()
                    .ToDictionary(item => item.SubItems[0].Text, item => item.SubItems[1].Text));
                Assert.Equal("5733", properties["Hardware Revision"]);
                Assert.Equal("8.11", properties["Firmware Version"]);
                Assert.Equal("False", properties["Program Mode"]);
                Assert.Equal("127.0.0.5", properties["Network IP"]);
                Assert.Equal("255.0.0.0", properties["Network Mask"]);
                var status = Dialog.Control<TextBox>(window, "ioStatusTextbox");
                // The status box fills only after the device answers the poll, so the test waits
                // for it instead of reading it at once.
                app.WaitFor(() => status.Text.StartsWith("05 BC 09 01"), "the I/O status reply");

                // A second click for the same device brings back the open window rather than
                // adding another.
                app.Call("devicePropertiesToolStripMenuItem_Click");
                Assert.Same(window, app.Get(() => MainForm.propertiesList.Single()));

                // Closing the window takes it out of the list, so the next click builds a new one.
                app.Do(() => window.Close());
                Assert.Empty(MainForm.propertiesList);
                app.Call("devicePropertiesToolStripMenuItem_Click");
                var reopened = app.Get(() => MainForm.propertiesList.Single());
                Assert.NotSame(window, reopened);
                // The list is static: leave it empty for the tests that follow.
                app.Do(() => reopened.Close());
            }
        }

        [Fact]
        public void ActivationListsTheFeaturesAndTheDeviceRefusesAKey()
        {
            using (var devices = new Devices("5:5733:8.11:ext"))
            using (var app = new AppSession())
            {
                app.Scan();
                app.SelectDevices(5);
                string[] features = null, afterwards = null;
                string serial = null;
                // The answer runs while the activation form is modal; setting DialogResult to
                // Cancel ends it, so the handler call below can return.
                app.Answer(Dialog.With<ActivationForm>(form =>
                {
                    var list = Dialog.Control<ListView>(form, "activatedFeaturesListview");
                    features = Texts(list, 0);
                    serial = Dialog.Control<TextBox>(form, "serialTextbox").Text;
                    Dialog.Control<ComboBox>(form, "featuresCombobox").Text = "Modbus Client";
                    // Fourteen characters, the length the device log records for the key.
                    Dialog.Control<TextBox>(form, "activationKeyTextbox").Text = "0123-4567-89AB";
                    Dialog.Click(form, "Activate");
                    afterwards = Texts(list, 0);
                    form.DialogResult = DialogResult.Cancel;
                }));
                app.Call("activateFeatureToolStripMenuItem_Click");

                Assert.Equal(new[] { "Arm Enable", "Extended Lookup" }, features);
                // The serial shown is the device's MAC address as 12 upper-case hex digits, taken
                // from the scan results.
                Assert.Equal(Network.Found[5].MacAddress.ToString("X12"), serial);
                Assert.True(devices.Handled("feature activation 35 (key of 14 chars): refused"));
                // The list read after the refusal matches the one read before it.
                Assert.Equal(features, afterwards);
                // A refused key is not reported: the only dialog is the form itself.
                Assert.Equal(new[] { "Activation" }, app.Dialogs);
            }
        }
    }
}
