namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// The view model of a DAS drive.
    /// </summary>
    public interface IDASViewModel : IDeviceViewModel
    {
        IApolloDeviceModel ApolloDeviceModel { get; }

        /// <summary>
        /// The same drive when it has two slots, else null.
        /// </summary>
        IInterlakenDeviceModel InterlakenDeviceModel { get; }

        /// <summary>
        /// The drive has left to come back, so it stays in the list meanwhile.
        /// </summary>
        bool WaitingForReEnumeration { get; }

        bool PendingOperation { get; }

        /// <summary>
        /// Ends the operation that waited for the drive to come back.
        /// </summary>
        void CompletePendingOperation(IAppDataModel appDataModel);
    }
}
