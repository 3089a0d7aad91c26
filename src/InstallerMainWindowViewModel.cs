/*
 * Drives the bootstrapper UI through the engine's detect, plan and apply phases. The constructor
 * attaches handlers to the engine events. The detect handlers set State, InstallerOperation,
 * Downgrade, RelatedVersion and the restricted-product flags. DetectComplete then either plans at
 * once or waits for one of the commands, and each command only calls Plan. PlanComplete calls
 * Apply, and the apply events fill the progress, package and error properties through
 * InteractionService.RunOnUIThread. ApplyComplete sends statistics, then either shows the failure
 * or handles a restart and closes the UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.ComponentModel.Composition;
using System.Management;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using InstallerUI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;
using WebRedirection;

namespace InstallerUI
{
    /// <summary>
    /// NonShared makes MEF create a fresh view model for each import instead of sharing one.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class InstallerMainWindowViewModel : ViewModelBase, IInstallerMainWindowViewModelInterface
    {
        private readonly BootstrapperApplication _bootstrapper;
        private readonly Engine _engine;
        private readonly InstallerStatistics _statistics;
        /// <summary>
        /// Each command is built lazily in its getter and cached here, so RaiseCanExecuteChanged
        /// calls reach the same instance the view binds to.
        /// </summary>
        private RelayCommand _installCommand;
        private RelayCommand _uninstallCommand;
        private RelayCommand _updateCommand;
        private RelayCommand<LinkType> _openLink;
        private RelayCommand<object> _openSimpleUrl;
        private RelayCommand<string> _openTextFile;
        private RelayCommand _openFailedDetails;
        private RelayCommand _showEulaCommand;
        private Version _relatedVersion;
        private InstallOperationType _installerOperation;
        private Version _currentVersion;
        private InstallationState _state;
        private bool _downgrade;
        private bool _server;
        private bool _restrictedProduct;
        private string _restrictedProductName;
        private int _localProgress;
        private int _globalProgress;
        private string _currentPackage;
        private bool _installing;
        private bool _installationFailed;
        private string _installationError;
        private string _installationErrorCode;
        private string _failedInstallationLog;
        private string _eulaPath;

        /// <summary>
        /// MEF fills this property after the importing constructor returns. The constructor body
        /// never reads it; only the event handlers registered there do.
        /// </summary>
        [Import]
        private IUIInteractionService InteractionService { get; set; }

        [ImportingConstructor]
        public InstallerMainWindowViewModel(BootstrapperApplication bootstrapper, Engine engine)
        {
            _bootstrapper = bootstrapper;
            _engine = engine;
            // CurrentVersion reads the executing assembly's version here and caches it for the
            // rest of the view model.
            _statistics = new InstallerStatistics(CurrentVersion);

            engine.StringVariables["Prerequisite"] = "1";
            engine.StringVariables["InstallLevel"] = "100";

            #region Events

            // Gives the first guess of the operation from whether the bundle is installed.
            // DetectRelatedBundle may later replace it with Upgrade or Update.
            bootstrapper.DetectBegin += (_, ea) =>
            {
                LogEvent("DetectBegin", ea);

                InteractionService.RunOnUIThread(() =>
                {
                    // The WMI query in IsServerVersion runs inside the UI-thread callback.
                    Server = IsServerVersion();

                    if (ea.Installed)
                    {
                        State = InstallationState.DetectedPresent;
                        InstallerOperation = InstallOperationType.Uninstall;
                    }
                    else
                    {
                        State = InstallationState.DetectedAbsent;
                        InstallerOperation = InstallOperationType.Install;
                    }
                });
            };

            // When the local payload file is missing and a download source is known, the engine is
            // told to download. Otherwise Result keeps the engine's default.
            bootstrapper.ResolveSource += (_, ea) =>
            {
                LogEvent("ResolveSource", ea);

                if (!File.Exists(ea.LocalSource) && !string.IsNullOrEmpty(ea.DownloadSource))
                {
                    ea.Result = Result.Download;
                }
            };

            // A nonzero status records a download error naming the payload. ApplyComplete fills an
            // error only when none exists, so this message is kept.
            bootstrapper.CacheAcquireComplete += (_, ea) =>
            {
                LogEvent("CacheAcquireComplete", ea);

                if (ea.Status != 0)
                {
                    InstallationError = string.Format(
                        Resources.InstallerDownloadFailed, ea.PayloadId);
                }
            };

            bootstrapper.DetectRelatedBundle += (_, ea) =>
            {
                LogEvent("DetectRelatedBundle", ea);

                // Because of the OR-assignment, one related bundle reporting a downgrade keeps
                // Downgrade true for every later event.
                Downgrade |= ea.Operation == RelatedOperation.Downgrade;

                if (ea.Operation == RelatedOperation.MajorUpgrade || ea.Operation == RelatedOperation.MinorUpdate)
                {
                    InteractionService.RunOnUIThread(() =>
                    {
                        RelatedVersion = ea.Version;
                        // Only the major parts are compared. For example, related 1.4 against
                        // current 2.0 gives Upgrade, while related 2.3 against current 2.5 gives
                        // Update.
                        InstallerOperation = RelatedVersion.Major < CurrentVersion.Major
                            ? InstallOperationType.Upgrade
                            : InstallOperationType.Update;
                    });
                }
            };

            bootstrapper.DetectComplete += (s, ea) =>
            {
                LogEvent("DetectComplete");

                // The restricted-product scan runs before DetectComplete, which reads
                // RestrictedProduct to decide whether an unattended run may plan.
                HandleRestrictedProducts();

                DetectComplete(s, ea);
            };

            bootstrapper.PlanComplete += (_, ea) =>
            {
                LogEvent("PlanComplete", ea);

                // A negative status means planning failed, so Apply is skipped. On success the
                // main window handle becomes the parent for engine UI.
                if (ea.Status >= 0)
                {
                    _engine.Apply(InteractionService.GetMainWindowHandle());
                }
            };

            bootstrapper.ApplyBegin += (_, ea) =>
            {
                LogEvent($"ApplyBegin: {InstallerOperation}");

                // Display values of Passive and above (Passive and Full) open the uninstall
                // feedback link, but only on uninstall.
                if (InstallerOperation == InstallOperationType.Uninstall && bootstrapper.Command.Display >= Display.Passive)
                {
                    InteractionService.RunOnUIThread(() => OpenLink.Execute(LinkType.BackupUninstallFeedback));
                }

                InteractionService.RunOnUIThread(() =>
                {
                    // The bundle-wide log is the default failure log. ExecutePackageComplete swaps
                    // in the failing package's own log.
                    FailedInstallationLog = engine.StringVariables["WixBundleLog"];
                    Installing = true;
                });
            };

            bootstrapper.ExecutePackageBegin += (_, ea) =>
            {
                LogEvent("ExecutePackageBegin", ea);

                InteractionService.RunOnUIThread(() => CurrentPackage = ea.PackageId);
            };

            bootstrapper.ExecutePackageComplete += (_, ea) =>
            {
                LogEvent("ExecutePackageComplete", ea);

                // On a nonzero package status, the failure log points at that package's log
                // variable and the error text is filled from the status. CurrentPackage is cleared
                // in both cases.
                if (ea.Status != 0)
                {
                    string variableName = $"WixBundleLog_{ea.PackageId}";
                    InteractionService.RunOnUIThread(() =>
                    {
                        FailedInstallationLog = engine.StringVariables[variableName];
                        FillInstallationError(ea.Status);
                    });
                }

                InteractionService.RunOnUIThread(() => CurrentPackage = string.Empty);
            };

            bootstrapper.ExecuteProgress += (_, ea) =>
            {
                LogEvent("ExecuteProgress", ea);

                InteractionService.RunOnUIThread(() =>
                {
                    // ProgressPercentage tracks the current package, while OverallPercentage
                    // covers the whole apply.
                    LocalProgress = ea.ProgressPercentage;
                    GlobalProgress = ea.OverallPercentage;
                });
            };

            // This async handler awaits the statistics calls. Send failures are caught and logged,
            // so they never stop the failure display or the close that follows.
            bootstrapper.ApplyComplete += async (_, ea) =>
            {
                LogEvent("ApplyComplete", ea);

                if (ea.Status != 0)
                {
                    try
                    {
                        await _statistics.SendFail(ea.Status);
                    }
                    catch (Exception e)
                    {
                        _engine.Log(LogLevel.Error, $"Failed to send statistics: {e.Message}");
                    }

                    InteractionService.RunOnUIThread(() =>
                    {
                        // An earlier download or package error is more specific than the overall
                        // apply status, so it is not overwritten.
                        if (string.IsNullOrEmpty(InstallationError))
                        {
                            FillInstallationError(ea.Status);
                        }

                        // On failure the UI stays open; CloseUIAndExit is reached only on the
                        // success path.
                        InstallationFailed = true;
                    });
                }
                else
                {
                    try
                    {
                        switch (InstallerOperation)
                        {
                            case InstallOperationType.Install:
                                await _statistics.SendInstall();
                                break;

                            case InstallOperationType.Uninstall:
                                await _statistics.SendUninstall();
                                break;

                            case InstallOperationType.Upgrade:
                                await _statistics.SendUpgrade(RelatedVersion);
                                break;

                            case InstallOperationType.Update:
                                await _statistics.SendUpdate(RelatedVersion);
                                break;
                        }

                        // The client id is persisted after install, upgrade and update, but not
                        // after uninstall.
                        if (InstallerOperation != InstallOperationType.Uninstall)
                        {
                            _statistics.SaveClientId();
                        }
                    }
                    catch (Exception e)
                    {
                        _engine.Log(LogLevel.Error, $"Failed to send statistics: {e.Message}");
                    }

                    if (ea.Restart == ApplyRestart.RestartRequired)
                    {
                        // Only full UI asks about a reboot. Passive and silent runs finish without
                        // rebooting.
                        if (_bootstrapper.Command.Display == Display.Full
                            && InteractionService.ShowYesNoDialog(Resources.InstallerRebootRequiredMessage)
                            == MessageBoxResult.Yes)
                        {
                            InteractionService.HandleRebootAction();
                        }
                    }
                    else
                    {
                        // The executable named by the SysTrayAppPath variable starts with
                        // --first_run only when no restart is pending and the product was not
                        // removed.
                        if (InstallerOperation != InstallOperationType.Uninstall)
                        {
                            _engine.LaunchApprovedExe(IntPtr.Zero, "SysTrayAppPath", "--first_run");
                        }
                    }

                    // Every successful apply ends here, whichever restart branch was taken.
                    InteractionService.CloseUIAndExit();
                }
            };

            #endregion Events
        }

        private void FillInstallationError(int status)
        {
            // Masking keeps the low 16 bits of the status. For example, 0x80070643 becomes 1603,
            // which falls to the default branch.
            int errorCode = status & ushort.MaxValue;
            InstallationErrorCode = errorCode.ToString();

            // Codes 1 and 232 share one resource message and 5100 has its own. Any other code
            // takes the system's text through Win32Exception.
            switch (errorCode)
            {
                case 1:
                case 232:
                    InstallationError = Resources.InstallerErrorInvalidFunction;
                    break;

                case 5100:
                    InstallationError = Resources.InstallerKB2919355;
                    break;

                default:
                    InstallationError = new Win32Exception(errorCode).Message;
                    break;
            }
        }

        #region Commands

        /// <summary>
        /// Planning Install leads to Apply through the PlanComplete handler. The command is enabled
        /// only while idle, with no restricted product, and with the product absent.
        /// </summary>
        public RelayCommand InstallCommand
        {
            get
            {
                return _installCommand ?? (_installCommand = new RelayCommand(() =>
                {
                    _engine.Plan(LaunchAction.Install);
                },

                () =>
                {
                    return !Installing && !RestrictedProduct && State == InstallationState.DetectedAbsent;
                }));
            }
        }

        /// <summary>
        /// Uninstall is enabled while idle with the product present. A restricted product does not
        /// block it.
        /// </summary>
        public RelayCommand UninstallCommand
        {
            get
            {
                return _uninstallCommand ?? (_uninstallCommand = new RelayCommand(() =>
                {
                    _engine.Plan(LaunchAction.Uninstall);
                },

                () =>
                {
                    return !Installing && State == InstallationState.DetectedPresent;
                }));
            }
        }

        /// <summary>
        /// This command plans the same Install action and has the same enablement rule as
        /// InstallCommand.
        /// </summary>
        public RelayCommand UpdateCommand
        {
            get
            {
                return _updateCommand ?? (_updateCommand = new RelayCommand(() =>
                {
                    _engine.Plan(LaunchAction.Install);
                },

                () =>
                {
                    return !Installing && !RestrictedProduct && State == InstallationState.DetectedAbsent;
                }));
            }
        }

        /// <summary>
        /// Redirector resolves the link type to a URI, and only an absolute URI is shell-opened. A
        /// null result does nothing, and a failed launch is logged instead of thrown.
        /// </summary>
        public RelayCommand<LinkType> OpenLink
        {
            get
            {
                return _openLink ?? (_openLink = new RelayCommand<LinkType>(link =>
                {
                    _engine.Log(LogLevel.Verbose, $"OpenLink {link}");

                    Uri url = Redirector.GetUri(link);
                    if (url != null && url.IsAbsoluteUri)
                    {
                        try
                        {
                            Process.Start(url.ToString());
                        }
                        catch (Exception e)
                        {
                            _engine.Log(LogLevel.Error, $"Failed to open a link: {e.Message}");
                        }
                    }
                }));
            }
        }

        public RelayCommand<object> OpenSimpleUrl
        {
            get
            {
                return _openSimpleUrl ?? (_openSimpleUrl = new RelayCommand<object>(parameter =>
                {
                    // The parameter is cast to string, so a null or empty value does nothing and
                    // the shell opens anything else.
                    string url = (string)parameter;
                    _engine.Log(LogLevel.Verbose, $"OpenSimpleUrl {url}");

                    if (!string.IsNullOrEmpty(url))
                    {
                        Process.Start(url);
                    }
                }));
            }
        }

        public RelayCommand<string> OpenTextFile
        {
            get
            {
                // The path goes to the shell, which opens it with the app associated with its file
                // type. A null or empty path does nothing.
                return _openTextFile ?? (_openTextFile = new RelayCommand<string>(file =>
                {
                    _engine.Log(LogLevel.Verbose, $"OpenTextFile {file}");

                    if (!string.IsNullOrEmpty(file))
                    {
                        Process.Start(file);
                    }
                }));
            }
        }

        public RelayCommand OpenFailedDetails
        {
            get
            {
                return _openFailedDetails ?? (_openFailedDetails = new RelayCommand(() =>
                {
                    // The modal window gets this view model as its DataContext, so it binds to the
                    // error text, error code and log path set during apply.
                    InstallerErrorWindow window = new() {ShowActivated = true, DataContext = this};
                    window.Activate();
                    window.ShowDialog();
                }));
            }
        }

        public RelayCommand ShowEulaCommand
        {
            get
            {
                return _showEulaCommand ?? (_showEulaCommand = new RelayCommand(() =>
                {
                    // The EULA window shares this view model as its DataContext, the same way as
                    // the error window.
                    EulaWindow window = new() {ShowActivated = true, DataContext = this};
                    window.Activate();
                    window.ShowDialog();
                }));
            }
        }

        #endregion Commands

        #region Bound properties

        public Version RelatedVersion
        {
            get { return _relatedVersion; }
            set { Set(ref _relatedVersion, value); }
        }

        public InstallOperationType InstallerOperation
        {
            get { return _installerOperation; }
            set { Set(ref _installerOperation, value); }
        }

        public Version CurrentVersion
        {
            get
            {
                // The version is cached after the first read. It feeds the statistics and the
                // Upgrade-versus-Update comparison.
                return _currentVersion ?? (_currentVersion = Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        /// <summary>
        /// Command enablement depends on State and Installing, so both setters re-query all three
        /// commands; RestrictedProduct re-queries the install and update commands it disables.
        /// </summary>
        public InstallationState State
        {
            get { return _state; }
            set
            {
                Set(ref _state, value);
                InstallCommand.RaiseCanExecuteChanged();
                UninstallCommand.RaiseCanExecuteChanged();
                UpdateCommand.RaiseCanExecuteChanged();
            }
        }

        public bool Downgrade
        {
            get { return _downgrade; }
            set { Set(ref _downgrade, value); }
        }

        public bool Server
        {
            get { return _server; }
            set { Set(ref _server, value); }
        }

        public bool RestrictedProduct
        {
            get { return _restrictedProduct; }
            set
            {
                Set(ref _restrictedProduct, value);
                InstallCommand.RaiseCanExecuteChanged();
                UpdateCommand.RaiseCanExecuteChanged();
            }
        }

        public string RestrictedProductName
        {
            get { return _restrictedProductName; }
            set { Set(ref _restrictedProductName, value); }
        }

        public int LocalProgress
        {
            get { return _localProgress; }
            set { Set(ref _localProgress, value); }
        }

        public int GlobalProgress
        {
            get { return _globalProgress; }
            set { Set(ref _globalProgress, value); }
        }

        public string CurrentPackage
        {
            get { return _currentPackage; }
            set { Set(ref _currentPackage, value); }
        }

        public bool Installing
        {
            get { return _installing; }
            set
            {
                Set(ref _installing, value);
                InstallCommand.RaiseCanExecuteChanged();
                UninstallCommand.RaiseCanExecuteChanged();
                UpdateCommand.RaiseCanExecuteChanged();
            }
        }

        public bool InstallationFailed
        {
            get { return _installationFailed; }
            set { Set(ref _installationFailed, value); }
        }

        public string InstallationError
        {
            get { return _installationError; }
            set { Set(ref _installationError, value); }
        }

        public string InstallationErrorCode
        {
            get { return _installationErrorCode; }
            set { Set(ref _installationErrorCode, value); }
        }

        public string FailedInstallationLog
        {
            get { return _failedInstallationLog; }
            set { Set(ref _failedInstallationLog, value); }
        }

        public string EulaPath
        {
            get
            {
                // The path is rebuilt while the cached value is blank. It stays null if the
                // assembly location has no directory.
                if (string.IsNullOrWhiteSpace(_eulaPath))
                {
                    string executingAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    if (executingAssemblyDir != null)
                    {
                        _eulaPath = Path.Combine(executingAssemblyDir, Eula.FilePath);
                    }
                }

                return _eulaPath;
            }
        }

        #endregion Bound properties

        /// <summary>
        /// Acts only on a successful detect. Full UI waits for a user command; every other display
        /// mode plans at once, or quits when a restricted product bars anything but removal.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // A negative status means detection failed, and nothing is planned here.
            if (e.Status >= 0)
            {
                if (Downgrade)
                {
                    _engine.Log(LogLevel.Verbose, "Downgrade is not supported.");
                }

                // A Layout launch action is planned the same way in every display mode.
                if (_bootstrapper.Command.Action == LaunchAction.Layout)
                {
                    _engine.Plan(LaunchAction.Layout);
                }
                else if (_bootstrapper.Command.Display != Display.Full)
                {
                    // Nothing but removal is planned beside a restricted product; the run ends with
                    // ERROR_INSTALL_FAILURE.
                    if (RestrictedProduct && _bootstrapper.Command.Action != LaunchAction.Uninstall)
                    {
                        _engine.Log(LogLevel.Error, Resources.InstallerRestrictedProductLabel + RestrictedProductName);
                        _engine.Quit(1603);
                        return;
                    }

                    _engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");

                    // If the command line names no action, an unattended run falls back to
                    // Install.
                    if (_bootstrapper.Command.Action != LaunchAction.Unknown)
                    {
                        _engine.Plan(_bootstrapper.Command.Action);
                    }
                    else
                    {
                        _engine.Plan(LaunchAction.Install);
                    }
                }
            }
        }

        private void LogEvent(string eventName, EventArgs arguments = null)
        {
            // Event args are serialized to JSON so that every field of the event shows up in the
            // verbose log.
            _engine.Log(LogLevel.Verbose, arguments == null
                ? $"EVENT: {eventName}"
                : $"EVENT: {eventName} ({JsonConvert.SerializeObject(arguments)})");
        }

        /// <summary>
        /// The result is decided by the first operating system object the query returns, and any
        /// ProductType other than 1 counts as a server. An empty result gives false.
        /// </summary>
        private bool IsServerVersion()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                using (ManagementObjectCollection operatingSystems = searcher.Get())
                {
                    foreach (ManagementBaseObject os in operatingSystems)
                    {
                        // Disposes the object being read even though the method returns from
                        // inside the loop.
                        using (os)
                        {
                            bool isWorkstation = (uint)os.GetPropertyValue("ProductType") == 1;
                            return !isWorkstation;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Several variable names map to the same display name. The first variable found with a
        /// value of 5 sets both the name and the flag, and the scan then stops.
        /// </summary>
        private void HandleRestrictedProducts()
        {
            Dictionary<string, string> restrictedProducts = new()
            {
                {"BackupAgentState", "Zenbevel Backup Agent"},
                {"BackupAgent64State", "Zenbevel Backup Agent"},
                {"ZenbevelBackupState", "Zenbevel Backup"},
                {"ZenbevelBackup64State", "Zenbevel Backup"},
                {"TrueImageState", "Zenbevel True Image"},
                {"TrueImageOemState", "Zenbevel True Image OEM"},
                {"ComputerBuildActiveProtectionState", "Computer Build Active Protection"},
            };

            foreach (KeyValuePair<string, string> product in restrictedProducts)
            {
                if (_engine.NumericVariables[product.Key] == 5L)
                {
                    InteractionService.RunOnUIThread(() =>
                    {
                        RestrictedProductName = product.Value;
                        RestrictedProduct = true;
                    });

                    break;
                }
            }
        }
    }
}
