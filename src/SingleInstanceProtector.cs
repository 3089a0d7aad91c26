/*
 * Keeps only one non-uninstall installer running at a time. The constructor takes a named mutex
 * and opens a named auto-reset event, both derived from LockGuid. A second instance sets the event
 * and quits, and the first instance's WaitForSignal thread then brings its window forward.
 * Uninstall runs create neither handle, so WaitForSignal and Release do nothing.
 */
using System;
using System.Threading;
using System.Windows;
using InstallerUI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Utils;

namespace InstallerUI
{
    internal class SingleInstanceProtector
    {
        private Mutex _mutex;
        private EventWaitHandle _eventWaitHandle;
        private readonly Engine _engine;

        public SingleInstanceProtector(Engine engine)
        {
            _engine = engine;

            if (IsUninstallMode())
            {
                return;
            }

            // When createdNew is false another process already holds this name, and the initial
            // ownership request is not granted.
            _mutex = new Mutex(true, $"{Settings.Default.LockGuid}_Lock", out bool createdNew);
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, $"{Settings.Default.LockGuid}_Event");

            GC.KeepAlive(_mutex);

            if (!createdNew)
            {
                // Signalling the event wakes the running instance so that it surfaces its window
                // before this one quits with code 0.
                _eventWaitHandle.Set();

                _engine.Log(LogLevel.Standard, "Another instance of this application is running. Run only one instance at a time.");
                _engine.Quit(0);
            }
        }

        public void WaitForSignal(Window window)
        {
            // In uninstall mode no event was created, so there is nothing to wait for.
            if (_eventWaitHandle == null)
            {
                return;
            }

            Thread thread = new Thread(delegate()
            {
                // Because the event is auto-reset, each Set wakes this loop once. The background
                // thread does not keep the process alive.
                while (_eventWaitHandle.WaitOne())
                {
                    window?.Dispatcher.BeginInvoke(new Action(delegate()
                    {
                        _engine.Log(LogLevel.Verbose, "Another installer instance signalled. Bringing to front");
                        window?.BringToForeground();
                    }));
                }
            });

            thread.IsBackground = true;
            thread.Start();
        }

        public void Release()
        {
            _mutex?.ReleaseMutex();
        }

        private bool IsUninstallMode()
        {
            foreach (string commandLineArgument in Environment.GetCommandLineArgs())
            {
                // The match is a case-sensitive substring test, so any argument containing
                // "uninstall" counts.
                if (commandLineArgument.Contains("uninstall"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
