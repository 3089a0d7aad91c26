/*
 * Loads the RTF licence file named by the view model's EulaPath into the EulaText document when
 * the window loads, and closes the window on request.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace InstallerUI
{
    /// <summary>
    /// Shows the RTF file at the DataContext's EulaPath, read-only.
    /// </summary>
    public partial class EulaWindow : Window
    {
        public EulaWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Throws InvalidCastException unless DataContext already holds an
            // IInstallerMainWindowViewModelInterface when this runs.
            string path = ((IInstallerMainWindowViewModelInterface)DataContext).EulaPath;

            using (FileStream stream = File.OpenRead(path))
            {
                // The range spans the whole document, so loading replaces its content rather than
                // appending.
                new TextRange(EulaText.Document.ContentStart, EulaText.Document.ContentEnd).Load(stream, DataFormats.Rtf);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
