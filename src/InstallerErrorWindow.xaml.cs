using System.Windows;

namespace InstallerUI
{
    /// <summary>
    /// Shows the failure details of the view model it is given as DataContext.
    /// </summary>
    public partial class InstallerErrorWindow : Window
    {
        public InstallerErrorWindow()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
