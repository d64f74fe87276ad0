namespace VallaRio
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using ObroVel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class XMLDevice
    {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ObroVel.Device.Config Config;

        private string[] textField;
        
        private string ladderProgramFileNameField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ObroVel.Device.Config DeviceConfig
        {
            get
            {
                return this.Config;
            }
            set
            {
                this.Config = value;
            }
        }
        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LadderProgramFileName
        {
            get
            {
                return this.ladderProgramFileNameField;
            }
            set
            {
                this.ladderProgramFileNameField = value;
            }
        }
    }
}
