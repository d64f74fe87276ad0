/*
 * Collects a device IP address and a network adapter address chosen from the adapter list's keys,
 * and leaves them in devIPAddr and netIPAddr when the user presses Connect with valid input.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace ObroVel
{
    /// <summary>
    /// Asks for a remote device's IP address and the network adapter that reaches it.
    /// </summary>
    public class NetworkIPAdder : Form
    {
        /// <summary>
        /// Set only on Connect; both stay null after Cancel.
        /// </summary>
        public IPAddress devIPAddr;
        public IPAddress netIPAddr;

        private Label label1;
        private Label label2;
        private ComboBox adapterCombobox;
        private TextBox deviceIPTextbox;
        private Button btnOK;
        private Button btnCancel;

        public NetworkIPAdder()
        {
            this.InitializeComponent();

            // Items are cast back to IPAddress on Connect, so the adapter map's keys must be
            // IPAddress values; the first one is preselected when any exist.
            this.adapterCombobox.Items.AddRange(VallaRio._3GComms.GetNetworkAdapters().Keys.ToArray());
            if (this.adapterCombobox.Items.Count > 0)
                this.adapterCombobox.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            IPAddress deviceIP;
            if (this.adapterCombobox.SelectedItem == null || !IPAddress.TryParse(this.deviceIPTextbox.Text.Trim(), out deviceIP))
            {
                MessageBox.Show("Please enter a valid device IP address and choose a network adapter.", "Remote Connect");
                return;
            }
            this.devIPAddr = deviceIP;
            this.netIPAddr = (IPAddress)this.adapterCombobox.SelectedItem;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.adapterCombobox = new ComboBox();
            this.deviceIPTextbox = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Text = "Network Adapter";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Text = "Device IP";
            this.adapterCombobox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.adapterCombobox.Location = new Point(120, 12);
            this.adapterCombobox.Name = "adapterCombobox";
            this.adapterCombobox.Size = new Size(150, 21);
            this.deviceIPTextbox.Location = new Point(120, 42);
            this.deviceIPTextbox.Name = "deviceIPTextbox";
            this.deviceIPTextbox.Size = new Size(150, 20);
            this.btnOK.Location = new Point(114, 75);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "Connect";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(195, 75);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(284, 110);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.adapterCombobox);
            this.Controls.Add(this.deviceIPTextbox);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetworkIPAdder";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Remote Connect";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
