/*
 * Edits one Device.Config in a modal dialog of three IPv4 address boxes, seven numeric ID fields
 * and two check boxes, copying values both ways through DeviceConfig. Configure(ref) fills the
 * form, shows it and copies the edit back only on OK. The network overload reads each listed
 * device's config, runs that editor on it, writes the result back and reboots the devices whose
 * write succeeded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using VallaRio;

namespace ObroVel
{
    /// <summary>
    /// Edits one device configuration: its network address and the IDs of its neighbours.
    /// </summary>
    public class DeviceConfigEditor : Form
    {
        private TextBox networkIPTextbox;
        private TextBox networkMaskTextbox;
        private TextBox networkGateTextbox;
        private NumericUpDown upstreamID;
        private NumericUpDown downstreamID;
        private NumericUpDown zoneCount;
        private NumericUpDown hostID;
        private NumericUpDown mergeID;
        private NumericUpDown divertLeftID;
        private NumericUpDown divertRightID;
        private CheckBox singulationMode;
        private CheckBox remoteIO;
        private Button btnOK;
        private Button btnCancel;

        public DeviceConfigEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reading builds a new Config from the controls, so it must follow a successful OK,
        /// because ParseAddress throws on text that is not an address. The byte casts cannot
        /// overflow, since every ID field is capped at 255.
        /// </summary>
        public Device.Config DeviceConfig
        {
            get
            {
                var config = new Device.Config();
                config.NetworkIP = ParseAddress(this.networkIPTextbox.Text);
                config.NetworkMask = ParseAddress(this.networkMaskTextbox.Text);
                config.NetworkGate = ParseAddress(this.networkGateTextbox.Text);
                config.UpstreamID = (byte)this.upstreamID.Value;
                config.DownstreamID = (byte)this.downstreamID.Value;
                config.ZoneCount = (byte)this.zoneCount.Value;
                config.HostID = (byte)this.hostID.Value;
                config.MergeID = (byte)this.mergeID.Value;
                config.DivertLeftID = (byte)this.divertLeftID.Value;
                config.DivertRightID = (byte)this.divertRightID.Value;
                config.SingulationMode = this.singulationMode.Checked;
                config.RemoteIO = this.remoteIO.Checked;
                return config;
            }
            set
            {
                this.networkIPTextbox.Text = new IPAddress(value.NetworkIP).ToString();
                this.networkMaskTextbox.Text = new IPAddress(value.NetworkMask).ToString();
                this.networkGateTextbox.Text = new IPAddress(value.NetworkGate).ToString();
                // Each ID is a byte, so it always lies inside the fields' 0..255 range, outside
                // which setting Value would throw.
                this.upstreamID.Value = value.UpstreamID;
                this.downstreamID.Value = value.DownstreamID;
                this.zoneCount.Value = value.ZoneCount;
                this.hostID.Value = value.HostID;
                this.mergeID.Value = value.MergeID;
                this.divertLeftID.Value = value.DivertLeftID;
                this.divertRightID.Value = value.DivertRightID;
                this.singulationMode.Checked = value.SingulationMode;
                this.remoteIO.Checked = value.RemoteIO;
            }
        }

        /// <summary>
        /// Edits a configuration kept in the project.
        /// </summary>
        public static ConfigResult Configure(ref Device.Config config)
        {
            // The using disposes the form whether the user confirms or cancels; on cancel config
            // keeps its old value because it is assigned only after OK.
            using (var editor = new DeviceConfigEditor())
            {
                editor.DeviceConfig = config;
                if (editor.ShowDialog() != DialogResult.OK)
                    return ConfigResult.FAILED;
                config = editor.DeviceConfig;
            }
            return ConfigResult.SUCCESS;
        }

        /// <summary>
        /// Reads each device's configuration, lets the user edit it, writes it back and reboots
        /// the devices that took a new configuration.
        /// </summary>
        public static ConfigResult Configure(IPAddress adapterIP, byte[] deviceIDs)
        {
            var configuredDevices = new List<NetworkDevice>();
            foreach (byte deviceID in deviceIDs)
            {
                Device.Config config;
                // A nonzero result means the configuration could not be read, so the device is
                // skipped without showing the editor.
                if (Device.GetConfiguration(adapterIP, deviceID, out config) != 0)
                    continue;
                if (Configure(ref config) != ConfigResult.SUCCESS)
                    continue;
                // A failed write leaves the device out of the reboot list, and the loop goes on
                // with the next ID.
                if (Device.SetConfiguration(adapterIP, deviceID, config))
                    configuredDevices.Add(_3GComms.networkDevices[deviceID]);
            }

            // FAILED when every device was skipped, cancelled or failed to write, including an
            // empty deviceIDs; otherwise one reboot call covers the whole list.
            if (configuredDevices.Count == 0)
                return ConfigResult.FAILED;

            _3GComms.RebootDevice(configuredDevices);
            return ConfigResult.REBOOT;
        }

        private static uint ParseAddress(string text)
        {
            return TelvoTix.IPAddressExtension.IPv4(IPAddress.Parse(text.Trim()));
        }

        /// <summary>
        /// DialogResult is set to OK only after all three trimmed boxes parse, which keeps the
        /// DeviceConfig getter from throwing; the first bad box stops the check and leaves the
        /// dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            IPAddress address;
            foreach (var textbox in new[] { this.networkIPTextbox, this.networkMaskTextbox, this.networkGateTextbox })
            {
                if (!IPAddress.TryParse(textbox.Text.Trim(), out address))
                {
                    MessageBox.Show("'" + textbox.Text + "' is not a valid IP address.", "Device Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Rows are 28 pixels apart with the label 3 pixels lower than its field: row 9 puts the
        /// field at y 264, above the check boxes at 292. Maximum 255 with the default minimum 0
        /// keeps every value a byte.
        /// </summary>
        private NumericUpDown AddIDField(string text, int row)
        {
            var label = new Label();
            label.AutoSize = true;
            label.Location = new Point(12, 15 + row * 28);
            label.Text = text;
            var field = new NumericUpDown();
            field.Location = new Point(130, 12 + row * 28);
            field.Maximum = 255;
            field.Size = new Size(60, 20);
            this.Controls.Add(label);
            this.Controls.Add(field);
            return field;
        }

        private TextBox AddAddressField(string text, int row)
        {
            var label = new Label();
            label.AutoSize = true;
            label.Location = new Point(12, 15 + row * 28);
            label.Text = text;
            var field = new TextBox();
            field.Location = new Point(130, 12 + row * 28);
            field.Size = new Size(120, 20);
            field.Text = "0.0.0.0";
            this.Controls.Add(label);
            this.Controls.Add(field);
            return field;
        }

        /// <summary>
        /// Cancel closes the modal dialog through its DialogResult, while OK has none and is closed
        /// by btnOK_Click only after validation; Enter and Escape map to these two buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.networkIPTextbox = this.AddAddressField("Device IP", 0);
            this.networkMaskTextbox = this.AddAddressField("Network Mask", 1);
            this.networkGateTextbox = this.AddAddressField("Network Gateway", 2);
            this.upstreamID = this.AddIDField("Upstream ID", 3);
            this.downstreamID = this.AddIDField("Downstream ID", 4);
            this.zoneCount = this.AddIDField("Zone Count", 5);
            this.hostID = this.AddIDField("Host ID", 6);
            this.mergeID = this.AddIDField("Merge ID", 7);
            this.divertLeftID = this.AddIDField("Divert Left ID", 8);
            this.divertRightID = this.AddIDField("Divert Right ID", 9);
            this.singulationMode = new CheckBox();
            this.singulationMode.Location = new Point(12, 292);
            this.singulationMode.Size = new Size(120, 20);
            this.singulationMode.Text = "Singulation Mode";
            this.remoteIO = new CheckBox();
            this.remoteIO.Location = new Point(140, 292);
            this.remoteIO.Size = new Size(110, 20);
            this.remoteIO.Text = "Remote IO";
            this.btnOK = new Button();
            this.btnOK.Location = new Point(94, 322);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel = new Button();
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(175, 322);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.Controls.Add(this.singulationMode);
            this.Controls.Add(this.remoteIO);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(264, 357);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceConfigEditor";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Device Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
