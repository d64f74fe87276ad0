/*
 * Extension helpers let tests drive the main window through an AppSession. Import answers the file
 * dialog before it calls the Import handler. The list helpers find a ListView by its field name
 * and read or set it inside app.Get or app.Do.
 */
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ObroVel;
using TelvoTix;
using Xunit;

namespace VallaRio.Tests
{
    /// <summary>
    /// Short ways to reach the open project and the main window's lists in tests.
    /// </summary>
    public static class Project
    {
        public static ProjectConfiguration Active => FileManager.ActiveProject;

        public static Device.Config Config(string networkIP)
        {
            var config = new Device.Config();
            config.NetworkIP = IPAddressExtension.IPv4(IPAddress.Parse(networkIP));
            config.NetworkMask = IPAddressExtension.IPv4(IPAddress.Parse("255.255.255.0"));
            config.NetworkGate = IPAddressExtension.IPv4(IPAddress.Parse("192.168.1.1"));
            return config;
        }

        /// <summary>Imports .ldr files the way the Import button does once its file dialog is answered.</summary>
        public static void Import(this AppSession app, params string[] paths)
        {
            // The answer is queued before the handler runs, because the handler opens the file
            // dialog while it runs.
            app.Answer(Dialog.Files(paths));
            app.Call("ImportLadder_Click");
        }

        public static string[][] Rows(this AppSession app, string listView)
        {
            // Each row comes back as its subitem texts in column order, so Rows(app, list)[r][c]
            // is cell c of row r. An empty list gives an empty array.
            return app.Get(() => app.Field<ListView>(listView).Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray());
        }

        public static void Select(this AppSession app, string listView, params int[] rows)
        {
            app.Do(() =>
            {
                var list = app.Field<ListView>(listView);
                // Every item is assigned, not only the requested ones, so an earlier selection is
                // cleared. Indexes that match no item are ignored.
                foreach (ListViewItem item in list.Items)
                    item.Selected = rows.Contains(item.Index);
            });
        }

        public static void NewProject(this AppSession app)
        {
            app.Call("newProject_Click");
            Assert.NotNull(Active);
        }
    }
}
