using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using TelvoTix;
using VallaRio;

namespace ObroVel
{
	public static class Device
	{

		public const int S3G_ERROR_NONE            = 0x00000000;
		public const int S3G_ERROR_DEVICE_OFFLINE  = 0x00002710;
		public const int S3G_ERROR_FILE_READ       = 0x00004E20;
		public const int S3G_ERROR_CHECKSUM_MISMATCH = 0x00007530;
		public const int S3G_ERROR_PROGRAM_LOAD    = 0x00009C40;
		public const int S3G_ERROR_DOWNLOAD        = 0x0000C350;
		public const int S3G_ERROR_UNSUPPORTED_VERSION = 0x0000EA60;
		public const int S3G_ERROR_MISC_NULL       = 0x00011170;

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ExceptionData
		{
			public uint address;
			public uint type;
			public uint rungNumber;
		}
		public enum FirmwareException
		{
			EXCEP_IRQ =  0,
			EXCEP_AdEL =  4,
			EXCEP_AdES =  5,
			EXCEP_IBE =  6,
			EXCEP_DBE =  7,
			EXCEP_Sys =  8,
			EXCEP_Bp =  9,
			EXCEP_RI = 10,
			EXCEP_CpU = 11,
			EXCEP_Overflow = 12,
			EXCEP_Trap = 13,
			EXCEP_IS1 = 16,
			EXCEP_CEU = 17,
			EXCEP_C2E = 18,
			EXCEP_LADDER =       0x400
		}

		public enum FirmwareFile : byte
		{
			FLT = 0x01,
			BIN = 0x02,
			TMR = 0x03,
			CNT = 0x04,
			TMRpreset = 0x05,
			CNTpreset = 0x06,
			REG = 0x07,
			IN = 0x0A,
			OUT = 0x0B,
			CW = 0x0C,
			CB = 0x0D,
			EXCEPTION = 0xFF
		}

		public static  Dictionary<Device.FirmwareFile,FileType> applicationFileTypes = new Dictionary<Device.FirmwareFile,  FileType>
		{
			{ Device.FirmwareFile.FLT,FileType.FLT },
			{ Device.FirmwareFile.BIN,FileType.BIN },
			{ Device.FirmwareFile.TMR,FileType.TMR },
			{ Device.FirmwareFile.CNT,FileType.CNT },
			{ Device.FirmwareFile.TMRpreset,FileType.TMR },
			{ Device.FirmwareFile.CNTpreset,FileType.CNT },
			{ Device.FirmwareFile.REG,FileType.REG },
			{ Device.FirmwareFile.IN, FileType.IN },
			{ Device.FirmwareFile.OUT, FileType.OUT },
			{ Device.FirmwareFile.CW, FileType.CW },
			{ Device.FirmwareFile.CB, FileType.CB },
			{ Device.FirmwareFile.EXCEPTION, FileType.EXCEPTION }
		};
		
		public static  Dictionary<FileType, Device.FirmwareFile> firmwareFileTypes = new Dictionary<FileType, Device.FirmwareFile>
		{
			{ FileType.FLT, Device.FirmwareFile.FLT },
			{ FileType.BIN, Device.FirmwareFile.BIN },
			{ FileType.TMR, Device.FirmwareFile.TMR },
			{ FileType.CNT, Device.FirmwareFile.CNT },
			{ FileType.REG, Device.FirmwareFile.REG },
			{ FileType.IN, Device.FirmwareFile.IN },
			{ FileType.OUT, Device.FirmwareFile.OUT },
			{ FileType.CW, Device.FirmwareFile.CW },
			{ FileType.CB, Device.FirmwareFile.CB }
		};

		public const int CW_BARCODE_START = 60;
		public const int CW_BARCODE_END = 80;
		public const int CW_BARCODE_LENGTH = 56;
		public const int CB_NEW_BARCODE = 9;
		
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct TCPacket
		{
			int number;
			byte dataBits;
			public bool Done { get { return (dataBits & 0x01) != 0; } }
			public bool Enabled { get { return (dataBits & 0x02) != 0; } }
			public bool Timing { get { return (dataBits & 0x04) != 0; } }
		}

		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct FirmwareProgram
		{
			public uint size;
			public int checksum;
			public uint dateTime;
			public uint key;
			public uint xmlOffset;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Comms.PROG_BFR_SZ)]
			public byte[] buffer;
			public static FirmwareProgram Empty { get { return new FirmwareProgram { buffer = new byte[Comms.PROG_BFR_SZ] }; }}
		}
		
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct Status
		{
			public uint MsgSign;
			public uint MsgType;
			public int programChecksum;
			public uint programDate;
			public uint statusBits;
			public ushort	plcDataSize;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2000)]
			public byte[] updates;
			public static Status Empty { get { return new Status { updates = new byte[2000] }; }}
			public bool RunMode { get { return (statusBits & 0x01) == 0; } } // 0 = run mode, 1 = edit mode
			public bool ExtendedFeatureActivation { get { return (statusBits & 0x02) != 0; } }
			public bool MonitorMode { get { return (statusBits & 0x04) != 0; } }
			public bool RemoteIO { get { return (statusBits & 0x08) != 0; } }
			public bool IOPower { get { return (statusBits & 0x10) != 0; } }
		}

		#region CURRENT DEVICE
		static DeviceSession pCurrentSession = null;
		#endregion
		static FirmwareProgram firmwareDownload = FirmwareProgram.Empty;

		#region DEVICE INFO
		public const ushort LDRv01_MAX_INSTANCES 		= 1;
		public const ushort LDRv01_MAX_PROGRAMS 		= 1;
		public const ushort LDRv01_MAX_INPUTS 			= 72;
		public const ushort LDRv01_MAX_OUTPUTS 		= 72;
		public const ushort LDRv01_MAX_BITS 			= 64;
		public const ushort LDRv01_MAX_REGISTERS		= 50;
		public const ushort LDRv01_MAX_FLOATS			= 25;	// FLT
		public const ushort LDRv01_MAX_TIMERS			= 50;
		public const ushort LDRv01_MAX_COUNTERS		= 10;
		public const ushort LDRv01_MAX_CONTROL_BITS	= 25; 	// CB
		public const ushort LDRv01_MAX_CONTROL_REGS	= 85;	// CW
		public const ushort LDRv01_MAX_FILE_SIZE       = 85;
		public const uint LDRv01_MODEL 				= 0x20150521;
		
		public const ushort LDRv02_MAX_INSTANCES 		= 1;
		public const ushort LDRv02_MAX_PROGRAMS 		= 1;
		public const ushort LDRv02_MAX_INPUTS 			= 72;
		public const ushort LDRv02_MAX_OUTPUTS 		= 72;
		public const ushort LDRv02_MAX_BITS 			= 64;
		public const ushort LDRv02_MAX_REGISTERS		= 50;
		public const ushort LDRv02_MAX_FLOATS			= 25;
		public const ushort LDRv02_MAX_TIMERS			= 50;
		public const ushort LDRv02_MAX_COUNTERS		= 10;
		public const ushort LDRv02_MAX_CONTROL_BITS	= 25; 	// CB
		public const ushort LDRv02_MAX_CONTROL_REGS	= 90;	// CW
		public const ushort LDRv02_MAX_FILE_SIZE       = 90;
		public const uint LDRv02_MODEL 				= 0x20161201;

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class HWInfo
		{


			#region Properties
			public static HWInfo Default {
				get {
					HWInfo devInfo = new HWInfo();
					devInfo.hardwareRevision = 0x8732;
					s3gGetLadderSpecs(LDRv02_MODEL, ref devInfo);
					return devInfo;
				}
			}

			public static HWInfo Create(Comms.msgDeviceInfo devInfo, out int errorCode) {
				errorCode = S3G_ERROR_NONE;
				HWInfo info = new HWInfo();
				float s3gVersion = (devInfo.generic.dwArg3>>8 & 0xff)
				                        + (devInfo.generic.dwArg3 & 0xff) / (float)100;
				info.statusBits  = devInfo.generic.bArg[1];
				info.statusBits |= (devInfo.generic.bArg[0] == 0) ? (uint)0 : (uint)0x80000000; // run mode
				info.ladderProgramModel = devInfo.generic.dwArg4;
				info.hardwareRevision = (ushort)(devInfo.generic.dwArg2>>16 & 0xffff);
				info.bootloaderVersion  = (ushort)(devInfo.generic.dwArg2 & 0xffff);
				info.firmwareVersion = s3gVersion;
				info.bootloaderMode = (devInfo.generic.bArg[6] == 0xAA && devInfo.generic.bArg[7] == 0x55);
				info.bootloaderActivation = ((devInfo.status & 0x01) != 0);
				if (info.bootloaderMode) {  // boot loader mode
					Array.Copy(devInfo.serial, 0, info.macAddress, 0, 6);
				}
				else{
					Array.Copy(devInfo.generic.bArg, 2, info.macAddress, 0, 6);
					errorCode = Device.s3gGetLadderSpecs(info.ladderProgramModel, ref info);
					info.CPUType = (CPUType)devInfo.ladderSpec[0];
					if (info.hardwareRevision != 0x5732 &&
					    info.hardwareRevision != 0x5733 &&
					    info.hardwareRevision != 0x5734 &&
					    info.hardwareRevision != 0x8732) {
						info.flashProgBase = devInfo.ladderSpec[1];
						info.flashProgramSize =devInfo.ladderSpec[2];
						info.ramProgBase = devInfo.ladderSpec[3];
						info.ramProgramSize = devInfo.ladderSpec[4];
					}
				}
				return info;
			}
			public static HWInfo Create(uint hardwareRevision, float firmwareVersion) {
				HWInfo info = new HWInfo();
				info.hardwareRevision = (ushort)hardwareRevision;
				info.firmwareVersion = firmwareVersion;
				s3gGetLadderSpecs(LDRv02_MODEL, ref info);
				return info;
			}
			public bool RunMode {
				get { return (statusBits & 0x80000000) != 0; }
			}
			public bool ActivationExtendedLookup {
				get { return (statusBits & 0x01) != 0; }
			}
			public bool RemoteIO {
				get { return (statusBits & 0x02) != 0; }
			}
			public bool IOPowered {
				get { return (statusBits & 0x04) != 0; }
			}
			public bool Exception {
				get { return (statusBits & 0x08) != 0; }
			}
			public bool HexSwitch{
				get { return (statusBits & 0x10) != 0; }
			}
			public bool ArmEnable {
				get { return (statusBits & 0x20) != 0; }
			}
			public bool ModbusClient {
				get { return (statusBits & 0x40) != 0; }
			}
			public uint LadderProgramModel {
				get { return ladderProgramModel; }
			}
			public uint FlashProgramAddress {
				get { return flashProgBase; }
			}
			public uint RamProgramAddress {
				get { return ramProgBase; }
			}
			public uint FlashProgramSize {
				get { return flashProgramSize; }
			}
			public uint RamProgramSize {
				get { return ramProgramSize; }
			}
			public ushort HardwareRevision { get { return hardwareRevision; } set { hardwareRevision = value; } }
			public float BootloaderVersion { get { return (bootloaderVersion>>8) + (bootloaderVersion&0xff) / (float)100; } }
			public float FirmwareVersion { get { return firmwareVersion; } set { firmwareVersion = value; } }
			public int REGCount {
				get { return registerCount; }
			}
			public int FLTCount {
				get { return floatCount; }
			}
			public int BINCount {
				get { return binaryCount; }
			}
			public int TMRCount {
				get { return timerCount; }
			}
			public int CTRCount {
				get { return counterCount; }
			}
			public int CMFCount {
				get { return commsFileCount; }
			}
			public int CWCount {
				get { return controlWordCount; }
			}
			public int CBCount {
				get { return controlBitCount; }
			}
			public int OutputCount {
				get { return outputCount; }
			}
			public int InputCount {
				get { return inputCount; }
			}
			#endregion
			public ushort inputCount;
			public ushort outputCount;
			public ushort binaryCount;
			public ushort registerCount;
			public ushort floatCount;
			public ushort timerCount;
			public ushort counterCount;
			public ushort controlBitCount;
			public ushort controlWordCount;
			public ushort commsFileCount;
			
			public uint ladderProgramModel;
			public uint flashProgBase;
			public uint ramProgBase;
			public uint flashProgramSize;
			public uint ramProgramSize;
			
			public ushort hardwareRevision;
			public ushort bootloaderVersion;
			public float firmwareVersion;
			public uint statusBits;
			
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public byte[] macAddress = new byte[6];
			
			public bool bootloaderMode;
			public bool bootloaderActivation;
			public CPUType CPUType;
		}
		public enum CPUType
		{
			PIC32 = 0,
			ARM = 1
		}
		#endregion
		
		#region DEVICE CONFIGURATION
		[Serializable]
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
		public struct Config
		{

			private uint networkIP;
			private uint networkMask;
			private uint networkGate;
			private uint modeParameters;
			private byte upstreamID;
			
			private byte downstreamID;
			private byte zoneCount;
			
			private byte hostID;
			private byte mergeID;
			private byte divertLeftID;
			private byte divertRightID;
			
			[System.Xml.Serialization.XmlAttribute()]
			public uint NetworkIP{ get { return networkIP; } set { networkIP = value; } }
			[System.Xml.Serialization.XmlAttribute()]
			public uint NetworkMask { get { return networkMask; } set { networkMask = value; } }
			[System.Xml.Serialization.XmlAttribute()]
			public uint NetworkGate { get { return networkGate; } set { networkGate = value; } }
			[System.Xml.Serialization.XmlAttribute()]
			public uint ModeParameters { get { return modeParameters; } set { modeParameters = value; } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte UpstreamID { get { return upstreamID; } set { upstreamID = value; } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte DownstreamID { get { return downstreamID; } set { downstreamID = value; } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte ZoneCount { get { return zoneCount; } set { zoneCount = value; } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte HostID { get { return hostID; } set { hostID = value; } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte MergeID { get { return mergeID; } set { mergeID = value; }}
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte DivertLeftID{ get { return divertLeftID; } set { divertLeftID = value; } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte DivertRightID { get { return divertRightID; } set { divertRightID = value; }}

			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue((byte)0)]
			public byte DeviceID{ get { return (byte)((networkIP >> 24) & 0xFF); } }
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue(false)]
			public bool SingulationMode{
				get { return (modeParameters & 0x00000001) != 0; }
				set { modeParameters = value ? modeParameters | 0x00000001 : (modeParameters & 0xFFFFFFFE);}
			}
			[System.Xml.Serialization.XmlAttribute()][System.ComponentModel.DefaultValue(false)]
			public bool RemoteIO {
				get { return (modeParameters & 0x00000002) != 0; }
				set { modeParameters = value ? modeParameters | 0x00000002 : (modeParameters & 0xFFFFFFFD); }
			}
		}
		#endregion
		public static int GetConfiguration (IPAddress adapterIP, uint deviceID, out Config config, bool displayErrors = true) {
			config = new Config();
			uint adapterNetworkIP = BitConverter.ToUInt32(IPAddress.Parse(adapterIP.ToString()).GetAddressBytes(), 0);
			NetworkDevice device;
			if (!_3GComms.networkDevices.TryGetValue((byte)deviceID, out device))
				return S3G_ERROR_DOWNLOAD;
			int errorCode = s3gGetDeviceConfig(adapterIP, device.DeviceIP, ref config);
			if (displayErrors && errorCode != 0)
				IDE.NotifyUser(NotifyType.ERROR_MISC, string.Format("Failed to retrieve device configuration.\n\nDeviceIP: " + device.DeviceIP + "\nNetwork Adapter: " + adapterIP + "\nError Code: {0:x}", errorCode));
			return errorCode;
		}
		public static bool SetConfiguration (IPAddress adapterIP, uint deviceID, Config config) {
			NetworkDevice device;
			if (!_3GComms.networkDevices.TryGetValue((byte)deviceID, out device))
			{
				string msg = string.Format("Could not configure ObroVel Device.\n\nError:{0:x}", 43770);
				IDE.NotifyUser(NotifyType.ERROR_MISC, msg);
				return false;
			}
			int errorCode = s3gSetDeviceConfig(adapterIP, device.DeviceIP, config);
			if (errorCode != S3G_ERROR_NONE)
			{
				string msg = string.Format("Could not configure ObroVel Device.\n\nError:{0:x}", errorCode);
				IDE.NotifyUser(NotifyType.ERROR_MISC, msg);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Sends an S3G token to activate an S3G feature
		/// </summary>
		/// <returns><c>true</c>, if feature was activated, <c>false</c> otherwise.</returns>
		/// <param name="adapterIP">network adapter IP.</param>
		/// <param name="deviceIP">device IP.</param>
		/// <param name="feature">(int)feature.</param>
		/// <param name="activationKey">S3G token.</param>
		public static bool ActivateFeature (IPAddress adapterIP, uint deviceIP, int feature, string activationKey) {
			NetworkDevice device;
			_3GComms.networkDevices.TryGetValue((byte)deviceIP, out device);
			if (device == null) {
				IDE.NotifyUser(NotifyType.ERROR_CONNECTION_FAILED, default(Exception));
				return false;
			}
			int errorCode = s3gActivateFeature(adapterIP, device.DeviceIP, feature, activationKey);
			if (errorCode != 0)
				return false;
			return true;
		}
		
		/// <summary>
		/// Download project to an online S3G device.
		/// </summary>
		/// <returns><c>true</c>, if project was downloaded, <c>false</c> otherwise.</returns>
		/// <param name="project">(Object) active project.</param>
		/// <param name="recompile">(Optional) remake Superlogic rungs and recompile (default = <c>false</c>).</param>
		public static bool DownloadProject (TelvoTix_Project project, bool recompile = false) {
			// Get the ladder
			if (project == null)
			{
				IDE.NotifyUser(NotifyType.ERROR_MISC, "This action requires an active Superlogic project");
				return false;
			}
			if (project.LadderLibrary.Programs.Length != 1)
			{
				IDE.NotifyUser(NotifyType.ERROR_MISC, "This action requires an active Superlogic project with only one ladder program");
				return false;
			}
			XMLLadderProgram ladderProgram = project.LadderLibrary.Programs[0];
			int errorCode = S3G_ERROR_DEVICE_OFFLINE;
			bool fileTransferring = true; // variable set false indicates progress should be complete, otherwise progress should be watched
			float fileTransferProgress = 0;
			Action transferFileLadder = delegate {
				if (recompile || !ladderProgram.compiled) {

					if (TelvoTix.Compiler.Instance.Compile (ladderProgram, project) == null) {
						fileTransferring = false;
						errorCode = S3G_ERROR_PROGRAM_LOAD;
						return;
					}
				}

				bool compiled = ladderProgram.compiled;

				errorCode = s3gProgramFlash();
				fileTransferring = false;
				Thread.Sleep(100); // give ProgressBar a chance to close
				if (!compiled)
					IDE.NotifyUser(NotifyType.ERROR_LADDER_LOAD, "Ladder program compile error.");
				else if (errorCode == S3G_ERROR_PROGRAM_LOAD)
					IDE.NotifyUser(NotifyType.ERROR_MISC, "Ladder Download Error.\n\nThere is no program to download.");
				else if (errorCode == S3G_ERROR_DEVICE_OFFLINE)
					IDE.NotifyUser(NotifyType.ERROR_MISC, "Ladder Download Error.\n\nNo response from ObroVel Device");
				else if (errorCode == S3G_ERROR_CHECKSUM_MISMATCH)
					IDE.NotifyUser(NotifyType.ERROR_MISC, "Ladder Download Error.\n\nLadder Checksum Mismatch");
				else if (errorCode == S3G_ERROR_NONE)
					IDE.NotifyUser(NotifyType.INFO_MISC, new Exception("Ladder Download Success.\nFilename: " + Path.GetFileName(project.FilePath) + "\nChecksum: " + string.Format("{0:x}", ladderProgram.Checksum).ToUpper()));
				else if (errorCode == Comms.ERROR_NO_ARM_ENABLE)
					IDE.NotifyUser(NotifyType.ERROR_MISC, "Ladder Download Error.\n\nDevice missing activation: Arm Enable");
				else
					IDE.NotifyUser(NotifyType.ERROR_MISC, "Ladder Download Error.\n\nError Code: " + errorCode);
			};
			Func<float> fileProgressEval = delegate {
			    fileTransferProgress = s3gGetFileTransmitProgress() / 100f;
				if (fileTransferring && fileTransferProgress < 0)
					return 0;
				if (!fileTransferring)
					return -1;
				return fileTransferProgress;
			};
			string description = "Downloading " + project.Name + "...";
			ProgressDialog.MonitorActionProgress (transferFileLadder, fileProgressEval, description);
			return errorCode == S3G_ERROR_NONE;
		}
		#region Firmware COMMS
		public static int s3gInitialize() {
			return S3G_ERROR_NONE;
		}
		public static int s3gConnect (IPAddress networkAdapter, IPAddress deviceIP, UInt32 devicePollRate, ref HWInfo deviceSpecs) {
			s3gDisconnect();
			int errorCode = S3G_ERROR_NONE;
			pCurrentSession = new DeviceSession(networkAdapter, deviceIP, devicePollRate, out errorCode);
			if (errorCode == S3G_ERROR_NONE)
				deviceSpecs = pCurrentSession.DeviceInfo;
			else{
				s3gDisconnect();
			}
			return errorCode;
		}
		public static int s3gConnect (uint networkAdapter, uint deviceIP, UInt32 devicePollRate, ref HWInfo deviceSpecs) {
			return s3gConnect(new IPAddress(networkAdapter), new IPAddress(deviceIP), devicePollRate, ref deviceSpecs);
		}
		public static int s3gDisconnect()
		{
			pCurrentSession = null;
			return S3G_ERROR_NONE;
		}
		public static int s3gUploadFile(byte[] buffer) {
			if (pCurrentSession == null)
				return S3G_ERROR_DEVICE_OFFLINE;
			return pCurrentSession.UploadFile(buffer);
		}
		public static int s3gProgramFlash()
		{
			if (pCurrentSession == null)
				return S3G_ERROR_DEVICE_OFFLINE;
			return pCurrentSession.ProgramFlash(firmwareDownload);
		}
		public static int s3gGetFileTransmitProgress()
		{
			if (pCurrentSession == null)
				return -1;
			return (int)pCurrentSession.FileTransferProgress;
		}

		public static int s3gMonitorStatus(ref Status deviceStatus, bool monitorRuntime)
		{
			if (pCurrentSession == null)
				return S3G_ERROR_DEVICE_OFFLINE;
			return pCurrentSession.MonitorStatus(ref deviceStatus, monitorRuntime);
		}

		public static int s3gGetDeviceChecksum() {
			return S3G_ERROR_NONE;
		}
		
		private static int FormatDownloadBuffer (ref FirmwareProgram program, string sourceCode) {
			
			if (program.size == 0 || program.size >= Comms.PROG_BFR_SZ)
				return S3G_ERROR_PROGRAM_LOAD;

			// Padding - alignment
			for (uint i = program.size; i < Comms.PROG_BFR_SZ; ++i)
				program.buffer[i] = (byte)0;
			program.buffer[program.size++] = 0xFF;
			if ((program.size&1) != 0)
				++program.size;


			byte[] compressedSrc = Comms.Compress(Encoding.ASCII.GetBytes(sourceCode));
			byte[] ladderSrcCompressed;
			
			int compressedSrcLength = compressedSrc.Length;

			byte[] CCompressedBuf = new byte[compressedSrcLength+6];
			CCompressedBuf[0] =  0x78;
			CCompressedBuf[1] =  0x9C;
			compressedSrc.CopyTo(CCompressedBuf, 2);

			uint s1 = 1;
			uint s2 = 0;
			foreach(char sourceChar in sourceCode)
			{
				s1 = (s1 + sourceChar) % 65521;
				s2 = (s2 + s1) % 65521;
			}
			
			BitConverter.GetBytes(s2<<16 | s1)
					.Reverse()
					.ToArray()
					.CopyTo(CCompressedBuf,compressedSrcLength+2);
			
			ladderSrcCompressed = CCompressedBuf;
			compressedSrcLength+=6;

			Array.Copy(Encoding.ASCII.GetBytes("Z1pSt@Rt"), 0, program.buffer, program.size, 8);
			program.size += 8;
			program.xmlOffset = program.size;

			Array.Copy(BitConverter.GetBytes(compressedSrcLength), 0, program.buffer, program.size, 4);
			program.size += 4;
			Array.Copy(ladderSrcCompressed, 0, program.buffer, program.size, compressedSrcLength);
			program.size += (uint)compressedSrcLength;
			Array.Copy(Encoding.ASCII.GetBytes("\x00@Cr0EnD"), 0, program.buffer, program.size, 8);
			program.size += 8;

			if ((program.size&1) != 0)
				++program.size;

			program.key = 0x0424200A;
			uint xmlSize = program.size - program.xmlOffset;
			var buffer = new byte[xmlSize];

			Array.Copy(program.buffer, program.xmlOffset, buffer, 0, xmlSize);
			program.checksum = Comms.CalcFlashCSum(buffer);
			
			return S3G_ERROR_NONE;
		}
		
		public static int s3gSetDownloadBuffer (ref FirmwareProgram program, string sourceCode) {
			int errorCode = FormatDownloadBuffer (ref program, sourceCode);
			if (errorCode == S3G_ERROR_NONE)
				firmwareDownload = Comms.ByteArrayToStruct<FirmwareProgram> (Comms.StructureToByteArray (program));
			return errorCode;
		}

		public static int s3gSetLadderRun (IPAddress adapterIP, IPAddress deviceIP, bool run) {
			using (Socket socket = Comms.CreateObroVelSocket (adapterIP, 0)) {
				if (socket == null)
					return S3G_ERROR_DEVICE_OFFLINE;
				Comms.msgCmd request = new Comms.msgCmd();
				request.MsgSign = Comms.OBROVEL_MSG_SIGN;
				request.MsgType = (uint)(run ? Comms.MSGTYPE.FWUPG_LADDER_RUN : Comms.MSGTYPE.FWUPG_LADDER_STOP);
				Comms.SendMessage(socket, request, new IPEndPoint(deviceIP, Comms.OBROVEL_LISTENING_PORT));
			}
			return S3G_ERROR_NONE;
		}

		public static int s3gSetLadderRun (uint adapterIP, uint deviceIP, bool run) {
			return s3gSetLadderRun(new IPAddress(adapterIP), new IPAddress(deviceIP), run);
		}

		public static int s3gSetMonitorLadder(bool monitor) {
			return S3G_ERROR_NONE;
		}
		
		public static int s3gSetRegister(byte fileType, Byte index, double value) {
			if (pCurrentSession == null)
				return S3G_ERROR_DEVICE_OFFLINE;
			return pCurrentSession.SetRegister(fileType, index, value);
		}
		
		public static int s3gGetLadderSpecs(uint ladderModel, ref HWInfo deviceSpecs) {
			switch (deviceSpecs.hardwareRevision) {
				case 0x5732:
				case 0x5733:
				case 0x5734:
					if (deviceSpecs.FirmwareVersion >= 8.06)
						ladderModel = LDRv02_MODEL;
					else
						ladderModel = LDRv01_MODEL;
					deviceSpecs.flashProgBase = 0x9D033000;
					deviceSpecs.flashProgramSize = 0x40000;
					deviceSpecs.ramProgBase = 0xA0007800;
					deviceSpecs.ramProgramSize = 0x800;
					break;
				case 0x8732:
					ladderModel = LDRv02_MODEL;
					deviceSpecs.flashProgBase = 0x9D078000;
					deviceSpecs.flashProgramSize = 0x8000;
					deviceSpecs.ramProgBase = 0x8001FC00;
					deviceSpecs.ramProgramSize = 0x400;
					break;
				default:
					break;
			}
			
			switch (ladderModel) {
				case LDRv01_MODEL:
					deviceSpecs.inputCount 			= LDRv01_MAX_INPUTS;
					deviceSpecs.outputCount 		= LDRv01_MAX_OUTPUTS;
					deviceSpecs.binaryCount 		= LDRv01_MAX_BITS;
					deviceSpecs.registerCount 		= LDRv01_MAX_REGISTERS;
					deviceSpecs.floatCount 			= LDRv01_MAX_FLOATS;
					deviceSpecs.timerCount 			= LDRv01_MAX_TIMERS;
					deviceSpecs.counterCount 		= LDRv01_MAX_COUNTERS;
					deviceSpecs.controlBitCount 	= LDRv01_MAX_CONTROL_BITS;
					deviceSpecs.controlWordCount    = LDRv01_MAX_CONTROL_REGS;
					deviceSpecs.ladderProgramModel  = LDRv01_MODEL;
					break;
				case LDRv02_MODEL:
					deviceSpecs.inputCount 			= LDRv02_MAX_INPUTS; 			  // MAX_INPUTS
					deviceSpecs.outputCount 		= LDRv02_MAX_OUTPUTS;			  // MAX_OUTPUTS	
					deviceSpecs.binaryCount 		= LDRv02_MAX_BITS;				  // MAX_BINARY_BITS
					deviceSpecs.registerCount 		= LDRv02_MAX_REGISTERS;			  // MAX_REGS	
					deviceSpecs.floatCount 			= LDRv02_MAX_FLOATS;			  // MAX_FLOATS
					deviceSpecs.timerCount 			= LDRv02_MAX_TIMERS;			  // MAX_TIMERS	
					deviceSpecs.counterCount 		= LDRv02_MAX_COUNTERS;			  // MAX_COUNTERS	
					deviceSpecs.controlBitCount 	= LDRv02_MAX_CONTROL_BITS; 		  // MAX_CONTROL_BITS
					deviceSpecs.controlWordCount    = LDRv02_MAX_CONTROL_REGS;		  // MAX_CONTROL_REGS
					deviceSpecs.ladderProgramModel  = LDRv02_MODEL;
					break;
				default:
					return S3G_ERROR_UNSUPPORTED_VERSION;
			}

			return S3G_ERROR_NONE;
		}
		#endregion

		public static int s3gGetDeviceSpecs(IPAddress adapterIP, IPAddress deviceIP, out HWInfo deviceSpecs) {
			using (Socket socket = Comms.CreateObroVelSocket (adapterIP, 0)) {
				int packetCount = 0;
				int errorCode = 0;
				Comms.msgCmd request = new Comms.msgCmd();
				Comms.msgDeviceInfo response = new Comms.msgDeviceInfo();
				deviceSpecs = HWInfo.Default;
				request.MsgSign = Comms.OBROVEL_MSG_SIGN;
				request.MsgType = (uint)Comms.MSGTYPE.GET_HARDWARE_INFO;
				request.ErrorCode = 0;

				Comms.SendMessage (socket, request, new IPEndPoint (deviceIP, Comms.OBROVEL_LISTENING_PORT));
				packetCount = Comms.GetResponse(socket, ref response, (uint)Comms.MSGTYPE.GET_HARDWARE_INFO, 1000, out errorCode);
				if (packetCount < 0)
				{
					if (packetCount == -2)
						return S3G_ERROR_DEVICE_OFFLINE;
					else
						return errorCode;
				}
				deviceSpecs=HWInfo.Create (response, out errorCode);
				return errorCode;
			}
		}
		
		public static int s3gClearRuntimeError()
		{
			if (pCurrentSession != null)
			{
				using (Socket socket = Comms.CreateObroVelSocket(pCurrentSession.AdapterIP, 0)){
					Comms.msgCmd request = new Comms.msgCmd();
					request.MsgSign = Comms.OBROVEL_MSG_SIGN;
					request.MsgType = (uint)Comms.MSGTYPE.FWUPG_RUNTIME_CLEAR;
					request.ErrorCode = 0x57399375;
					
					Comms.SendMessage (socket, request, pCurrentSession.DeviceEndPoint);
				}
			}
			return S3G_ERROR_NONE;
		}
		
		public static int s3gGetDeviceConfig(IPAddress adapterIP, IPAddress deviceIP, ref Config deviceConfig)
		{
			using (Socket socket = Comms.CreateObroVelSocket (adapterIP, 0))
			{
				Comms.msgGenericEx response = new Comms.msgGenericEx();
				
				response.MsgSign = Comms.OBROVEL_MSG_SIGN;
				response.MsgType = (uint)Comms.MSGTYPE.FWUPG_DEVICE_CONFIG;
				int packetCount = 0;
				int errorCode = 0;
				Comms.SendMessage (socket, response, new IPEndPoint(deviceIP, Comms.OBROVEL_LISTENING_PORT));
				packetCount = Comms.GetResponse (socket, ref response, (uint)Comms.MSGTYPE.FWUPG_DEVICE_CONFIG, 1000, out errorCode);
				if (packetCount == -2)
					return S3G_ERROR_DEVICE_OFFLINE;
				if (packetCount < 0)
					return errorCode;
				deviceConfig.UpstreamID = (byte)(response.iArg[0] & 0xff);
				deviceConfig.DownstreamID = (byte)((response.iArg[0] >> 8) & 0xff);
				deviceConfig.ZoneCount = (byte)((response.iArg[0] >> 16) & 0xff);
				deviceConfig.HostID = (byte)((response.iArg[0] >> 24) & 0xff);
				
				deviceConfig.MergeID = (byte)(response.iArg[1] & 0xff);
				deviceConfig.DivertLeftID = (byte)((response.iArg[1] >> 8) & 0xff);
				
				deviceConfig.DivertRightID = (byte)((response.iArg[1] >> 16) & 0xff);
				deviceConfig.NetworkIP = response.iArg[2];
				deviceConfig.NetworkMask = response.iArg[3];
				deviceConfig.NetworkGate = response.iArg[4];
				deviceConfig.ModeParameters = response.iArg[5];
							
			}
			return S3G_ERROR_NONE;
		}
		
		public static int s3gGetDeviceConfig(uint adapterIP, uint deviceIP, ref Config deviceConfig)
		{
			return s3gGetDeviceConfig(new IPAddress(adapterIP), new IPAddress(deviceIP), ref deviceConfig);
		}

		public static int s3gSetDeviceConfig (uint networkAdapter, uint deviceIP, Config deviceConfig) {
			return s3gSetDeviceConfig(new IPAddress(networkAdapter), new IPAddress(deviceIP), deviceConfig);
		}

		public static int s3gSetDeviceConfig (IPAddress networkAdapter, IPAddress deviceIP, Config deviceConfig) {
			using (Socket socket = Comms.CreateObroVelSocket (networkAdapter, Comms.OBROVEL_LISTENING_PORT)) {
				byte deviceIpAddr = (byte)((deviceConfig.NetworkIP >> 24) & 0xFF);
				deviceConfig.NetworkIP = (uint)(((deviceConfig.NetworkIP & 0xffffff) | (deviceIpAddr << 24)) & 0xFFFFFFFF);
				Comms.msgGenericEx response = new Comms.msgGenericEx();
				response.MsgSign = Comms.OBROVEL_MSG_SIGN;
				response.MsgType = (uint)Comms.MSGTYPE.FWUPG_SET_DEVICE_CONFIG;
				response.iArg[0] |= deviceConfig.UpstreamID;
				response.iArg[0] |= (uint)deviceConfig.DownstreamID << 8;
				response.iArg[0] |= (uint)deviceConfig.ZoneCount << 16;
				response.iArg[0] |= (uint)deviceConfig.HostID << 24;
				response.iArg[1] |= deviceConfig.MergeID;
				response.iArg[1] |=  (uint)deviceConfig.DivertLeftID << 8;
				response.iArg[1] |=  (uint)deviceConfig.DivertRightID << 16;
				response.iArg[2] = deviceConfig.NetworkIP;
				response.iArg[3] = deviceConfig.NetworkMask;
				response.iArg[4] = deviceConfig.NetworkGate;
				response.iArg[5] = deviceConfig.ModeParameters;
				int packetCount = 0;
				int errorCode = 0;
				Comms.SendMessage (socket, response, new IPEndPoint(deviceIP, Comms.OBROVEL_LISTENING_PORT));
				packetCount =Comms.GetResponse (socket, ref response, (uint)Comms.MSGTYPE.FWUPG_SET_DEVICE_CONFIG, 1000, out errorCode);
				if (packetCount == -2)
					return S3G_ERROR_DEVICE_OFFLINE;
				if (packetCount < 0)
					return errorCode;
				return S3G_ERROR_NONE;
			}
		}
		
		public static int s3gActivateFeature (IPAddress adapterIP, IPAddress deviceIP, int feature, string activationKey) {
			using (Socket socket = Comms.CreateObroVelSocket (adapterIP, 0)) {
				Comms.msgFWUPG response = new Comms.msgFWUPG();
				response.MsgSign = 0xAA4321BB;
				response.MsgType = (uint)Comms.MSGTYPE.FWUPG_ACTIVATE_FEATURE;
				response.MsgCntr = (uint)feature;
				response.BfrWordSize = (uint)activationKey.Length;
				Comms.ByteArrayToWordArray(Encoding.ASCII.GetBytes(activationKey)).CopyTo(response.upgBfr, 0);
				Comms.SendMessage(socket, response, new IPEndPoint(deviceIP, 21630));
				
				int packetCount = 0;
				int errorCode = 0;
				packetCount = Comms.GetResponse(socket, ref response, (uint)Comms.MSGTYPE.FWUPG_ACTIVATE_FEATURE, 1000, out errorCode);
				if (packetCount == -1)
					return errorCode;
				if (packetCount < 0)
					return S3G_ERROR_DEVICE_OFFLINE;
				return S3G_ERROR_NONE;
			}
		}

	}
}
