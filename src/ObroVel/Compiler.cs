using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using TelvoTix;

namespace ObroVel
{
	public class Compiler : TelvoTix.Compiler
	{	
        private static Compiler instance = new Compiler();
        public static string[] LONKeywords = new string []{
                "REG", "FLT",
                "BIN", "TMR",
                "CNT", "CMF",
                "GREG", "GFLT",
                "GBIN", "GTMR",
                "GCTR", "CW",
                "IN", "RXOUT",
                "OUT", "CW",
                "ONLINE", "AC",
                "PR", "DN",
                "TM", "EN",
                "BFR", "OVR",
                "NEW", "SZ"};

        public static string BINARY_OUTPUT_PATH;
        private static string appDataPath;
        private static string pic32Directory;

        public static Compiler Instance
        {
            get 
            {
                return instance; 
            }
        }

        public string PIC32Directory
        {
            get
            {
                return pic32Directory;
            }
            set
            {
                pic32Directory = value;
            }
        }

        private Compiler()
        {
            if (instance != null)
            {
                throw new Exception("only one instance of the superlogic compiler can be created");
            }

            pic32Directory = Path.GetDirectoryName(Application.ExecutablePath) + "\\pic32";
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SuperLogicPro\\FlexIO";
            BINARY_OUTPUT_PATH = appDataPath + "\\obj\\program.hex";
            Parameters = new CompilerParameters(ObroVel.Device.HWInfo.Default);

            if (Directory.Exists(appDataPath) == false)
            {
                Directory.CreateDirectory(appDataPath);
            }
        }

    #region Compiler Classes
        #region CLadder Class
        internal class CLadder: CPtr
        {
            #region Fields and Properties
            public TelvoTix_Project project = null;
            public XMLLadderProgram ladderProgram = null;
            public List<CRung> rungList = null;
            public string compiledCode;

            private bool interpretSuccess = false;

            public MonitorTarget MonitorTarget
            {
                get
                {
                    return null;
                }
                set{}
            }

            public object Value
            {
                get
                {
                    return compiledCode;
                }
            }

            public int Index
            {
                get
                {
                    return 0;
                }
            }

            public string ToWriteString(object data)
            {
                return "READONLY_EXCEPTION";
            }

            public int CheckSum
            {
                get
                {
                    return ladderProgram.Checksum;
                }
            }

            public HashSet<ActivatedFeature> requiredActivations = new HashSet<ActivatedFeature>();
            public Dictionary<uint, bool> contactActiveStates = new Dictionary<uint, bool>();
            public Dictionary<string, CLadder> compiledSubroutines = new Dictionary<string, CLadder>();
            #endregion

            #region Public Methods
            public CLadder(XMLLadderProgram ladderProgram, TelvoTix_Project project)
            {
                this.project = project;
                this.ladderProgram = ladderProgram;

                if (project.TextDatabase.Length > 1)
                {
                    this.AddRequiredActivation(ActivatedFeature.Extended_Lookup);
                }
                
                this.rungList = new List<CRung>();
            }

            public int Interpret(TagDB tagDatabase)
            {
                interpretSuccess = true;

                //if the program is not a subroutine, reset the rung state counter
                if (ladderProgram.IsSubroutine == false)
                {
                    CRung.rungStateCounter = -1;
                }

                foreach (XMLRung rungData in ladderProgram.Rungs)
                {
                    if (rungData.Enabled == true)
                    {
                        CRung rung = new CRung(this, rungData);
                        rungList.Add(rung);
                    }  
                }

                if (ladderProgram.IsSubroutine == true)
                {
                    compiledCode = "\tBOOL rungState = 0;\n";
                    compiledCode += "\tBOOL lastRungState = 0;\n\n";
                    compiledCode += "\t*gpSubRungNumber = 0;\n\n";
                }
                else
                {
                    compiledCode =  "\n#include <GenericTypeDefs.h>";
                    compiledCode += "\n#include \"ObroVel.h\"\n";

                    compiledCode += "\nMACRO_VAR int errno = 0;";
                    compiledCode += "\nMACRO_VAR long long lastRungStates;";
                    compiledCode += "\nMACRO_VAR BYTE gFirstScan;\n";
                    compiledCode += "\nMACRO_ARRAY char charBuffer[50];\n\n";

                    foreach (TextDataGroup group in project.TextDatabase)
                    {
                        compiledCode += "const char* const " + group.Name.Replace(' ', '_') + "[" + (group.Items.Length + 1).ToString() + "] = \n{";

                        foreach (string item in group.Items)
                        {
                            compiledCode += "\n\t\"" + item.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",";
                        }

                        compiledCode += "\n\tNULL";

                        compiledCode += "\n};\n\n";
                    }

                    //create the compiled subroutines
                    foreach (var item in compiledSubroutines)
                    {
                        compiledCode += item.Value.Value + "\n";
                    }
                    
                    compiledCode += "void LadderInit()\n{";
                    compiledCode += "\n\tlastRungStates = 0;";
                    compiledCode += "\n\t*gpRungNumber = 0;";
                    compiledCode += "\n\t*gpSubRungNumber = 0;";
                    compiledCode += "\n\tgFirstScan = 1;";
                    compiledCode += "\n}\n\n";
                    
                    
                    compiledCode += "void LadderRun()\n{\n";
                    compiledCode += "\tBOOL rungState = 0;\n";
                    compiledCode += "\tBOOL lastRungState = 0;\n\n";
                }

                foreach (CRung rung in rungList)
                {
                    compiledCode += rung.compiledCode;
                }

                if (ladderProgram.IsSubroutine == false)
                {
                    compiledCode += "\n\tgFirstScan = 0;\n";
                }

                compiledCode += "}";
#if !VIEWER_BUILD
                //save the features required for this ladder to be compiled
                ladderProgram.tag = requiredActivations;
#endif
                //if any of the rungs generated an error, return -1
                if (interpretSuccess == false)
                {
                    return -1;
                }

                //otherwise return 0
                return 0;
            }

            public void AddDebugMessage(TelvoTix.CompileMsg messageType, string messageBody, XMLContact contact = null)
            {
                TelvoTix.DebugLocator message = new TelvoTix.DebugLocator(messageType, messageBody, contact, ladderProgram);
                ladderProgram.debugMessages.Add(message);

                if (messageType == TelvoTix.CompileMsg.ERROR)
                {
                    interpretSuccess = false;
                }
            }

            public void AddRequiredActivation(ActivatedFeature feature)
            {
                if (requiredActivations.Contains(feature) == false)
                {
                    requiredActivations.Add(feature);
                }
            }

            public void OnCompileFailed()
            {

            }
            #endregion

            #region FirstScan Class
            internal class FirstScan : Binary
            {
                public override string ToString()
                {
                    return "gFirstScan";
                }

                public override string ToWriteString(object data)
                {
                   return "READONLY_EXCEPTION";
                }

                public FirstScan(): base()
                {
                    readOnly = true;
                }
            }
            #endregion
        }
        #endregion

        #region CRung Class
        internal class CRung
        {
            #region Properties and Fields
            public static int rungStateCounter = 0;
            public CLadder    compiledLadder;
            public XMLRung    rungData;

            private bool       saveLastRungState = false;
            private bool       compiled = false;

            public bool Compiled
            {
                get
                {
                    return compiled;
                }
            }

            public XMLContact[] Contacts
            {
                get 
                {
                    return rungData.Contacts;
                }
            }

            public int RungNumber
            {
                get
                {
                    return rungData.RungNumber;
                }
            }

            public string compiledCode = "";
            #endregion

            #region Static Methods
            private static string FullPathCompile(CRung rung)
            {
                List<XMLContact> rightRails = new List<XMLContact>();
                List<List<CContact>> allPaths = new List<List<CContact>>();
                List<CContact> rightRails_Shorts = new List<CContact>();

                bool onlyShorts = true;
                foreach (XMLContact cData in rung.Contacts)
                {
                    cData.rungNumber = rung.RungNumber;
                    cData.monitorSourceTarget = null;
                    cData.monitorDestTarget = null;
                    cData.monitorArg1Target = null;
                    cData.monitorArg2Target = null;

                    if (cData.Position == 1 && cData.PointALevel == 1)
                    {
                        rightRails.Add(cData);
                    }

                    if (cData.Enabled == true)
                    {
                        if (cData.Position == 6 && cData.Enabled)
                        {
                            rightRails_Shorts.Add(new CContact(rung, cData));
                        }
                        else if (cData.ContactType != (byte)EnumContactType.Short_Contact)
                        {
                            onlyShorts = false;
                        }
                    }
                }

                if (onlyShorts == true)
                {
                    return "1";
                }

                foreach (XMLContact inputContact in rightRails)
                {
                    List<CContact> path = new List<CContact>();
                    path.Add(new CContact(rung, inputContact));

                    ContinueOnPath(rung, path, ref allPaths);

                }

                foreach (List<CContact> path in allPaths)
                {
                    bool onlyShortsPath = true;
                    for (int a = path.Count - 1; a >= 0; a--)
                    {
                        if (path[a].contactData.Enabled == false || path[a].contactData.ContactType == (byte)EnumContactType.Short_Contact)
                        {
                            path.Remove(path[a]);                            
                        }
                        else
                        {
                            onlyShortsPath = false;
                        }

                    }

                    if (onlyShortsPath == true)
                    {
                        allPaths.Clear();
                        allPaths.Add(path);
                        return "1";
                    }


                }

                string pathCode = "";
                for (int p = 0; p < allPaths.Count; p++)
                {
                    pathCode += "(";
                    for (int c = 0; c < allPaths[p].Count; c++)
                    {
                        pathCode += allPaths[p][c].compiledCode;
                        if (c != allPaths[p].Count - 1)
                        {
                            pathCode += " && ";
                        }
                    }
                    pathCode += ")";

                    if (p != allPaths.Count - 1)
                    {
                        pathCode += " \n\t|| ";
                    }
                }
                
                return pathCode;
            }

            private static void ContinueOnPath(CRung rung, List<CContact> currentPath, ref List<List<CContact>> pathList)
            {
                //get the last contact in the list
                for (int pos = currentPath.Last<CContact>().contactData.Position; pos < 6; pos++ )
                {
                    int   outputAssignment = currentPath.Last<CContact>().contactData.Position;
                    int   levelAssignment = currentPath.Last<CContact>().contactData.PointBLevel;
                    bool  loopInitiated = false;
                    foreach (XMLContact inputContact in rung.Contacts)
                    {
                        if (inputContact.Position > outputAssignment && inputContact.Position != 6 && inputContact.PointALevel == levelAssignment && inputContact.Position == outputAssignment + 1)
                        {
                            if (inputContact.Position == currentPath.Last<CContact>().contactData.Position)
                            {
                                loopInitiated = true;
                            }
                            if (loopInitiated == false)
                            {
                                currentPath.Add(new CContact(rung, inputContact));
                            }
                            else
                            {
                                List<CContact> newList = new List<CContact>(currentPath);

                                newList.Remove(newList.Last<CContact>());

                                newList.Add(new CContact(rung, inputContact));

                                ContinueOnPath(rung, newList, ref pathList);

                                loopInitiated = false;
                            }
                        }
                    }
                }

                pathList.Add(currentPath);
            }

            private static string MoveThroughPath(List<CContact[]> inputsMatrix, int currentPosition, int currentLevel, Dictionary<int, string> compiledBranches, int tempAddress = 10000)
            {
                if (compiledBranches == null)
                {
                    compiledBranches = new Dictionary<int, string>();
                    compiledBranches.Add(currentLevel, "");
                }
                int realLevel = currentLevel;
                for (int lastPos = currentPosition; lastPos < 5; lastPos++)
                {
                    try
                    {
                        #region COMPILE CONTACTS IN SERIES

                        //break the loop here if there are no more contacts in the current level
                        if (inputsMatrix[currentLevel][lastPos] == null)
                        {
                            break;
                        }

                        for (int detLevel = currentLevel + 1; detLevel < inputsMatrix.Count; detLevel++)
                        {
                            if (inputsMatrix[detLevel][lastPos] != null)
                            {
                                int pointALevel = inputsMatrix[detLevel][lastPos].contactData.PointALevel;
                                if (pointALevel != inputsMatrix[detLevel][lastPos].contactData.Level)
                                {
                                    if (pointALevel == currentLevel + 1)
                                    {
                                        int farBLevel = inputsMatrix[detLevel][lastPos].contactData.PointBLevel;

                                        //check if this splitting creates another split further down the path
                                        for (int pos = lastPos; pos < 5; pos++)
                                        {
                                            if (inputsMatrix[detLevel][pos] != null)
                                            {
                                                if (inputsMatrix[detLevel][pos].contactData.PointBLevel != inputsMatrix[detLevel][pos].contactData.Level)
                                                {
                                                    farBLevel = inputsMatrix[detLevel][pos].contactData.PointBLevel;
                                                    break;
                                                }
                                            }
                                        }

                                        if (farBLevel == currentLevel + 1)
                                        {
                                            pointALevel = currentLevel + 1;
                                        }
                                    }
                                }
                                if (pointALevel == currentLevel + 1)
                                {
                                    if (compiledBranches.ContainsKey(currentLevel + tempAddress) == true)
                                    {
                                        if (string.IsNullOrEmpty(compiledBranches[currentLevel + tempAddress]) == false)
                                        {
                                            while (compiledBranches.ContainsKey(currentLevel + tempAddress) == true)
                                            {
                                                tempAddress += 10000;
                                            }
                                            compiledBranches.Add(currentLevel + tempAddress, "");
                                        }
                                    }
                                    else
                                    {
                                        compiledBranches.Add(currentLevel + tempAddress, "");
                                    }

                                    compiledBranches.Add(detLevel, "");
                                    MoveThroughPath(inputsMatrix, lastPos, detLevel, compiledBranches, tempAddress);
                                }
                                
                            }
                        }

                        realLevel = compiledBranches.ContainsKey(currentLevel + tempAddress) == true ? currentLevel + tempAddress : currentLevel;
                        
                        if (string.IsNullOrEmpty(inputsMatrix[currentLevel][lastPos].compiledCode))
                        {
                            if (string.IsNullOrEmpty(compiledBranches[realLevel]))
                            {
                                compiledBranches[realLevel] = "1";
                            }
                        }
                        else
                        {
                            if (compiledBranches[realLevel] == "1")
                            {
                                compiledBranches[realLevel] = "";
                            }
                            else if (string.IsNullOrEmpty(compiledBranches[realLevel]) == false)
                            {
                                compiledBranches[realLevel] += " && ";                                
                            }
                            compiledBranches[realLevel] += inputsMatrix[currentLevel][lastPos].compiledCode;

                            //Short the contacts that we have already compiled
                            inputsMatrix[currentLevel][lastPos] = CContact.SetAsShort(inputsMatrix[currentLevel][lastPos].contactData);
                        }
                        #endregion

                        #region RECOMBINE MULTIPLE PATHS
                        for (int detLevel = currentLevel + 1; detLevel < inputsMatrix.Count; detLevel++)
                        {
                            if (inputsMatrix[detLevel][lastPos] != null)
                            {
                                if (inputsMatrix[detLevel][lastPos].contactData.PointBLevel == currentLevel + 1 ||
                                    inputsMatrix[detLevel][lastPos].contactData.PointBLevel == inputsMatrix[currentLevel][lastPos].contactData.PointBLevel )
                                {
                                    if (compiledBranches.ContainsKey(detLevel) == true && compiledBranches.ContainsKey(realLevel) == true)
                                    {
                                        if (compiledBranches[realLevel].Contains("&&"))
                                        {
                                            compiledBranches[realLevel] = "(" + compiledBranches[realLevel] + ")";
                                        }
                                        if (compiledBranches[detLevel].Contains("&&"))
                                        {
                                            compiledBranches[detLevel] = "(" + compiledBranches[detLevel] + ")";
                                        }

                                        string newCondition = "";
                                        if (string.IsNullOrEmpty(compiledBranches[detLevel]) == false && string.IsNullOrEmpty(compiledBranches[realLevel]) == false)
                                        {
                                            if(compiledBranches[detLevel] == "1" || compiledBranches[realLevel] == "1")
                                            {
                                                newCondition = "1";
                                            }
                                            else
                                            {
                                                newCondition = "(" + compiledBranches[realLevel] + " || " + compiledBranches[detLevel] + ")";    
                                            }
                                        }
                                        else
                                        {
                                            //at least one of them is empty, so just concatenate them as is
                                            newCondition = compiledBranches[realLevel] + compiledBranches[detLevel];
                                        }
                                       
                                        if (realLevel == currentLevel)
                                        {
                                            //if the detected level was a total split in the current branch
                                            compiledBranches[currentLevel] = newCondition;
                                        }
                                        else
                                        {
                                            //if the detetected has been a partial split from the real level
                                            if (string.IsNullOrEmpty(compiledBranches[currentLevel + (tempAddress - 10000)]) == false)
                                            {
                                                compiledBranches[currentLevel + (tempAddress - 10000)] += " && ";
                                            }
                                            compiledBranches[currentLevel + (tempAddress - 10000)] += newCondition;
                                        }

                                        //remove the written level and the detected level
                                        compiledBranches.Remove(detLevel);
                                        if (compiledBranches.Count > 1)
                                        {
                                            compiledBranches.Remove(realLevel);
                                            if (realLevel == tempAddress && tempAddress > 10000)
                                            {
                                                tempAddress -= 10000;
                                                realLevel = tempAddress;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        if (lastPos + 1 < 5 && inputsMatrix[currentLevel][lastPos + 1] != null && inputsMatrix[currentLevel][lastPos + 1].contactData.PointALevel != inputsMatrix[currentLevel][lastPos + 1].contactData.Level)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        //for now, only 5 columns are supported.
                        if (compiledBranches.ContainsKey(0) == false)
                        {
                            compiledBranches.Add(0, "");
                        }
                        compiledBranches[0] = "*****";
                    }
                }

                #region FINAL CLEANUP
                //tidy up
                if (compiledBranches.ContainsKey(currentLevel) == true)
                {
                    if (string.IsNullOrEmpty(compiledBranches[currentLevel]) == true)
                    {
                        compiledBranches.Remove(currentLevel);
                    }
                }


                if (compiledBranches.ContainsKey(currentLevel + tempAddress) == true)
                {
                    if (compiledBranches.ContainsKey(currentLevel) == false)
                    {
                        compiledBranches.Add(currentLevel, "");
                    }

                    if (string.IsNullOrEmpty(compiledBranches[currentLevel]) == false)
                    {
                        compiledBranches[currentLevel] += " && ";
                    }
                    compiledBranches[currentLevel] += compiledBranches[currentLevel + tempAddress];

                    compiledBranches.Remove(currentLevel + tempAddress);
                }
                #endregion                
                if (compiledBranches.Count > 0)
                {
                    return compiledBranches.First<KeyValuePair<int, string>>().Value;
                }
                else
                {
                    return "";
                }
            }
            #endregion

            #region Public Methods
            public void SaveLastRungState()
            {
                saveLastRungState = true;
            }
            #endregion

            #region Constructors
            public CRung(CLadder compiledLadder, XMLRung rung)
            {
                rungData = rung;
                this.compiledLadder = compiledLadder;

                List<CContact[]> contactMap = new List<CContact[]>();
                List<CContact> shortContacts = new List<CContact>();

                saveLastRungState = rung.OneShot;

                /*
                 * Create the compiled contacts and populate the compiled map/
                 */
                foreach (XMLContact contactData in rung.Contacts)
                {
                    //short contacts are added to the shorts list separate to the other contact types
                    if (contactData.Position == 6)
                    {
                        if (contactData.Enabled == true)
                        {
                            shortContacts.Add(new CContact(this, contactData));
                        }
                        continue;
                    }

                    CContact compiledContact = null;
                    //if the contact is disabled, compile it as a short contact
                    if (contactData.Enabled == false)
                    {
                        XMLContact shortData = contactData.Copy();
                        shortData.ContactType = (byte)EnumContactType.Short_Contact;
                        compiledContact = new CContact(this, shortData);
                    }
                    else
                    {
                        compiledContact = new CContact(this, contactData);
                    }                    

                    //add more rows to the compiledmap based on the contact's level property
                    while (contactMap.Count < contactData.Level)
                    {
                        contactMap.Add(new CContact[5]);
                    }

                    contactData.rungNumber = rung.RungNumber;
                    contactMap[contactData.Level - 1][contactData.Position - 1] = compiledContact;
                }

                /*
                 * Process compiled contacts into interpretable code
                 */
                string rungLogic = "";
                if(this.compiledLadder.project != null && this.compiledLadder.project.ObroVelSettings.EnableOptimization)
                {
                    if (contactMap.Count > 0)
                    {
                        Dictionary<int, string> compiledBranches = new Dictionary<int, string>();
                        compiledBranches.Add(0, "");
                        rungLogic = MoveThroughPath(contactMap, 0, 0, compiledBranches);

                        //if the compiled logic is a 1, do a full path compile instead since its faster
                        if (compiledBranches.Count > 1 || (compiledBranches.Count > 0 && compiledBranches[0].Contains("*****")))
                        {
                            rungLogic = "*****";
                        }
                    }

                    if (rungLogic == "1")
                    {
                        rungLogic = FullPathCompile(this);
                    }

                    if (rungLogic == "*****")
                    {
                        rungLogic = FullPathCompile(this);
                    }
                }
                else
                {
                    rungLogic = FullPathCompile(this);
                }
                

                //add the rung comment
                if (string.IsNullOrEmpty(rung.Comment) == false)
                {
                    compiledCode += "\t//" + rung.Comment.Replace("\n", "\n\t//") + "\n";
                }

                compiledCode += compiledLadder.ladderProgram.IsSubroutine == true ? "\t*gpSubRungNumber = " + rung.RungNumber + ";\n" : "\t*gpRungNumber = " + rung.RungNumber + ";\n";

                compiledCode += "\trungState = " + (string.IsNullOrEmpty(rungLogic) == false ? rungLogic : "1") + ";\n";
                if (saveLastRungState == true)
                {
                    if (rungStateCounter >= 63)
                    {
                        compiledLadder.AddDebugMessage(TelvoTix.CompileMsg.ERROR, "The number of one-shot rungs cannot exceed 64");
                    }
                    rungStateCounter++;

                    compiledCode += "\tlastRungState = ((lastRungStates & (1LL << " + rungStateCounter + ")) != 0);\n";
                }

                if (rung.OneShot == true)
                {
                    compiledCode += "\tif(rungState && !lastRungState)\n\t{\n";
                }

                foreach (CContact shortOuput in shortContacts)
                {
                    compiledCode += "\t" + shortOuput.compiledCode + "\n";
                }

                if (rung.OneShot == true)
                {
                    compiledCode += "\t}\n";
                }

                if (saveLastRungState == true)
                {
                    compiledCode += "\tlastRungStates = (rungState) ? (lastRungStates | (1LL << " + rungStateCounter + ")) : (lastRungStates & ~(1LL << " + rungStateCounter + "));\n\n";
                }
                else
                {
                    compiledCode += "\n";
                }
            }

            
            #endregion
        }
        #endregion

        #region Contact Object
        internal class CContact
        {
            public XMLContact contactData;
            public CRung parentRung;

            public CPtr destRef;
            public CPtr sourceRef;
            public CPtr arg1Ref;
            public CPtr arg2Ref;
            
            public string compiledCode;

            private bool compiled = false;
            public bool IsCompiled
            {
                get
                {
                    return compiled;
                }
            }

            public static CContact SetAsShort(XMLContact contactData)
            {
                XMLContact shortData = contactData.Copy();
                shortData.ContactType = (byte)EnumContactType.Short_Contact;

                CContact shortContact = new CContact(shortData);
                return shortContact;
            }

            private CContact(XMLContact contactData)
            {
                this.contactData = contactData;
                this.compiledCode = "";
                this.compiled = true;
            }

            public CContact(CRung rung, XMLContact contactData)
            {
                this.contactData = contactData;
                this.parentRung = rung;

                string errorMsg = "";
                compiledCode = "";

                contactData.monitorSourceTarget = null;
                contactData.monitorDestTarget = null;
                contactData.monitorArg1Target = null;
                contactData.monitorArg2Target = null;
                contactData.rungNumber = rung.RungNumber;

                errorMsg = InterpretData();
                if (string.IsNullOrEmpty(errorMsg) == false)
                {
                    TelvoTix.CompileMsg msgType = (TelvoTix.CompileMsg)errorMsg[0];
                    rung.compiledLadder.AddDebugMessage(msgType, errorMsg.Remove(0,1), contactData);
                    if (msgType == TelvoTix.CompileMsg.ERROR)
                    {
                        compiledCode = "";
                        return;
                    }
                }

                compiled = true;


                if (sourceRef != null)
                {
                    contactData.monitorSourceTarget = sourceRef.MonitorTarget;
                }
                if (destRef != null)
                {
                    contactData.monitorDestTarget = destRef.MonitorTarget;
                }
                if (arg1Ref != null)
                {
                    contactData.monitorArg1Target = arg1Ref.MonitorTarget;
                }
                if (arg2Ref != null)
                {
                    contactData.monitorArg2Target = arg2Ref.MonitorTarget;
                }
            }

            public override string ToString()
            {
                return compiledCode;
            }

            public bool IsReadReference(CPtr reference)
            {
                if (reference == null)
                {
                    return destRef != (CPtr)new CLadder.FirstScan();
                }
                return destRef != reference;
            }
            
            public bool IsWriteReference(CPtr reference)
            {
                if (reference == null)
                {
                    return destRef == (CPtr)new CLadder.FirstScan();
                }
                return destRef == reference;
            }

            public string InterpretData()
            {
                string code = "";
                EnumContactType obrovelContactType = (EnumContactType)contactData.ContactType;

                switch (obrovelContactType)
                {
                    //Disabled contact, return a blank string so it does not cause any compile errors
                    case EnumContactType.Short_Contact:
                        return "";
                    case EnumContactType.Short_Output_Contact:
                        return TelvoTix.Compiler.ERROR("Blank output contact detected");

                    case EnumContactType.NO_Contact:
                        #region NO_CONTACT
                        {
                            code = this.InterpretAddress(contactData.Source, ref sourceRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            if (sourceRef.Value.GetType() != typeof(bool))
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Source, "The source address is an incompatible type");
                            }
                            
                            contactData.monitorSourceTarget = sourceRef.MonitorTarget;
                            compiledCode = sourceRef.ToString(); 
                        }
                        #endregion
                        break;

                    case EnumContactType.NC_Contact:
                        #region NC_CONTACT
                        {
                            code = this.InterpretAddress(contactData.Source, ref sourceRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            if (sourceRef.Value.GetType() != typeof(bool))
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Source, "The source address is an incompatible type");
                            }
                            
                            contactData.monitorSourceTarget = sourceRef.MonitorTarget;
                            compiledCode = "!" + sourceRef.ToString();
                        }
                        #endregion
                        break;

                    case EnumContactType.Output_Contact:
                        #region OUTPUT_CONTACT
                        {
                            code = InterpretAddress(contactData.Destination, ref destRef);

                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            if (destRef.Value.GetType() != typeof(bool))
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Destination, "The destination address is an incompatible type");
                            }

                            if (destRef.GetType() == typeof(Timer) || destRef.GetType() == typeof(Counter))
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Destination, "Cannot modify Timer/Counter attributes");
                            }

                            OpCode opCode = (OpCode)contactData.OpCode;

                            switch (opCode)
                            {
                                case OpCode.GENERIC_OUTPUT_OPCODE:
                                    {
                                        compiledCode = destRef.ToWriteString("rungState");
                                    }

                                    break;
                                case OpCode.LATCH_OPCODE:
                                    {
                                        compiledCode = "if(rungState)\n\t\t" + destRef.ToWriteString("TRUE");
                                    }

                                    break;
                                case OpCode.UNLATCH_OPCODE:
                                    {
                                        compiledCode = "if(rungState)\n\t\t" + destRef.ToWriteString("FALSE");
                                    }

                                    break;
                                case OpCode.PULSE_OPCODE:
                                    {
                                        parentRung.SaveLastRungState();
                                        compiledCode += destRef.ToWriteString("(rungState && !lastRungState)");
                                    }

                                    break;
                                case OpCode.LTT_OPCODE:
                                    {
                                        parentRung.SaveLastRungState();
                                        compiledCode = "if(rungState && !lastRungState)\n\t";
                                        compiledCode += destRef.ToWriteString("TRUE");
                                    }

                                    break;
                                case OpCode.LTF_OPCODE:
                                    {
                                        parentRung.SaveLastRungState();
                                        compiledCode = "if(!rungState && lastRungState)\n\t";
                                        compiledCode += destRef.ToWriteString("TRUE");
                                    }

                                    break;
                                case OpCode.FIRST_SCAN_OPCODE:
                                    {
                                    }

                                    break;
                                default:
                                    break;
                            }

                            compiledCode += ";";
                            contactData.monitorDestTarget = destRef.MonitorTarget;
                        }
                        #endregion
                        break;

                    case EnumContactType.Compare_Contact:

                        #region COMPARE_CONTACT
                        {
                            code = this.InterpretAddress(contactData.Arg1, ref arg1Ref);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            code = this.InterpretAddress(contactData.Arg2, ref arg2Ref);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            String refStr0 = arg1Ref as String;
                            String refStr1 = arg2Ref as String;
                            bool lexComparison = refStr0 != null && refStr1 != null;

                            if (arg1Ref.Value.GetType().IsNumeric() == false && refStr0 == null)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Arg1, "The arg1 address can only reference a numerical or text value");
                            }
                            
                            if (arg2Ref.Value.GetType().IsNumeric() == false && refStr1 == null)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Arg2, "The arg2 address can only reference a numerical or text value");
                            }
                             
                            if(refStr0 != null ^ refStr1 != null)
                            {
                                return TelvoTix.Compiler.ERROR(refStr0 == null ? contactData.Arg1 : contactData.Arg2, "Lexical comparison is valid only if both arguments are text types"); 
                            }
                            
                            string compOp = "";
                            OpCode compareOp = (OpCode)contactData.OpCode;

                            switch (compareOp)
                            {
                                case OpCode.CompareEqualOpCode:
                                    {
                                        compOp = "==";
                                    }
                                    break;
                                case OpCode.CompareGreaterOpCode:
                                    {
                                        compOp = ">";
                                    }
                                    break;
                                case OpCode.CompareGreaterOrEqualOpCode:
                                    {
                                        compOp = ">=";
                                    }
                                    break;
                                case OpCode.CompareLessOpCode:
                                    {
                                        compOp = "<";
                                    }
                                    break;
                                case OpCode.CompareLessOrEqualOpCode:
                                    {
                                        compOp = "<=";
                                    }
                                    break;
                                case OpCode.CompareNotEqualOpCode:
                                    {
                                        compOp = "!=";
                                    }
                                    break;
                                default:
                                    break;
                            }
                            
                            if(lexComparison)
                            {
                                int compareLength = (refStr0.Length > refStr1.Length ? refStr0.Length : refStr1.Length);
                                compiledCode = string.Format("(CompareString({0}, {1}, {2}, {3}) {4} 0)", arg1Ref, arg2Ref, compareLength, contactData.MathUOP, compOp);
                                this.parentRung.compiledLadder.AddRequiredActivation(ActivatedFeature.Extended_Lookup);
                                
                                if (refStr0.Length >= 0 && refStr1.Length >= 0 && refStr0.Length != refStr1.Length && compareLength != Int32.MaxValue)
                                {
                                    return TelvoTix.Compiler.WARNING("Compared strings have different lengths (will always default to false)");
                                }
                            }
                            else
                            {
                                compiledCode = string.Format("({0} {1} {2})", arg1Ref, compOp, arg2Ref);
                            }
                            contactData.monitorArg1Target = arg1Ref.MonitorTarget;
                            contactData.monitorArg2Target = arg2Ref.MonitorTarget;
                        }
                        #endregion
                        
                        break;
                    case EnumContactType.Lookup_Contact:

                        if (string.IsNullOrEmpty(contactData.Arg1))
                        {
                            return TelvoTix.Compiler.ERROR(contactData.Arg1, "Lookup contact must have a specified Barcode Database");
                        }

                        TextDataGroup file = parentRung.compiledLadder.project.GetTextDatabase(contactData.Arg1);
                        if (file == null)
                        {
                            return TelvoTix.Compiler.ERROR(contactData.Arg1, "Barcode Database does not exist in the current project");
                        }

                        compiledCode += "LookupString(" + contactData.Arg1 + ", " + file.Items.Length + ", " + contactData.MathUOP + ", " + contactData.MathBOP + ")";

                        if (contactData.MathUOP >= 0 || contactData.MathBOP >= 0)
                        {
                            this.parentRung.compiledLadder.AddRequiredActivation(ActivatedFeature.Extended_Lookup);
                        }
                        break;
                    case EnumContactType.TC_Contact:
                        #region TC_CONTACT

                        foreach (XMLRung rung in parentRung.compiledLadder.ladderProgram.Rungs)
                        {
                            foreach (XMLContact contact in rung.Contacts)
                            {
                                //if the timer and counter indexes are the same but, they are the same type
                                if(contact != contactData && contact.ContactType == (byte)EnumContactType.TC_Contact && contact.TCIndex == contactData.TCIndex)
                                {
                                    bool thisIsTimer = (contactData.TCType == (byte)EnumTCType.TON || contactData.TCType == (byte)EnumTCType.TOFF);
                                    bool otherIsTimer = (contact.TCType == (byte)EnumTCType.TON || contact.TCType == (byte)EnumTCType.TOFF);
                                    
                                    if(thisIsTimer == otherIsTimer)
                                    {
                                        if (thisIsTimer)
                                        {
                                            return TelvoTix.Compiler.ERROR("TMR:" + contactData.TCIndex, "Multiple Timer Commands with same ID are not allowed");
                                        }
                                        else
                                        {
                                            return TelvoTix.Compiler.ERROR("CNT:" + contactData.TCIndex, "Multiple Counter Commands with same ID are not allowed");
                                        }
                                    }
                                }
                            }
                        }


                        if (contactData.TCPreset < 0)
                        {
                            return TelvoTix.Compiler.ERROR("TMR:" + contactData.TCIndex, "Timer and counter preset values must be non-negative values");
                        }

                        string tcType = "0";
                        EnumTCType sLTCType = (EnumTCType)contactData.TCType;

                        switch (sLTCType)
                        {
                            case EnumTCType.TON:
                                {
                                    tcType = "TMR_TON";
                                }
                                break;
                            case EnumTCType.TOFF:
                                {
                                    tcType = "TMR_TOFF";
                                }
                                break;
                            case EnumTCType.RTO:
                                {
                                    tcType = "RTO";
                                }
                                break;
                            case EnumTCType.UP_CNT:
                                {
                                    tcType = "UP_CNT";
                                }
                                break;
                            case EnumTCType.DN_CNT:
                                {
                                    tcType = "DN_CNT";
                                }
                                break;
                        }

                        if (contactData.TCType == (byte)EnumTCType.TON ||
                            contactData.TCType == (byte)EnumTCType.TOFF || 
                            contactData.TCType == (byte)EnumTCType.RTO)
                        {
                            code = InterpretAddress("TMR:" + contactData.TCIndex, ref destRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }
                            if (destRef.GetType() != typeof(Timer))
                            {
                                return TelvoTix.Compiler.ERROR("TMR:" + contactData.TCIndex, "The destination address is an incompatible type");
                            }

                            compiledCode = "UpdateTimer(" + destRef.Index + ", " + tcType + ", " + contactData.TCPreset + ", rungState);";
                        }
                        else
                        {
                            code = InterpretAddress("CNT:" + contactData.TCIndex, ref destRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }
                            if (destRef.GetType() != typeof(Counter))
                            {
                                return TelvoTix.Compiler.ERROR("CNT:" + contactData.TCIndex, "The destination address is an incompatible type");
                            }

                            compiledCode = "UpdateCounter(" + destRef.Index + ", " + tcType + ", " + contactData.TCPreset + ", rungState);";
                        }

                        contactData.monitorDestTarget = destRef.MonitorTarget;

                        #endregion
                        break;

                    case EnumContactType.Move_Contact:

                        #region MOVE_CONTACT
                        {
                            code = this.InterpretAddress(contactData.Source, ref sourceRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }
                            code = this.InterpretAddress(contactData.Destination, ref destRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            if (sourceRef.Value.GetType().IsNumeric() == false)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Source, "The source address can only reference a numerical value");
                            }

                            if (destRef.Value.GetType().IsNumeric() == false)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Destination, "The destination address can only reference a numerical value");
                            }

                            Counter counter = destRef as Counter;
                            if (counter != null && counter.FileAttribute == FileAttribute.AC)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Destination, "Cannot write values to a Timer/Counter Accumulator");
                            }

                            Timer timer = destRef as Timer;
                            if(timer != null && timer.FileAttribute == FileAttribute.AC)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Destination, "Cannot write values to a Timer/Counter Accumulator");
                            }
                            
                            compiledCode = "if(rungState)\n\t\t";
                            compiledCode = compiledCode + destRef.ToWriteString(sourceRef) + ";";
                        }
                        #endregion
                        break;

                    case EnumContactType.Reset_Contact:
                        #region RESET_CONTACT

                        code = InterpretAddress(contactData.Destination.ToString(), ref destRef);
                        if (string.IsNullOrEmpty(code) == false)
                        {
                            return code;
                        }


                        if (destRef.GetType() != typeof(Timer) && destRef.GetType() != typeof(Counter) && destRef.Value.GetType() != typeof(string))
                        {
                            return TelvoTix.Compiler.ERROR(contactData.Destination, "Valid types for Reset Contact are TMR, CNT, or Text Files");
                        }

                        compiledCode = "if(rungState)\n\t\t";
                        if (destRef.GetType() == typeof(Timer))
                        {
                            compiledCode += "ResetContact(ftTMR, " + destRef.Index + ");";
                        }
                        else if (destRef.GetType() == typeof(Counter))
                        {
                            compiledCode += "ResetContact(ftCNT, " + destRef.Index + ");";
                        }
                        else
                        {
                            return TelvoTix.Compiler.ERROR(contactData.Destination, "Text Files cannot be reset");
                        }
                        #endregion
                        break;

                    case EnumContactType.SendMessage_Contact:

                        LONProtocol proto;
                        if (LONProtocol.TryParse(contactData.Arg1, out proto) == false)
                        {
                            return TelvoTix.Compiler.ERROR(contactData.Arg1, "Protocol is unknown");
                        }

                        string protoString = "PROTO_ObroVel";
                        switch (proto)
                        {
                            case LONProtocol.ObroVel:
                                protoString = "PROTO_ObroVel";
                                break;
                            case LONProtocol.EthernetIP:
                                protoString = "PROTO_EIP";
                                break;
                            case LONProtocol.TCP:
                                protoString = "PROTO_TCP";
                                break;
                            case LONProtocol.UDP:
                                protoString = "PROTO_UDP";
                                break;
                            default:
                                break;
                        }

                        compiledCode = "if(rungState && !lastRungState)";

                        if (proto == LONProtocol.ObroVel)
                        {
                            compiledCode += "\n\t\tSendMessage(" + protoString + ", 0);";

                            break;
                        }

                        code = InterpretAddress(contactData.Source, ref sourceRef);
                        if (string.IsNullOrEmpty(code) == false)
                        {
                            return code;
                        }

                        if ((sourceRef as String) == null)
                        {
                            return TelvoTix.Compiler.ERROR(contactData.Source, "Valid Types for Send Message Format are strings, or format strings");
                        }

                        FormatString formatRef = sourceRef as FormatString;
                        if (formatRef != null && formatRef.FormatParameters != null)
                        {
                            compiledCode += "\n\t{";
                            compiledCode += "\n\t\t" + sourceRef + ";";
                            compiledCode += "\n\t\tSendMessage(" + protoString + ", charBuffer);";
                            compiledCode += "\n\t}";
                        }
                        else
                        {
                            compiledCode += "\n\t\tSendMessage(" + protoString + ", " + sourceRef + ");";
                        }

                        parentRung.SaveLastRungState();
                        break;
                    case EnumContactType.Math_Contact:
                        #region MATH_CONTACT
                        {
                            if (string.IsNullOrEmpty(contactData.Arg1) == false)
                            {
                                code = this.InterpretAddress(contactData.Arg1, ref arg1Ref);
                                if (string.IsNullOrEmpty(code) == false)
                                {
                                    return code;
                                }

                                if (arg1Ref.Value.GetType().IsNumeric() == false)
                                {
                                    return TelvoTix.Compiler.ERROR(contactData.Arg1, "The arg1 address can only reference a numerical value");
                                }
                            }

                            if (string.IsNullOrEmpty(contactData.Arg2) == false)
                            {
                                code = this.InterpretAddress(contactData.Arg2, ref arg2Ref);
                                if (string.IsNullOrEmpty(code) == false)
                                {
                                    return code;
                                }

                                if (arg2Ref.Value.GetType().IsNumeric() == false)
                                {
                                    return TelvoTix.Compiler.ERROR(contactData.Arg2, "The arg2 address can only reference a numerical value");
                                }
                            }

                            if (contactData.MathUOP != (byte)MathUnOp.Random)
                            {
                                if (contactData.MathUOP != (byte)MathUnOp.NoUOP)
                                {
                                    if (arg1Ref == null)
                                    {
                                        return TelvoTix.Compiler.ERROR("Unary Operation requires an argument");
                                    }
                                }

                                if (contactData.MathBOP != (byte)MathBinOp.NoBOP)
                                {
                                    if (arg1Ref == null || arg2Ref == null)
                                    {
                                        return TelvoTix.Compiler.ERROR("Binary Operation requires both arguments");
                                    }
                                }

                                if (string.IsNullOrEmpty(contactData.Destination) == true)
                                {
                                    return TelvoTix.Compiler.ERROR("Destination Field is required");
                                }
                            }

                            if (contactData.Arg2 == "0")
                            {
                                if (contactData.MathBOP == (byte)MathBinOp.Div || contactData.MathBOP == (byte)MathBinOp.Mod)
                                {
                                    return TelvoTix.Compiler.ERROR("Math contact division by 0 detected");
                                }
                            }

                            code = this.InterpretAddress(contactData.Destination, ref destRef);
                            if (string.IsNullOrEmpty(code) == false)
                            {
                                return code;
                            }

                            if (destRef.Value.GetType().IsNumeric() == false)
                            {
                                return TelvoTix.Compiler.ERROR(contactData.Destination, "The destination address can only reference a numerical value");
                            }

                            compiledCode = "";
                            switch ((MathUnOp)contactData.MathUOP)
                            {
                                case MathUnOp.Random:
                                    {
                                        compiledCode = "if(rungState)\n\t\t" + destRef.ToWriteString("rand()") + ";";
                                    }
                                    return code;
                                case MathUnOp.Negative:
                                    {
                                        compiledCode += "-";
                                    }
                                    break;
                                case MathUnOp.AbsoluteValue:
                                    {
                                        if (destRef.Value.GetType() == typeof(float))
                                        {
                                            compiledCode += "fabs";
                                        }
                                        else
                                        {
                                            compiledCode += "abs";
                                        }
                                    }
                                    break;
                                case MathUnOp.SquareRoot:
                                    {
                                        compiledCode += "sqrt";
                                    }
                                    break;
                                case MathUnOp.BitInv:
                                    {
                                        compiledCode += "~";
                                    }
                                    break;
                                case MathUnOp.Sine:
                                    {
                                        compiledCode += "sin";
                                    }
                                    break;
                                case MathUnOp.Cosine:
                                    {
                                        compiledCode += "cos";
                                    }
                                    break;
                                case MathUnOp.Tangent:
                                    {
                                        compiledCode += "tan";
                                    }
                                    break;
                                case MathUnOp.Cosecant:
                                    {
                                        compiledCode += "1 / sin";
                                    }
                                    break;
                                case MathUnOp.Secant:
                                    {
                                        compiledCode += "1 / cos";
                                    }
                                    break;
                                case MathUnOp.Cotangent:
                                    {
                                        compiledCode += "1 / tan";
                                    }
                                    break;
                                case MathUnOp.CommonLog:
                                    {
                                        compiledCode += "log10";
                                    }
                                    break;
                                case MathUnOp.NaturalLog:
                                    {
                                        compiledCode += "log";
                                    }
                                    break;
                                case MathUnOp.NoUOP:
                                    {
                                    }
                                    break;
                            }

                            switch ((MathBinOp)contactData.MathBOP)
                            {
                                case MathBinOp.NoBOP:
                                    {
                                        compiledCode += "(" + arg1Ref + ")";
                                    }
                                    break;
                                case MathBinOp.Add:
                                    {
                                        compiledCode += "(" + arg1Ref + " + " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.Sub:
                                    {
                                        compiledCode += "(" + arg1Ref + " - " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.Mul:
                                    {
                                        compiledCode += "(" + arg1Ref + " * " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.Div:
                                    {
                                        compiledCode += "(" + arg1Ref + " / " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.Pow:
                                    {
                                        compiledCode += "(pow(" + arg1Ref + ", " + arg2Ref + "))";
                                    }
                                    break;
                                case MathBinOp.Mod:
                                    {
                                        compiledCode += "(" + arg1Ref + " % " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.BitAND:
                                    {
                                        compiledCode += "(" + arg1Ref + " & " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.BitOR:
                                    {
                                        compiledCode += "(" + arg1Ref + " | " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.BitShiftLeft:
                                    {
                                        compiledCode += "(" + arg1Ref + " << " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.BitShiftRight:
                                    {
                                        compiledCode += "(" + arg1Ref + " >> " + arg2Ref + ")";
                                    }
                                    break;
                                case MathBinOp.BitXOR:
                                    {
                                        compiledCode += "(" + arg1Ref + " ^ " + arg2Ref + ")";
                                    }
                                    break;
                            }

                            compiledCode = "if(rungState)\n\t\t" + destRef.ToWriteString(compiledCode) + ";";
                        }
                        #endregion
                        break;

                    case EnumContactType.LadderSub_Contact:
                        #region LADDERSUB_CONTACT

                        if (parentRung.compiledLadder.ladderProgram.IsSubroutine == true)
                        {
                            return TelvoTix.Compiler.ERROR("Ladder Sub contacts cannot be used within subroutines");
                        }

                        string templateName   = contactData.Arg1.Split('\n')[1];

                        if(string.IsNullOrEmpty(templateName))
                        {
                            return TelvoTix.Compiler.ERROR("The subroutine call must reference an existing Ladder Subroutine File");
                        }

                        if(parentRung.compiledLadder.compiledSubroutines.ContainsKey(templateName) == false)
                        {
                            XMLLadderProgram subroutine = null;
                            subroutine = parentRung.compiledLadder.project.LadderLibrary[templateName];
                            
                            if (subroutine == null)
                            {
                                return TelvoTix.Compiler.ERROR("The Subroutine Template: \"" + templateName + "\" was not found");
                            }

                            CLadder CLadderSub = new CLadder(subroutine, parentRung.compiledLadder.project);
                            string[] compiledSubroutine = Compiler.Instance.Compile(subroutine, parentRung.compiledLadder.project);
                            
                            if(compiledSubroutine == null || compiledSubroutine.Length < 1)
                            {
                                return TelvoTix.Compiler.ERROR("Subroutine compile error");
                            }

                            this.sourceRef = CLadderSub;

                            CLadderSub.compiledCode = subroutine.ProgramName + "()\n{\n";
                            CLadderSub.compiledCode += compiledSubroutine[0];
                            CLadderSub.compiledCode += ";\n\n";

                            parentRung.compiledLadder.compiledSubroutines.Add(templateName, CLadderSub);

                        }
                        
                        compiledCode = "if(rungState)\n";
                        compiledCode += "\t\t" + templateName + "();\n";
                        
                        #endregion
                        break;

                    case EnumContactType.EventLog_Contact:
                    case EnumContactType.DataConvert_Contact:
                        break;

                    default:
                        {
                            return TelvoTix.Compiler.ERROR("Unknown Contact type");
                        }           
                }

                return "";
            }

            private string InterpretAddress(string address, ref CPtr reference)
            {
                if (string.IsNullOrEmpty(address))
                {
                    return TelvoTix.Compiler.ERROR("Contact parameter must have a value");
                }
                address = address.Trim();

                string resolvedAddress = TelvoTix.Compiler.LookupAddressTags(parentRung.compiledLadder.project, address);

                if (resolvedAddress.First<char>() == '"')
                {
                    string[] formatString = ParseMessageFormat(parentRung.compiledLadder.project, resolvedAddress);
                    if(formatString == null && formatString.Length == 0)
                    {
                        return TelvoTix.Compiler.ERROR(address, "Text Format must have a value");
                    }

                    if(formatString[0] != "" && formatString[0][0] == '!')
                    {
                        return formatString[0];
                    }

                    if(formatString[0] == "")
                    {
                        reference = new String();
                        return "";
                    }

                    CPtr[] formatParameters = null;
                    if (formatString.Length > 1)
                    {
                        formatParameters = new CPtr[formatString.Length - 1];
                        for (int p = 1; p < formatString.Length; p++)
                        {
                            CPtr paramRef = null;
                            string paramCode = InterpretAddress(formatString[p], ref paramRef);
                            if(string.IsNullOrEmpty(paramCode) == false)
                            {
                                return paramCode;
                            }

                            if (paramRef.Value.GetType() == typeof(Timer) || paramRef.Value.GetType() == typeof(Counter))
                            {
                                return TelvoTix.Compiler.ERROR(address, "Only the attributes of timer or counter registers may be used");
                            }

                            formatParameters[p - 1] = paramRef;
                        }
                        reference = new FormatString(formatString[0], formatParameters);
                    }
                    else
                    {
                        reference = new String(formatString[0]);
                    }
                    return "";
                }


                string[] fileAddress = null;
                Compiler.Instance.ParsePrimitiveAddress(parentRung.compiledLadder.project, resolvedAddress, out fileAddress);

                if (fileAddress == null || fileAddress.Length == 0)
                {
                    return TelvoTix.Compiler.ERROR(address, "File Address could not be parsed");
                }

                if (string.IsNullOrEmpty(fileAddress[0]) == false && fileAddress[0][0] == '!')
                {
                    return fileAddress[0];
                }

                if (fileAddress.Length == 1)
                {
                    BindRefToConstant(ref reference, resolvedAddress);
                    if (IsWriteReference(reference))
                    {
                        return TelvoTix.Compiler.ERROR(address, "Cannot use constant value as a destination");
                    }
                    return "";
                }

                for (int p = 0; p < fileAddress.Length; p++)
                {
                    fileAddress[p] = fileAddress[p].ToUpper();
                }

                string fileName = fileAddress[0];
                int fileIndex = 0;
                FileAttribute fileAttribute = FileAttribute.NoAttribute;

                FileType obrovelFileType;
                if (FileType.TryParse(fileAddress[1], out obrovelFileType) == false)
                {
                    return TelvoTix.Compiler.ERROR(fileAddress[1], "Unknown File Type)");
                }

                if(obrovelFileType == FileType.BAR)
                {
                    if(fileAddress.Length == 2)
                    {
                        reference = new BarcodeString(0, int.MaxValue);
                        return "";
                    }

                    string[] barvals = fileAddress[2].Split(',');
                    int barstart = -1, barlen = -1;

                    if(barvals.Length != 0 && int.TryParse(barvals[0], out barstart) == false)
                    {
                        return TelvoTix.Compiler.ERROR(address, "Barcode 1st Parameter must be a valid start index");
                    }
                    if(barvals.Length > 1 && int.TryParse(barvals[1], out barlen) == false)
                    {
                        return TelvoTix.Compiler.ERROR(address, "Barcode 2nd Paramter must be a valid length");
                    }

                    reference = new BarcodeString(barstart, barlen);
                    return "";
                }

                //remove * where applicable
                if (string.IsNullOrEmpty(fileAddress[2]) == false && fileAddress[2][0] == '*')
                {
                    fileAddress[2] = fileAddress[2].Remove(0,1);
                }
                
                if (string.IsNullOrEmpty(fileAddress[2]) || int.TryParse(fileAddress[2], out fileIndex) == false || fileIndex <= 0)
                {
                    return TelvoTix.Compiler.ERROR(resolvedAddress, "File Index must be a numerical value greater than zero");
                }

                if (string.IsNullOrEmpty(fileAddress[3]) == false && FileAttribute.TryParse(fileAddress[3], out fileAttribute) == false)
                {
                    return TelvoTix.Compiler.ERROR(resolvedAddress, "Unknown attribute");
                }

                //address is 1-based whereas our implementation is 0-based
                fileIndex--;

                CompilerParameters compilerInfo = Compiler.Instance.Parameters as CompilerParameters;
                switch (obrovelFileType)
                {
                    case FileType.IN:
                        if (fileIndex >= compilerInfo.MAX_INP_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "ObroVel Digital Inputs can only be numbered 1 - " + compilerInfo.MAX_INP_COUNT);
                        }
                        reference = new Device.Input(fileIndex);
                        if (IsReadReference(reference) == false)
                        {
                            return TelvoTix.Compiler.ERROR(address, "ObroVel Digital Inputs are read only");
                        }
                        break;
                    case FileType.OUT:
                        if (fileIndex >= compilerInfo.MAX_OUT_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "ObroVel Digital Outputs can only be numbered 1 - " + compilerInfo.MAX_OUT_COUNT);
                        }
                        reference = new Device.Output(fileIndex);
                        break;
                    case FileType.CW:
                        if (fileIndex >= compilerInfo.MAX_CW_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Control Words can only be numbered 1 - " + compilerInfo.MAX_CW_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute && (byte)fileAttribute >= 16)
                        {
                            return TelvoTix.Compiler.ERROR(address, "ObroVel Control Word Bits can only be numbered 0 - 15");
                        }

                        int fileAttributeAsInt = (fileAttribute != FileAttribute.NoAttribute) ? (byte)fileAttribute : -1;
                        reference = new Device.ControlWord(fileIndex, fileAttributeAsInt);
                        break;
                    case FileType.CB:
                        if (fileIndex >= compilerInfo.MAX_CB_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Control Words can only be numbered 1 - " + compilerInfo.MAX_CB_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute)
                        {
                            return TelvoTix.Compiler.ERROR(address, "ObroVel Control Bits do not have attributes");
                        }
                        reference = new Device.ControlBit(fileIndex);
                        break;
                    case FileType.REG:
                        if (fileIndex >= compilerInfo.MAX_REG_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Registers can only be numbered 1 - " + compilerInfo.MAX_REG_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute && (byte)fileAttribute > 31)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Register bits can only be numbered 0 - 31");
                        }
                        int fileAttributeAsInt2 = (fileAttribute != FileAttribute.NoAttribute) ? (byte)fileAttribute : -1;
                        reference = new Int(fileIndex, fileAttributeAsInt2);
                        break;
                    case FileType.FLT:
                        if (fileIndex >= compilerInfo.MAX_FLT_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Float registers can only be numbered 1 - " + compilerInfo.MAX_FLT_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Float registers do not have attributes");
                        }
                        reference = new Float(fileIndex);
                        break;
                    case FileType.BIN:
                        if (fileIndex >= compilerInfo.MAX_BIN_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Binary registers can only be numbered 1 - " + compilerInfo.MAX_BIN_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Binary registers do not have attributes");
                        }
                        reference = new Binary(fileIndex);
                        break;
                    case FileType.TMR:
                        if (fileIndex >= compilerInfo.MAX_TMR_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Timers can only be numbered 1 - " + compilerInfo.MAX_TMR_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute && fileAttribute != FileAttribute.EN && fileAttribute != FileAttribute.PR &&
                            fileAttribute != FileAttribute.TM && fileAttribute != FileAttribute.DN && fileAttribute != FileAttribute.AC)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Only attributes EN, PR, TM, DN are valid for Timers ");
                        }
                        reference = new Timer(fileIndex, fileAttribute);
                        break;
                    case FileType.CNT:
                        if (fileIndex >= compilerInfo.MAX_CTR_COUNT)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Counters can only be numbered 1 - " + compilerInfo.MAX_CTR_COUNT);
                        }
                        if (fileAttribute != FileAttribute.NoAttribute && fileAttribute != FileAttribute.EN && fileAttribute != FileAttribute.PR &&
                            fileAttribute != FileAttribute.DN && 
                            fileAttribute != FileAttribute.AC)
                        {
                            return TelvoTix.Compiler.ERROR(address, "Only attributes EN, PR, AC, DN are valid for Counters ");
                        }
                        reference = new Counter(fileIndex, fileAttribute);
                        break;
                    default:
                        return TelvoTix.Compiler.ERROR(address, "Address could not be interpreted");
                }
                reference.MonitorTarget = new MonitorTarget(obrovelFileType, fileIndex, fileAttribute);
                return "";
            }

            public void BindRefToConstant(ref CPtr reference, string value)
            {
                if (value.ToUpper() == "FIRST SCAN")
                {
                    reference = new CLadder.FirstScan();
                    return;
                }

                float testFloat;
                if (value.Split('.').Length > 1 && float.TryParse(value, out testFloat) == true)
                {
                    reference = Float.Constant(testFloat);
                }
                else
                {
                    short testInt;
                    if (short.TryParse(value, out testInt) == false)
                    {
                        return;
                    }

                    reference = Int.Constant(testInt);    
                }
            }
        }

        #endregion

        #region Var Classes
        #region CPtr
        public interface CPtr
        {
            object Value { get; }
            int    Index { get; }
            MonitorTarget MonitorTarget { get; set;}
            string ToWriteString(object data);
        }
        #endregion

        #region Primitive
        public abstract class Primitive : CPtr
        {
            public abstract object Value
            {
                get;
            }

            public abstract string ToWriteString(object data);

            protected int      index       = -1;
            protected bool     readOnly    = false;
            private MonitorTarget monitorTarget;
            public MonitorTarget MonitorTarget
            {
                get
                {
                    return monitorTarget;
                }
                set
                {
                    monitorTarget = value;
                }
            }

            public int    Index
            {
                get
                {
                    return index;
                }
            }
            public bool ReadOnly
            {
                get
                {
                    return readOnly;
                }
            }  
        }
        #endregion

        #region Integer
        public class Int: Primitive
        {
            private int value;
            protected int bitIndex = -1;

            public override object Value
            {
                get
                {
                    if (bitIndex < 0)
                    {
                        return value;    
                    }
                    return ((value & (1U << bitIndex)) != 0); 
                }
            }

            public override string ToString()
            {
                if (index < 0)
                {
                    return Value.ToString(); 
                }

                if (bitIndex < 0)
                {
                    return "gREG[" + Index + "]";
                }
                return "GetBin(ftREG, " + Index + ", " + bitIndex + ")";
            }

            public override string ToWriteString(object data)
            {
                if (bitIndex < 0)
                {
                    return "SetReg(" + Index + ", " + data + ")";
                }
                return "SetBin(ftREG, " + Index + ", " + bitIndex + ", " + data + ")";
            }

            protected Int() : base() { }
            
            public Int(int index) : base()
            {
                this.index = index;
            }

            public Int(int index, int bitIndex) : base()
            {
                this.index = index;
                this.bitIndex = bitIndex;
                readOnly = true;
            }

            public static Int Constant(int value)
            {
                return new Int(){value = value, readOnly = true };
            }
        }
        #endregion

        #region Float
        public class Float: Primitive
        {
            protected float value;
            public override object Value
            {
                get
                {
                    return value;
                }
            }

            public override string ToString()
            {
                if (index < 0)
                {
                    return Value.ToString();
                }
                return "gFLT[" + Index + "]";
            }

            public override string ToWriteString(object data)
            {
                return "SetFloat(" + Index + ", " + data + ")";
            }

            protected Float() : base() { }
            public Float(int index): base()
            {
                this.index = index;
            }

            public static Float Constant(float value)
            {
                return new Float() { value = value, readOnly = true };
            }
        }

        #endregion

        #region Binary
        public class Binary : Primitive
        {
            protected bool value;
            public override object Value
            {
                get
                {
                    return value;
                }
            }

            public override string ToString()
            {
                return "GetBin(ftBIN, " + Index + ", 0)";
            }

            public override string ToWriteString(object data)
            {
                return "SetBin(ftBIN, " + Index + ", 0, " + data + ")";
            }

            protected Binary() : base() { }
            public Binary(int index) : base()
            {
                this.index = index;
            }
        }
        #endregion
        
        #region Device...
        public class Device
        {
            public Device()
            {

            }
            public class ControlWord: Int
            {
                private ushort value;
                public override object Value
                {
                    get
                    {
                        if (bitIndex < 0)
                        {
                            return value;    
                        }
                        return ((value & (1U << bitIndex)) != 0); 
                    }
                }

                public override string ToString()
                {
                    if (index < 0)
                    {
                        return Value.ToString(); 
                    }

                    if (bitIndex < 0)
                    {
                        return "gCW[" + Index + "]";
                    }
                    return "GetBin(ftCW, " + Index + ", " + bitIndex + ")";
                }

                public override string ToWriteString(object data)
                {
                    if(bitIndex < 0)
                    {
                        return "SetControlWord(" + Index + ", " + data + ")";
                    }
                    return "SetBin(ftCW, " + Index + ", " + bitIndex + ", " + data + ")";
                }

                public ControlWord(int index) : base(index) { }
                public ControlWord(int index, int bitIndex) : base(index, bitIndex) { }
            }

            public class ControlBit : Binary
            {
                public override string ToString()
                {
                    return "GetBin(ftCB, " + Index + ", 0)";
                }

                public override string ToWriteString(object data)
                {
                    return "SetBin(ftCB, " + Index + ", 0, " + data + ")"; 
                }

                public ControlBit(int index) : base(index) { }
            }

            public class Output : Binary
            {
                public override string ToString()
                {
                    return "GetBin(ftOUT, " + Index + ", 0)";
                }

                public override string ToWriteString(object data)
                {
                    return "SetBin(ftOUT, " + Index + ", 0, " + data + ")";
                }

                public Output(int index) : base(index) { }
            }

            public class Input : Binary
            {
                public override string ToString()
                {
                    return "GetBin(ftIN, " + Index + ", 0)";
                }

                public override string ToWriteString(object data)
                {
                    return "SetBin(ftIN, " + Index + ", 0, " + data + ")";
                }

                public Input(int index) : base(index) 
                {
                    readOnly = true;
                }
            }

            public class Online : Binary
            {
                public override string ToString()
                {
                    return "gOnline"; 
                }

                public override string ToWriteString(object data)
                {
                    return "READONLY_EXCEPTION";
                }

                public Online()
                {
                    readOnly = true;
                }
            }
        }
        #endregion

        #region Timer
        public class Timer : Primitive
        {
            private FileAttribute attribute = FileAttribute.NoAttribute;
            public FileAttribute FileAttribute
            { get { return attribute; } }

            public override object Value
            {
                get
                {
                    switch (attribute)
                    {
                        case FileAttribute.PR:
                            return (ushort)0;
                        case FileAttribute.AC:
                            return (ushort)0;
                        case FileAttribute.TM:
                            return false;
                        case FileAttribute.EN:
                            return false;
                        case FileAttribute.DN:
                            return false;
                        default:
                            return this;
                    }
                }
            }

            public override string ToString()
            {
                switch (attribute)
                {
                    case FileAttribute.PR:
                        return "gTMR[" + Index + "].PresetV7";
                    case FileAttribute.AC:
                        return "gTMR[" + Index + "].AccumV7";
                    case FileAttribute.TM:
                        return "gTMR[" + Index + "].bTiming";
                    case FileAttribute.EN:
                        return "gTMR[" + Index + "].bEnabled";
                    case FileAttribute.DN:
                        return "gTMR[" + Index + "].bDone";
                    default:
                        return "gTMR[" + Index + "]";
                }
            }

            public override string ToWriteString(object data)
            {
                switch (attribute)
                {
                    case FileAttribute.PR:
                        return "SetTimerPreset(" + Index + ", " + data + ")";
                    default:
                        return "TIMER" + Index + "_EXCEPTION";
                }
            }

            public Timer(int index) : base() 
            {
                this.index = index;
                readOnly = true;
            }
            
            public Timer(int index, FileAttribute attribute) : base()
            {
                this.index = index;
                readOnly = true;
                this.attribute = attribute;
            }
        }
        #endregion

        #region Counter
        public class Counter : Primitive
        {
            private FileAttribute attribute = FileAttribute.NoAttribute;
            public FileAttribute FileAttribute
            { get { return attribute; } }

            public override object Value
            {
                get 
                {
                    switch (attribute)
                    {
                        case FileAttribute.PR:
                            return (ushort)0;
                        case FileAttribute.AC:
                            return (ushort)0;
                        case FileAttribute.EN:
                            return false;
                        case FileAttribute.DN:
                            return false;
                        default:
                            return this;
                    }
                }
            }

            public override string ToString()
            {
                switch (attribute)
                {
                    case FileAttribute.PR:
                        return "gCNT[" + Index + "].PresetV7";
                    case FileAttribute.AC:
                        return "gCNT[" + Index + "].AccumV7";
                    case FileAttribute.EN:
                        return "gCNT[" + Index + "].bEnabled";
                    case FileAttribute.DN:
                        return "gCNT[" + Index + "].bDone";
                    default:
                        return "gCNT[" + Index + "]";
                }
            }

            public override string ToWriteString(object data)
            {
                switch (attribute)
                {
                    case FileAttribute.PR:
                        return "SetCounterPreset(" + Index + ", " + data + ")";
                    default:
                        return "COUNTER" + Index + "_EXCEPTION";
                }
            }

            public Counter(int index) : base()
            {
                this.index = index;
                readOnly = true;
            }
            
            public Counter(int index, FileAttribute attribute) : base()
            {
                this.index = index;
                readOnly = true;
                this.attribute = attribute;
            }
        }
        #endregion

        #region String
        public class String: Primitive
        {
            protected string value = "";
            protected int length = -1;

            public String(int index) : base()
            {
                this.index = index;
                this.value = "gCMF[" + index + "]";
            }

            public String(string text) : base()
            {
                this.length = text.Length;
                this.value = "\"" + text + "\"";
            }
            public String() : base() { }

            public override object Value
            {
                get 
                {
                    return value;
                }
            }

            public override string ToString()
            {
                return value;
            }

            public virtual int Length
            {
                get 
                {
                    return length;
                }
            }

            public override string ToWriteString(object data)
            {
                return "STRING" + Index + "_EXCEPTION";
            }
        }

        public class BarcodeString : String
        {
            public BarcodeString(int startIndex = -1, int length = -1)
            {
                this.value = "&gBAR[" + startIndex + "]";
                this.length = length;
                this.index = startIndex;
            }

            public override string ToWriteString(object data)
            {
                return "BARCODE_EXCEPTION";
            }
        }

        public class FormatString : String
        {
            protected CPtr[] formatParameters = null;

            public override object Value
            {
                get 
                {
                    return value; 
                }
            }
            
            public CPtr[] FormatParameters 
            {
                get 
                {
                    return formatParameters;
                }
            }
            public override string ToWriteString(object data)
            {
                return "CMF" + Index + "_EXCEPTION";
            }

            public FormatString(string stringBody, CPtr[] formatParameters)
            {
                this.formatParameters = formatParameters;
                this.index = -1;
                if (formatParameters != null)
                {
                    this.value = "FormatString(charBuffer, \"" + stringBody + "\"";
                    foreach (CPtr param in formatParameters)
                    {
                        value += ", " + param;
                    }
                    value += ")";
                }
                else
                {
                    this.value = stringBody;
                }
            }
        }

        #endregion
        #endregion
    #endregion
        public override unsafe string[] Compile(XMLLadderProgram ladderProgram, TelvoTix_Project project)
        {
            if (project == null)
            {
                return null;
            }


            //if no program name was given, and the project
            //contains only 1 ladder program, use that program
            if (ladderProgram == null && project.LadderLibrary.Programs.Length == 1)
            {
                ladderProgram = project.LadderLibrary.Programs[0];
            }

            //if there are no programs in the project, return a code telling the user
            //that there are no programs to be found
            if (project.LadderLibrary.Programs.Length == 0)
            {
                TelvoTix.IDE.NotifyUser(TelvoTix.NotifyType.COMPILE_FAILED, new Exception("There are no ladder programs in the current project"));
                return null;
            }

            if(TelvoTix.Compiler.OnCompileStart != null)
            {
                TelvoTix.Compiler.OnCompileStart(ladderProgram, project);
            }

            ladderProgram.compiled = false;

            CLadder compiledLadder = new CLadder(ladderProgram, project);
            int returnCode = -1;

            try
            {
                returnCode = compiledLadder.Interpret(project.TagDB);

                //if the program wasn't a subroutine and interpreted cleanly, write the cfile and compile the binary
                if (ladderProgram.IsSubroutine == false && returnCode == 0)
                {
                    string outCName = appDataPath + "\\program.c";
                    using (TextWriter writer = new StreamWriter(outCName))
                    {
                        writer.Write(compiledLadder.compiledCode);
                        writer.Dispose();
                    }

                    List<string> errorMessages = new List<string>();
                    returnCode = CompileBinary(outCName, errorMessages);

                    if (errorMessages.Count != 0)
                    {
                        foreach (string message in errorMessages)
                        {
                            TelvoTix.Debugger.WriteLine(message);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ladderProgram.debugMessages.Add(new TelvoTix.DebugLocator(TelvoTix.CompileMsg.ERROR, exc.Message, null, ladderProgram));
                returnCode = -1;
            }

            //Once the binary output is confirmed, get the binary output and the XML Output
            if (returnCode == 0 && ladderProgram.IsSubroutine == false )
            {
                string binPath = appDataPath + "\\obj\\program.hnc";
                ObroVel.Device.FirmwareProgram compiledProgram = ObroVel.Device.FirmwareProgram.Empty;
                if(File.Exists(binPath))
                {
                    using (FileStream binaryFile = File.Open(binPath, FileMode.Open))
                    {
                        using (BinaryReader reader = new BinaryReader(binaryFile))
                        {
                            byte[] binaryData = reader.ReadBytes((int)reader.BaseStream.Length);
                            fixed (byte* buffer = compiledProgram.buffer)
                            {
                                Marshal.Copy(binaryData, 0, (IntPtr)buffer, binaryData.Length);
                            }
                            compiledProgram.size = (uint)binaryData.Length;
                            compiledProgram.xmlOffset = (uint)binaryData.Length;

                            reader.Dispose();
                        }
                        compiledProgram.dateTime = (uint)File.GetLastWriteTimeUtc(binPath).ToBinary();
                        binaryFile.Dispose();
                    }
                }

                //Checksum
                try
                { 
                    ladderProgram.Checksum = 0;
                    string downloadXML = TelvoTix.FileManager.GetXMLText(project);
                    ObroVel.Device.s3gSetDownloadBuffer(ref compiledProgram, downloadXML);

                    ladderProgram.Checksum = compiledProgram.checksum;
                    ladderProgram.downloadSize = (int)compiledProgram.size;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    ladderProgram.debugMessages.Add(new TelvoTix.DebugLocator(TelvoTix.CompileMsg.ERROR, e.Message, null, ladderProgram));
                    returnCode = -1;
                }
            }

            ladderProgram.compiled = (returnCode == 0);
            if (TelvoTix.Compiler.OnCompileEnd != null)
            {
                TelvoTix.Compiler.OnCompileEnd(ladderProgram, project);
            }

            if (ladderProgram.compiled == false)
            {
                return null;
            }
            return new string[] { compiledLadder.compiledCode };
        }
    #region Utility Functions
        
        public override bool ParsePrimitiveAddress(TelvoTix_Project project, string address , out string[] parsedAddress)
        {
            if(string.Compare(address, "FIRST SCAN", true) == 0)
            {
                parsedAddress = new string[] { address };
                return true;
            }

            if(string.Compare(address,"BAR", true) == 0)
            {
                parsedAddress = new string[] { "", address };
                return true;
            }

            return base.ParsePrimitiveAddress(project, address, out parsedAddress);
        }

        new public static bool IsTelvoTixKeyword(string value)
        {
            value = value.Trim();
            if (LONKeywords.Contains<string>(value) == true)
            {
                return true;
            }
            return false;
        }

        public override string CheckValidName(string name)
        {
            string result = base.CheckValidName(name);

            if(IsTelvoTixKeyword(name) == true)
            {
                result = "Cannot use a TelvoTix keyword as a name";
            }

            return result;
        }

        public static string[] ParseMessageFormat(TelvoTix_Project project, string msgFormat)
        {
            List<string> parsedString = new List<string>();

            if (project != null)
            {
                msgFormat = LookupAddressTags(project, msgFormat);
            }

            string[] result = msgFormat.Split(',');

            if (result.Length == 0)
            {
                return new string[] { ERROR(msgFormat, "Could not parse the message string ") };
            }

            for (int p = 0; p < result.Length; p++)
            {
                result[p] = result[p].Trim();
            }

            int indexOpenQuote = result[0].IndexOf('"');
            if (indexOpenQuote != 0)
            {
                return new string[] { ERROR(result[0], "Message body must start with an opening quote.") };
            }

            int quoteCount = 0;
            foreach (char c in result[0])
            {
                if (c == '"')
                {
                    quoteCount++;
                }
            }

            if ((double)quoteCount % 2 != 0)
            {
                return new string[] { ERROR(result[0], "Unclosed quotes detected in message body") };
            }


            int indexCloseQuote = (result[0].Length - 1);
            if (result[0].Last<char>() != '"')
            {
                return new string[] { ERROR(result[0], "Closing quote not found at the end of the message body.") };
            }

            result[0] = msgFormat.Substring(indexOpenQuote + 1, indexCloseQuote - indexOpenQuote - 1);

            parsedString.AddRange(result);

            return parsedString.ToArray<string>();
        }

        private int CompileBinary(string programPath, List<string> logMessages)
        {
            string programName = Path.GetFileNameWithoutExtension(programPath);
            string buildLogPath = appDataPath + "\\build.log";
            string cmdArgs = "/c \"\"" + appDataPath + "\\build.bat\"  2> \"" + buildLogPath + "\"\"";
            
            if (GenerateBuildBatch(programPath) == false)
            {
                logMessages.Add(ERROR(programPath, "Could not generate build batch file"));
                return -1;
            }

            if (File.Exists(buildLogPath))
            {
                File.Delete(buildLogPath);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
            startInfo.Arguments = cmdArgs;
            
            int processResult = -1;
            using (Process buildProcess = Process.Start(startInfo))
            {
                if (buildProcess != null)
                {
                    buildProcess.StandardOutput.ReadToEnd();
                    buildProcess.WaitForExit();
                    processResult = buildProcess.ExitCode;
                    buildProcess.Dispose();
                }
                else
                {
                    processResult = -1;
                }
            }

            if (processResult < 0)
            {
                logMessages.Add(ERROR("Could not start build process"));
                return processResult;
            }

            StreamReader reader = new StreamReader(buildLogPath);
            while(reader.EndOfStream == false)
            {
                string message = reader.ReadLine();
                if (message != string.Empty)
                {
                    logMessages.Add(message);
                }
            }

            reader.Dispose();
            
            return processResult;
        }

        private bool GenerateBuildBatch(string programPath)
        {
            string programName = Path.GetFileNameWithoutExtension(programPath);
            
            StringBuilder fileBuilder = new StringBuilder();

            fileBuilder.Append("\nSET macroPath=" + Path.GetDirectoryName(programPath));
            fileBuilder.Append("\nSET macroName=" + programName);
            fileBuilder.Append("\nSET appDataPath=" + appDataPath);
            fileBuilder.Append("\nSET currentDirectory=" + PIC32Directory);
            fileBuilder.Append("\nSET path=" + appDataPath);
            
            fileBuilder.Append("\nCD /d %appDataPath%");
            fileBuilder.Append("\nRD /S /Q \"%appDataPath%\\obj\"");
            fileBuilder.Append("\nmkdir \"%appDataPath%\\obj\"");

            fileBuilder.Append("\npic32-gcc.exe -mprocessor=32MX675F512L -I \"%currentDirectory%\" -x c -c \"%macroPath%\\%macroName%.c\" -o\"%appDataPath%\\obj\\%macroName%.o\" -MMD -MF\"%appDataPath%\\obj\\%macroName%.d\" -D__DEBUG -g -O1 -fno-forward-propagate");
            fileBuilder.Append("\nIF %ERRORLEVEL% NEQ 0 GOTO failed");
            fileBuilder.Append("\npic32-gcc.exe -mprocessor=32MX675F512L -I \"%currentDirectory%\" -c -MMD -MF\"%appDataPath%\\obj\\startup.d\" -D__DEBUG \"startup.S\" -o\"%appDataPath%\\obj\\startup.o\" -Wa,--defsym=__DEBUG=1");
            fileBuilder.Append("\nIF %ERRORLEVEL% NEQ 0 GOTO failed");
            fileBuilder.Append("\npic32-gcc.exe -mprocessor=32MX675F512L -I \"%currentDirectory%\" -x c -c \"%appDataPath%\\ObroVel.c\" -o\"%appDataPath%\\obj\\ObroVel.o\" -MMD -MF\"%appDataPath%\\obj\\ObroVel.d\" -D__DEBUG -g -O1 -fno-forward-propagate");
            fileBuilder.Append("\nIF %ERRORLEVEL% NEQ 0 GOTO failed");
            fileBuilder.Append("\npic32-gcc.exe -mprocessor=32MX675F512L -I \"%currentDirectory%\" \"%appDataPath%\\obj\\%macroName%.o\" \"%appDataPath%\\obj\\startup.o\" \"%appDataPath%\\obj\\ObroVel.o\" -o\"%appDataPath%\\obj\\%macroName%.elf\" -nostdlib \"libm.a\" -Wl,--script=\"%appDataPath%\\elf32pic32mx.x.ld\",--defsym=__MPLAB_BUILD=1,--defsym=__MPLAB_DEBUG=1,-Map=\"%appDataPath%\\CMacro.map\"");
            fileBuilder.Append("\nIF %ERRORLEVEL% NEQ 0 GOTO failed");
            fileBuilder.Append("\npic32-bin2hex.exe \"obj\\%macroName%.elf\"");
            fileBuilder.Append("\nIF %ERRORLEVEL% NEQ 0 GOTO failed");
            fileBuilder.Append("\nhex2bin -e hnc \"obj\\%macroName%.hex\"");
            fileBuilder.Append("\nIF %ERRORLEVEL% NEQ 0 GOTO failed");
            fileBuilder.Append("\nEXIT(0)");
            fileBuilder.Append("\n:failed");
            fileBuilder.Append("\nEXIT(%ERRORLEVEL%)");

            //write out and flush the contents of the file
            using (TextWriter writer = new StreamWriter(appDataPath + "\\build.bat"))
            {
                writer.Write(fileBuilder);
                writer.Dispose();
            }
            fileBuilder.Clear();

            CompilerParameters parameters = (Instance.Parameters as CompilerParameters);

            string kseg0_prog  = string.Format("{0:X}", parameters.HardwareParameters.FlashProgramAddress);
            string kseg1_ram   = string.Format("{0:X}", parameters.HardwareParameters.RamProgramAddress);
            string kseg0_size  = string.Format("{0:X}", parameters.HardwareParameters.FlashProgramSize);
            string kseg1_size  = string.Format("{0:X}", parameters.HardwareParameters.RamProgramSize);


            fileBuilder.Append("\nMEMORY");
            fileBuilder.Append("\n{");
            fileBuilder.Append("\n\tkseg0_program_mem    (rx)  : ORIGIN = 0x" + kseg0_prog + ", LENGTH = 0x" + kseg0_size);
            fileBuilder.Append("\n\tkseg1_data_mem       (w!x) : ORIGIN = 0x" + kseg1_ram  + ", LENGTH = 0x" + kseg1_size);
            fileBuilder.Append("\n}");

            using (TextWriter writer = new StreamWriter(appDataPath + "\\ladder.ld"))
            {
                writer.Write(fileBuilder);
                writer.Dispose();
            }

            return true;
        }
    #endregion
	}
}
