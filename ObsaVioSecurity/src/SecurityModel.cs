/*
 * Keeps a list of drive view models in step with the device layer and holds the program-wide
 * selected drive. SecurityModel subscribes to the device layer's arrival and removal events and
 * forwards them to DevicesViewModel. DevicesViewModel asks the plugin manager for a view model for
 * each device, then adds, reuses or removes list entries on the UI dispatcher. When a drive
 * reappears and its new view model equals a listed one, the listed one takes the new device model
 * and may complete a pending operation; a drive waiting for re-enumeration stays listed when it is
 * removed. The selection is stored once in SecurityModel and read through both DevicesViewModel
 * and SecurityViewModel, which also exposes window state and the close, help and about commands.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaVio.DevicePlugin;
using System.IO;
using System.Runtime.ExceptionServices;
using MVVM;
using ObsaVio.DeviceLayer;
using WDLocale;

using WDUpdateUI;

namespace ObsaVio.Security.ViewModels
{
    /// <summary>
    /// The program's shared data model: the drive list and the selected drive, fed by the device
    /// layer, and what the drives' view models ask of the program.
    /// </summary>
    class SecurityModel : IAppDataModel
    {
        /// <summary>
        /// Supplies both the arrival and removal events wired in the constructor and the device
        /// list read by UpdateModels.
        /// </summary>
        readonly DeviceManager DeviceLayer;

        public SecurityModel(DeviceManager deviceLayer)
        {
            DeviceLayer = deviceLayer;
            // Created before the handlers are attached, because both handlers call into it.
            DevicesViewModel = new DevicesViewModel(this);
            // Arrivals are added with refresh set, so a listed view model that matches a returning
            // drive has its commands, badges and selection re-evaluated.
            DeviceLayer.DeviceArrived += model => DevicesViewModel.AddDevice(model, true);
            DeviceLayer.DeviceRemoved += model => DevicesViewModel.RemoveDevice(model);
        }

        public DevicesViewModel DevicesViewModel { get; private set; }

        /// <summary>
        /// Plain storage; DevicesViewModel.SelectedDevice decides what is written here, and
        /// SecurityViewModel reads it.
        /// </summary>
        public IDeviceViewModel SelectedDevice { get; set; }

        public string ApplicationTitle
        {
            // Looked up on every read rather than cached.
            get { return LocaleMgr.Instance.LookupString("APPLICATION_TITLE", null); }
        }

        /// <summary>
        /// Known devices go through the same AddDevice path as arrivals, so a device already listed
        /// is matched and refreshed rather than added twice; RefreshDeviceViews then refreshes
        /// every listed view model once more.
        /// </summary>
        public void UpdateModels()
        {
            foreach (IDeviceModel model in DeviceLayer.Devices)
            {
                DevicesViewModel.AddDevice(model, true);
            }
            DevicesViewModel.RefreshDeviceViews();
        }

        /// <summary>
        /// Shows the dialog as a message box over the main window, with an error icon for an
        /// ErrorViewModel.
        /// </summary>
        public void ShowDialog(InformationViewModel dialog)
        {
            // Invoke is synchronous and the message box is modal, so the caller is blocked until
            // the user dismisses it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                MessageBox.Show(Application.Current.MainWindow, dialog.Message, dialog.Title, MessageBoxButton.OK,
                    (dialog is ErrorViewModel) ? MessageBoxImage.Error : MessageBoxImage.Information)));
        }
    }//End SecurityModel

    /// <summary>
    /// Owns the collection of drive view models that the UI binds to; AddDevice and RemoveDevice
    /// change it only inside dispatcher calls, and the selection it exposes is stored in the
    /// SecurityModel passed in.
    /// </summary>
    class DevicesViewModel : ObservableObject
    {
        readonly SecurityModel Model;

        public DevicesViewModel(SecurityModel model)
        {
            Model = model;
            Devices = new ObservableCollection<IDeviceViewModel>();
        }

        public ObservableCollection<IDeviceViewModel> Devices { get; private set; }

        /// <summary>
        /// Returns true whenever the plugin manager produced a view model, whether it was appended
        /// or matched a listed one; false means the device gets no entry at all.
        /// </summary>
        public bool AddDevice(IDeviceModel model, bool refresh)
        {
            bool deviceViewModelCreated = false;
            IDeviceViewModel viewmodel = null;

            // A new view model is created on every call; if an equal one is already listed, the
            // listed instance replaces it below and this one is dropped.
            if (PluginManager.TryCreateDasDeviceViewModel(model, model.VendorID, model.ProductID, out viewmodel))
            {
                deviceViewModelCreated = true;

                // Add the shared data model
                viewmodel.AppDataModel = Model;

                // The collection is changed synchronously on the UI thread, where a WPF-bound
                // ObservableCollection must be changed.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // First throws InvalidOperationException when no listed view model equals the
                    // new one, which sends control to the catch that appends it; on a match the
                    // listed instance keeps its state across the reconnect.
                    try
                    {
                        // look for a device that has been removed earlier
                        viewmodel = Devices.First(x => x.Equals(viewmodel));
                        // Rebound before the refresh, so the refresh reads the reattached drive's
                        // state.
                        viewmodel.DeviceModel = model;

                        if (refresh)
                        {
                            RefreshDeviceViewModel(viewmodel);
                        }

                        if (viewmodel is IDASViewModel) {	
                            IDASViewModel dasViewModel = viewmodel as IDASViewModel;	
                            // A pending operation is completed only after the drive is back and no
                            // longer waiting for re-enumeration; RemoveDevice keeps such a view
                            // model listed so this lookup can find it.
                            if(dasViewModel.WaitingForReEnumeration == false && dasViewModel.PendingOperation == true)	{
                                dasViewModel.CompletePendingOperation(Model);	
                            }
                        }

                    }///End try
                    catch (System.InvalidOperationException)
                    {
                        //This is a new drive the IDeviceViewModel has not been attached to the Devices collection
                        viewmodel.DeviceModel = model;
                        // An appended view model is not passed through RefreshDeviceViewModel,
                        // unlike a matched one.
                        Devices.Add(viewmodel);

                        // Always select the first (unselected) device
                        if (SelectedDevice == null)
                        {
                            // Goes through the SelectedDevice setter, so the device is selected
                            // only if its SelectCommand can execute.
                            SelectedDevice = viewmodel;
                        }

                    }//End catch InvalidOperationException for Devices.First

                } ));
            }

            return deviceViewModelCreated;
        }//End of AddDevice          

        public void RemoveDevice(IDeviceModel model)
        {
            IDeviceViewModel viewmodel = null;

            // The new view model serves only as a key to find the listed one; it is given the
            // device model before the comparison.
            if (PluginManager.TryCreateDasDeviceViewModel(model, model.VendorID, model.ProductID, out viewmodel))
            {
                viewmodel.DeviceModel = model;

                // Try to remove the item
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            bool shouldRemove = true;
                            // No match raises InvalidOperationException, caught below as a device
                            // that was never listed.
                            viewmodel = Devices.First(x => x.Equals(viewmodel));
                            if (viewmodel is IDASViewModel)
                            {
                                // Do not remove the Device VM, if status is "Waiting for Enumeration"
                                shouldRemove = !(viewmodel as IDASViewModel).WaitingForReEnumeration;
                            }

                            if (shouldRemove)
                            {
                                // SelectedDevice is left untouched here, so the selection can
                                // still refer to a removed drive.
                                Devices.Remove(viewmodel);
                            }



                        }
                        catch (System.InvalidOperationException)
                        {
                            // device not present in list
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is only written to standard error.
                            Console.Error.WriteLine(ex.Message);
                        }

                    }));


            }
        }

        /// <summary>
        /// Order matters: enabled states are refreshed first, because the selection step below
        /// picks capabilities by IsEnabled.
        /// </summary>
        protected void RefreshDeviceViewModel(IDeviceViewModel deviceviewmodel)
        {
            try
            {
                //1. Force the Command Properties to be re-evaluated for the enabled innerstate
                foreach (IDeviceCapability uicommand in deviceviewmodel.SecurityCapabilities)
                {
                    uicommand.RefreshIsEnabled();
                }

                deviceviewmodel.RefreshBadges();

                // Null for a device view model of another kind, which has no drive state to check.
                IDASViewModel dasDeviceViewModel = deviceviewmodel as IDASViewModel;

                // Only when the drive has no dummy-disk LUN and is neither locked nor
                // security-mismatched, or is not a DAS drive, is the current capability kept, as
                // long as it is still visible. In any of those three states the selection is always
                // reset to the first enabled capability, which is null when none is enabled.
                if (dasDeviceViewModel == null || !(dasDeviceViewModel.ApolloDeviceModel.HasAnyDummyDiskLUN || dasDeviceViewModel.ApolloDeviceModel.IsLocked || dasDeviceViewModel.ApolloDeviceModel.IsSecurityMismatched))
                {
                    // 2. Re-evaluate the selection of the current device
                    if (deviceviewmodel.SelectedCapability != null && !deviceviewmodel.SelectedCapability.IsVisible)
                    {
                        deviceviewmodel.SelectedCapability = deviceviewmodel.SecurityCapabilities.FirstOrDefault(x => x.IsEnabled);
                        deviceviewmodel.SelectedSecurityCapability = deviceviewmodel.SecurityCapabilities.FirstOrDefault(x => x.IsEnabled);
                    }

                }
                else
                {
                    deviceviewmodel.SelectedCapability = deviceviewmodel.SecurityCapabilities.FirstOrDefault(x => x.IsEnabled);
                    deviceviewmodel.SelectedSecurityCapability = deviceviewmodel.SecurityCapabilities.FirstOrDefault(x => x.IsEnabled);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the refresh at the failing step and is only written to
                // standard error, so later steps may not have run.
                Console.Error.WriteLine(ex.Message);
            }
        }//End RefreshDeviceViewModel

        public void RefreshDeviceViews()
        {
            // Go through connected devices              
            foreach (IDeviceViewModel vm in Devices.ToArray())
            {
                // Devices is copied to an array first, so the collection changing during a refresh
                // cannot break the enumeration.
                RefreshDeviceViewModel(vm);
            }
        }

        public IDeviceViewModel SelectedDevice
        {
            get { return Model.SelectedDevice; }
            set
            {
                // A non-null device is stored only if its SelectCommand can execute and runs
                // without throwing; otherwise the earlier selection stays and the exception is
                // swallowed. Null always clears the selection.
                if (value != null)
                {
                    if (value.SelectCommand.CanExecute(null))
                    {
                        try
                        {
                            value.SelectCommand.Execute(null);
                            Model.SelectedDevice = value;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    Model.SelectedDevice = value;
                }

                // Raised on every set, including a rejected one, through the calling thread's
                // dispatcher, so bindings re-read the stored selection.
                NotifyPropertyChanged(System.Windows.Threading.Dispatcher.CurrentDispatcher, () => SelectedDevice);
            }
        }
    }//End DevicesViewModel

    /// <summary>
    /// SecurityViewModel
    /// </summary>
    class SecurityViewModel : ObservableObject
    {
        #region [ Data Members ]
        private bool _isEnabled;        
        readonly SecurityModel Model;

        #endregion


        #region [ ICommand Members ]

        protected ICommand closeCommand;
        protected ICommand helpCommand;
        protected ICommand aboutCommand;

        #endregion

        #region [ Constructor ]
        public SecurityViewModel(SecurityModel model)
        {
            // Starts true, so Cursor reports "Arrow" until the flag is cleared.
            IsEnabled = true;
            Model = model;
        }

        #endregion

        #region [ SecurityViewModel Properties ]

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;

            }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged(() => IsEnabled);
                // Cursor is derived from IsEnabled, so it is notified along with it.
                NotifyPropertyChanged(() => Cursor);
            }
        }//End IsEnabled

        public string Cursor
        {
            get
            {
                if (IsEnabled == false)
                {
                    return "Wait";
                }
                return "Arrow";
            }
        }//End Cursor

        public DevicesViewModel DevicesViewModel
        {
            get { return Model.DevicesViewModel; }
        }//End DevicesViewModel

        public IDeviceViewModel SelectedDevice
        {
            get { return Model.SelectedDevice; }
            set
            {
                // The assigned value is not stored; the setter only raises a notification, and the
                // getter reads the selection kept in SecurityModel.
                NotifyPropertyChanged(() => SelectedDevice);
            }

        }//End SelectedDevice

        public string ApplicationTitle
        { get { return Model.ApplicationTitle; } }


        #endregion

        #region [ ICommand Properties ]

        /// <summary>
        /// Each command is built on first read and cached in its protected field, so every read
        /// returns the same instance; the properties are virtual so a subclass can supply others.
        /// </summary>
        public virtual ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    // Ends the application with exit code 0.
                    closeCommand = new RelayCommand(param => Application.Current.Shutdown(0));
                }

                return closeCommand;
            }
        }

        public virtual ICommand HelpCommand
        {
            get
            {
                if (helpCommand == null)
                {
                    // The file name comes from the locale string table and is combined with the
                    // locale directory each time the command runs, then the path is handed to
                    // Process.Start.
                    helpCommand = new RelayCommand(param => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(WDLocale.LocaleMgr.Instance.LocaleDir, WDLocale.LocaleMgr.Instance.LookupString("WD_Secutity_Help_HTML_inf", null)))));
                }

                return helpCommand;

            }
        }

        public virtual ICommand AboutCommand
        {
            get
            {
                if (aboutCommand == null)
                {
                    aboutCommand = new RelayCommand(param =>
                        {
                            // The dialog uses the main window's font and is owned by it;
                            // ShowDialog blocks until the dialog is closed.
                            About aboutDlg = new About()
                            {
                                FontFamily = Application.Current.MainWindow.FontFamily,
                                Owner = System.Windows.Application.Current.MainWindow
                            };

                            aboutDlg.ShowDialog();
                        });
                }

                return aboutCommand;
            }
        }
        #endregion
    }//End of SecurityViewModel      
}//E/Namespace ObsaVio.Security.ViewModels
