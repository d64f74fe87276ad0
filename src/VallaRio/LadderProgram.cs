namespace TelvoTix
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using ObroVel;
    using VallaRio;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LadderProgram
    {
        private string codeField;
        
        private string[] textField;
        
        private int checksumField;
        
        private string programNameField;

        [XmlIgnore]
        private TelvoTix_Project project;

        [XmlIgnore]
        public TelvoTix_Project Project {
            get {
                return project;
            }
            set {
                project = value;
                if (project != null && project.LadderLibrary.Programs != null && project.LadderLibrary.Programs.Length == 1) {
                    this.ProgramName = project.LadderLibrary.Programs[0].ProgramName;
                    this.Checksum = project.LadderLibrary.Programs[0].Checksum;
                    this.Text = new String[2];
                    this.Text[0] = project.LadderLibrary.Programs[0].downloadSize.ToString();
                    this.Code = TelvoTix.FileManager.GetXMLText(project);
                }
                else {
                    this.ProgramName = "";
                    this.Checksum = 0;
                    this.Code = "";
                }

                if(ProjectConfiguration.OnDeviceListUpdated != null) {
                    ProjectConfiguration.OnDeviceListUpdated.Invoke();
                }
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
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
        public int Checksum {
            get {
                return this.checksumField;
            }
            set {
                this.checksumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProgramName {
            get {
                return this.programNameField;
            }
            set {
                this.programNameField = value;
            }
        }

        public override string ToString() {
            return programNameField;
        }

        public LadderProgram Clone(string newProgramName = "") {
            if (string.IsNullOrEmpty(newProgramName)) {
                newProgramName = this.ProgramName;
            }

            LadderProgram newProgram = new LadderProgram();
            Exception ex = null;
            var newProject = FileManager.LoadXMLText(this.Code, ref ex);
            if (newProject == null) {
                IDE.NotifyUser(NotifyType.ERROR_MISC, ex);
                return null;
            }
            newProject.Name = newProgramName;
            if(newProject.LadderLibrary.Programs != null && newProject.LadderLibrary.Programs.Length > 0) {
                newProject.LadderLibrary.Programs[0].ProgramName = newProgramName;
            }
            newProgram.Project = newProject;

            return newProgram;
        }
    }
}
