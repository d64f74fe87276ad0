/*
 * Holds one firmware family in properties set only by the constructor: the hardware revisions it
 * fits, the key sent when no bootloader sign is found, the ASCII signs that identify its images,
 * SDCardFilename and the bootloader signature that ProgramFirmware searches for.
 */
using TelvoTix;

namespace ObroVel
{
    public class DeviceProfile
    {
        public uint[] CompatibleHardware { get; private set; }
        public uint ProgramKey { get; private set; }
        public string[] FirmwareRevisionSigns { get; private set; }
        public string SDCardFilename { get; private set; }
        public string BootloaderSignature { get; private set; }

        public DeviceProfile(
            uint[] compatibleHardware, 
            uint programKey, 
            string[] firmwareSigns, 
            string sdCardFilename, 
            string btlSignature)
        {
            CompatibleHardware = compatibleHardware;
            ProgramKey = programKey;
            FirmwareRevisionSigns = firmwareSigns;
            SDCardFilename = sdCardFilename;
            BootloaderSignature = btlSignature;
        }
    }
}
