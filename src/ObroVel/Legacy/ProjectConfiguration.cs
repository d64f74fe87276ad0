/*
 * XML-serializer model of the legacy project file: a root element holding a LadderLibrary list of
 * Program elements and a DeviceList of XMLDevice elements. Child elements carry no namespace
 * prefix, and each device's configuration is read as a VallaRio.DeviceConfiguration.
 */
namespace ObroVel.Legacy
{
    using System.Xml.Serialization;

    /// <summary>
    /// The old project file (.d3g): ladder programs as legacy ladder text and devices with their
    /// configuration as text fields. Read only, to convert it into the current project model.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ProjectConfiguration
    {
        /// <summary>
        /// Each list starts empty, so a file without this element leaves a zero-length array
        /// instead of null.
        /// </summary>
        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Program", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public LadderProgram[] LadderLibrary { get; set; } = new LadderProgram[0];

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public XMLDevice[] DeviceList { get; set; } = new XMLDevice[0];
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LadderProgram
    {
        /// <summary>
        /// ProgramName comes from an attribute of the Program element, the ladder text from its
        /// Code child.
        /// </summary>
        [XmlAttribute]
        public string ProgramName { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Code { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class XMLDevice
    {
        /// <summary>
        /// The file name is read from an attribute on the device element, the configuration from a
        /// child element.
        /// </summary>
        [XmlAttribute]
        public string LadderProgramFileName { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VallaRio.DeviceConfiguration Configuration { get; set; }
    }
}
