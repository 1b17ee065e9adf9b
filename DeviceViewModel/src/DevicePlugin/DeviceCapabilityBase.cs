using System;
using MVVM;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// Base of a DAS drive's capability view models.
    /// </summary>
    public abstract class DeviceCapabilityBase : ObservableObject, IDeviceCapability
    {
        protected DeviceCapabilityBase(IDeviceViewModel model)
        {
            Model = (IDASViewModel)model;
        }

        /// <summary>
        /// The drive's view model, whose drive models the capability works on.
        /// </summary>
        protected IDASViewModel Model { get; private set; }

        protected IDeviceViewModel DeviceViewModel
        {
            get { return Model; }
        }

        public abstract string CapabilityName { get; }

        public abstract Uri CapabilityImage { get; }

        public abstract Uri CapabilityImageSelected { get; }

        public abstract DeviceCapabilityKind Kind { get; }

        public abstract bool IsEnabled { get; }

        public abstract bool IsVisible { get; set; }

        public void RefreshIsEnabled()
        {
            NotifyPropertyChanged(() => IsEnabled);
        }
    }
}
