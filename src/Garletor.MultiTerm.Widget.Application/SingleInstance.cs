/*
 * Keeps one running instance per Windows user through a named event built from the assembly module
 * name and the user's SID. Same-named processes with an older file version are killed first. If
 * the event already exists, this process signals it and exits. Otherwise it creates the event and
 * registers a thread-pool wait that brings the main window forward on each signal.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Garletor.MultiTerm.Widget.Application
{
    public static class SingleInstance
    {
        internal static void Initialize()
        {
            var assemblyFileName = System.Windows.Application.Current.GetType().Assembly.ManifestModule.ScopeName;
            var user = System.Security.Principal.WindowsIdentity.GetCurrent();
            var userRid = user == null ? string.Empty : user.User.ToString();
            var eventWaitHandleName = string.Format("{0}{1}", assemblyFileName, userRid);
            // This runs before the check, so an older instance is gone before this process decides
            // whether it is the running one.
            CancelOlderVersions(eventWaitHandleName);
            try
            {
                // If this event was already opened, there's another process running.
                using (var eventWaitHandle = EventWaitHandle.OpenExisting(eventWaitHandleName))
                {
                   eventWaitHandle.Set();
                }
                Environment.Exit(0);
            }
            catch
            {
                // No other processes running, continue.
                using (var eventWaitHandle = new EventWaitHandle(
                  false, EventResetMode.AutoReset, eventWaitHandleName))
                {
                   // A timeout of -1 waits without limit, and false means the callback runs again
                   // on every signal.
                   ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, CheckAnotherInstance, null,
                      -1, false);
                }
            }
        }

        static void CheckAnotherInstance(object state, bool timedOut)
        {
            // The callback runs on a thread-pool thread, so window calls are sent to the UI
            // dispatcher, and failures there are ignored.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    System.Windows.Application.Current.MainWindow.Activate();
                    System.Windows.Application.Current.MainWindow.Show();
                }
                catch
                {

                }
            }));
        }

        static void CancelOlderVersions(string eventWaitHandleName)
        {
            var fileVersionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            Version thisVersion = new Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
            var processName = Process.GetCurrentProcess().ProcessName;
            var processes = Process.GetProcessesByName(processName);
            foreach (var p in processes)
            {
                try
                {
                    var oldFileVersion = p.MainModule.FileVersionInfo;
                    Version oldVersion = new Version(oldFileVersion.FileMajorPart, oldFileVersion.FileMinorPart, oldFileVersion.FileBuildPart, oldFileVersion.FilePrivatePart);
                    // Only strictly older versions are killed. Equal or newer ones, including this
                    // process, are skipped.
                    if (!(thisVersion > oldVersion))
                    {
                        continue;
                    }
                }
                catch  (System.ComponentModel.Win32Exception)
                {
                    continue;
                }
                p.Kill();
                bool waiting = true;
                // The loop keeps signalling the event until its name can no longer be opened,
                // meaning the killed process's handle is gone. Other exceptions are not caught
                // here.
                while (waiting)
                {
                    try
                    {
                        using (var eventWaitHandle = EventWaitHandle.OpenExisting(eventWaitHandleName))
                        {
                            eventWaitHandle.Set();
                        }
                    }
                    catch (WaitHandleCannotBeOpenedException)
                    {
                        waiting = false;
                    }
                }
            }
        }
    }
}
