using System.Windows;

namespace ObsaVio.Security
{
    /// <summary>
    /// The main window; its DataContext is the SecurityViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
