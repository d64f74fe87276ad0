namespace TelvoTix {
    using System.Xml.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VallaRio;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class XMLLadderProgram {

        [System.Xml.Serialization.XmlIgnore()]
        public object tag;

        [System.Xml.Serialization.XmlIgnore()]
        public Action<string> OnRenameStart; //invoked when the program name changes

        [System.Xml.Serialization.XmlIgnore()]
        public Action<XMLLadderProgram, bool> OnAutoRun; //invoked when the auto-run flag is set through SetAutoRun

        [System.Xml.Serialization.XmlIgnore()]
        public List<DebugLocator> debugMessages = new List<DebugLocator>();

        [System.Xml.Serialization.XmlIgnore()]
        public bool compiled;

        [System.Xml.Serialization.XmlIgnore()]
        public int downloadSize;

        [System.Xml.Serialization.XmlIgnore()]
        public Dictionary<string, FileType> subroutineParams;

        [System.Xml.Serialization.XmlIgnore()]
        public Dictionary<string, SubroutineCall> callingContacts = new Dictionary<string, SubroutineCall>(StringComparer.InvariantCultureIgnoreCase);

        [System.Runtime.Serialization.DataMemberAttribute()]
        private XMLRung[] rungsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string[] textField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private bool autoRunField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int checksumField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string programNameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string descriptionField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string ladderVersionField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private bool isSubroutineField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string paramsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private ushort intRegCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private ushort fltRegCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private ushort binRegCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private ushort tmrRegCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private ushort ctrRegCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private ushort deviceCountField;

        public XMLLadderProgram() {
            this.autoRunField = false;
            this.checksumField = ((int)(0));
            this.programNameField = "";
            this.descriptionField = "";
            this.ladderVersionField = "";
            this.intRegCountField = ((ushort)(0));
            this.fltRegCountField = ((ushort)(0));
            this.binRegCountField = ((ushort)(0));
            this.tmrRegCountField = ((ushort)(0));
            this.ctrRegCountField = ((ushort)(0));
            this.deviceCountField = ((ushort)(0));
        }

        public void AddRung(XMLRung rung) {
            List<XMLRung> list = (Rungs ?? new XMLRung[0]).ToList();
            list.Add(rung);
            Rungs = list.ToArray();
        }

        public void InsertRung(int index, XMLRung rung) {
            List<XMLRung> list = (Rungs ?? new XMLRung[0]).ToList();
            list.Insert(index, rung);
            Rungs = list.ToArray();
        }

        public void RemoveRung(XMLRung rung) {
            if (rungsField == null || !rungsField.Contains(rung))
                return;
            List<XMLRung> list = Rungs.ToList();
            list.Remove(rung);
            Rungs = list.ToArray();
        }

        [System.Xml.Serialization.XmlElementAttribute("Rungs", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public XMLRung[] Rungs {
            get {
                return this.rungsField;
            }
            set {
                this.rungsField = value;
                //after importing, or adding/deleting rungs, always renumber the rungs
                if (rungsField != null)
                    for (int i = 0; i < rungsField.Length; i++) {
                        rungsField[i].RungNumber = i + 1;
                    }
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

        [System.Xml.Serialization.XmlAttributeAttribute("AuRn", AttributeName = "AuRn")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AutoRun {
            get {
                return this.autoRunField;
            }
            set {
                this.autoRunField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ChkSm", AttributeName = "ChkSm")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int Checksum {
            get {
                return this.checksumField;
            }
            set {
                this.checksumField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Name", AttributeName = "Name")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string ProgramName {
            get {
                return this.programNameField;
            }
            set {
                if (string.IsNullOrEmpty(value) || programNameField == value)
                    return;

                if (OnRenameStart != null)
                    OnRenameStart(value);

                this.programNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Cmt", AttributeName = "Cmt")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Ver", AttributeName = "Ver")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string LadderVersion {
            get {
                return this.ladderVersionField;
            }
            set {
                this.ladderVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("IsSub", AttributeName = "IsSub")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsSubroutine {
            get {
                return this.isSubroutineField;
            }
            set {
                this.isSubroutineField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Params {
            get {
                return this.paramsField;
            }
            set {
                this.paramsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("REG", AttributeName = "REG")]
        [System.ComponentModel.DefaultValueAttribute(((ushort)(0)))]
        public ushort IntRegCount {
            get {
                return this.intRegCountField;
            }
            set {
                this.intRegCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FLT", AttributeName = "FLT")]
        [System.ComponentModel.DefaultValueAttribute(((ushort)(0)))]
        public ushort FltRegCount {
            get {
                return this.fltRegCountField;
            }
            set {
                this.fltRegCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BIN", AttributeName = "BIN")]
        [System.ComponentModel.DefaultValueAttribute(((ushort)(0)))]
        public ushort BinRegCount {
            get {
                return this.binRegCountField;
            }
            set {
                this.binRegCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TMR", AttributeName = "TMR")]
        [System.ComponentModel.DefaultValueAttribute(((ushort)(0)))]
        public ushort TmrRegCount {
            get {
                return this.tmrRegCountField;
            }
            set {
                this.tmrRegCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CNT", AttributeName = "CNT")]
        [System.ComponentModel.DefaultValueAttribute(((ushort)(0)))]
        public ushort CtrRegCount {
            get {
                return this.ctrRegCountField;
            }
            set {
                this.ctrRegCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DEV", AttributeName = "DEV")]
        [System.ComponentModel.DefaultValueAttribute(((ushort)(0)))]
        public ushort DeviceCount {
            get {
                return this.deviceCountField;
            }
            set {
                this.deviceCountField = value;
            }
        }

        public void SetAutoRun(bool value) {
            this.AutoRun = value;
            if (OnAutoRun != null)
                OnAutoRun(this, value);
        }

        public override string ToString() {
            return this.ProgramName;
        }

        public XMLLadderProgram Copy() {
            XMLLadderProgram copy = (XMLLadderProgram)this.MemberwiseClone();

            var listcopy = new List<XMLRung>();
            foreach (XMLRung rung in rungsField ?? new XMLRung[0])
                listcopy.Add(rung.Copy());

            copy.Rungs = listcopy.ToArray();
            return copy;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class XMLRung {

        [System.Runtime.Serialization.DataMemberAttribute()]
        private XMLContact[] contactsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string[] textField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int contactCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int levelCountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int rungNumberField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private bool oneShotField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string commentField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private bool enabledField;

        public XMLRung() {
            this.contactCountField = ( int )(0);
            this.levelCountField = ( int )(0);
            this.rungNumberField = ( int )(0);
            this.commentField = "";
            this.oneShotField = false;
            this.enabledField = true;
        }

        [System.Xml.Serialization.XmlElementAttribute("CTC", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public XMLContact[] Contacts {
            get {
                return this.contactsField;
            }
            set {
                this.contactsField = value;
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

        [System.Xml.Serialization.XmlAttributeAttribute("Cnt", AttributeName = "Cnt")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int ContactCount {
            get {
                return this.contactCountField;
            }
            set {
                this.contactCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Lvl", AttributeName = "Lvl")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int LevelCount {
            get {
                return this.levelCountField;
            }
            set {
                this.levelCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Num", AttributeName = "Num")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int RungNumber {
            get {
                return this.rungNumberField;
            }
            set {
                this.rungNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("1SH", AttributeName = "1SH")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OneShot {
            get {
                return this.oneShotField;
            }
            set {
                this.oneShotField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Cmt", AttributeName = "Cmt")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EN", AttributeName = "EN")]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }

        public XMLRung Copy() {
            XMLRung copy = (XMLRung)this.MemberwiseClone();
            var listcopy = new List<XMLContact>();
            foreach (XMLContact contact in Contacts ?? new XMLContact[0])
                listcopy.Add(contact.Copy());
            copy.Contacts = listcopy.ToArray();
            return copy;
        }

        public void SetToDefault() {
            List<XMLContact> list = new List<XMLContact>();
            int i;
            for (i = 0; i < 5; i++)
            {
                XMLContact contact = new XMLContact() { ContactType = ( int )EnumContactType.NO_Contact, Position = i + 1 };
                contact.Level = contact.PointALevel = contact.PointBLevel = 1;
                list.Add(contact);
            }
            XMLContact output = new XMLContact() { ContactType = ( int )EnumContactType.Output_Contact, Position = i + 1 };
            output.Level = output.PointALevel = output.PointBLevel = 1;
            list.Add(output);

            Contacts = list.ToArray();
            LevelCount = 1;
            ContactCount = 6;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class XMLContact {

        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnore()]
        public int rungNumber;
        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnore()]
        public MonitorTarget monitorSourceTarget;

        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnore()]
        public MonitorTarget monitorDestTarget;

        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnore()]
        public MonitorTarget monitorArg1Target;

        [System.NonSerialized()]
        [System.Xml.Serialization.XmlIgnore()]
        public MonitorTarget monitorArg2Target;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int levelField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int contactTypeField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int positionField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int pointALevelField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int pointBLevelField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int tCTypeField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int tCIndexField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int tCPresetField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int mathBOPField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int mathUOPField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string arg1Field;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string arg2Field;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string sourceField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string destinationField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int moveMaskField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int opCodeField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string bitAddressField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string commentField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private bool enabledField;

        private string[] textField;

        public XMLContact() {
            this.levelField = -1;
            this.contactTypeField = -1;
            this.positionField = -1;
            this.pointALevelField = -1;
            this.pointBLevelField = -1;
            this.tCTypeField = -1;
            this.tCIndexField = ( int )(0);
            this.tCPresetField = ( int )(0);
            this.mathBOPField = ( int )(0);
            this.mathUOPField = ( int )(0);
            this.arg1Field = "";
            this.arg2Field = "";
            this.sourceField = "";
            this.destinationField = "";
            this.moveMaskField = ( int )(0);
            this.opCodeField = ( int )(0);
            this.bitAddressField = "";
            this.commentField = "";
            this.enabledField = true;
            //default is enabled.
        }

        [System.Xml.Serialization.XmlAttributeAttribute("LVL", AttributeName = "LVL")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int Level {
            get {
                return this.levelField;
            }
            set {
                this.levelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TYP", AttributeName = "TYP")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int ContactType {
            get {
                return this.contactTypeField;
            }
            set {
                this.contactTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("POS", AttributeName = "POS")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PA", AttributeName = "PA")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int PointALevel {
            get {
                return this.pointALevelField;
            }
            set {
                this.pointALevelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PB", AttributeName = "PB")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int PointBLevel {
            get {
                return this.pointBLevelField;
            }
            set {
                this.pointBLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TCT", AttributeName = "TCT")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int TCType {
            get {
                return this.tCTypeField;
            }
            set {
                this.tCTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TCI", AttributeName = "TCI")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int TCIndex {
            get {
                return this.tCIndexField;
            }
            set {
                this.tCIndexField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TCP", AttributeName = "TCP")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int TCPreset {
            get {
                return this.tCPresetField;
            }
            set {
                this.tCPresetField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BOP", AttributeName = "BOP")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int MathBOP {
            get {
                return this.mathBOPField;
            }
            set {
                this.mathBOPField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("UOP", AttributeName = "UOP")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int MathUOP {
            get {
                return this.mathUOPField;
            }
            set {
                this.mathUOPField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("A1", AttributeName = "A1")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Arg1 {
            get {
                return this.arg1Field;
            }
            set {
                this.arg1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("A2", AttributeName = "A2")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Arg2 {
            get {
                return this.arg2Field;
            }
            set {
                this.arg2Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SRC", AttributeName = "SRC")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DST", AttributeName = "DST")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Destination {
            get {
                return this.destinationField;
            }
            set {
                this.destinationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MSK", AttributeName = "MSK")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int MoveMask {
            get {
                return this.moveMaskField;
            }
            set {
                this.moveMaskField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("OP", AttributeName = "OP")]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int OpCode {
            get {
                return this.opCodeField;
            }
            set {
                this.opCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BIT", AttributeName = "BIT")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string BitAddress {
            get {
                return this.bitAddressField;
            }
            set {
                this.bitAddressField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CMT", AttributeName = "CMT")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EN", AttributeName = "EN")]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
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

        public XMLContact Copy() {
            XMLContact copy = (XMLContact)this.MemberwiseClone();
            if (copy == this)
                throw new Exception();
            return copy;
        }

        public long ToChecksumCode() {
            EnumContactType type = (EnumContactType)this.ContactType;
            if (type == EnumContactType.Short_Contact || type == EnumContactType.Short_Output_Contact)
                return 0;

            long code = 0;
            code += Level + Position;
            code += PointALevel + PointBLevel;
            code += this.ContactType;
            switch (type) {
                case EnumContactType.NO_Contact:
                    code += TelvoTix.Compiler.GetAsciiValue(Source, true);
                    break;
                case EnumContactType.NC_Contact:
                    code += TelvoTix.Compiler.GetAsciiValue(Source, true);
                    break;
                case EnumContactType.Output_Contact:
                    code += OpCode + TelvoTix.Compiler.GetAsciiValue(Destination, true);
                    break;
                case EnumContactType.TC_Contact:
                    code += TCType + TCPreset + TCIndex;
                    break;
                case EnumContactType.Compare_Contact:
                    code += OpCode + TelvoTix.Compiler.GetAsciiValue(Arg1, true) + TelvoTix.Compiler.GetAsciiValue(Arg2, true);
                    break;
                case EnumContactType.Move_Contact:
                    code += TelvoTix.Compiler.GetAsciiValue(Source, true) + TelvoTix.Compiler.GetAsciiValue(Destination, true);
                    break;
                case EnumContactType.SendMessage_Contact:
                    code += TelvoTix.Compiler.GetAsciiValue(Source, true) + TelvoTix.Compiler.GetAsciiValue(Destination, true);
                    break;
                case EnumContactType.Math_Contact:
                    code += MathUOP + MathBOP + TelvoTix.Compiler.GetAsciiValue(Destination, true) + TelvoTix.Compiler.GetAsciiValue(Arg1, true) + TelvoTix.Compiler.GetAsciiValue(Arg2, true);
                    break;
                case EnumContactType.EventLog_Contact:
                    code += MathUOP + MathBOP + TelvoTix.Compiler.GetAsciiValue(Destination, true) + TelvoTix.Compiler.GetAsciiValue(Arg1, true) + TelvoTix.Compiler.GetAsciiValue(Source, true);
                    break;
                case EnumContactType.DataConvert_Contact:
                    code += OpCode + MathUOP + MathBOP + TelvoTix.Compiler.GetAsciiValue(Destination, true) + TelvoTix.Compiler.GetAsciiValue(Source, true);
                    break;
                case EnumContactType.LadderSub_Contact:
                    code += TelvoTix.Compiler.GetAsciiValue(Arg1, true) + TelvoTix.Compiler.GetAsciiValue(Arg2, true) + TelvoTix.Compiler.GetAsciiValue(Destination, true);
                    break;
            }

            if (code == 0)
                throw new Exception("invalid checksum");
            return code;
        }

        public override string ToString() {
            return string.Format("Rung:{0}, Position:{1}, Level:{2}", rungNumber, positionField, levelField);
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverter(typeof(PropertySorter))]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class MsgFormat {

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string nameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int protocolField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int cMFileIDField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string netParam1Field;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string netParam2Field;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string netParam3Field;

        private string[] textField;

        public MsgFormat() {
            this.nameField = "";
            this.protocolField = -1;
            this.cMFileIDField = ( int )(0);
            this.netParam1Field = "";
            this.netParam2Field = "";
            this.netParam3Field = "";
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Name", AttributeName = "Name")]
        [System.ComponentModel.DefaultValueAttribute("")]
        [System.ComponentModel.Category("Message Parameters")]
        [PropertyOrder(0)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Protocol", AttributeName = "Protocol")]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        [System.ComponentModel.Browsable(false)]
        public int Protocol {
            get {
                return this.protocolField;
            }
            set {
                this.protocolField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        [System.ComponentModel.Category("Message Parameters")]
        [PropertyOrder(10)]
        public int CMFileID {
            get {
                return this.cMFileIDField;
            }
            set {
                this.cMFileIDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.Category("Network")]
        [PropertyOrder(10)]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string NetParam1 {
            get {
                return this.netParam1Field;
            }
            set {
                this.netParam1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.Category("Network")]
        [PropertyOrder(20)]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string NetParam2 {
            get {
                return this.netParam2Field;
            }
            set {
                this.netParam2Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.Category("Network")]
        [PropertyOrder(30)]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string NetParam3 {
            get {
                return this.netParam3Field;
            }
            set {
                this.netParam3Field = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        [System.ComponentModel.Browsable(false)]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        [System.ComponentModel.Category("Network")]
        [PropertyOrder(0)]
        public LONProtocol ProtocolType {
            get { return (LONProtocol)this.Protocol; }
            set { this.Protocol = (int)value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverter(typeof(PropertySorter))]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class TagData {
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string nameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string valueField;

        private string commentField;

        private string[] textField;

        public TagData() {
            this.nameField = "";
            this.valueField = "";
            this.commentField = "";
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Nm", AttributeName = "Nm")]
        [System.ComponentModel.DefaultValueAttribute("")]
        [System.ComponentModel.Category("Tag")]
        [PropertyOrder(0)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Val", AttributeName = "Val")]
        [System.ComponentModel.DefaultValueAttribute("")]
        [System.ComponentModel.Description("Format: [DeviceIP]Type:Index.Attribute")]
        [System.ComponentModel.Category("Tag")]
        [PropertyOrder(10)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Cmt", AttributeName = "Cmt")]
        [System.ComponentModel.DefaultValueAttribute("")]
        [System.ComponentModel.Category("Tag")]
        [PropertyOrder(20)]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        [System.Xml.Serialization.XmlTextAttribute()]
        [System.ComponentModel.Browsable(false)]
        public string[] Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class TextDataGroup {

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string nameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private string[] itemsField;

        public TextDataGroup() {
            this.nameField = "";
            this.itemsField = new string[0];
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        public override string ToString() {
            return this.Name;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class TagDB {
        [System.Runtime.Serialization.DataMemberAttribute()]
        private TagData[] tagListField;

        private string[] textField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private uint checkSumField;

        public TagDB() {
            this.checkSumField = ( uint )(0);
        }

        [System.Xml.Serialization.XmlElementAttribute("Tags", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TagData[] TagList {
            get {
                return this.tagListField;
            }
            set {
                this.tagListField = value;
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(((uint)(0)))]
        public uint CheckSum {
            get {
                return this.checkSumField;
            }
            set {
                this.checkSumField = value;
            }
        }

        public TagData this[ string tagName ] {
            get {
                foreach (var tag in TagList ?? new TagData[0])
                    if (string.Compare(tagName, tag.Name, true) == 0)
                        return tag;
                return null;
            }
        }

        public uint CalculateChecksum() {
            CheckSum = 0;
            foreach (var tag in TagList ?? new TagData[0]) {
                CheckSum += TelvoTix.Compiler.GetAsciiValue(tag.Name, true);
                CheckSum += TelvoTix.Compiler.GetAsciiValue(tag.Value, true);
            }

            return CheckSum;
        }

    }
}
