using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace InstallerUI
{
    /// <summary>
    /// The installer's main window and the view model's way to the UI. The view model calls in
    /// from Burn's engine thread and from its own continuations, so every call runs on the
    /// window's dispatcher.
    /// </summary>
    public partial class InstallerMainWindow : Window, IUIInteractionService
    {
        public InstallerMainWindow()
        {
            InitializeComponent();
        }

        public void ShowMessageBox(string message)
        {
            Dispatcher.Invoke(() => MessageBox.Show(this, message, Properties.Resources.ApplicationTitle));
        }

        public void CloseUIAndExit()
        {
            Dispatcher.Invoke(Close);
        }

        public MessageBoxResult ShowYesNoDialog(string message)
        {
            return Dispatcher.Invoke(() => MessageBox.Show(
                this, message, Properties.Resources.ApplicationTitle, MessageBoxButton.YesNo));
        }

        public void HandleRebootAction()
        {
            Process.Start("shutdown", "/r /t 0");
        }

        public void RunOnUIThread(Action body)
        {
            Dispatcher.Invoke(body);
        }

        public IntPtr GetMainWindowHandle()
        {
            return Dispatcher.Invoke(() => new WindowInteropHelper(this).Handle);
        }
    }
}
