namespace VallaRio
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Windows.Forms;
    using TelvoTix;
    using System.Linq;
    using System.Collections.Generic;
    using System.Drawing.Design;
    using ObroVel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ProjectConfiguration
    {
        [XmlIgnore]
        private Dictionary<uint, XMLDevice> projectDevices = new Dictionary<uint, XMLDevice>();


        [XmlIgnore]
        public static Action OnDeviceListUpdated;

        [XmlIgnore]
        public static LadderUpdateAction OnLadderProgramUpdated;

        private string projectNotesField;
        
        private LadderProgram[] ladderLibraryField = new LadderProgram[0];
        
        private XMLDevice[] deviceListField = new XMLDevice[0];
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProjectNotes {
            get {
                return this.projectNotesField;
            }
            set {
                this.projectNotesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Program", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public LadderProgram[] LadderLibrary {
            get {
                return this.ladderLibraryField;
            }
            set {
                this.ladderLibraryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public XMLDevice[] DeviceList {
            get {
                return this.deviceListField;
            }
            set {
                this.deviceListField = value;
                    
                projectDevices.Clear();

                foreach (var device in this.deviceListField) {
                    projectDevices[device.Config.NetworkIP] = device;
                }
                if (OnDeviceListUpdated != null) {
                    OnDeviceListUpdated.Invoke();
                }
            }
        }

        /// <summary>
        /// Returns XMLDevice for the specified device ID (the last octet of its NetworkIP).
        /// </summary>
        public XMLDevice GetDevice(uint deviceID) {
            return projectDevices.Values.FirstOrDefault(device => device.Config.DeviceID == deviceID);
        }

        /// <summary>
        /// Adds a new XMLDevice to the configuration.
        /// </summary>
        /// <param name="device">Device to add</param>
        public bool AddDevice(XMLDevice device) {

            return AddDevice(new XMLDevice[] { device });
        }
        
        /// <summary>
        /// Adds new XMLDevices to the configuration.
        /// </summary>
        /// <param name="devices">Devices to add</param>
        public bool AddDevice(XMLDevice[] devices) {
            bool updates = false;
            foreach (var device in devices) {
                if(!projectDevices.ContainsKey(device.Config.NetworkIP)) {
                    projectDevices.Add(device.Config.NetworkIP, device);
                    updates = true;
                }
            }

            if(updates) {
                this.DeviceList = projectDevices.Values.ToArray();
            }
            return updates;
        }

        /// <summary>
        /// Removes the specified XMLDevice from the configuration.
        /// </summary>
        /// <param name="device">Device to be removed</param>
        public bool RemoveDevice(XMLDevice device) {

            return RemoveDevice(new XMLDevice[] { device });
        }
        
        
        public bool RemoveDevice(XMLDevice[] devices) {
            
            bool updates = false;

            foreach (var device in devices) {
                if (projectDevices.ContainsKey(device.Config.NetworkIP)) {
                    projectDevices.Remove(device.Config.NetworkIP);
                    updates = true;
                }
            }
            if (updates) {
                this.DeviceList = projectDevices.Values.ToArray();
            }

            return updates;
        }

        public bool ChangeDeviceIP(uint oldIP, uint newIP) {
            XMLDevice device;
            if (projectDevices.TryGetValue(oldIP, out device)) {
                projectDevices.Remove(oldIP);
                projectDevices[newIP] = device;
                return true;
            }


            return false;
        }

        /// <summary>
        /// Get Ladder Program with the name provided.
        /// </summary>
        /// <param name="programName">Program name to search for.</param>
        public LadderProgram GetLadderProgram(string programName) {
            foreach (LadderProgram ladderProgram in this.ladderLibraryField) {
                if (String.Compare(programName, ladderProgram.ProgramName, true) == 0) {
                    return ladderProgram;
                }
            }

            return null;
        }
        /// <summary>
        /// Gets Ladder Program with the checksum provided.
        /// </summary>
        public LadderProgram GetLadderProgram(int checksum) {

            foreach (LadderProgram ladderProgram in this.ladderLibraryField) {
                if (ladderProgram.Checksum == checksum) {
                    return ladderProgram;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the new Ladder Program to the Configuration Library.
        /// </summary>
        /// <param name="ladderProgram">New Ladder Program being added</param>
        /// <returns>False when adding failed. A duplicate name is renamed.</returns>
        public bool AddLadderProgram(LadderProgram ladderProgram) {

            return AddLadderProgram(new LadderProgram[] { ladderProgram});
        }
        /// <summary>
        /// Adds the new Ladder Programs to the Configuration Library.
        /// </summary>
        /// <returns>False when adding failed. Duplicate names are renamed.</returns>
        public bool AddLadderProgram(LadderProgram[] projectLadders) {
            try {
                List<LadderProgram> newProjectList = ladderLibraryField.ToList();
                List<LadderProgram> updatedLadders = new List<LadderProgram>();

                LadderProgram existingLadder = null;
                bool updates = false;

                for (int i = 0; i < projectLadders.Length; i++) {

                    existingLadder = newProjectList.Find(ladder => String.Compare(projectLadders[i].ProgramName, ladder.ProgramName, true) == 0);
                    
                    string newName = projectLadders[i].Project.Name;
                    string PName = newName;

                    if (existingLadder != null) {
                        int index = 1;
                        while(existingLadder != null) {
                            string searchName = projectLadders[i].ProgramName + "(" + index + ")";
                            existingLadder = newProjectList.Find(ladder => String.Compare(searchName, ladder.ProgramName, true) == 0);
                            if(existingLadder == null) {
                                PName = projectLadders[i].ProgramName + "(" + index + ")";
                                break;
                            }
                            index++;
                        }

                        TelvoTix_Project project = projectLadders[i].Project;

                        ObroVel.Compiler.Instance.Compile(project.LadderLibrary.Programs[0], project);
                        

                        TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.WARNING_MISC, "Duplicate Names detected for \"" + newName + "\". Name of ladder program with checksum: " + string.Format("{0:X}", project.LadderLibrary.Programs[0].Checksum) + " is changed to \"" + PName + "\".\n\nThis will cause a checksum mismatch for any 3G devices using this Ladder Program. Right click the device and select \"Download Ladder Program.\"");

                        project.Name = project.LadderLibrary.Programs[0].ProgramName = PName;

                    }
                    //Forcefully Compile the Ladder Program..
                    TelvoTix_Project nProject = projectLadders[i].Project;

                    if (ObroVel.Compiler.Instance.Compile(nProject.LadderLibrary.Programs[0], nProject) != null) {
                        projectLadders[i].Project = nProject;
                        newProjectList.Add(projectLadders[i]);
                        updatedLadders.Add(projectLadders[i]);

                        updates = true;
                    }
                }

             

                if (updates) {
                    this.LadderLibrary = newProjectList.ToArray();
                    if (OnLadderProgramUpdated != null) {
                        OnLadderProgramUpdated.Invoke(updatedLadders.ToArray());
                    }
                }
            }
            catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes Program from Configuration Library if present.
        /// </summary>
        /// <param name="programName">Program to Remove</param>
        public bool RemoveLadderProgram(string programName) {
            return this.RemoveLadderProgram(this.GetLadderProgram(programName));
        }

        /// <summary>
        /// Removes Ladder Program from Ladder Library if Present.
        /// </summary>
        /// <param name="ladderProgram">Ladder Program to remove.</param>
        public bool RemoveLadderProgram(LadderProgram ladderProgram) {

            return RemoveLadderProgram(new LadderProgram[] { ladderProgram });
        }

        public bool RemoveLadderProgram(LadderProgram[] ladderPrograms) {
            List<LadderProgram> newProjectList = this.ladderLibraryField.ToList();

            bool updates = false;
            for (int i = 0; i < ladderPrograms.Length; i++) {
                if (newProjectList.Contains(ladderPrograms[i])) {
                    newProjectList.Remove(ladderPrograms[i]);
                    updates = true;

                    foreach (var device in this.deviceListField) {
                        if (string.Compare(device.LadderProgramFileName, ladderPrograms[i].ProgramName, true) == 0) {
                            device.LadderProgramFileName = "";
                        }
                    }
                }
            }
            if (updates) {
                this.LadderLibrary = newProjectList.ToArray();
                if (OnLadderProgramUpdated != null) {
                    OnLadderProgramUpdated.Invoke(null);
                }
            }
            return updates;
        }

        /// <summary>
        /// Overwrites an existing program with name provided with the Ladder Program provided.
        /// </summary>
        /// <param name="programName">Program being overwritten.</param>
        /// <param name="newLadder">New Ladder Program</param>
        public bool OverwriteLadderProgram(string programName, LadderProgram newLadder) {
            for (int i = 0; i < this.ladderLibraryField.Length; i++) {
                if (String.Compare(programName, this.ladderLibraryField[i].ProgramName, true) == 0) {

                    ObroVel.Compiler.Instance.Compile(newLadder.Project.LadderLibrary.Programs[0], newLadder.Project);
                    newLadder.Project = newLadder.Project;
                    this.ladderLibraryField[i] = newLadder;
                    
                    foreach (var device in this.deviceListField) {
                        if (String.Compare(device.LadderProgramFileName, programName, true) == 0) {
                            device.LadderProgramFileName = newLadder.ProgramName;

                        }
                    }


                    if (OnLadderProgramUpdated != null) {
                        OnLadderProgramUpdated.Invoke(new LadderProgram[] { newLadder });
                    }

                    return true;
                }
            }

            return false;
        }

    }
}
