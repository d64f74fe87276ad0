/*
 * Shows which licensed features a device reports, and sends an activation code and key to it. The
 * constructor stores the adapter and device addresses. OnLoad and each successful activation call
 * QueryActivatedFeatures. That method reads the device specs, points features at the bootloader or
 * firmware name map, refills the combo box, shows a serial number built from the MAC, and lists
 * the active flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

using TelvoTix;

#pragma warning disable 618

namespace ObroVel
{
    public partial class ActivationForm : Form
    {
        private IPAddress adapterIP;
        private byte deviceID;
        private IPAddress deviceIP;

        private Dictionary<string, ActivatedFeature> fwFeatures = new Dictionary<string, ActivatedFeature>() { { "Arm Enable",      ActivatedFeature.Arm_Enable },
                                                                                                                { "Extended Lookup",  ActivatedFeature.Extended_Lookup },
                                                                                                                { "Modbus Client",  ActivatedFeature.Modbus_Client } };

        private Dictionary<string, ActivatedFeature> blFeatures = new Dictionary<string, ActivatedFeature>() { { "Bootloader Activation", ActivatedFeature.Bootloader_Activation } };

        /// <summary>
        /// Starts empty and is replaced on each successful query, so before one succeeds, only the
        /// literal and numeric paths in OnActivateButtonClick can produce a code.
        /// </summary>
        private Dictionary<string, ActivatedFeature> features = new Dictionary<string, ActivatedFeature>();

        public ActivationForm(IPAddress adapterIP, byte deviceID, IPAddress deviceIP)
        {
            this.InitializeComponent();

	    this.adapterIP = adapterIP;
	    this.deviceID = deviceID;
	    this.deviceIP = deviceIP;

            this.deviceIPControl.IPAddress = deviceIP;
        }

        protected override void OnLoad(EventArgs e)
        {
            this.QueryActivatedFeatures();

	    base.OnLoad(e);
        }

        private void OnActivateButtonClick(object sender, EventArgs e)
        {
            // The code comes from the first match: a name in the current map gives its enum value;
            // the literal bootloader name gives 0xAA; any other text is parsed as an integer and
            // stays 0 if parsing fails.
            int activationCode = 0;
            if (this.features.ContainsKey(featuresCombobox.Text))
            {
                activationCode = (int)this.features[featuresCombobox.Text];
            }
            else if (featuresCombobox.Text == "Bootloader Activation")
            {
                activationCode = 0xAA;
            }
            else
            {
                int.TryParse(featuresCombobox.Text, out activationCode);
            }

            // The key is trimmed first. There is no else branch, so a false result shows nothing
            // from this form.
            if (Device.ActivateFeature(adapterIP, deviceID, activationCode, activationKeyTextbox.Text.Trim()))
            {
                IDE.NotifyUser(NotifyType.INFO_MISC, "Activation Success");

                this.QueryActivatedFeatures();
            }
        }

        private void QueryActivatedFeatures()
        {
            // The list is cleared before the query, so a nonzero result leaves it empty while the
            // combo box and serial keep their previous contents.
            this.activatedFeaturesListview.Items.Clear();

            Device.HWInfo hwInfo;

            if (Device.s3gGetDeviceSpecs(adapterIP, deviceIP, out hwInfo) != 0)
            {
                return;
            }

            this.features = hwInfo.bootloaderMode ? this.blFeatures : this.fwFeatures;

            featuresCombobox.Items.Clear();
            featuresCombobox.Items.AddRange(this.features.Keys.ToArray());

            var bytes = new List<byte>() { 0, 0 };

            // Inserting MAC bytes 5 down to 0 at the front gives [mac0..mac5, 0, 0]. On a
            // little-endian machine, MAC 00-11-22-33-44-55 gives 0x554433221100, which X12 shows
            // as "554433221100".
            for (int i = 5; i >= 0; --i)
            {
                bytes.Insert(0, hwInfo.macAddress[i]);
            }

            var serial = BitConverter.ToUInt64(bytes.ToArray(), 0);

            this.serialTextbox.Text = serial.ToString("X12");

            // Only the flags for the current mode are listed, using the same names as the map
            // keys.
            if (hwInfo.bootloaderMode)
            {
                if (hwInfo.bootloaderActivation)
                {
                    var item = new ListViewItem("Bootloader Activation");
                    this.activatedFeaturesListview.Items.Add(item);
                }
            }
            else
            {
                if (hwInfo.ArmEnable)
                {
                    var item = new ListViewItem("Arm Enable");
                    this.activatedFeaturesListview.Items.Add(item);
                }

                if (hwInfo.ActivationExtendedLookup)
                {
                    var item = new ListViewItem("Extended Lookup");
                    this.activatedFeaturesListview.Items.Add(item);
                }

                if (hwInfo.ModbusClient)
                {
                    var item = new ListViewItem("Modbus Client");
                    this.activatedFeaturesListview.Items.Add(item);
                }
            }
        }

        private void featuresSerialTextChanged(object sender, EventArgs e)
        {

        }

        private void activatedFeaturesListview_MouseClick(object sender, MouseEventArgs e)
        {

        }
    }
}
