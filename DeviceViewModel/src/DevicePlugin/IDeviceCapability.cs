namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A capability of a drive as the device list and the main window's tabs use it.
    /// </summary>
    public interface IDeviceCapability
    {
        string CapabilityName { get; }

        bool IsEnabled { get; }

        bool IsVisible { get; set; }

        /// <summary>
        /// Tells the bindings to read IsEnabled again after the drive's state changed.
        /// </summary>
        void RefreshIsEnabled();
    }
}
