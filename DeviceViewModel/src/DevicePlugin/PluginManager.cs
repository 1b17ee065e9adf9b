using ObsaVio.DeviceViewModel;
using WDLocale;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// Creates the view model of each drive the device layer reports.
    /// </summary>
    public static class PluginManager
    {
        static PluginManager()
        {
            LocaleMgr.LoadLocale("DeviceViewModel", "ObsaVio Security", "DeviceViewModel.tmx");
        }

        /// <summary>
        /// A DAS drive is one the device layer presents as an IApolloDeviceModel; any other device
        /// gets no view model.
        /// </summary>
        public static bool TryCreateDasDeviceViewModel(IDeviceModel model, ushort vendorId, ushort productId, out IDeviceViewModel viewModel)
        {
            viewModel = (model is IApolloDeviceModel) ? new DASDeviceViewModel(model) : null;
            return viewModel != null;
        }
    }
}
