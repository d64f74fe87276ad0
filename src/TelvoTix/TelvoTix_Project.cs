/*
 * XML-serializer model of a ladder project: the root holds name and checksum attributes, the
 * ladder library, text groups, tags, scanner settings, received-message formats and ObroVel
 * settings, while FilePath stays out of the file. GetTextDatabase and the library indexer find
 * entries by case-insensitive name, and CalculateMsgFormatCheckSum recomputes and stores the
 * checksum over RcvMsgFormats.
 */
namespace TelvoTix
{
    using System.Xml.Serialization;
    using ObroVel;
    using VallaRio;

    /// <summary>
    /// A ladder project file (.ldr): its programs and subroutines with the data they use.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class TelvoTix_Project
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// DefaultValue 0 makes the serializer omit the attribute while the checksum is 0, and a
        /// file without it reads as 0.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValueAttribute((uint)0)]
        public uint MsgFormatCheckSum { get; set; }

        public LadderLibrary LadderLibrary { get; set; }

        /// <summary>
        /// Each text group is a Group element inside a TextDatabase element; RcvMsgFormats likewise
        /// uses Format items.
        /// </summary>
        [XmlArrayItem("Group", IsNullable = false)]
        public TextDataGroup[] TextDatabase { get; set; }

        public TagDB TagDB { get; set; }

        public ScannerCFG ScannerCFG { get; set; }

        [XmlArrayItem("Format", IsNullable = false)]
        public MsgFormat[] RcvMsgFormats { get; set; }

        public ObroVelSettings ObroVelSettings { get; set; }

        /// <summary>
        /// The text group with this name (any case), or null.
        /// </summary>
        public TextDataGroup GetTextDatabase(string name)
        {
            foreach (var group in TextDatabase)
            {
                if (string.Compare(group.Name, name, true) == 0)
                    return group;
            }
            return null;
        }

        /// <summary>
        /// Resets the stored sum, then adds for each format the upper-cased character-code sums of
        /// Name and the three NetParams, plus Protocol and CMFileID as numbers. Case is ignored, so
        /// "ab" and "AB" each add 65+66 = 131, and the order of formats does not change the sum.
        /// </summary>
        public uint CalculateMsgFormatCheckSum()
        {
            MsgFormatCheckSum = 0;
            foreach (var format in RcvMsgFormats)
            {
                MsgFormatCheckSum += Compiler.GetAsciiValue(format.Name, true);
                MsgFormatCheckSum += (uint)format.Protocol + (uint)format.CMFileID;
                MsgFormatCheckSum += Compiler.GetAsciiValue(format.NetParam1, true);
                MsgFormatCheckSum += Compiler.GetAsciiValue(format.NetParam2, true);
                MsgFormatCheckSum += Compiler.GetAsciiValue(format.NetParam3, true);
            }
            return MsgFormatCheckSum;
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LadderLibrary
    {
        [XmlElement("Program", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public XMLLadderProgram[] Programs { get; set; }

        [XmlElement("Subroutine", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public XMLLadderProgram[] Subroutines { get; set; }

        /// <summary>
        /// The program or subroutine with this name (any case), or null.
        /// </summary>
        public XMLLadderProgram this[string programName]
        {
            // Subroutines are searched before Programs, so a subroutine wins when both share a
            // name.
            get
            {
                foreach (var program in Subroutines)
                {
                    if (string.Compare(program.ProgramName, programName, true) == 0)
                        return program;
                }
                foreach (var program in Programs)
                {
                    if (string.Compare(program.ProgramName, programName, true) == 0)
                        return program;
                }
                return null;
            }
        }
    }
}
