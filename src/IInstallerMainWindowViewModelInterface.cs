/*
 * Defines what a main installer window binds to: commands for install, uninstall, update, opening
 * links, text files and the license, plus read-only state such as operation type, detected state,
 * version, progress and failure details. Because it extends INotifyPropertyChanged,
 * implementations can report changes to these getter-only properties.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel;
using WebRedirection;

namespace InstallerUI
{
    public interface IInstallerMainWindowViewModelInterface : INotifyPropertyChanged
    {
        RelayCommand InstallCommand { get; }
        RelayCommand UninstallCommand { get; }
        RelayCommand UpdateCommand { get; }
        RelayCommand<LinkType> OpenLink { get; }
        RelayCommand<String> OpenTextFile { get; }
        RelayCommand ShowEulaCommand { get; }
        InstallOperationType InstallerOperation { get; }
        Version CurrentVersion { get; }
        InstallationState State { get; }
        Boolean Downgrade { get; }
        Boolean Server { get; }
        Boolean RestrictedProduct { get; }
        String RestrictedProductName { get; }
        /// <summary>
        /// LocalProgress and GlobalProgress are plain ints, and the interface sets no range for
        /// them.
        /// </summary>
        int LocalProgress { get; }
        int GlobalProgress { get; }
        String CurrentPackage { get; }
        Boolean Installing { get; }
        Boolean InstallationFailed { get; }
        String InstallationError { get; }
        String FailedInstallationLog { get; }
        string EulaPath { get; }
    }
}
