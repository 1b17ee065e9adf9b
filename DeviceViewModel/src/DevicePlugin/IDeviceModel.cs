namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A device as the device layer presents it.
    /// </summary>
    public interface IDeviceModel
    {
        ushort VendorID { get; }

        ushort ProductID { get; }

        /// <summary>
        /// Stays the same while the drive leaves and comes back.
        /// </summary>
        string DeviceUniqueID { get; }

        bool IsLocked { get; }
    }
}
