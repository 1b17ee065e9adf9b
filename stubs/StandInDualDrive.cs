// Stand-in for the drive hardware and the device layer that talks to it: a DAS drive with two
// slots whose state is kept in memory. Its flags are plain state that a caller sets.
using ObsaVio.DevicePlugin;

namespace ObsaVio.DeviceLayer
{
    /// <summary>
    /// A two-slot drive, each slot with its own virtual CD.
    /// </summary>
    public class StandInDualDrive : StandInDrive, IInterlakenDeviceModel
    {
        public StandInDualDrive(string deviceUniqueID) : base(deviceUniqueID, 2)
        {
            HasPhysicalDriveInSlot1 = true;
            HasPhysicalDriveInSlot2 = true;
        }

        public bool HasPhysicalDriveInSlot1 { get; set; }

        public bool HasPhysicalDriveInSlot2 { get; set; }

        public bool DuplicateCDROM(byte slot)
        {
            if (CDImages[slot] == null)
            {
                return false;
            }
            CDImages[1 - slot] = CDImages[slot];
            return true;
        }
    }
}
