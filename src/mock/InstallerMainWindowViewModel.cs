/*
 * Returns fixed sample values for every member of the main window interface, so a view has
 * something to bind against without a running installer. Every getter returns a constant or a
 * newly built object, and nothing is stored.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel;
using WebRedirection;

namespace InstallerUI.mock
{
    /// <summary>
    /// ViewModelBase supplies the INotifyPropertyChanged part of the interface; no change events
    /// are raised here because no value ever changes.
    /// </summary>
    [DesignTimeVisible(true)]
    class InstallerMainWindowViewModel : ViewModelBase, IInstallerMainWindowViewModelInterface
    {
        /// <summary>
        /// Each command getter returns null, so controls bound to these commands have nothing to
        /// execute.
        /// </summary>
        public RelayCommand InstallCommand
        {
            get { return null; }
        }

        public RelayCommand UninstallCommand
        {
            get { return null; }
        }

        public RelayCommand UpdateCommand
        {
            get { return null; }
        }

        public RelayCommand<LinkType> OpenLink
        {
            get { return null; }
        }

        public RelayCommand<String> OpenTextFile
        {
            get { return null; }
        }


        public RelayCommand ShowEulaCommand
        {
            get { return null; }
        }

        /// <summary>
        /// Together with InstallationFailed returning true, these values describe a failed
        /// uninstall.
        /// </summary>
        public InstallOperationType InstallerOperation
        {
            get { return InstallOperationType.Uninstall; }
        }

        public Version CurrentVersion
        {
            // Each read builds a new Version instance, but Version equality compares components,
            // so the reads still compare equal.
            get { return new Version(0, 12, 6666, 1); }
        }

        public InstallationState State
        {
            get { return InstallationState.Initializing; }
        }

        public Boolean Downgrade
        {
            get { return false; }
        }

        public Boolean Server
        {
            get { return false; }
        }

        public Boolean RestrictedProduct
        {
            get { return false; }
        }

        public String RestrictedProductName
        {
            get { return "ABC"; }
        }

        /// <summary>
        /// With LocalProgress at 50 and GlobalProgress at 75, both progress values show partly
        /// complete.
        /// </summary>
        public int LocalProgress
        {
            get { return 50; }
        }

        public int GlobalProgress
        {
            get { return 75; }
        }

        public String CurrentPackage
        {
            get { return "AAAA"; }
        }

        public Boolean Installing
        {
            get { return false; }
        }

        public Boolean InstallationFailed
        {
            get { return true; }
        }

        /// <summary>
        /// InstallationErrorCode is not declared on the interface, so callers can read it only
        /// through this class type.
        /// </summary>
        public String InstallationErrorCode
        {
            get { return "1603"; }
        }

        public String InstallationError
        {
            get
            {
                return "Update corresponding to KB2919355 needs to be installed before you can install this product on Windows 8.1 or Windows Server 2012 R2.";
            }
        }

        public String FailedInstallationLog
        {
            get { return "C:\\log.txt"; }
        }

        /// <summary>
        /// EulaPath returns a fixed absolute path, and nothing here checks that the file exists.
        /// </summary>
        public string EulaPath
        {
            get { return "h:\\git\\zenbevel\\ATI\\ap_freemium\\src\\Installer\\InstallerUI\\Eula\\eula.rtf"; }
        } 
    }
}
