/*
 * Shows device-analysis counts in a small dialog and models device profiles and network devices
 * decoded from device-info messages. AnalyzeDevices stores a string array in its constructor and
 * copies it into read-only text boxes when the form loads. DeviceProfile holds one or more
 * hardware revisions with a program key and firmware signs. NetworkDevice derives its IP,
 * versions, status flags, MAC and bootloader mode in its first constructor. Its second constructor
 * converts a different message type into that first constructor's input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VallaRio
{
    public class AnalyzeDevices : Form
    {
        /// <summary>
        /// Read by index at load as offline, not in project, program mismatch and configuration
        /// mismatch, so it needs at least four elements or Load throws.
        /// </summary>
        string[] analysisResults;
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBox numOfflineDevices;
        private TextBox numDeviceNotInProj;
        private TextBox numDevMisProg;
        private TextBox numDevMisConf;
        private Button btnCLose;

        public AnalyzeDevices(string[] AnalysisResults)
        {
            this.InitializeComponent();

            // The array reference is kept and only read at Load, so changes made to it before the
            // form loads still appear.
            this.analysisResults = AnalysisResults;
        }

        private void AnalyzeDevices_Load(object sender, EventArgs e)
        {
            this.numOfflineDevices.Text = this.analysisResults[0];
            this.numDeviceNotInProj.Text = this.analysisResults[1];
            this.numDevMisProg.Text = this.analysisResults[2];
            this.numDevMisConf.Text = this.analysisResults[3];
        }

        private void btnCLose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout of four labels, four read-only boxes and a Close button, and
        /// wires the Click and Load handlers. SuspendLayout and ResumeLayout batch the layout work
        /// while controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.numOfflineDevices = new TextBox();
            this.numDeviceNotInProj = new TextBox();
            this.numDevMisProg = new TextBox();
            this.numDevMisConf = new TextBox();
            this.btnCLose = new Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(42, 36);
            this.label1.Name = "label1";
            this.label1.Size = new Size(133, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Number Of Devices Offline";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(42, 75);
            this.label2.Name = "label2";
            this.label2.Size = new Size(114, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Devices Not In Project";
            this.label3.AutoSize = true;
            this.label3.Location = new Point(42, 114);
            this.label3.Name = "label3";
            this.label3.Size = new Size(161, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Devices With Mismatch Program";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(42, 147);
            this.label4.Name = "label4";
            this.label4.Size = new Size(184, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Devices With Mismatch Configuration";
            this.numOfflineDevices.Location = new Point(267, 36);
            this.numOfflineDevices.Name = "numOfflineDevices";
            this.numOfflineDevices.ReadOnly = true;
            this.numOfflineDevices.Size = new Size(100, 20);
            this.numOfflineDevices.TabIndex = 4;
            this.numDeviceNotInProj.Location = new Point(267, 68);
            this.numDeviceNotInProj.Name = "numDeviceNotInProj";
            this.numDeviceNotInProj.ReadOnly = true;
            this.numDeviceNotInProj.Size = new Size(100, 20);
            this.numDeviceNotInProj.TabIndex = 5;
            this.numDevMisProg.Location = new Point(267, 107);
            this.numDevMisProg.Name = "numDevMisProg";
            this.numDevMisProg.ReadOnly = true;
            this.numDevMisProg.Size = new Size(100, 20);
            this.numDevMisProg.TabIndex = 6;
            this.numDevMisConf.Location = new Point(267, 140);
            this.numDevMisConf.Name = "numDevMisConf";
            this.numDevMisConf.ReadOnly = true;
            this.numDevMisConf.Size = new Size(100, 20);
            this.numDevMisConf.TabIndex = 7;
            this.btnCLose.Location = new Point(280, 219);
            this.btnCLose.Name = "btnCLose";
            this.btnCLose.Size = new Size(87, 30);
            this.btnCLose.TabIndex = 9;
            this.btnCLose.Text = "Close";
            this.btnCLose.UseVisualStyleBackColor = true;
            this.btnCLose.Click += new EventHandler(this.btnCLose_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(422, 305);
            this.Controls.Add(this.btnCLose);
            this.Controls.Add(this.numDevMisConf);
            this.Controls.Add(this.numDevMisProg);
            this.Controls.Add(this.numDeviceNotInProj);
            this.Controls.Add(this.numOfflineDevices);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "AnalyzeDevices";
            this.Text = "Analysis ";
            this.Load += new EventHandler(this.AnalyzeDevices_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    public class DeviceProfile
    {
        private uint programKey;
        private string firmwareRevisionSign;
        private string firmwareDateSign;
        private uint[] hardwareRevisions;

        public uint HardwareRevision
        {
            get
            {
                // Returns the first listed revision; both constructors guarantee at least one
                // element.
                return this.hardwareRevisions[0];
            }
        }

        public uint ProgramKey
        {
            get
            {
                return this.programKey;
            }
        }

        public string FirmwareRevisionSign
        {
            get
            {
                return this.firmwareRevisionSign;
            }
        }

        public string FirmwareDateSign
        {
            get
            {
                return this.firmwareDateSign;
            }
        }

        public uint[] CompatibleHardware
        {
            get
            {
                // Returns the internal array itself, not a copy, so callers can change the
                // profile's revisions.
                return this.hardwareRevisions;
            }
        }

        public DeviceProfile(uint hardwareRevision, uint programKey, string firmwareRevisionSign, string firmwareDateSign)
        {
            this.hardwareRevisions = new uint[1] { hardwareRevision };
            this.programKey = programKey;
            this.firmwareRevisionSign = firmwareRevisionSign;
            this.firmwareDateSign = firmwareDateSign;
        }

        public DeviceProfile(uint[] hardwareRevisions, uint programKey, string firmwareRevisionSign, string firmwareDateSign)
        {
            // The array constructor rejects null or empty input so that HardwareRevision always
            // has an element to index.
            if (hardwareRevisions == null || hardwareRevisions.Length == 0)
                throw new Exception("At least one Hardware Revision must be defined");
            this.hardwareRevisions = hardwareRevisions;
            this.programKey = programKey;
            this.firmwareRevisionSign = firmwareRevisionSign;
            this.firmwareDateSign = firmwareDateSign;
        }
    }

    /// <summary>
    /// Represents a physical device on a network.
    /// </summary>
    public class NetworkDevice
    {
        private byte deviceId;
        /// <summary> The IP of the device on the network. </summary>
        private System.Net.IPAddress deviceIP;
        /// <summary> The IP of the network adapter that the device is connected to. </summary>
        private System.Net.IPAddress adapterIP;
        private ObroVel.Device.HWInfo hardwareInfo;
        private float FW;
        private float bootloaderVersion;
        private int ladderChecksum;
        private UInt64 macAddress;
        private bool programMode;
        private bool bootloaderMode;
        /// <summary>
        /// Packed flags from message byte 1, with bits 0 to 4 read by the boolean properties below.
        /// </summary>
        private int statusBits;
        private bool restrictedLadderDownload = false;

        /// <summary> The address of the device. </summary>
        public byte ID
        {
            // The ID also supplies the last address byte when the first constructor builds
            // DeviceIP.
            get { return this.deviceId; }
            set { this.deviceId = value; }
        }

        /// <summary> The IP of the device on the network. </summary>
        public System.Net.IPAddress DeviceIP
        {
            get { return this.deviceIP; }
        }

        /// <summary> The IP of the network adapter that the device is connected to. </summary>
        public System.Net.IPAddress AdapterIP
        {
            get { return this.adapterIP; }
            set { this.adapterIP = value; }
        }

        public ObroVel.Device.HWInfo HardwareInfo
        {
            get { return this.hardwareInfo; } 
        }

        public UInt32 HardwareRevision
        {
            // Firmware and hardware revision come from hardwareInfo, which the constructor builds
            // from the message.
            get { return this.hardwareInfo.HardwareRevision; }
        }

        public float FirmwareVersion
        {
            get { return this.hardwareInfo.FirmwareVersion; }
        }

        public float BootloaderVersion
        {
            get { return this.bootloaderVersion; }
        }

        public int LadderChecksum
        {
            get { return this.ladderChecksum; }
            set { this.ladderChecksum = value; }
        }

        public UInt64 MacAddress
        {
            get { return this.macAddress; }
        }

        public bool ProgramMode
        {
            get { return this.programMode; }
        }

        public bool BootloaderMode
        {
            get { return this.bootloaderMode; }
            set { this.bootloaderMode = value; }
        }

        public bool ActivationExtendedLookup
        {
            get { return (this.statusBits & 0x01) != 0; }
        }
        public bool RemoteIO
        {
            get { return (this.statusBits & 0x02) != 0; }
        }
        public bool IOPowered
        {
            get { return (this.statusBits & 0x04) != 0; }
        }
        public bool RuntimeErrorDetected
        {
            get { return (this.statusBits & 0x08) != 0; }
        }
        public bool IsHexSwitch
        {
            get { return (this.statusBits & 0x10) != 0; }
        }

        public bool RestrictedLadderDownload
        {
            get
            {
                return this.restrictedLadderDownload;
            }
        }

        public NetworkDevice(System.Net.IPAddress adapterIP, byte deviceID, _3GComms.msgGeneric deviceInfoMessage)
        {
            this.adapterIP = adapterIP;
            this.ID = deviceID;

            // Replaces the fourth address byte of the adapter's address with the device ID, so ID
            // 5 gives a.b.c.5; this assumes a four-byte address.
            byte[] deviceIP = adapterIP.GetAddressBytes();
            deviceIP[3] = deviceID;
            this.deviceIP = new System.Net.IPAddress(deviceIP);

            this.ladderChecksum = (int)deviceInfoMessage.dwArg1;
            // Byte 1 is the major part and byte 0 is the hundredths, so 0x0803 decodes as 8 +
            // 3/100 = 8.03.
            this.bootloaderVersion = (deviceInfoMessage.dwArg2 >> 8 & 0xFF) + (deviceInfoMessage.dwArg2 & 0xFF) / (float)100;
            FW = (deviceInfoMessage.dwArg3 >> 8 & 0xFF) + (deviceInfoMessage.dwArg3 & 0xFF) / (float)100;
            // The hardware revision is the upper 16 bits of dwArg2, and the firmware version is
            // decoded from dwArg3 the same way as above.
            this.hardwareInfo = ObroVel.Device.HWInfo.Create(deviceInfoMessage.dwArg2 >> 16 & 0xFFFF, (deviceInfoMessage.dwArg3 >> 8 & 0xFF) + (deviceInfoMessage.dwArg3 & 0xFF) / (float)100);
            this.statusBits = deviceInfoMessage.bArg[1];
            this.programMode = deviceInfoMessage.bArg[0] == 0;

            // A zero in bytes 2 to 5 means no MAC is present, and bootloader mode is then set only
            // when bytes 6 and 7 are 0xAA and 0x55. Otherwise bootloaderMode stays false.
            if(BitConverter.ToUInt32(deviceInfoMessage.bArg, 2) == 0)
            {
                this.bootloaderMode = ((deviceInfoMessage.bArg[6] == 0xAA) && (deviceInfoMessage.bArg[7] == 0x55));
            }
            else
            {
                // Inserting bytes 7 down to 2 at the front builds [b2..b7, 0, 0]. BitConverter
                // reads this in machine byte order, so on little-endian b2 becomes the lowest byte
                // of the 64-bit value.
                List<byte> mac = new List<byte>(new byte[] { 0, 0 });
                for (int i = 7; i >= 2; i--)
                {
                    mac.Insert(0, deviceInfoMessage.bArg[i]);
                }
                macAddress = BitConverter.ToUInt64(mac.ToArray(), 0);
            }
            // For these three hardware revisions, firmware below 8.11 (for example 8.10) marks
            // ladder downloads as restricted; otherwise the flag keeps its false default.
            if((HardwareRevision == 0x5732) || (HardwareRevision == 0x5733) || (HardwareRevision == 0x5734))
                if(FirmwareVersion < 8.11f)
                    this.restrictedLadderDownload = true;
        }

        /// <summary>
        /// Copies each generic field into a msgGeneric and takes the ID from the device address's
        /// fourth byte. Then it overwrites the IP that the chained constructor derived from the
        /// adapter with the one actually supplied.
        /// </summary>
        public NetworkDevice(System.Net.IPAddress adapterIP, System.Net.IPAddress deviceIP, ObroVel.Comms.msgDeviceInfo deviceInfo)
            : this(adapterIP, deviceIP.GetAddressBytes()[3], new _3GComms.msgGeneric { MsgSign = deviceInfo.generic.MsgSign, MsgType = deviceInfo.generic.MsgType, dwArg1 = deviceInfo.generic.dwArg1,
                dwArg2 = deviceInfo.generic.dwArg2, dwArg3 = deviceInfo.generic.dwArg3, dwArg4 = deviceInfo.generic.dwArg4, bArg = deviceInfo.generic.bArg })
        {
            this.deviceIP = deviceIP;
        }

        /// <summary>
        /// Formats the ID and the hex checksum, then on a new line either the bootloader or the
        /// firmware version to two decimals, omitted when zero. For example, ID 5 with checksum 255
        /// and firmware 8.03 gives "5 : FF\nv8.03".
        /// </summary>
        public override string ToString()
        {
            if (this.bootloaderMode)
                return this.ID.ToString() + " : " + this.ladderChecksum.ToString("X") + ((this.BootloaderVersion == 0) ? "" : "\nBL " + String.Format("{0:0.00}", this.BootloaderVersion));
            else
                return this.ID.ToString() + " : " + this.ladderChecksum.ToString("X") + ((this.FirmwareVersion == 0) ? "" : "\nv" + String.Format("{0:0.00}", this.FirmwareVersion));
        }
    }
}
