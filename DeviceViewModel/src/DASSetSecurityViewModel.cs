/*
 * Backs the view where a user sets a password on a device that has none. Two password boxes, an
 * acknowledgement checkbox and an auto-unlock option feed CanSetPassword and the IDataErrorInfo
 * indexer, and SetPasswordCommand runs SetPassword once they allow it. Every setter of a value the
 * command depends on calls RaiseCanExecuteChanged, so the button state follows typing. SetPassword
 * first prepares the device's virtual CD content when the device supports one, then stores the
 * hint and a fresh GUID and sets the password. On success it clears all inputs and refreshes the
 * application models; thrown or refused failures end in an error dialog when an application model
 * is present.
 */
using MVVM;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

using ObsaVio;
using ObsaVio.DevicePlugin;
using WDLocale;

namespace ObsaVio.DeviceViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so WPF bindings on the two password boxes can show a mismatch
    /// through the indexer below.
    /// </summary>
    public class DASSetSecurityViewModel : DeviceCapabilityBase, IDataErrorInfo
    {
        /// <summary>
        /// Backing field for SetAutoUnlock: whether SetPassword also stores the password encrypted
        /// for automatic unlock. It is reset to false after a successful set.
        /// </summary>
        protected bool _setAutoUnlock;
        public DASSetSecurityViewModel(IDeviceViewModel model) : base(model)
        {
        }

        #region Overrides
        public override string CapabilityName
        {
            get { return LocaleMgr.Instance.LookupString("SET_SECURITY_tab", null); }
        }

        public override Uri CapabilityImage
        {
            get {   return null;  }
        }

        public override Uri CapabilityImageSelected
        {
            get { return null; }
        }

        public override DeviceCapabilityKind Kind
        {
            get { return DeviceCapabilityKind.SetSecurity; }
        }

        public override bool IsEnabled
        {
            get
            {
                // The tab is usable only on a device that has no password yet, is not locked and
                // has no security mismatch.
                return (!Model.ApolloDeviceModel.IsSecuritySet &&
                        !Model.ApolloDeviceModel.IsLocked &&
                        !Model.ApolloDeviceModel.IsSecurityMismatched);
            }
        }

        public override bool IsVisible
        {
            get { return true; }
            set { /* Nop */ }
        }
        #endregion

        public bool ShowNotConfiguredMessage
        {
            // A device with any dummy disk LUN shows the not-configured message instead of the
            // form.
            get { return Model.ApolloDeviceModel.HasAnyDummyDiskLUN; }
        }

        public bool ShowJBODMessage
        {
            // Not-configured takes precedence over JBOD: with both kinds of LUN present only the
            // not-configured message is shown, so at most one message is on at a time.
            get { return Model.ApolloDeviceModel.HasAnyJBODDiskLUN && !ShowNotConfiguredMessage; }
        }

        public bool ShowSetSecurityUI
        {
            // The form appears only when neither message is shown.
            get { return !ShowNotConfiguredMessage && !ShowJBODMessage; }
        }

        public bool SetAutoUnlock
        {
            get { return _setAutoUnlock; }
            set
            {
                _setAutoUnlock = value;
                this.NotifyPropertyChanged(() => SetAutoUnlock);
            }
        }

        /// <summary>
        /// Acknowledgement checkbox. CanSetPassword requires it, and SetPassword clears it after
        /// success, so the next password needs a fresh tick.
        /// </summary>
        protected bool _iUnderstand;

        public bool IUnderstand
        {
            get { return _iUnderstand; }
            set
            {
                _iUnderstand = value;

                this.NotifyPropertyChanged(() => IUnderstand);
                this.NotifyPropertyChanged(() => IsInvalidPassword);
                this.NotifyPropertyChanged(() => DisablePasswordLengthNote);
                // CanSetPassword depends on this value, so the command's enabled state is
                // re-queried here.
                SetPasswordCommand.RaiseCanExecuteChanged();
            }
        }


        public bool CanSetPassword
        {
            // Both boxes must be filled and must match, and the user must tick the acknowledgement;
            // an empty box disables the command rather than showing an error.
            get { return ((!String.IsNullOrEmpty(Password) && !String.IsNullOrEmpty(PasswordVerify)) && (!IsInvalidPassword) && IUnderstand); }
        }

        public bool IsInvalidPassword
        {
            // A mismatch is reported only once both boxes hold text. "abc" against an empty verify
            // box gives false, so no error shows while the user is still typing, while "abc"
            // against "abd" gives true. The comparison is ordinal and case-sensitive.
            get { return (!String.IsNullOrEmpty(Password) && !String.IsNullOrEmpty(PasswordVerify) && !String.Equals(Password, PasswordVerify)); }
        }

        public bool DisablePasswordLengthNote
        {
            // The length note and the mismatch error exclude each other: the note is hidden
            // exactly while a mismatch is reported.
            get { return !IsInvalidPassword; }
        }

        public string Error
        {
            // No object-level error; validation happens per property through the indexer.
            get { return null; }
        }

        public string this[string name]
        {
            get
            {
                string result = null;
                // Both boxes report the same error, so each is marked when they differ. The
                // returned text is a fixed key rather than a localized message, and any other
                // property name yields null, meaning valid.
                if (name == "Password" || name == "PasswordVerify")
                {
                    if (IsInvalidPassword)
                        result = "IsInvalidPassword";
                }
                return result;
            }
        }

        public string User
        {
            // Name of the account running the process, for display.
            get { return System.Environment.UserName; }
        }

        /// <summary>
        /// Starts empty rather than null. SetPassword writes it to the device and resets it to
        /// empty after success.
        /// </summary>
        protected string _hint = String.Empty;

        public string Hint
        {
            get { return _hint; }
            set
            {
                _hint = value;
                this.NotifyPropertyChanged(() => Hint);
            }
        }

        protected string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;

                this.NotifyPropertyChanged(() => Password);
                // PasswordVerify is raised too, so bindings re-query the indexer for both boxes; a
                // change in either box can create or clear the mismatch on both.
                this.NotifyPropertyChanged(() => PasswordVerify);
                this.NotifyPropertyChanged(() => IsInvalidPassword);
                this.NotifyPropertyChanged(() => DisablePasswordLengthNote);

                // Keeps the command's enabled state in step with the new text.
                SetPasswordCommand.RaiseCanExecuteChanged();
            }
        }

        protected string _passwordVerify;

        public string PasswordVerify
        {
            get { return _passwordVerify; }
            set
            {
                _passwordVerify = value;

                // Mirror of the Password setter: both boxes are re-validated because the error
                // depends on the pair.
                this.NotifyPropertyChanged(() => Password);
                this.NotifyPropertyChanged(() => PasswordVerify);
                this.NotifyPropertyChanged(() => IsInvalidPassword);
                this.NotifyPropertyChanged(() => DisablePasswordLengthNote);

                SetPasswordCommand.RaiseCanExecuteChanged();
            }
        }

        public Uri WebpageUri
        {
            // Built from a localized string on each get; new Uri throws UriFormatException if that
            // string is not a valid absolute URI.
            get { return new Uri(LocaleMgr.Instance.LookupString("EOL_NOTICE_url", null)); }
        }

        public Uri SupportWebpageUri
        {
            get { return new Uri(LocaleMgr.Instance.LookupString("EOL_LEARN_MORE_url", null)); }
        }

        /// <summary>
        /// Runs through SetPasswordCommand, so CanSetPassword has already required matching,
        /// non-empty boxes and the acknowledgement. The device's PasswordLength picks the path:
        /// exactly 32 proceeds, 0 shows the not-set error, and any other value shows the
        /// encryption-unsupported error without touching the device.
        /// </summary>
        protected virtual void SetPassword()
        {
            try
            {
                if (32 == Model.ApolloDeviceModel.PasswordLength)
                {
                    // Virtual CD preparation runs only on devices reporting CD-ROM support, and
                    // the CD-ROM is re-enabled before any image work. Whatever these steps
                    // achieve, the password step below still runs unless one of them throws.
                    if (Model.ApolloDeviceModel.IsCDROMSupported)
                    {
                        Model.ApolloDeviceModel.DisableCDROM = false;
                        if (Model.ApolloDeviceModel is IInterlakenDeviceModel)
                        {
                            // Validity of the CD content in each of the two slots, read once and
                            // reused by the three checks below.
                            bool cd0 = Model.InterlakenDeviceModel.IsCDROMValid(0);
                            bool cd1 = Model.InterlakenDeviceModel.IsCDROMValid(1);
                            // With drives in both slots and only slot 0 valid, slot 0's content is
                            // duplicated; the next check is the mirror case for slot 1. When both
                            // slots are valid, nothing is done.
                            if (Model.InterlakenDeviceModel.HasPhysicalDriveInSlot1 && Model.InterlakenDeviceModel.HasPhysicalDriveInSlot2 && cd0 && !cd1)
                            {
                                Model.InterlakenDeviceModel.DuplicateCDROM(0);
                            }
                            if (Model.InterlakenDeviceModel.HasPhysicalDriveInSlot1 && Model.InterlakenDeviceModel.HasPhysicalDriveInSlot2 && !cd0 && cd1)
                            {
                                Model.InterlakenDeviceModel.DuplicateCDROM(1);
                            }
                            // With neither slot valid, a fresh image is written from
                            // SelleTorUnlocker.bin beside the executing assembly. This happens
                            // whether or not both slots hold drives, and a missing file skips the
                            // write.
                            if (!cd0 && !cd1)
                            {
                                string imgpath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                                        System.Reflection.Assembly.GetExecutingAssembly().Location), "SelleTorUnlocker.bin");
                                if (System.IO.File.Exists(imgpath))
                                {
                                    // Up to 10 attempts with a one-second pause after each
                                    // failure. A device that never accepts the image holds this
                                    // call for about ten seconds before moving on to the password.
                                    for (int i = 0; i < 10; ++i)
                                    {
                                        if (Model.InterlakenDeviceModel.WriteVirtualCDImage(imgpath))
                                            break;
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other devices get an image only when they are TCG drives whose CD
                            // content is not valid as checked with argument 0xff.
                            if (Model.ApolloDeviceModel.IsTCGDrive && !Model.ApolloDeviceModel.IsCDROMValid(0xff))
                            {
                                // A per-device image in the temp folder, named by the device's
                                // unique ID plus .bin, takes precedence. The bundled file beside
                                // the assembly is the fallback, and if neither exists no image is
                                // written.
                                string image = System.IO.Path.Combine(System.IO.Path.GetTempPath(), 
                                        Model.DeviceModel.DeviceUniqueID + ".bin");
                                if (!System.IO.File.Exists(image))
                                {
                                    image = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                                        System.Reflection.Assembly.GetExecutingAssembly().Location), "SelleTorUnlocker.bin");
                                }
                                if (System.IO.File.Exists(image))
                                {
                                    // Same bounded retry as the two-slot path.
                                    for (int i = 0; i < 10; ++i)
                                    {
                                        if (Model.ApolloDeviceModel.WriteVirtualCDImage(image))
                                            break;
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                }
                            }
                        }
                    }

                    if (Hint == null)
                        Hint = String.Empty;

                    // The hint and a new random GUID are assigned on the model before SetPassword
                    // is called.
                    if (Hint != null)
                        Model.ApolloDeviceModel.PasswordHint = Hint;
                    // Generate Device GUID
                    Model.ApolloDeviceModel.PasswordGUID = System.Guid.NewGuid().ToString();

                    // A false return shows the not-set error and leaves the inputs as typed, so
                    // the user can retry.
                    if (Model.ApolloDeviceModel.SetPassword(Password))
                    {
                        IUnderstand = false;

                        // This must come before Password is cleared below, since it reads the
                        // Password property.
                        if (SetAutoUnlock)
                        {
                            Model.ApolloDeviceModel.StoreEncryptedPassword(Password, "HKEY_CURRENT_USER\\Software\\ObsaVio\\SelleTor Security\\Credentials\\");
                        }
                        Hint = String.Empty;
                        // Clearing through the property setters raises change notifications and
                        // re-queries the command, which disables it because the boxes are now
                        // empty.
                        Password = null;
                        PasswordVerify = null;
                        SetAutoUnlock = false;
                        // refresh main window
                        if (DeviceViewModel.AppDataModel != null)
                            DeviceViewModel.AppDataModel.UpdateModels();

                        // The success dialog goes through the model's own AppDataModel, while the
                        // refresh above and the error dialogs use DeviceViewModel.AppDataModel. If
                        // either is null, that step is skipped.
                        if (Model.AppDataModel != null)
                        {
                            Model.AppDataModel.ShowDialog(new InformationViewModel(
                                Model.AppDataModel.ApplicationTitle,
                                LocaleMgr.Instance.LookupString("CHANGE_SECURITY_IS_SET_inf", null)));
                        }
                    }
                    else
                    {
                        if (DeviceViewModel.AppDataModel != null)
                            DeviceViewModel.AppDataModel.ShowDialog(new ErrorViewModel(
                                DeviceViewModel.AppDataModel.ApplicationTitle,
                                LocaleMgr.Instance.LookupString("CHANGE_SECURITY_IS_NOT_SET_inf", null)));
                    }
                }
                else if (Model.ApolloDeviceModel.PasswordLength == 0)
                {
                    // A length of 0 is reported as a plain not-set failure.
                    if (DeviceViewModel.AppDataModel != null)
                        DeviceViewModel.AppDataModel.ShowDialog(new ErrorViewModel(
                            DeviceViewModel.AppDataModel.ApplicationTitle,
                            LocaleMgr.Instance.LookupString("CHANGE_SECURITY_IS_NOT_SET_inf", null)));
                }
                else
                {
                    // Any length other than 0 or 32, for example 16, gets the separate
                    // encryption-unsupported message.
                    if (DeviceViewModel.AppDataModel != null)
                        DeviceViewModel.AppDataModel.ShowDialog(new ErrorViewModel(
                            DeviceViewModel.AppDataModel.ApplicationTitle,
                            LocaleMgr.Instance.LookupString("GENERIC_ERROR_NO128BITENCRYPTION", null)));
                }
            }
            catch (Exception exception)
            {
                // Any exception from the device calls, CD work or file access lands here. The user
                // sees the not-set error, the message goes to standard error, and the input fields
                // keep their values.
                if (DeviceViewModel.AppDataModel != null)
                    DeviceViewModel.AppDataModel.ShowDialog(new ErrorViewModel(
                        DeviceViewModel.AppDataModel.ApplicationTitle,
                        LocaleMgr.Instance.LookupString("CHANGE_SECURITY_IS_NOT_SET_inf", null)));

                Console.Error.WriteLine(exception.Message);
            }
        }

        protected RelayCommand setPasswordCommand;
        /// <summary>
        /// Returns a command that sets the password encrypt the drive.
        /// </summary>
        public virtual RelayCommand SetPasswordCommand
        {
            get
            {
                if (null == setPasswordCommand)
                {
                    // Created on first access, which may come from the first setter's
                    // RaiseCanExecuteChanged call. The command parameter is ignored, and
                    // CanSetPassword is evaluated each time WPF queries it.
                    setPasswordCommand = new RelayCommand(
                        (param) => SetPassword(), (param) => CanSetPassword);
                }
                return setPasswordCommand;
            }
        }
    }
}
