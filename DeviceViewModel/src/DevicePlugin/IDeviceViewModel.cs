using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A drive in the device list, with the capabilities the main window shows as tabs.
    /// </summary>
    public interface IDeviceViewModel
    {
        IAppDataModel AppDataModel { get; set; }

        IDeviceModel DeviceModel { get; set; }

        ObservableCollection<IDeviceCapability> SecurityCapabilities { get; }

        IDeviceCapability SelectedCapability { get; set; }

        IDeviceCapability SelectedSecurityCapability { get; set; }

        /// <summary>
        /// Run when the drive is selected in the list.
        /// </summary>
        ICommand SelectCommand { get; }

        /// <summary>
        /// Locale keys of the drive's name; the second may be null.
        /// </summary>
        string DeviceNameLine1 { get; }

        string DeviceNameLine2 { get; }

        bool IsLEDSupported { get; }

        void RefreshBadges();
    }
}
