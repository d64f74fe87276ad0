namespace VallaRio
{
    using System.Xml.Serialization;

    #region CLASS | DeviceConfiguration
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DeviceConfiguration
    {
        
        private string deviceIDField;
        
        private string networkIPField;
        
        private string networkGateWayField;
        
        private string networkMaskField;
        
        private string upStreamField;
        
        private string downStreamField;
        
        private string mergeBranchField;
        
        private string divertLBranchField;
        
        private string divertRBranchField;
        
        private string hostIDField;
        private string networkIOField;
        private string cW15Field;
        private string cB14Field;
        private string[] textField;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeviceID {
            get {
                return this.deviceIDField;
            }
            set {
                this.deviceIDField = value;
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
        public string NetworkGateWay {
            get {
                return this.networkGateWayField;
            }
            set {
                this.networkGateWayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NetworkMask {
            get {
                return this.networkMaskField;
            }
            set {
                this.networkMaskField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UpStream {
            get {
                return this.upStreamField;
            }
            set {
                this.upStreamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DownStream {
            get {
                return this.downStreamField;
            }
            set {
                this.downStreamField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MergeBranch {
            get {
                return this.mergeBranchField;
            }
            set {
                this.mergeBranchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DivertLBranch {
            get {
                return this.divertLBranchField;
            }
            set {
                this.divertLBranchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DivertRBranch {
            get {
                return this.divertRBranchField;
            }
            set {
                this.divertRBranchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HostID {
            get {
                return this.hostIDField;
            }
            set {
                this.hostIDField = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NetworkIO {
            get {
                return this.networkIOField;
            }
            set {
                this.networkIOField = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CW15 {
            get {
                return this.cW15Field;
            }
            set {
                this.cW15Field = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CB14 {
            get {
                return this.cB14Field;
            }
            set {
                this.cB14Field = value;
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
    }
    #endregion
}
