namespace VallaRio {
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ObroVel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [DataContract]
    public class ScannerDeviceData {
        
        [DataMember]
        private bool enabled;
        
        [DataMember]
        private int startDeviceIDField;
        
        [DataMember]
        private int endDeviceIDField;
        
        [DataMember]
        private string networkIPField;
        
        [DataMember]
        private int txRPIField;

        [DataMember]
        private int rxRPIField;

        [DataMember]
        private int timeoutMultField;
        
        [DataMember]
        private bool remoteIOField;

        [DataMember]
        private bool useSBPField;
        
        private string[] textField;
        public ScannerDeviceData()
        {
            enabled = false;
            startDeviceIDField = 5;
            endDeviceIDField = 5;

            txRPIField = 0;
            rxRPIField = 0;
            timeoutMultField = 1;
            remoteIOField = false;
            useSBPField = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Enabled {
            get {
                return this.enabled;
            }
            set {
                this.enabled = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(5)]
        public int StartDeviceID {
            get {
                return this.startDeviceIDField;
            }
            set {
                this.startDeviceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(5)]
        public int EndDeviceID {
            get {
                return this.endDeviceIDField;
            }
            set {
                this.endDeviceIDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NetworkIP {
            get {
                return this.networkIPField;
            }
            set {
                this.networkIPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int TxRPI {
            get {
                return this.txRPIField;
            }
            set {
                this.txRPIField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int RxRPI {
            get {
                return this.rxRPIField;
            }
            set {
                this.rxRPIField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int TimeoutMult {
            get {
                return this.timeoutMultField;
            }
            set {
                this.timeoutMultField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool RemoteIO {
            get {
                return this.remoteIOField;
            }
            set {
                this.remoteIOField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UseSBP {
            get {
                return this.useSBPField;
            }
            set {
                this.useSBPField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }

        /// <summary>
        /// Checks if the specified IP address is part of the device IP address range.
        /// </summary>
        public bool ContainsDevice(string deviceIP) {
            
            System.Net.IPAddress network;
            if (!System.Net.IPAddress.TryParse(this.NetworkIP, out network)) {
                return false;
            }
            
            if (!System.Net.IPAddress.TryParse(deviceIP, out network)) {
                return false;
            }

            if (this.NetworkIP.LastIndexOf('.') < 0 || deviceIP.LastIndexOf('.') < 0) {
                return false;
            }
            
            string networkPart = this.NetworkIP.Substring(0, this.NetworkIP.LastIndexOf('.'));
            string devicePart = deviceIP.Substring(0, deviceIP.LastIndexOf('.'));
            
            if (networkPart != devicePart) {
                return false;
            }

            byte lastOctet = System.Convert.ToByte(deviceIP.Substring(deviceIP.LastIndexOf('.') + 1));

            for (int i = this.StartDeviceID; i <= this.EndDeviceID; i++) {
                if (lastOctet == i) {
                    return true;
                }
            }

            return false;
        }
    }
}
namespace VallaRio {
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using ObroVel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [DataContract]
    public class ScannerCFG {
        
        [DataMember]
        private ScannerDeviceData[] scanDeviceListField;
        
        [DataMember]
        private byte[][] sbpNetworkConfig;

        [DataMember]
        private uint[] networkAdapters;


        [DataMember]
        private uint checkSumField;
        
        private string[] textField;

        public ScannerCFG() {
            this.checkSumField = 0;
            this.scanDeviceListField = new ScannerDeviceData[0];
            this.sbpNetworkConfig = new byte[0][];
            this.networkAdapters = new uint[0];

        }
        [System.Xml.Serialization.XmlElementAttribute("ScanDeviceList", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ScannerDeviceData[] ScanDeviceList {
            get {
                return this.scanDeviceListField;
            }
            set {
                this.scanDeviceListField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public uint CheckSum {
            get {
                return this.checkSumField;
            }
            set {
                this.checkSumField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute()]
        public byte[][] SBPNetworkConfig {
            get {
                return this.sbpNetworkConfig;
            }
            set {
                if (value == null) {
                    value = new byte[0][];
                }
                this.sbpNetworkConfig = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute()]
        public uint[] NetworkAdapters {
            get {
                return this.networkAdapters;
            }
            set {
                if (value == null) {
                    value = new uint[0];
                }
                this.networkAdapters = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }

        public uint CalculateChecksum() {
            CheckSum = 0;

            foreach (ScannerDeviceData devData in this.ScanDeviceList) {
                CheckSum += System.Convert.ToUInt32(devData.Enabled ? 1 : 0);
                CheckSum += (uint)devData.StartDeviceID;
                CheckSum += (uint)devData.EndDeviceID;
                CheckSum += (uint)devData.RxRPI;
                CheckSum += (uint)devData.TxRPI;
                CheckSum += (uint)devData.TimeoutMult;
                foreach (byte b in System.Text.Encoding.ASCII.GetBytes(devData.NetworkIP ?? "")) {
                    CheckSum += b;
                }
            }

            for (int i = 0; i < this.NetworkAdapters.Length; i++) {
                CheckSum += NetworkAdapters[i];
                for (int j = 0; j < this.SBPNetworkConfig[i].Length; j++) {
                    CheckSum += SBPNetworkConfig[i][j];                
                }
            }

            return CheckSum;
        }
    }
}
