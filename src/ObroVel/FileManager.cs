/*
 * Keeps one active project in static state and moves it between memory and disk as XML. New,
 * opened and imported projects pass through ValidateProject before becoming active. Replacing a
 * project first calls DisposeProject, whose start handler can veto the change. The static events
 * tell listeners when loading, saving, disposing or modification happens. Legacy files are
 * converted into the current structure by ImportLegacyProject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using ObroVel;
using VallaRio;

namespace TelvoTix
{
	internal abstract partial class FileManager
	{
		// =================================== EXTENSIONS

		public const string PROJECT_EXTENSION = "d3gx";
		public const string LEGACY_EXTENSION = "d3g";

		/// <summary>
		/// Open-dialog filter that accepts both current and legacy extensions.
		/// </summary>
		public static string ProjectFilter => "VallaRio Project (*.d3gx;*.d3g)|*.d3gx;*.d3g";

		// =================================== ACTIVE PROJECT STATE

		private static string activeProjectPath;
		public static ProjectConfiguration ActiveProject => activeProject;
		public static string ActiveProjectPath => activeProjectPath;

		/// <summary>
		/// Raises OnProjectModified only on a real change, and before the field is assigned, so
		/// handlers still read the old value. SaveProject and OpenProject write the field directly
		/// and raise no event.
		/// </summary>
		public static bool ProjectModified
		{
			set
			{
				if (projectModified != value)
				{
					OnProjectModified?.Invoke();

					projectModified = value;
				}
			}
			get => projectModified;
		}

		// ---- PRIVATE

		private static ProjectConfiguration activeProject;
		private static bool projectModified;

		// =================================== EVENTS

		public static Func<bool> OnProjectDisposeStart;
		public static Action OnProjectDisposeEnd;

		public static Action OnProjectLoadStart;
		public static Action<bool> OnProjectLoadEnd;

		public static Action OnProjectModified;
		public static Action OnProjectSaveEnd;

		// =================================== METHODS

		public static ProjectConfiguration CreateNewProject()
		{
			if(activeProject != null)
			{
				if(!DisposeProject())
				{
					return null;
				}
			}

			var newProject = new ProjectConfiguration();

			ValidateProject(newProject);

			activeProject = newProject;

			OnProjectLoadEnd?.Invoke(true);

			return newProject;
		}

		public static bool SaveProject()
		{
			return SaveProject(activeProjectPath);
		}

		public static bool SaveProject(string fullPath)
		{
			if(activeProject == null)
			{
				IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception("ERROR: There is no project to save"));
				return false;
			}

			// Forces the current extension whatever was passed, e.g. "C:\proj\plant.d3g" becomes
			// "C:\proj\plant.d3gx", so saving a legacy project writes a new file beside it.
			fullPath = Path.GetDirectoryName(fullPath) + "\\" + Path.GetFileNameWithoutExtension(fullPath) + "." + PROJECT_EXTENSION;

			try
			{
				using (TextWriter writer = new StreamWriter(fullPath))
				{
					var serializer = new XmlSerializer(typeof(ProjectConfiguration));
					serializer.Serialize(writer, activeProject);

					writer.Dispose();
				}

				// Reached only after serialization succeeds; on failure the modified flag and path
				// keep their old values.
				projectModified = false;
				activeProjectPath = fullPath;
			}
			catch(Exception e)
			{
				IDE.NotifyUser(NotifyType.ERROR_MISC, e);
				return false;
			}

			activeProjectPath = fullPath;

			OnProjectSaveEnd?.Invoke();

			return true;
		}

		/// <summary>
		/// The file is read and validated before the active project is disposed, so a bad file or a
		/// vetoed dispose leaves the current project in place.
		/// </summary>
		public static bool OpenProject(string fullPath)
		{
			if(!File.Exists(fullPath))
			{
				IDE.NotifyUser(NotifyType.ERROR_MISC, new Exception(fullPath + ", does not exist"));
				return false;
			}

			OnProjectLoadStart?.Invoke();

			// ---- GET FILE EXTENSION

			ProjectConfiguration loadedProject = null;

			// Normalizes ".D3GX" to "d3gx" for comparison. Any other extension leaves
			// loadedProject null and ends in the failure branch.
			string extension = Path.GetExtension(fullPath).ToLower();
			extension = extension.TrimStart('.');

			if(extension == PROJECT_EXTENSION)
			{
				// ---- LOAD THE PROJECT

				try
				{
					using (TextReader reader = new StreamReader(fullPath))
					{
						var deserializer = new XmlSerializer(typeof(ProjectConfiguration));
						loadedProject = (ProjectConfiguration)deserializer.Deserialize(reader);
						ValidateProject(loadedProject);

						reader.Dispose();
					}
				}
				catch(Exception e)
				{
					loadedProject = null;
					IDE.NotifyUser(NotifyType.ERROR_MISC, e);
					OnProjectLoadEnd?.Invoke(false);
					return false;
				}
			}
			else if(extension == LEGACY_EXTENSION)
			{
				loadedProject = ImportLegacyProject(fullPath);
			}

			// ---- FAILED TO LOAD PROJECT

			if(loadedProject == null || (activeProject != null && !DisposeProject()))
			{
				OnProjectLoadEnd?.Invoke(false);
				
				return false;
			}

			// ---- LOAD SUCCESS

			// A just-opened project starts unmodified.
			projectModified = false;
			activeProjectPath = fullPath;
			activeProject = loadedProject;

			OnProjectLoadEnd?.Invoke(true);

			return true;
		}

		/// <summary>
		/// Writes each program's Code to "&lt;directory&gt;\&lt;ProgramName&gt;.ldr". Returns false
		/// only when the directory is missing.
		/// </summary>
		public static bool ExportLadderProgram(LadderProgram[] ladderPrograms, string directory)
		{
			if(!Directory.Exists(directory))
			{
				return false;
			}

			foreach(var program in ladderPrograms)
			{
				using (TextWriter writer = new StreamWriter(directory + "\\" + program.ProgramName + ".ldr"))
				{
					writer.Write(program.Code);
					writer.Dispose();
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true when there is nothing to dispose. With no OnProjectDisposeStart handler the
		/// dispose always proceeds; a handler returning false cancels it and leaves all state
		/// untouched.
		/// </summary>
		public static bool DisposeProject()
		{
			if(activeProject == null)
			{
				return true;
			}

			var proceed = true;
			if(OnProjectDisposeStart != null)
			{
				proceed = OnProjectDisposeStart();
			}

			if(!proceed)
			{
				return false;
			}

			activeProject = null;
			activeProjectPath = null;
			projectModified = false;

			OnProjectDisposeEnd?.Invoke();

			return true;
		}

		// ---- PRIVATE

		private static void ValidateProject(ProjectConfiguration project)
		{
			if (project.ProjectNotes == null)
			{
				project.ProjectNotes = "";
			}

			if (project.DeviceList == null)
			{
				project.DeviceList = new XMLDevice[0];
			}

			if (project.LadderLibrary == null)
			{
				project.LadderLibrary = new LadderProgram[0];
			}

			foreach (var dev in project.DeviceList)
			{
				if (dev.LadderProgramFileName == null)
				{
					dev.LadderProgramFileName = "";
				}

				if (dev.LadderProgramFileName.ToUpper() == "NOT ASSIGNED")
				{
					dev.LadderProgramFileName = "";
				}
			}

			foreach (var prog in project.LadderLibrary)
			{
				if (string.IsNullOrEmpty(prog.Code))
				{
					prog.Code = "";
				}

				// Converts line endings to CRLF before the code is parsed.
				prog.Code = prog.Code.Replace("\n", "\r\n");

				Exception e = null;

				// LoadXMLText reports problems through e. Only an exception carrying a stack
				// trace, meaning one that was thrown, is shown to the user.
				var parsedProject = TelvoTix.FileManager.LoadXMLText(prog.Code, ref e);

				if(e != null && !string.IsNullOrEmpty(e.StackTrace))
				{
					IDE.NotifyUser(NotifyType.ERROR_MISC, e);
				}
				else if(parsedProject != null && parsedProject.LadderLibrary.Programs.Length == 1)
				{
					Compiler.Instance.Compile(parsedProject.LadderLibrary.Programs[0], parsedProject);

					prog.Project = parsedProject;
				}
			}
		}

		/// <summary>
		/// Returns null after notifying the user if the legacy XML cannot be read. Otherwise it
		/// builds a fresh project and fills it with converted programs and devices.
		/// </summary>
		private static ProjectConfiguration ImportLegacyProject(string fullPath)
		{
			// ---- GET ORIGINAL CONFIG

			ObroVel.Legacy.ProjectConfiguration original = null;

			try
			{
				using(TextReader reader = new StreamReader(fullPath))
				{
					var deserializer = new XmlSerializer(typeof(ObroVel.Legacy.ProjectConfiguration));
					original = (ObroVel.Legacy.ProjectConfiguration)deserializer.Deserialize(reader);

					reader.Dispose();
				}
			}
			catch(Exception e)
			{
				original = null;
				IDE.NotifyUser(NotifyType.ERROR_MISC, e);
				return null;
			}

			// ---- CREATE NEW CONFIG

			var loadedProject = new ProjectConfiguration();
			// Fills the empty defaults before the Add calls append to them.
			ValidateProject(loadedProject);

			// ---- LADDER PROGRAMS

			var ladderPrograms = new List<LadderProgram>();
			foreach(var prog in original.LadderLibrary)
			{
				// Program names lose their extension, matching the device file names stripped
				// below.
				var converted = TelvoTix.FileManager.ImportProject(Path.GetFileNameWithoutExtension(prog.ProgramName), prog.Code.Split('\n'));
				ladderPrograms.Add(converted);
			}
			loadedProject.AddLadderProgram(ladderPrograms.ToArray());

			// ---- DEVICES

			var devices = new List<XMLDevice>();
			foreach(var dev in original.DeviceList)
			{
				var deviceID = dev.Configuration.DeviceID;

				var config = new Device.Config();

				System.Net.IPAddress address;

				if(!System.Net.IPAddress.TryParse(dev.Configuration.NetworkIP + "." + deviceID, out address))
				{
					Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "Failed to obtain Device IP", null, null));
				}
				else
				{
					// Packs the four octets with the machine's byte order. A failed parse only
					// logs an error and leaves the field at its default.
					config.NetworkIP = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
				}

				if(!System.Net.IPAddress.TryParse(dev.Configuration.NetworkGateWay, out address))
				{
					Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "Failed to obtain Network Gateway", null, null));
				}
				else
				{
					config.NetworkGate = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
				}

				if(!System.Net.IPAddress.TryParse(dev.Configuration.NetworkMask, out address))
				{
					Debugger.WriteError(new DebugLocator(CompileMsg.ERROR, "Failed to obtain Network Mask", null, null));
				}
				else
				{
					config.NetworkMask = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
				}

				config.DivertLeftID = GetDeviceIDFromString(dev.Configuration.DivertLBranch);
				config.DivertRightID = GetDeviceIDFromString(dev.Configuration.DivertRBranch);
				config.DownstreamID = GetDeviceIDFromString(dev.Configuration.DownStream);
				config.UpstreamID = GetDeviceIDFromString(dev.Configuration.UpStream);
				config.HostID = GetDeviceIDFromString(dev.Configuration.HostID);
				config.MergeID = GetDeviceIDFromString(dev.Configuration.MergeBranch);

				// True only for "true" in any case after trimming; null, empty or any other text
				// gives false.
				config.RemoteIO = !string.IsNullOrEmpty(dev.Configuration.NetworkIO) && dev.Configuration.NetworkIO.Trim().ToUpper() == "TRUE";
				config.SingulationMode = !string.IsNullOrEmpty(dev.Configuration.CB14) && dev.Configuration.CB14.Trim().ToUpper() == "TRUE";

				byte result = 0;
				// Values outside 0–255 or non-numeric text leave ZoneCount at its default.
				if(byte.TryParse(dev.Configuration.CW15, out result))
				{
					config.ZoneCount = result;
				}

				devices.Add(new XMLDevice()
				{
					LadderProgramFileName = Path.GetFileNameWithoutExtension(dev.LadderProgramFileName),
					Config = config
				});
			}
			loadedProject.AddDevice(devices.ToArray());

			return loadedProject;
		}

		/// <summary>
		/// Maps "+ONE" to 254 and "-ONE" to 253, ignoring case and surrounding spaces. "NONE",
		/// null, empty, non-numeric and out-of-range text all give 0, e.g. " 17 " gives 17 and
		/// "300" gives 0.
		/// </summary>
		private static byte GetDeviceIDFromString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return 0;
			}

			value = value.Trim().ToUpper();

			switch(value)
			{
				case "+ONE":
				return 254;
				case "-ONE":
				return 253;
				case "NONE":
				return 0;
				default:
				byte id;
				if(byte.TryParse(value, out id))
				{
					return id;
				}
				return 0;
			}
		}
	}
}
