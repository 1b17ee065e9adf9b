/*
 * Wraps one drive model for the device list and the main window's tabs. The constructor builds the
 * capability view models, and each one keeps a reference back to this object. SelectCommand and
 * the selected-capability properties decide which tab is active. ApolloDeviceModel and
 * InterlakenDeviceModel are casts of DeviceModel, so they change whenever DeviceModel is replaced.
 * The drive's unique ID drives both Equals and GetHashCode.
 */
using MVVM;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using ObsaVio.DevicePlugin;

namespace ObsaVio.DeviceViewModel
{
    /// <summary>
    /// View model of a DAS drive: its drive model and the capability view models that the main
    /// window shows as tabs. Two view models are equal when their drives' unique IDs are.
    /// </summary>
    public class DASDeviceViewModel : ObservableObject, IDASViewModel
    {
        private IDeviceModel _deviceModel;
        private IDeviceCapability _selectedCapability;
        private IDeviceCapability _selectedSecurityCapability;
        private RelayCommand _selectCommand;

        public DASDeviceViewModel(IDeviceModel model)
        {
            _deviceModel = model;
            // Built once, in this order: set security, unlock, sleep timer. SelectCommand takes
            // the first enabled one in this order. For example, it picks unlock when set security
            // is disabled.
            SecurityCapabilities = new ObservableCollection<IDeviceCapability>
            {
                new DASSetSecurityViewModel(this),
                new DASUnlockViewModel(this),
                new DASSleepTimerViewModel(this)
            };
        }

        public IAppDataModel AppDataModel { get; set; }

        public IDeviceModel DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                _deviceModel = value;
                // Only DeviceModel raises a change here. The cast properties below derive from it
                // but raise no notification of their own.
                NotifyPropertyChanged(() => DeviceModel);
            }
        }

        public IApolloDeviceModel ApolloDeviceModel
        {
            // This is null when the model is not an IApolloDeviceModel, because the constructor
            // accepts any IDeviceModel.
            get { return DeviceModel as IApolloDeviceModel; }
        }

        public IInterlakenDeviceModel InterlakenDeviceModel
        {
            // This is null for a single-slot drive. DeviceNameLine2 relies on that null to tell
            // the two kinds apart.
            get { return DeviceModel as IInterlakenDeviceModel; }
        }

        public ObservableCollection<IDeviceCapability> SecurityCapabilities { get; private set; }

        public IDeviceCapability SelectedCapability
        {
            get { return _selectedCapability; }
            set
            {
                _selectedCapability = value;
                NotifyPropertyChanged(() => SelectedCapability);
            }
        }

        public IDeviceCapability SelectedSecurityCapability
        {
            get { return _selectedSecurityCapability; }
            set
            {
                _selectedSecurityCapability = value;
                NotifyPropertyChanged(() => SelectedSecurityCapability);
            }
        }

        /// <summary>
        /// Selecting the drive keeps its selected capability while that is enabled, else selects
        /// the first enabled one.
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                if (null == _selectCommand)
                {
                    _selectCommand = new RelayCommand(param =>
                    {
                        // Both selections move together. When no capability is enabled, both
                        // become null.
                        if (SelectedCapability == null || !SelectedCapability.IsEnabled)
                        {
                            SelectedCapability = SecurityCapabilities.FirstOrDefault(x => x.IsEnabled);
                            SelectedSecurityCapability = SelectedCapability;
                        }
                    });
                }
                return _selectCommand;
            }
        }

        public string DeviceNameLine1
        {
            // This is a locale key, not display text.
            get { return "DAS_DEVICE_NAME_line1"; }
        }

        public string DeviceNameLine2
        {
            // A two-slot drive gets a second name line, and a single drive gets null.
            get { return (InterlakenDeviceModel != null) ? "DAS_DUAL_DRIVE_line2" : null; }
        }

        public bool IsLEDSupported
        {
            // This requires an IApolloDeviceModel; with any other model the cast is null and the
            // call throws NullReferenceException.
            get { return ApolloDeviceModel.IsLEDSupported; }
        }

        public bool WaitingForReEnumeration { get; set; }

        public bool PendingOperation { get; set; }

        public void CompletePendingOperation(IAppDataModel appDataModel)
        {
            // The flag is cleared before UpdateModels, so the refresh already reads it as false.
            PendingOperation = false;
            appDataModel.UpdateModels();
        }

        /// <summary>
        /// The list shows the drive's state from DeviceModel, so it is read again.
        /// </summary>
        public void RefreshBadges()
        {
            // Raising DeviceModel with an unchanged value makes the bindings read the drive's
            // state again.
            NotifyPropertyChanged(() => DeviceModel);
        }

        public override bool Equals(object obj)
        {
            IDeviceViewModel other = obj as IDeviceViewModel;
            // Any IDeviceViewModel can match, not just this class. Both DeviceModel values must be
            // non-null.
            return other != null && DeviceModel.DeviceUniqueID == other.DeviceModel.DeviceUniqueID;
        }

        public override int GetHashCode()
        {
            // The hash rests on the same ID as Equals, which keeps the two consistent.
            return DeviceModel.DeviceUniqueID.GetHashCode();
        }
    }
}
