/*
 * Backs the settings tab for a device's standby timer and LED. Times builds the fixed list of
 * timer choices once, reading the device's current StandByTimer and rounding it to a list entry to
 * seed SelectedTime and CanSetTimer. Moving between two real entries writes to the device through
 * SelectedTime's setter. The on/off checkbox handles the UInt32.MaxValue placeholder, which it
 * treats as unchecked, and writes the device itself. The LED checkbox reads and toggles
 * LEDBrightness directly, and each change is confirmed with an information dialog when an
 * application model is present.
 */
using MVVM;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

using ObsaVio;
using ObsaVio.DevicePlugin;
using WDLocale;

namespace ObsaVio.DeviceViewModel
{
    public class DASSleepTimerViewModel : DeviceCapabilityBase
    {
        public DASSleepTimerViewModel(IDeviceViewModel model) : base(model)
        {
        }

        #region Abstract Overrides
        public override string CapabilityName
        {
            get { return LocaleMgr.Instance.LookupString("SETTINGS_tab", null); }
        }

        public override Uri CapabilityImage
        {
            get { return new Uri("pack://application:,,,/DeviceViewModel;component/Resources/icn_settings_up.png", UriKind.Absolute); }
        }

        public override Uri CapabilityImageSelected
        {
            get { return new Uri("pack://application:,,,/DeviceViewModel;component/Resources/icn_settings_down.png", UriKind.Absolute); }
        }

        public override DeviceCapabilityKind Kind
        {
            get { return DeviceCapabilityKind.Settings; }
        }

        public override bool IsEnabled
        {
            // Settings are unavailable while the device has a dummy disk LUN, is locked, is
            // running either drive test or has a security mismatch.
            get { return (!Model.ApolloDeviceModel.HasAnyDummyDiskLUN && !Model.ApolloDeviceModel.IsLocked &&
                                !Model.ApolloDeviceModel.QuickDriveTestInProgress && !Model.ApolloDeviceModel.ExtendedDriveTestInProgress &&
                                !Model.ApolloDeviceModel.IsSecurityMismatched); }
        }

        public override bool IsVisible
        {
            get { return true; }
            set { /* Nop */ }
        }
        #endregion

        /// <summary>
        /// Built on the first read of Times and reused afterwards. Until the view reads Times,
        /// SelectedTime and CanSetTimer stay unset.
        /// </summary>
        private List<SleeperTimeInfo> _times;
        public List<SleeperTimeInfo> Times
        {
            get
            {
                // The device is read on every get, and a failed read is logged and left as null.
                // The value is used only when the list is first built, where null leaves
                // SelectedTime and CanSetTimer unset.
                uint? standByTime = null;
                try
                {
                    standByTime = Model.ApolloDeviceModel.StandByTimer;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }

                if (_times == null)
                {
                    String fmt = LocaleMgr.Instance.LookupString("AFTER_MINUTES_mnu_%1$@", null);
                    _times = new List<SleeperTimeInfo>();

                    // Each entry pairs a displayed minute count with a device value 600 times
                    // larger: 10 gives 6000 and 90 gives 54000.
                    _times.Add(new SleeperTimeInfo(String.Format(fmt, 10), 6000));
                    _times.Add(new SleeperTimeInfo(String.Format(fmt, 15), 9000));
                    _times.Add(new SleeperTimeInfo(String.Format(fmt, 30), 18000));
                    _times.Add(new SleeperTimeInfo(String.Format(fmt, 45), 27000));
                    _times.Add(new SleeperTimeInfo(String.Format(fmt, 90), 54000));

                    if (standByTime.HasValue)
                    {
                        // The device value is rounded up to the next list entry: 7000 becomes 9000
                        // and selects the 15 entry. A value of 0 or anything above 54000 reaches
                        // the final branch and becomes UInt32.MaxValue, which has no list entry.
                        if (standByTime > 0 && standByTime <= 6000)
                            standByTime = 6000;
                        else if (standByTime > 6000 && standByTime <= 9000)
                            standByTime = 9000;
                        else if (standByTime > 9000 && standByTime <= 18000)
                            standByTime = 18000;
                        else if (standByTime > 18000 && standByTime <= 27000)
                            standByTime = 27000;
                        else if (standByTime > 27000 && standByTime <= 54000)
                            standByTime = 54000;
                        else
                            standByTime = UInt32.MaxValue;

                        // For MaxValue no entry matches, so a placeholder with an empty label is
                        // used. The old selection is null on this first assignment, so the setter
                        // does not write back to the device.
                        SelectedTime = _times.LastOrDefault(x => x.ActualTime == standByTime.Value);
                        if (SelectedTime == null)
                            SelectedTime = new SleeperTimeInfo("", UInt32.MaxValue);

                        // The timer command is enabled only when the device value mapped to a real
                        // entry.
                        CanSetTimer = (standByTime != UInt32.MaxValue);
                    }
                }

                return _times;
            }
        }

        private SleeperTimeInfo _selectedTime;
        public SleeperTimeInfo SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                SleeperTimeInfo old = _selectedTime;
                _selectedTime = value;

                // The device is written only when moving from one real entry to another. The first
                // assignment (old is null) and any change into or out of the MaxValue placeholder
                // skip the write; IsSleepTimerChecked performs its own write for those. This
                // setter raises no change notification of its own.
                if (old != null && old.ActualTime != UInt32.MaxValue && _selectedTime.ActualTime != UInt32.MaxValue)
                {
                    SetSleepTimer();
                    if (Model.AppDataModel != null)
                    {
                        Model.AppDataModel.ShowDialog(new InformationViewModel(Model.AppDataModel.ApplicationTitle,
                            LocaleMgr.Instance.LookupString("TIMER_SET_inf", null)));
                    }
                }
                  
            }
        }

        public bool IsSleepTimerChecked
        {
            // Checked means a real entry is selected; null or the MaxValue placeholder reads as
            // unchecked.
            get { return (SelectedTime != null && SelectedTime.ActualTime != UInt32.MaxValue); }
            set
            {
                // The assigned value is not read; the setter flips the state based on the current
                // selection. Turning on picks the 18000 (30) entry. The old selection is the
                // placeholder, so the SelectedTime setter skips its write and SetSleepTimer is
                // called here instead.
                if (SelectedTime.ActualTime == UInt32.MaxValue)
                {
                    SelectedTime = _times.LastOrDefault(x => x.ActualTime == 18000);
                    CanSetTimer = true;
                    SetSleepTimer();
                    if (Model.AppDataModel != null)
                    {
                        Model.AppDataModel.ShowDialog(new InformationViewModel(Model.AppDataModel.ApplicationTitle,
                            LocaleMgr.Instance.LookupString("TIMER_ON_inf", null)));
                    }
                }
                else
                {
                    // Turning off selects a fresh placeholder, so SetSleepTimer writes
                    // UInt32.MaxValue to the device.
                    SelectedTime = new SleeperTimeInfo("", UInt32.MaxValue);
                    CanSetTimer = false;
                    SetSleepTimer();
                    if (Model.AppDataModel != null)
                    {
                        Model.AppDataModel.ShowDialog(new InformationViewModel(Model.AppDataModel.ApplicationTitle,
                            LocaleMgr.Instance.LookupString("TIMER_OFF_inf", null)));
                    }               
                }
                // Raised here because the SelectedTime setter raises nothing itself.
                NotifyPropertyChanged(() => SelectedTime);
            }
        }

        protected bool _canSetTimer;
        public bool CanSetTimer
        {
            get { return _canSetTimer; }
            set
            {
                _canSetTimer = value;
                NotifyPropertyChanged(() => CanSetTimer);
                // SetSleepTimerCommand takes its enabled state from this flag, so each change
                // re-queries it.
                SetSleepTimerCommand.RaiseCanExecuteChanged();
            }
        }


        public bool IsLEDSupported
        {
            get { return Model.IsLEDSupported; }
        }
        public bool IsLEDChecked
        {
            get
            {
                // 128 and above is on, the same threshold the setter switches at.
                return Model.ApolloDeviceModel.LEDBrightness >= 128;
            }
            set
            {
                // Toggles at the same 128 threshold: below it the LED goes to full 255, otherwise
                // to 0. Any failure is swallowed, and the notification below still fires so the
                // checkbox re-reads the device's brightness.
                try
                {
                    if (Model.ApolloDeviceModel.LEDBrightness < 128)
                    {
                        Model.ApolloDeviceModel.LEDBrightness = 255;
                        if (Model.AppDataModel != null)
                        {
                            Model.AppDataModel.ShowDialog(new InformationViewModel(Model.AppDataModel.ApplicationTitle,
                                LocaleMgr.Instance.LookupString("LED_ON_inf", null)));
                        }
                    }
                    else
                    {
                        Model.ApolloDeviceModel.LEDBrightness = 0;
                        if (Model.AppDataModel != null)
                        {
                            Model.AppDataModel.ShowDialog(new InformationViewModel(Model.AppDataModel.ApplicationTitle,
                                LocaleMgr.Instance.LookupString("LED_OFF_inf", null)));
                        }
                    }
                }
                catch { }

                NotifyPropertyChanged(() => IsLEDChecked);
            }
        }

        /// <summary>
        /// Requires SelectedTime to be set. With the placeholder selected, the value written is
        /// UInt32.MaxValue.
        /// </summary>
        protected virtual void SetSleepTimer()
        {
            Model.ApolloDeviceModel.StandByTimer = SelectedTime.ActualTime;
        }

        protected RelayCommand setSleepTimerCommand;
        /// <summary>
        /// Returns a command to set the sleep timer value
        /// </summary>
        public virtual RelayCommand SetSleepTimerCommand
        {
            get
            {
                if (null == setSleepTimerCommand)
                {
                    setSleepTimerCommand = new RelayCommand(
                        (param) => { SetSleepTimer();

                        // Reads the device's value back after the write. If it reports
                        // UInt32.MaxValue, the command is disabled and the checkbox is told to
                        // re-read its state.
                        if (Model.ApolloDeviceModel.StandByTimer == UInt32.MaxValue)
                        {
                            CanSetTimer = false;
                            NotifyPropertyChanged(() => IsSleepTimerChecked);
                        }
                        
                        },
                        (param) => CanSetTimer);
                }
                return setSleepTimerCommand;
            }
        }
    }
}
