using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(InstallerUI.InstallerBootstrapperApplication))]

namespace InstallerUI
{
    /// <summary>
    /// Burn creates this class from the assembly attribute and calls Run on the UI thread. Run
    /// composes the view model, starts detection and pumps the dispatcher until the UI is done.
    /// </summary>
    public class InstallerBootstrapperApplication : BootstrapperApplication
    {
        protected override void Run()
        {
            SingleInstanceProtector protector = new(Engine);
            InstallerMainWindow window = new();

            CompositionContainer container = new(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
            container.ComposeExportedValue<BootstrapperApplication>(this);
            container.ComposeExportedValue(Engine);
            container.ComposeExportedValue<IUIInteractionService>(window);
            window.DataContext = container.GetExportedValue<InstallerMainWindowViewModel>();

            // Only full UI waits for the user to close the window; passive and silent runs end
            // when apply is complete.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            int exitCode = 0;
            window.Closed += (_, _) => dispatcher.InvokeShutdown();
            ApplyComplete += (_, ea) =>
            {
                exitCode = ea.Status;

                if (Command.Display != Display.Full)
                {
                    dispatcher.InvokeShutdown();
                }
            };

            protector.WaitForSignal(window);
            Engine.Detect();

            if (Command.Display == Display.Passive || Command.Display == Display.Full)
            {
                window.Show();
            }

            Dispatcher.Run();

            protector.Release();
            Engine.Quit(exitCode);
        }
    }
}
