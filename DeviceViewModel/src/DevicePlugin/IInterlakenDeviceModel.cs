namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A DAS drive with two slots, each with its own virtual CD.
    /// </summary>
    public interface IInterlakenDeviceModel : IApolloDeviceModel
    {
        bool HasPhysicalDriveInSlot1 { get; }

        bool HasPhysicalDriveInSlot2 { get; }

        /// <summary>
        /// Copies the virtual CD image of the given slot to the other slot.
        /// </summary>
        bool DuplicateCDROM(byte slot);
    }
}
