/*
 * Checks the main window's view models: a SecurityModel over a new DeviceManager, the device
 * list's selection and refresh rules, and the cursor that SecurityViewModel reports. Create builds
 * DAS view models for StandInDrive instances as the device tests do, but ignores whether creation
 * succeeded and sets no AppDataModel.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaVio.DeviceLayer;
using ObsaVio.DevicePlugin;
using ObsaVio.DeviceViewModel;
using ObsaVio.Security.ViewModels;
using Xunit;

namespace ObsaVioSecurity.Tests
{
    public class SecurityViewModelsTests
    {
        private readonly SecurityModel model = new SecurityModel(new DeviceManager());

        private IDeviceViewModel Create(StandInDrive drive)
        {
            IDeviceViewModel viewModel;
            PluginManager.TryCreateDasDeviceViewModel(drive, drive.VendorID, drive.ProductID, out viewModel);
            return viewModel;
        }

        [Fact]
        public void SelectingADeviceRunsItsSelectCommandFirst()
        {
            DevicesViewModel devices = model.DevicesViewModel;
            var changed = new List<string>();
            devices.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            var drive = new StandInDrive("locked");
            drive.SetPassword("secret");
            drive.Lock();
            IDeviceViewModel locked = Create(drive);
            // Selecting a locked drive's view model passes it on to the model and selects its
            // unlock capability, which also becomes SelectedSecurityCapability.
            devices.SelectedDevice = locked;
            Assert.Same(locked, model.SelectedDevice);
            Assert.IsType<DASUnlockViewModel>(locked.SelectedCapability);
            Assert.Same(locked.SelectedCapability, locked.SelectedSecurityCapability);

            IDeviceViewModel gone = Create(new StandInDrive("gone"));
            // A view model whose DeviceModel is null is refused and the previous selection stays,
            // yet PropertyChanged still fires; with the first selection and the clearing to null,
            // that makes three events.
            gone.DeviceModel = null;
            devices.SelectedDevice = gone;
            Assert.Same(locked, devices.SelectedDevice);

            devices.SelectedDevice = null;
            Assert.Null(model.SelectedDevice);
            Assert.Equal(new[] { "SelectedDevice", "SelectedDevice", "SelectedDevice" }, changed.ToArray());
        }

        [Fact]
        public void RefreshDeviceViewsReselectsForALockedDriveAndKeepsAVisibleOne()
        {
            var lockedDrive = new StandInDrive("locked");
            lockedDrive.SetPassword("secret");
            IDeviceViewModel locked = Create(lockedDrive);
            IDeviceViewModel open = Create(new StandInDrive("open"));
            IDeviceViewModel unlocked = Create(new StandInDrive("unlocked"));
            model.DevicesViewModel.Devices.Add(locked);
            model.DevicesViewModel.Devices.Add(open);
            model.DevicesViewModel.Devices.Add(unlocked);

            // The settings tab is chosen while the drive is unlocked and the drive is locked only
            // afterwards, so the refresh meets a selection that the new state disables.
            locked.SelectedCapability = locked.SecurityCapabilities.OfType<DASSleepTimerViewModel>().Single();
            lockedDrive.Lock();
            IDeviceCapability settings = open.SecurityCapabilities.OfType<DASSleepTimerViewModel>().Single();
            open.SelectedCapability = settings;
            unlocked.SelectedCapability = unlocked.SecurityCapabilities.OfType<DASUnlockViewModel>().Single();
            var refreshed = new List<string>();
            ((DeviceCapabilityBase)settings).PropertyChanged += (s, e) => refreshed.Add(e.PropertyName);

            // Refresh moves the locked device to unlock and the unlocked device, whose unlock tab
            // is off, to set security; the open device keeps the same settings instance and only
            // has its IsEnabled change raised.
            model.DevicesViewModel.RefreshDeviceViews();

            Assert.IsType<DASUnlockViewModel>(locked.SelectedCapability);
            Assert.Same(settings, open.SelectedCapability);
            Assert.IsType<DASSetSecurityViewModel>(unlocked.SelectedCapability);
            Assert.Contains("IsEnabled", refreshed);
        }

        [Fact]
        public void DisablingTheWindowShowsTheWaitCursor()
        {
            var security = new SecurityViewModel(model);
            var changed = new List<string>();
            security.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal("Arrow", security.Cursor);
            // Disabling raises IsEnabled and then Cursor, in that order, and the cursor name turns
            // from Arrow to Wait.
            security.IsEnabled = false;
            Assert.Equal("Wait", security.Cursor);
            Assert.Equal(new[] { "IsEnabled", "Cursor" }, changed.ToArray());
        }
    }
}
