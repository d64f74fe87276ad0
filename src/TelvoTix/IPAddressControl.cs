using System.Net;
using System.Windows.Forms;

namespace TelvoTix
{
    /// <summary>
    /// Shows and edits one IPv4 address.
    /// </summary>
    public class IPAddressControl : UserControl
    {
        private TextBox addressTextbox = new TextBox();

        public IPAddressControl()
        {
            this.addressTextbox.BorderStyle = BorderStyle.None;
            this.addressTextbox.Dock = DockStyle.Fill;
            this.Controls.Add(this.addressTextbox);
        }

        /// <summary>
        /// Null while the text is not a valid address.
        /// </summary>
        public IPAddress IPAddress
        {
            get
            {
                IPAddress address;
                return IPAddress.TryParse(this.addressTextbox.Text, out address) ? address : null;
            }
            set
            {
                this.addressTextbox.Text = (value == null) ? "" : value.ToString();
            }
        }

        public bool Readonly
        {
            get { return this.addressTextbox.ReadOnly; }
            set { this.addressTextbox.ReadOnly = value; }
        }
    }

    public static class IPAddressExtension
    {
        /// <summary>
        /// The address bytes in memory order, as the device messages carry them.
        /// </summary>
        public static uint IPv4(IPAddress address)
        {
            return System.BitConverter.ToUInt32(address.GetAddressBytes(), 0);
        }
    }
}
