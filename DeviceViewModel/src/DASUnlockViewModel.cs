/*
 * Backs the unlock view for a locked device. The user types a password, UnlockCommand passes it to
 * the device's Unlock, and the result is judged by re-reading IsLocked afterwards rather than by
 * how Unlock returned. A device that is still locked clears the box and switches on the error
 * state, which the IDataErrorInfo indexer reports on the Password field; typing again clears it.
 * The display name is assembled once in the constructor from one or two localized lines.
 */
using MVVM;
using System;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Windows;

using ObsaVio.DevicePlugin;
using WDLocale;

namespace ObsaVio.DeviceViewModel
{
    public class DASUnlockViewModel : DeviceCapabilityBase, IDataErrorInfo
    {
        public DASUnlockViewModel(IDeviceViewModel model) : base(model)
        {
            // DeviceNameLine1 is looked up as a locale key; the second line is appended after a
            // single space only when it is not null.
            FullDeviceName = LocaleMgr.Instance.LookupString(model.DeviceNameLine1, null);
            if (model.DeviceNameLine2 != null)
            {
                FullDeviceName = FullDeviceName + " " + LocaleMgr.Instance.LookupString(model.DeviceNameLine2, null);
            }
            // Starts with no error and the length note shown.
            IsInvalidPassword = false;
            DisablePasswordLengthNote = true;
        }

        public Uri WebpageUri
        {
            get { return new Uri(LocaleMgr.Instance.LookupString("EOL_NOTICE_url", null)); }
        }

        public Uri SupportWebpageUri
        {
            get { return new Uri(LocaleMgr.Instance.LookupString("EOL_LEARN_MORE_url", null)); }
        }

        #region Abstract Overrides
        public override string CapabilityName
        {
            get { return LocaleMgr.Instance.LookupString("UNLOCK_DRIVE_tab", null); }
        }

        public override Uri CapabilityImage
        {
            get { return null; }
        }
        
        public override Uri CapabilityImageSelected
        {
            get { return null; }
        }
        
        public override DeviceCapabilityKind Kind
        {
            get { return DeviceCapabilityKind.Unlock; }
        }

        public string FullDeviceName
        {
            get;
            set;
        }

        public override bool IsEnabled
        {
            // Usable only while the device is locked but not locked out, and has no dummy disk LUN
            // and no security mismatch.
            get { return (!Model.ApolloDeviceModel.HasAnyDummyDiskLUN && Model.ApolloDeviceModel.IsLocked && 
                    !Model.ApolloDeviceModel.IsLockedOut && !Model.ApolloDeviceModel.IsSecurityMismatched); }
        }

        public override bool IsVisible
        {
            // Always reports false and ignores assignments.
            get { return false; }
            set { /* Nop */ }
        }
        #endregion

        public string Hint
        {
            // Read from the device model on every get.
            get { return Model.ApolloDeviceModel.PasswordHint; }
        }

        public bool IsInvalidPassword
        {
            get;
            set;
        }
    
        public bool DisablePasswordLengthNote
        {
            get;
            set;
        }

        protected string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                // New typing clears a previous failure: the error is dropped and the length note
                // returns.
                _password = value;
                IsInvalidPassword = false;
                DisablePasswordLengthNote = true;
                this.NotifyPropertyChanged(() => Password);
                this.NotifyPropertyChanged(() => IsInvalidPassword);
                this.NotifyPropertyChanged(() => DisablePasswordLengthNote);
                UnlockCommand.RaiseCanExecuteChanged();
            }
        }


        public string Error
        {
            get { return null; }
        }

        public string this[string name]
        {
            get 
            {
                string result = null;
                // Only the Password field carries an error, and only after a failed unlock; the
                // text is a fixed key rather than a message.
                if (name == "Password" && IsInvalidPassword)
                    result = "IsInvalidPassword";
                return result;
            }
        }

        public bool CanUnlockDrive
        {
            // Any non-empty text enables the command; length is not checked here.
            get { return (!String.IsNullOrEmpty(Password)); }
        }

        protected virtual void UnlockDevice()
        {
            try
            {
                // Exceptions are written to standard error and otherwise ignored. The IsLocked
                // check below decides the outcome either way.
                Model.ApolloDeviceModel.Unlock(Password);
                if (DeviceViewModel.AppDataModel != null)
                    DeviceViewModel.AppDataModel.UpdateModels();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
            }

            // A device still locked here covers both a wrong password and a thrown exception.
            if (Model.ApolloDeviceModel.IsLocked)
            {
                // The backing field is set directly so that the error stays shown; the command is
                // re-evaluated, since it now has no password to send.
                _password = String.Empty;
                IsInvalidPassword = true;
                DisablePasswordLengthNote = false;
                this.NotifyPropertyChanged(() => Password);
                this.NotifyPropertyChanged(() => IsInvalidPassword);
                this.NotifyPropertyChanged(() => DisablePasswordLengthNote);
                UnlockCommand.RaiseCanExecuteChanged();
            }
        }

        protected RelayCommand<string> unlockCommand;
        /// <summary>
        /// Returns a command that unlocks the drive.
        /// </summary>
        public virtual RelayCommand<string> UnlockCommand
        {
            get
            {
                if (null == unlockCommand)
                {
                    // Created lazily on first access. The string parameter is ignored, and the
                    // Password property is used instead.
                    unlockCommand = new RelayCommand<string>(
                        (param) => UnlockDevice(), (param) => CanUnlockDrive);
                }
                return unlockCommand;
            }
        }
    }
}
