/*
 * Checks the DAS device view model that PluginManager builds for a StandInDrive and its three
 * security capabilities, listed as set security, unlock and settings. Create asks the plugin
 * manager for the view model, fails the test if none is made, and wires in a
 * RecordingAppDataModel, so each test can count model refreshes and read back every dialog shown.
 * Tests either change the drive's state directly and read what the view models report, or run the
 * view models' commands and then check the drive, the per-user registry and the recorded dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using ObsaVio;
using ObsaVio.DeviceLayer;
using ObsaVio.DevicePlugin;
using ObsaVio.DeviceViewModel;
using Xunit;

namespace ObsaVioSecurity.Tests
{
    /// <summary>
    /// Records what the capability view models ask of the program's data model.
    /// </summary>
    public class RecordingAppDataModel : IAppDataModel
    {
        /// <summary>
        /// Holds every dialog passed to ShowDialog, in call order; ErrorViewModel instances land
        /// here too, so tests compare message sequences and check exact types to tell errors from
        /// information.
        /// </summary>
        public readonly List<InformationViewModel> Dialogs = new List<InformationViewModel>();
        /// <summary>
        /// Counts UpdateModels calls: one successful password set gives 1, and one failed plus one
        /// successful unlock gives 2.
        /// </summary>
        public int Updates;

        public string ApplicationTitle { get { return "Test"; } }

        public void UpdateModels() { Updates++; }

        public void ShowDialog(InformationViewModel dialog) { Dialogs.Add(dialog); }
    }

    public class DeviceViewModelTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so the recorded dialogs and the
        /// update count start empty in every test.
        /// </summary>
        private readonly RecordingAppDataModel app = new RecordingAppDataModel();

        /// <summary>
        /// Assigns AppDataModel before returning, because commands report their results through it;
        /// a drive the plugin manager rejects fails the calling test inside this helper.
        /// </summary>
        private IDeviceViewModel Create(StandInDrive drive)
        {
            IDeviceViewModel viewModel;
            Assert.True(PluginManager.TryCreateDasDeviceViewModel(drive, drive.VendorID, drive.ProductID, out viewModel));
            viewModel.AppDataModel = app;
            return viewModel;
        }

        /// <summary>
        /// Builds a fresh view model over the same drive on each call; Single also fails the test
        /// if the view model lists no capability of type T, or more than one.
        /// </summary>
        private T Capability<T>(StandInDrive drive)
        {
            return Create(drive).SecurityCapabilities.OfType<T>().Single();
        }

        /// <summary>
        /// A device model that is not a StandInDrive; its own IDs are passed straight to the plugin
        /// manager below, so the rejection is tested with matching IDs.
        /// </summary>
        private class OtherDevice : IDeviceModel
        {
            public ushort VendorID { get { return 1; } }
            public ushort ProductID { get { return 2; } }
            public string DeviceUniqueID { get { return "other"; } }
            public bool IsLocked { get { return false; } }
        }

        [Fact]
        public void PluginManagerCreatesTheDasViewModelOnlyForADasDrive()
        {
            IDeviceViewModel viewModel = Create(new StandInDualDrive("dual"));
            Assert.IsType<DASDeviceViewModel>(viewModel);
            Assert.Equal(new[] { "Set security", "Unlock drive", "Settings" }, viewModel.SecurityCapabilities.Select(x => x.CapabilityName).ToArray());
            // The dual drive's unlock capability gets the two-slot name, and a single StandInDrive
            // gets the plain name.
            Assert.Equal("External drive with two slots", viewModel.SecurityCapabilities.OfType<DASUnlockViewModel>().Single().FullDeviceName);
            Assert.Equal("External drive", Capability<DASUnlockViewModel>(new StandInDrive("one")).FullDeviceName);
            // A view model over a single drive with the same unique ID "dual" compares equal and
            // one with ID "other" does not, so equality follows the device ID rather than the
            // instance or the drive type.
            Assert.True(viewModel.Equals(Create(new StandInDrive("dual"))));
            Assert.False(viewModel.Equals(Create(new StandInDrive("other"))));

            IDeviceViewModel none;
            // On rejection the method returns false and leaves the out value null.
            Assert.False(PluginManager.TryCreateDasDeviceViewModel(new OtherDevice(), 1, 2, out none));
            Assert.Null(none);
        }

        [Fact]
        public void DifferentOrEmptyPasswordsOrNoAcknowledgementDisableSetting()
        {
            var security = Capability<DASSetSecurityViewModel>(new StandInDrive("d"));
            int changes = 0;
            // Each assignment below raises CanExecuteChanged once, whether or not CanExecute
            // flips: Password, PasswordVerify twice and IUnderstand add up to the 4 counted at the
            // end.
            security.SetPasswordCommand.CanExecuteChanged += (s, e) => changes++;

            // While PasswordVerify is still null no mismatch is reported and the indexer gives no
            // error, but the command stays disabled.
            security.Password = "secret";
            Assert.False(security.IsInvalidPassword);
            Assert.Null(security["Password"]);
            Assert.False(security.SetPasswordCommand.CanExecute(null));

            // A mismatch marks both boxes, because the string indexer gives the same error key for
            // Password and for PasswordVerify.
            security.PasswordVerify = "other";
            Assert.True(security.IsInvalidPassword);
            Assert.Equal("IsInvalidPassword", security["Password"]);
            Assert.Equal("IsInvalidPassword", security["PasswordVerify"]);
            Assert.False(security.SetPasswordCommand.CanExecute(null));

            // Matching passwords alone still leave the command disabled until IUnderstand is set.
            security.PasswordVerify = "secret";
            Assert.False(security.SetPasswordCommand.CanExecute(null));
            security.IUnderstand = true;
            Assert.True(security.SetPasswordCommand.CanExecute(null));
            Assert.Equal(4, changes);
        }

        [Fact]
        public void MatchingPasswordsSetTheDriveAndStoreItForAutoUnlock()
        {
            // The ID carries a new GUID because the stored password is a per-user registry value
            // named by DeviceUniqueID, and a fixed ID would share that value with ones left by
            // earlier runs.
            var drive = new StandInDrive("set-" + Guid.NewGuid());
            var security = Capability<DASSetSecurityViewModel>(drive);
            security.Hint = "pet";
            // SetAutoUnlock is on, and the test expects the password to be stored for the current
            // user, where it is read back below.
            security.SetAutoUnlock = true;
            security.Password = security.PasswordVerify = "secret";
            security.IUnderstand = true;
            Assert.True(security.SetPasswordCommand.CanExecute(null));
            security.SetPasswordCommand.Execute(null);

            Assert.True(drive.IsSecuritySet);
            Assert.Equal("pet", drive.PasswordHint);
            Guid guid;
            // The drive is expected to receive a PasswordGUID in GUID form.
            Assert.True(Guid.TryParse(drive.PasswordGUID, out guid));
            // Locking and then trying a wrong password and the right one shows the drive took
            // "secret" itself, not just the security flag.
            drive.Lock();
            Assert.False(drive.Unlock("wrong"));
            Assert.True(drive.Unlock("secret"));

            // The value is read as raw bytes and is expected to be the UTF-8 password, protected
            // with DPAPI for the current user and no extra entropy.
            var stored = (byte[])Registry.GetValue("HKEY_CURRENT_USER\\Software\\ObsaVio\\SelleTor Security\\Credentials", drive.DeviceUniqueID, null);
            Assert.Equal("secret", Encoding.UTF8.GetString(ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser)));

            // After success the form resets: both password boxes become null, the hint becomes
            // empty rather than null, both check boxes clear and the command is disabled again.
            Assert.Null(security.Password);
            Assert.Null(security.PasswordVerify);
            Assert.Equal("", security.Hint);
            Assert.False(security.SetAutoUnlock);
            Assert.False(security.IUnderstand);
            Assert.False(security.SetPasswordCommand.CanExecute(null));
            Assert.Equal(1, app.Updates);
            // Assert.IsType needs the exact type, so this also checks that the one dialog is not
            // an ErrorViewModel.
            Assert.IsType<InformationViewModel>(app.Dialogs.Single());
            Assert.StartsWith("The password is set.", app.Dialogs.Single().Message);
        }

        [Fact]
        public void APasswordLengthOtherThan32SetsNothing()
        {
            // PasswordLength 0 and then 16 are each tried once; the other tests keep the drive's
            // default length, under which setting the password succeeds.
            var drive = new StandInDrive("short") { PasswordLength = 0 };
            var security = Capability<DASSetSecurityViewModel>(drive);
            security.Password = security.PasswordVerify = "secret";
            // Execute is called directly, without IUnderstand set; the test expects each attempt
            // to reach the length check and show one error dialog.
            security.SetPasswordCommand.Execute(null);
            drive.PasswordLength = 16;
            security.SetPasswordCommand.Execute(null);

            Assert.False(drive.IsSecuritySet);
            Assert.Null(drive.PasswordGUID);
            // Length 0 gives the generic failure text and 16 gives the unsupported-encryption
            // text, and neither attempt marks security as set or assigns a GUID.
            Assert.Equal(new[] { "The password could not be set.", "This drive does not support the encryption a password needs." },
                app.Dialogs.Select(x => x.Message).ToArray());
            Assert.All(app.Dialogs, x => Assert.IsType<ErrorViewModel>(x));
        }

        [Fact]
        public void SettingThePasswordWritesOrCopiesTheUnlockerImage()
        {
            // A TCG drive with its virtual CD disabled; the set-password path is expected to load
            // the image file named by the drive's ID in the temp folder into slot 0 and to
            // re-enable the CD.
            var single = new StandInDrive("tcg-" + Guid.NewGuid()) { IsTCGDrive = true, DisableCDROM = true };
            string image = Path.Combine(Path.GetTempPath(), single.DeviceUniqueID + ".bin");
            // The file is written before the command runs and removed in finally, so a failed
            // assertion does not leave it behind.
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            try
            {
                var security = Capability<DASSetSecurityViewModel>(single);
                security.Password = security.PasswordVerify = "secret";
                security.SetPasswordCommand.Execute(null);
                Assert.False(single.DisableCDROM);
                Assert.Equal(new byte[] { 1, 2, 3 }, single.CDImages[0]);
            }
            finally
            {
                File.Delete(image);
            }

            var copied = new StandInDualDrive("copy");
            // Only slot 1 holds an image; Assert.Same expects slot 0 to hold that very array,
            // which is what DuplicateCDROM(1) gives by assigning CDImages[1 - 1] = CDImages[1].
            copied.CDImages[1] = new byte[] { 9 };
            var copy = Capability<DASSetSecurityViewModel>(copied);
            copy.Password = copy.PasswordVerify = "secret";
            copy.SetPasswordCommand.Execute(null);
            Assert.Same(copied.CDImages[1], copied.CDImages[0]);

            // With neither slot holding an image, both slots are expected to end up with a valid
            // image and security is still set.
            var blank = new StandInDualDrive("blank");
            var write = Capability<DASSetSecurityViewModel>(blank);
            write.Password = write.PasswordVerify = "secret";
            write.SetPasswordCommand.Execute(null);
            Assert.True(blank.IsCDROMValid(0) && blank.IsCDROMValid(1));
            Assert.True(blank.IsSecuritySet);
        }

        [Fact]
        public void UnlockTakesOnlyTheRightPassword()
        {
            var drive = new StandInDrive("lock");
            drive.SetPassword("secret");
            drive.PasswordHint = "pet";
            drive.Lock();
            var unlock = Capability<DASUnlockViewModel>(drive);
            // A locked drive enables the unlock tab and shows the drive's hint, but the command
            // waits for a password.
            Assert.True(unlock.IsEnabled);
            Assert.Equal("pet", unlock.Hint);
            Assert.False(unlock.UnlockCommand.CanExecute(null));

            int changes = 0;
            unlock.Password = "wrong";
            // The handler is attached after Password is set, so the count covers only what Execute
            // raises: one change, when the failed attempt disables the command.
            unlock.UnlockCommand.CanExecuteChanged += (s, e) => changes++;
            Assert.True(unlock.UnlockCommand.CanExecute(null));
            unlock.UnlockCommand.Execute(null);
            Assert.True(drive.IsLocked);
            Assert.True(unlock.IsInvalidPassword);
            Assert.Equal("IsInvalidPassword", unlock["Password"]);
            Assert.Equal(1, changes);
            // After a wrong password the command stays disabled until Password is changed again,
            // and that change also clears IsInvalidPassword.
            Assert.False(unlock.UnlockCommand.CanExecute(null));

            unlock.Password = "secret";
            Assert.False(unlock.IsInvalidPassword);
            unlock.UnlockCommand.Execute(null);
            Assert.False(drive.IsLocked);
            // Once the drive is unlocked the tab reports itself disabled, and the two attempts
            // made two UpdateModels calls.
            Assert.False(unlock.IsEnabled);
            Assert.Equal(2, app.Updates);
        }

        [Fact]
        public void SettingsMapTheDriveTimerAndSwitchTimerAndLed()
        {
            // 7000 is not one of the listed times; the test expects the entry labelled "After 15
            // minutes" to be selected, and re-enabling the timer later writes that entry's 18000.
            var drive = new StandInDrive("timer") { StandByTimer = 7000, LEDBrightness = 127 };
            var settings = Capability<DASSleepTimerViewModel>(drive);
            Assert.Equal(new uint[] { 6000, 9000, 18000, 27000, 54000 }, settings.Times.Select(x => x.ActualTime).ToArray());
            Assert.Equal("After 15 minutes", settings.SelectedTime.Label);
            Assert.True(settings.IsSleepTimerChecked);
            Assert.True(settings.CanSetTimer);

            // Turning the timer off writes UInt32.MaxValue to the drive rather than zero, and the
            // check box then reads that value back as off.
            settings.IsSleepTimerChecked = false;
            Assert.Equal(UInt32.MaxValue, drive.StandByTimer);
            Assert.False(settings.IsSleepTimerChecked);
            settings.IsSleepTimerChecked = true;
            Assert.Equal(18000U, drive.StandByTimer);
            // Picking the fifth entry writes its ActualTime, 54000, straight to the drive.
            settings.SelectedTime = settings.Times[4];
            Assert.Equal(54000U, drive.StandByTimer);

            // A brightness of 127 reads as light off; checking the box writes 255 and unchecking
            // it writes 0.
            Assert.False(settings.IsLEDChecked);
            settings.IsLEDChecked = true;
            Assert.Equal(255, drive.LEDBrightness);
            Assert.True(settings.IsLEDChecked);
            settings.IsLEDChecked = false;
            Assert.Equal(0, drive.LEDBrightness);
            // Each of the five changes shows one information dialog, in the order the changes were
            // made.
            Assert.Equal(new[] { "The sleep timer is off.", "The sleep timer is on.", "The sleep timer is set.", "The drive light is on.", "The drive light is off." },
                app.Dialogs.Select(x => x.Message).ToArray());

            // 60000 is above the largest listed time, 54000; the list is still built, but the
            // timer reads as off and cannot be set.
            var off = Capability<DASSleepTimerViewModel>(new StandInDrive("off") { StandByTimer = 60000 });
            Assert.NotNull(off.Times);
            Assert.False(off.IsSleepTimerChecked);
            Assert.False(off.CanSetTimer);
        }

        [Fact]
        public void EachTabIsEnabledByTheDriveState()
        {
            var drive = new StandInDrive("state");
            IDeviceViewModel viewModel = Create(drive);
            // Reads IsEnabled afresh on each call, in the order set security, unlock, settings, so
            // each state change below is seen without rebuilding the view model.
            Func<bool[]> enabled = () => viewModel.SecurityCapabilities.Select(x => x.IsEnabled).ToArray();
            Assert.Equal(new[] { true, false, true }, enabled());

            // A running quick drive test disables only the settings tab.
            drive.QuickDriveTestInProgress = true;
            Assert.Equal(new[] { true, false, false }, enabled());
            drive.QuickDriveTestInProgress = false;

            // With security set, an unlocked drive allows only settings and a locked one only
            // unlock; a lockout or a security mismatch disables all three tabs.
            drive.SetPassword("secret");
            Assert.Equal(new[] { false, false, true }, enabled());
            drive.Lock();
            Assert.Equal(new[] { false, true, false }, enabled());
            drive.IsLockedOut = true;
            Assert.Equal(new[] { false, false, false }, enabled());
            drive.IsLockedOut = false;
            drive.IsSecurityMismatched = true;
            Assert.Equal(new[] { false, false, false }, enabled());
        }

        [Fact]
        public void NotConfiguredAndJbodDrivesHideTheSetSecurityForm()
        {
            // A JBOD LUN replaces the form with the JBOD message; once a dummy LUN is also present
            // the not-configured message wins and the JBOD message is hidden.
            var drive = new StandInDrive("luns") { HasAnyJBODDiskLUN = true };
            var security = Capability<DASSetSecurityViewModel>(drive);
            Assert.True(security.ShowJBODMessage);
            Assert.False(security.ShowSetSecurityUI);
            drive.HasAnyDummyDiskLUN = true;
            Assert.True(security.ShowNotConfiguredMessage);
            Assert.False(security.ShowJBODMessage);
            Assert.False(security.ShowSetSecurityUI);
        }
    }
}
