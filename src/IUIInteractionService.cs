/*
 * Gathers the window-side actions a view model needs: dialogs, closing, reboot handling, UI-thread
 * dispatch and the main window handle.
 */
using System;
using System.Windows;

namespace InstallerUI
{
    public interface IUIInteractionService
    {
        void ShowMessageBox(String message);
        void CloseUIAndExit();
        MessageBoxResult ShowYesNoDialog(String message);
        void HandleRebootAction();
        void RunOnUIThread(Action body);
        IntPtr GetMainWindowHandle();
    }
}
