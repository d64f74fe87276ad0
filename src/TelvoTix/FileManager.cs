/*
 * Loads, converts and saves ladder projects. XML projects flow from ImportProject or
 * LoadXMLEncrypted through LoadXMLFile and LoadXMLText into ValidateProject, which replaces every
 * null collection with an empty one and drops malformed rungs. Legacy line-based ladder text goes
 * through LoadLegacyLadder, which walks the lines with SuperLogicRead using a shared cursor passed
 * by ref, so the order of reads fixes which field each line fills. Saving recomputes checksums in
 * GetXMLText before serializing, and SaveXMLFile writes that text out. Failures are reported to
 * the user through NotificationManager, and the methods return null, false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using VallaRio;

namespace TelvoTix
{
  internal abstract partial class FileManager
  {
    internal const bool ENCRYPT_FILES = false;
    public const string LdrE_FileSignature = "NetX Ladder File V2.0";
    public const string SUPER_LOGIC_EXT = ".prg";
    public const string LADDER_EXT = "ldr";

    public static string LadderFilter
    {
      get
      {
        return "Ladder Project(*.ldr)|*.ldr";
      }
    }

    public static LadderProgram ImportProject(string fullPath)
    {
      TelvoTix_Project loaded = null;
      Exception ex = null;
      if(!File.Exists(fullPath))
      {
        NotificationManager.NotifyUser(NotifyType.ERROR_FILE_OPEN, new Exception(fullPath));
        return null;
      }
      var extension = Path.GetExtension(fullPath);
      // The project is always read from the .ldr file beside the given one, so importing
      // "dir\a.prg" reads "dir\a.ldr".
      var path = Path.GetDirectoryName(fullPath) + "\\" + Path.GetFileNameWithoutExtension(fullPath) + ".ldr";
      loaded = FileManager.LoadXMLFile(path, ref ex);
      if(loaded == null)
      {
        // A missing .ldr sibling fails silently with no dialog, while any other load error is
        // shown.
        if(ex != null && ex.GetType() != typeof(FileNotFoundException))
          NotificationManager.NotifyUser(NotifyType.ERROR_FILE_OPEN, ex);
        return null;
      }
      // FilePath is set only when the chosen file is the .ldr itself, so a project reached through
      // another extension keeps the FilePath it was deserialized with.
      if(string.Compare(extension, ".ldr", true) == 0)
        loaded.FilePath = path;
      // Every contact in programs and subroutines is stamped with its rung's number.
      var list = new List<XMLLadderProgram>();
      list.AddRange(loaded.LadderLibrary.Programs);
      list.AddRange(loaded.LadderLibrary.Subroutines);
      foreach(var ladderProgram in list)
      {
        foreach(var rung in ladderProgram.Rungs)
        {
          foreach(var contact in rung.Contacts)
            contact.rungNumber = rung.RungNumber;
        }
      }
      // The count check runs after the stamping, so a project with zero or several programs is
      // rejected without being returned.
      if(loaded.LadderLibrary.Programs.Length != 1)
      {
        NotificationManager.NotifyUser(NotifyType.ERROR_FILE_OPEN, new Exception("The project must have one ladder program"));
        return null;
      }
      // The single program and the project both take the file name without extension, e.g. "Mixer"
      // for "dir\Mixer.ldr".
      loaded.LadderLibrary.Programs[0].ProgramName = loaded.Name = Path.GetFileNameWithoutExtension(fullPath);
      return new LadderProgram()
      {
        Project = loaded
      };
    }

    /// <summary>
    /// Wraps a legacy text ladder in a new project, using the given name for both the program and
    /// the project.
    /// </summary>
    public static LadderProgram ImportProject(string name, string[] ladderCode)
    {
      var xmlLadderProgram = FileManager.LoadLegacyLadder(ladderCode);
      if(xmlLadderProgram == null)
        return null;
      xmlLadderProgram.ProgramName = name;
      foreach(var rung in xmlLadderProgram.Rungs)
      {
        foreach(var contact in rung.Contacts)
          contact.rungNumber = rung.RungNumber;
      }
      TelvoTix_Project telvoTixProject = new TelvoTix_Project();
      // ValidateProject runs on the empty project before the legacy program is attached, so it
      // only fills defaults here and does not filter or renumber the legacy rungs.
      FileManager.ValidateProject(telvoTixProject);
      telvoTixProject.Name = name;
      telvoTixProject.LadderLibrary = new LadderLibrary();
      telvoTixProject.LadderLibrary.Programs = new XMLLadderProgram[1] { xmlLadderProgram };
      return new LadderProgram()
      {
        Project = telvoTixProject
      };
    }

    /// <summary>
    /// Any read or parse failure is stored in ex and the method returns null instead of throwing,
    /// so callers must test the return value.
    /// </summary>
    private static TelvoTix_Project LoadXMLFile(string projectPath, ref Exception ex)
    {
      try
      {
        string xmlString;
        using(TextReader textReader = new StreamReader(projectPath))
        {
          xmlString = textReader.ReadToEnd();
          textReader.Dispose();
        }
        return FileManager.LoadXMLText(xmlString, ref ex);
      }
      catch(Exception error)
      {
        ex = error;
        return null;
      }
    }

    public static TelvoTix_Project LoadXMLText(string xmlString, ref Exception ex)
    {
      TelvoTix_Project telvoTixProject = null;
      try
      {
        // Strips a minus sign directly after Checksum=", so an attribute written as Checksum="-42"
        // is read as 42.
        xmlString = System.Text.RegularExpressions.Regex.Replace(xmlString, "Checksum=\"-", "Checksum=\"");
        var xmlSerializer = new XmlSerializer(typeof(TelvoTix_Project));
        telvoTixProject = (TelvoTix_Project)xmlSerializer.Deserialize(new StringReader(xmlString));
      }
      catch(Exception error)
      {
        ex = error;
        telvoTixProject = null;
      }
      // A deserialization failure leaves ex set and returns null before validation, so only
      // successfully parsed projects are normalized.
      if(telvoTixProject == null)
        return null;
      FileManager.ValidateProject(telvoTixProject);
      return telvoTixProject;
    }

    /// <summary>
    /// Tries the file as encrypted XML first and falls back to reading it as plain XML when
    /// decryption yields null or empty text or throws.
    /// </summary>
    public static TelvoTix_Project LoadXMLEncrypted(string projectPath, ref Exception ex)
    {
      try
      {
        string xmlString = null;
        using(TextReader textReader = new StreamReader(projectPath))
        {
          xmlString = textReader.ReadToEnd();
          textReader.Dispose();
        }
        var decryptedXml = FileEncrypter.Decrypt(xmlString, "EncryptedData");
        if(string.IsNullOrEmpty(decryptedXml))
          return FileManager.LoadXMLFile(projectPath, ref ex);
        return FileManager.LoadXMLText(decryptedXml, ref ex);
      }
      catch(Exception error)
      {
        ex = error;
        // On this path ex keeps the decryption error even if the plain load then succeeds, so a
        // non-null result must be trusted over a non-null ex.
        return FileManager.LoadXMLFile(projectPath, ref ex);
      }
    }

    /// <summary>
    /// Recomputes the message-format, scanner and tag checksums before serializing, so the text
    /// always carries values that match the current content.
    /// </summary>
    public static string GetXMLText(TelvoTix_Project project)
    {
      try
      {
        project.CalculateMsgFormatCheckSum();
        project.ScannerCFG.CalculateChecksum();
        project.TagDB.CalculateChecksum();
        var namespaces = new XmlSerializerNamespaces();
        // An empty prefix and namespace keep the serializer from adding the default xsi and xsd
        // namespace declarations to the root element.
        namespaces.Add("", "");
        var xmlText = "";
        using(StringWriter stringWriter = new StringWriter())
        {
          var xmlSerializer = new XmlSerializer(typeof(TelvoTix_Project));
          xmlSerializer.Serialize(stringWriter, project, namespaces);
          xmlText = stringWriter.GetStringBuilder().ToString();
          stringWriter.Dispose();
        }
        return xmlText;
      }
      catch(Exception ex)
      {
        NotificationManager.NotifyUser(NotifyType.ERROR_PROJECT_SAVE, ex);
        // An empty string signals failure after the user has been notified, and SaveXMLFile relies
        // on that.
        return "";
      }
    }

    /// <summary>
    /// Serialization happens before the file is opened, so a failed serialization leaves any
    /// existing file untouched.
    /// </summary>
    public static bool SaveXMLFile(string fullPath, TelvoTix_Project project)
    {
      string xmlText = FileManager.GetXMLText(project);
      if(string.IsNullOrEmpty(xmlText))
        return false;
      try
      {
        using(TextWriter textWriter = new StreamWriter(fullPath))
        {
          textWriter.Write(xmlText);
          textWriter.Dispose();
        }
        return true;
      }
      catch(Exception ex)
      {
        NotificationManager.NotifyUser(NotifyType.ERROR_PROJECT_SAVE, ex);
        return false;
      }
    }

    /// <summary>
    /// Normalizes a deserialized project in place so that callers can enumerate every collection
    /// without null checks.
    /// </summary>
    private static void ValidateProject(TelvoTix_Project newProject)
    {
      if(newProject.LadderLibrary == null)
        newProject.LadderLibrary = new LadderLibrary();
      if(newProject.LadderLibrary.Programs == null)
        newProject.LadderLibrary.Programs = new XMLLadderProgram[0];
      if(newProject.LadderLibrary.Subroutines == null)
        newProject.LadderLibrary.Subroutines = new XMLLadderProgram[0];
      if(newProject.ScannerCFG == null)
        newProject.ScannerCFG = new ScannerCFG();
      if(newProject.ScannerCFG.ScanDeviceList == null)
        newProject.ScannerCFG.ScanDeviceList = new ScannerDeviceData[0];
      if(newProject.TagDB == null)
        newProject.TagDB = new TagDB();
      if(newProject.TagDB.TagList == null)
        newProject.TagDB.TagList = new TagData[0];
      if(newProject.RcvMsgFormats == null)
        newProject.RcvMsgFormats = new MsgFormat[0];
      if(newProject.TextDatabase == null)
        newProject.TextDatabase = new TextDataGroup[0];
      if(newProject.ObroVelSettings == null)
        newProject.ObroVelSettings = new ObroVel.ObroVelSettings();
      foreach(var textDataGroup in newProject.TextDatabase)
      {
        if(textDataGroup.Items == null)
          textDataGroup.Items = new string[0];
      }
      var list = new List<XMLLadderProgram>();
      list.AddRange(newProject.LadderLibrary.Programs);
      list.AddRange(newProject.LadderLibrary.Subroutines);
      foreach(var xmlLadderProgram in list)
      {
        if(xmlLadderProgram.Rungs == null)
          xmlLadderProgram.Rungs = new XMLRung[0];
        var rungs = xmlLadderProgram.Rungs.ToList();
        // Drops null rungs and rungs with fewer than 6 contacts, then renumbers the survivors from
        // 1: [A(6), null, B(3), C(8)] becomes A=1, C=2.
        for(var rungIndex = 0; rungIndex < rungs.Count; ++rungIndex)
        {
          // rungIndex-- after RemoveAt makes the loop re-examine the element that shifted into this
          // slot.
          if(rungs[rungIndex] == null)
            rungs.RemoveAt(rungIndex--);
          else if(rungs[rungIndex].Contacts == null || rungs[rungIndex].Contacts.Length < 6)
            rungs.RemoveAt(rungIndex--);
          else
          {
            // The rung number is rewritten into each contact as well, so contacts and rungs stay
            // consistent after removals.
            rungs[rungIndex].RungNumber = rungIndex + 1;
            foreach(var xmlContact in rungs[rungIndex].Contacts)
              xmlContact.rungNumber = rungs[rungIndex].RungNumber;
          }
        }
        xmlLadderProgram.Rungs = rungs.ToArray();
      }
    }

    /// <summary>
    /// Parses the legacy text format: a signature line, a description line, then rungs of header
    /// fields followed by contacts, each introduced by a marker line, until a "rungEnd" marker.
    /// </summary>
    public static XMLLadderProgram LoadLegacyLadder(string[] ladderCode)
    {
      XMLLadderProgram programData = null;
      var lineCount = 0;
      if(string.Compare(FileManager.SuperLogicRead(ladderCode, ref lineCount), FileManager.LdrE_FileSignature, true) != 0)
      {
        NotificationManager.NotifyUser(NotifyType.ERROR_FILE_OPEN, new Exception("The selected file is an invalid format"));
        return null;
      }
      programData = new XMLLadderProgram();
      programData.Description = FileManager.SuperLogicRead(ladderCode, ref lineCount);
      var xmlRungList = new List<XMLRung>();
      // SuperLogicRead sets lineCount to -1 at an empty line, ending the loop, as does the end
      // of the text.
      while(lineCount > 0 && lineCount < ladderCode.Length)
      {
        int contactCount;
        // A count that is not a number ends the rung loop. This includes the null returned at an
        // empty line, so trailing text or a blank line stops parsing and keeps the rungs already
        // read.
        if(!int.TryParse(FileManager.SuperLogicRead(ladderCode, ref lineCount), out contactCount))
          break;
        var xmlRung = new XMLRung();
        xmlRung.ContactCount = contactCount;
        xmlRung.LevelCount = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
        xmlRung.RungNumber = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
        xmlRung.Comment = FileManager.SuperLogicRead(ladderCode, ref lineCount);
        var xmlContactList = new List<XMLContact>();
        var marker = FileManager.SuperLogicRead(ladderCode, ref lineCount);
        // Any marker other than "rungEnd" (case-insensitive) starts another contact.
        while(string.Compare(marker, "rungEnd", true) != 0)
        {
          var xmlContact = new XMLContact();
          xmlContact.rungNumber = xmlRung.RungNumber;
          // The contact is added before its fields are parsed, so one that fails is still kept,
          // converted to a short contact by the catch block.
          xmlContactList.Add(xmlContact);
          try
          {
            var firstScan = false;
            // Each contact reads 21 consecutive fields in this fixed order. Level and Comment are
            // read more than once, and the last reads (fields 19 and 21) are the values kept.
            xmlContact.Level = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.Comment = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.ContactType = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.Level = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.Position = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.PointALevel = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.PointBLevel = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.BitAddress = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.TCType = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.TCIndex = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.TCPreset = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.Arg1 = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.Arg2 = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.Source = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.Destination = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.MoveMask = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            // The first-scan flag is set when this field contains "TRUE" anywhere, ignoring case.
            if(System.Text.RegularExpressions.Regex.IsMatch(FileManager.SuperLogicRead(ladderCode, ref lineCount), "TRUE", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
              firstScan = true;
            xmlContact.OpCode = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.Level = Convert.ToInt32(FileManager.SuperLogicRead(ladderCode, ref lineCount));
            xmlContact.Comment = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            xmlContact.Comment = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            // Adapts fields by contact type. Types not listed pass through unchanged apart from
            // the clearing that follows.
            switch((EnumContactType)xmlContact.ContactType)
            {
              case EnumContactType.Short_Contact:
                xmlContact.Comment = "";
                break;
              case EnumContactType.Short_Output_Contact:
                xmlContact.Comment = "";
                break;
              case EnumContactType.NO_Contact:
              case EnumContactType.NC_Contact:
                xmlContact.Source = xmlContact.BitAddress;
                // NO/NC contacts take their source from the bit address, or the literal "FIRST
                // SCAN" when the flag was set.
                xmlContact.Source = !firstScan ? xmlContact.BitAddress : "FIRST SCAN";
                break;
              case EnumContactType.Compare_Contact:
                string[] compareAddress;
                ObroVel.Compiler.Instance.ParsePrimitiveAddress(null, xmlContact.Arg1, out compareAddress);
                FileType compareFileType;
                // A compare argument that parses to at least three parts, with the second part
                // naming TMR or CNT, is rewritten to the accumulator attribute, e.g. "TMR:5.AC".
                if(compareAddress.Length >= 3 && Enum.TryParse<FileType>(compareAddress[1], true, out compareFileType) && (compareFileType == FileType.TMR || compareFileType == FileType.CNT))
                  xmlContact.Arg1 = compareAddress[1] + ":" + compareAddress[2] + "." + FileAttribute.AC;
                ObroVel.Compiler.Instance.ParsePrimitiveAddress(null, xmlContact.Arg2, out compareAddress);
                if(compareAddress.Length >= 3 && Enum.TryParse<FileType>(compareAddress[1], true, out compareFileType) && (compareFileType == FileType.TMR || compareFileType == FileType.CNT))
                  xmlContact.Arg2 = compareAddress[1] + ":" + compareAddress[2] + "." + FileAttribute.AC;
                break;
              case EnumContactType.Output_Contact:
                xmlContact.Destination = xmlContact.BitAddress;
                xmlContact.Destination = xmlContact.BitAddress;
                break;
              case EnumContactType.SendMessage_Contact:
                // Send-message contacts get the protocol name "ObroVel" in Arg1, and their
                // destination is cleared.
                xmlContact.Arg1 = LONProtocol.ObroVel.ToString();
                xmlContact.Destination = "";
                break;
              case EnumContactType.Move_Contact:
                string[] moveAddress;
                ObroVel.Compiler.Instance.ParsePrimitiveAddress(null, xmlContact.Source, out moveAddress);
                FileType moveFileType;
                if(moveAddress.Length >= 3 && Enum.TryParse<FileType>(moveAddress[1], true, out moveFileType) && (moveFileType == FileType.TMR || moveFileType == FileType.CNT))
                  xmlContact.Source = moveAddress[1] + ":" + moveAddress[2] + "." + FileAttribute.AC;
                ObroVel.Compiler.Instance.ParsePrimitiveAddress(null, xmlContact.Destination, out moveAddress);
                // Move destinations on timers or counters are pointed at the preset, while sources
                // point at the accumulator, e.g. "CNT:4.PR".
                if(moveAddress.Length >= 3 && Enum.TryParse<FileType>(moveAddress[1], true, out moveFileType) && (moveFileType == FileType.TMR || moveFileType == FileType.CNT))
                  xmlContact.Destination = moveAddress[1] + ":" + moveAddress[2] + "." + FileAttribute.PR;
                break;
              case EnumContactType.TC_Contact:
                // Timer presets are scaled by 10, e.g. 25 becomes 250. RTO is scaled before it is
                // converted to TON below.
                if(xmlContact.TCType == (int)EnumTCType.TON || xmlContact.TCType == (int)EnumTCType.TOFF || xmlContact.TCType == (int)EnumTCType.RTO)
                {
                  Debugger.WriteError(new DebugLocator(CompileMsg.INFO, "Timer Contact Preset multiplied by 10 to match real time in milliseconds", xmlContact, programData));
                  xmlContact.TCPreset *= 10;
                }
                // Unsupported retentive timers and down counters are logged as errors but kept,
                // converted to TON and UP_CNT respectively.
                if(xmlContact.TCType == (int)EnumTCType.RTO)
                {
                  Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "Contact could not be imported. Retentive Timer not supported in TelvoTix", xmlContact, programData));
                  xmlContact.TCType = (int)EnumTCType.TON;
                }
                else if(xmlContact.TCType == (int)EnumTCType.DN_CNT)
                {
                  Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "Contact could not be imported. Down Counter not supported in TelvoTix", xmlContact, programData));
                  xmlContact.TCType = (int)EnumTCType.UP_CNT;
                }
                break;
            }
            // The bit address and move mask are cleared for every contact type, so the address
            // survives only where the switch copied it into Source or Destination.
            xmlContact.BitAddress = "";
            xmlContact.MoveMask = 0;
            // The next marker is read only after a fully parsed contact. The catch block advances
            // the cursor itself.
            marker = FileManager.SuperLogicRead(ladderCode, ref lineCount);
          }
          catch(Exception ex)
          {
            // Position 6 turns a failed contact into a short output contact, and any other
            // position into a plain short contact. Fields parsed before the failure stay set.
            xmlContact.ContactType = xmlContact.Position == 6 ? (int)EnumContactType.Short_Output_Contact : (int)EnumContactType.Short_Contact;
            Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "An Exception occured while importing contact  -- " + ex.Message, xmlContact, programData));
            // Skips lines up to the next "RungEnd" or "NewContact" marker so that parsing resumes
            // in step with the contact or rung boundary.
            do
            {
              marker = FileManager.SuperLogicRead(ladderCode, ref lineCount);
            }
            while(string.Compare(marker, "RungEnd", true) != 0 && string.Compare(marker, "NewContact", true) != 0);
          }
        }
        xmlRung.Contacts = xmlContactList.ToArray();
        xmlRungList.Add(xmlRung);
      }
      programData.Rungs = xmlRungList.ToArray();
      return programData;
    }

    /// <summary>
    /// Returns the field at the cursor and advances past it. An empty or null line sets the cursor
    /// to -1 and returns null.
    /// </summary>
    private static string SuperLogicRead(string[] ladderCode, ref int lineCount)
    {
      var field = ladderCode[lineCount];
      ++lineCount;
      if(string.IsNullOrEmpty(field))
      {
        lineCount = -1;
        return null;
      }
      // A field starting with a quote continues over the following lines until one ends with a
      // quote. The lines are joined with no separator, so "Start and motor" on two lines becomes
      // "Startmotor".
      if(field[0] == '"')
      {
        field = field.Remove(0, 1);
        // A line holding only a quote leaves an empty field, and Last() throws on it. A quote that
        // is never closed runs the cursor past the array and throws.
        while(field.Last() != '"')
        {
          field += ladderCode[lineCount];
          ++lineCount;
        }
        if(field.Last() == '"')
          field = field.Remove(field.Length - 1);
      }
      return field;
    }
  }
}
