using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VallaRio.Tests
{
    /// <summary>
    /// The main window's network tabs: scan, and select devices the way a user does before using
    /// the device context menu.
    /// </summary>
    public static class Network
    {
        public const string Adapter = "127.0.0.1";

        public static void Scan(this AppSession app)
        {
            app.Call("btnScanNetwork_Click");
        }

        /// <summary>The device icons of the adapter's tab.</summary>
        public static ListViewItem[] Icons(this AppSession app)
        {
            return app.Get(() =>
            {
                var page = app.Field<TabControl>("networkTabControl").TabPages[Adapter];
                Assert.NotNull(page);
                return page.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().OrderBy(item => ((NetworkDevice)item.Tag).ID).ToArray();
            });
        }

        public static ListViewItem Icon(this AppSession app, byte id)
        {
            return app.Icons().Single(item => ((NetworkDevice)item.Tag).ID == id);
        }

        /// <summary>Shows the adapter's tab and selects the devices with these IDs in it.</summary>
        public static void SelectDevices(this AppSession app, params byte[] ids)
        {
            app.Do(() =>
            {
                var tabs = app.Field<TabControl>("networkTabControl");
                tabs.SelectedTab = tabs.TabPages[Adapter];
                foreach (ListViewItem item in tabs.SelectedTab.Controls.OfType<ListView>().Single().Items)
                    item.Selected = ids.Contains(((NetworkDevice)item.Tag).ID);
            });
        }

        /// <summary>Scans, then adds the devices with these IDs to the open project from the device context menu.</summary>
        public static void AddToProject(this AppSession app, params byte[] ids)
        {
            app.Scan();
            app.SelectDevices(ids);
            app.Call("addToProjectToolStripMenuItem_Click");
        }

        /// <summary>Remote Connect to the device at deviceIP through the loopback adapter.</summary>
        public static void RemoteConnect(this AppSession app, string deviceIP)
        {
            app.Answer(Dialog.With<ObroVel.NetworkIPAdder>(form =>
            {
                Dialog.Control<ComboBox>(form, "adapterCombobox").SelectedItem = System.Net.IPAddress.Parse(Adapter);
                Dialog.Control<TextBox>(form, "deviceIPTextbox").Text = deviceIP;
                Dialog.Click(form, "Connect");
            }));
            app.Call("btnRemoteConnect_Click");
        }

        public static Dictionary<byte, NetworkDevice> Found => _3GComms.networkDevices;
    }
}
