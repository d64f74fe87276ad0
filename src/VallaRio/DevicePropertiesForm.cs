/*
 * Shows one network device's identity, flags and network settings as a fixed two-column table,
 * plus a read-only line of status bytes refreshed every 500 ms. The constructor fills the table
 * once. OnLoad binds a UDP socket to the device's adapter address and starts the timer. Each tick
 * passes that socket, the device and the last status buffer to
 * MainForm.nwkInstance.queryDeviceStatus. Closing stops the timer, disposes the socket and takes
 * the form out of MainForm.propertiesList.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace VallaRio
{
    /// <summary>
    /// The "Device IO Status" window of one network device: its properties, its configuration,
    /// and its I/O status polled through MainForm.nwkInstance while the window is open.
    /// </summary>
    public class DevicePropertiesForm : Form
    {
        /// <summary>
        /// Kept for the socket bind in OnLoad and for every poll.
        /// </summary>
        private NetworkDevice networkDevice;
        /// <summary>
        /// Created in OnLoad, not in the constructor, so it is null if the form never loaded;
        /// OnFormClosed checks for that.
        /// </summary>
        private Socket statusSocket;
        /// <summary>
        /// Passed by ref on each poll, so the call may replace it; while it is null the text box
        /// reads "No reply".
        /// </summary>
        private byte[] ioStatus = null;

        private ListView propertiesListView;
        private ColumnHeader nameColumn;
        private ColumnHeader valueColumn;
        private Label label1;
        private TextBox ioStatusTextbox;
        private Timer statusTimer;

        /// <summary>
        /// Comes from the config's DeviceID, not from networkDevice.ID, and also goes into the
        /// window title.
        /// </summary>
        public string ID { get; private set; }

        public DevicePropertiesForm(NetworkDevice networkDevice, ObroVel.Device.Config deviceConfig)
        {
            // Must run first: AddProperty adds rows to propertiesListView, which only exists after
            // this call.
            this.InitializeComponent();

            this.networkDevice = networkDevice;
            this.ID = deviceConfig.DeviceID.ToString();
            this.Text = "Device " + this.ID + " IO Status";

            this.AddProperty("Device ID", networkDevice.ID.ToString());
            this.AddProperty("Device IP", networkDevice.DeviceIP.ToString());
            this.AddProperty("Network Adapter", networkDevice.AdapterIP.ToString());
            // Hex without padding, so revision 0x5733 reads "5733"; the MAC below is padded to
            // twelve digits, e.g. 0x24F42560005 gives "024F42560005".
            this.AddProperty("Hardware Revision", networkDevice.HardwareRevision.ToString("X"));
            this.AddProperty("Firmware Version", String.Format("{0:0.00}", networkDevice.FirmwareVersion));
            this.AddProperty("Bootloader Version", String.Format("{0:0.00}", networkDevice.BootloaderVersion));
            this.AddProperty("MAC Address", networkDevice.MacAddress.ToString("X12"));
            this.AddProperty("Ladder Checksum", networkDevice.LadderChecksum.ToString("X"));
            this.AddProperty("Program Mode", networkDevice.ProgramMode.ToString());
            this.AddProperty("Bootloader Mode", networkDevice.BootloaderMode.ToString());
            this.AddProperty("Remote IO", networkDevice.RemoteIO.ToString());
            this.AddProperty("IO Powered", networkDevice.IOPowered.ToString());
            this.AddProperty("Runtime Error", networkDevice.RuntimeErrorDetected.ToString());
            this.AddProperty("Extended Lookup", networkDevice.ActivationExtendedLookup.ToString());
            this.AddProperty("Network IP", new IPAddress(deviceConfig.NetworkIP).ToString());
            this.AddProperty("Network Mask", new IPAddress(deviceConfig.NetworkMask).ToString());
            this.AddProperty("Network Gateway", new IPAddress(deviceConfig.NetworkGate).ToString());
            this.AddProperty("Upstream ID", deviceConfig.UpstreamID.ToString());
            this.AddProperty("Downstream ID", deviceConfig.DownstreamID.ToString());
            this.AddProperty("Zone Count", deviceConfig.ZoneCount.ToString());
            this.AddProperty("Host ID", deviceConfig.HostID.ToString());
            this.AddProperty("Merge ID", deviceConfig.MergeID.ToString());
            this.AddProperty("Divert Left ID", deviceConfig.DivertLeftID.ToString());
            this.AddProperty("Divert Right ID", deviceConfig.DivertRightID.ToString());
            this.AddProperty("Singulation Mode", deviceConfig.SingulationMode.ToString());
            this.AddProperty("Remote IO (config)", deviceConfig.RemoteIO.ToString());
        }

        private void AddProperty(string name, string value)
        {
            this.propertiesListView.Items.Add(new ListViewItem(new[] { name, value }));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.statusSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Port 0 lets the system pick a free port; binding to AdapterIP ties the polls to that
            // adapter's address.
            this.statusSocket.Bind(new IPEndPoint(this.networkDevice.AdapterIP, 0));
            // Started only after the socket exists, so the first tick never sees a null socket.
            this.statusTimer.Start();
        }

        private void statusTimer_Tick(object sender, EventArgs e)
        {
            MainForm.nwkInstance.queryDeviceStatus(this.statusSocket, this.networkDevice, ref this.ioStatus);
            // Each byte becomes two hex digits joined by spaces, e.g. {0x05, 0xBC, 0x00} gives "05
            // BC 00".
            this.ioStatusTextbox.Text = (this.ioStatus == null) ? "No reply" : string.Join(" ", this.ioStatus.Select(b => b.ToString("X2")));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops before the socket is disposed, so no later tick polls through a
            // disposed socket.
            this.statusTimer.Stop();
            if (this.statusSocket != null)
                this.statusSocket.Dispose();
            MainForm.propertiesList.Remove(this);
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            this.propertiesListView = new ListView();
            this.nameColumn = new ColumnHeader();
            this.valueColumn = new ColumnHeader();
            this.label1 = new Label();
            this.ioStatusTextbox = new TextBox();
            this.statusTimer = new Timer();
            this.SuspendLayout();
            this.propertiesListView.Columns.AddRange(new ColumnHeader[] { this.nameColumn, this.valueColumn });
            this.propertiesListView.FullRowSelect = true;
            this.propertiesListView.Location = new Point(12, 12);
            this.propertiesListView.Name = "propertiesListView";
            this.propertiesListView.Size = new Size(300, 330);
            this.propertiesListView.View = View.Details;
            this.nameColumn.Text = "Property";
            this.nameColumn.Width = 140;
            this.valueColumn.Text = "Value";
            this.valueColumn.Width = 150;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 352);
            this.label1.Text = "IO Status";
            this.ioStatusTextbox.Location = new Point(80, 349);
            this.ioStatusTextbox.Name = "ioStatusTextbox";
            this.ioStatusTextbox.ReadOnly = true;
            this.ioStatusTextbox.Size = new Size(232, 20);
            this.statusTimer.Interval = 500;
            this.statusTimer.Tick += new EventHandler(this.statusTimer_Tick);
            this.ClientSize = new Size(324, 381);
            this.Controls.Add(this.propertiesListView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ioStatusTextbox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DevicePropertiesForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
