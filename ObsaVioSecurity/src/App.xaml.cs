using System.Windows;
using ObsaVio.DeviceLayer;
using ObsaVio.Security.ViewModels;
using WDLocale;

namespace ObsaVio.Security
{
    /// <summary>
    /// Starts the program: loads its string table, creates the shared model and the main window,
    /// and adds the drives present.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LocaleMgr.LoadLocale("ObsaVioSecurity", "ObsaVio Security", "ObsaVioSecurity.tmx");

            SecurityModel model = new SecurityModel(new DeviceManager());
            MainWindow = new MainWindow { DataContext = new SecurityViewModel(model) };
            MainWindow.Show();
            model.UpdateModels();
        }
    }
}
