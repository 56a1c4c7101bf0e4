/*
 * Starts the visualizer as the only running copy by killing other processes with its name and
 * several other named processes. It then runs the host on the main thread, while a separate thread
 * owns the tray icon and its message loop. The main thread waits until the icon is shown and then
 * blocks in VisualizerHost.Run until the Exit menu item calls Stop. When Run returns, closing the
 * icon ends the message loop so the tray thread can dispose it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Visualizer.UI.SystemTray;

namespace Visualizer
{
    internal static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [STAThread]
        private static void Main()
        {
            bool procExist = false;
            Process[] visualizers = Process.GetProcessesByName("Visualizer");
            // The current process is itself in the list, so a count above one means at least one
            // other copy is running.
            if (visualizers.Length > 1)
            {
                procExist = true;
                // kill other copies of this app
                foreach (Process proc in visualizers)
                {
                    // Skips the current process so only the other copies are killed; a failed
                    // Kill, for example on a process that already exited, is ignored and the loop
                    // goes on.
                    if (proc.Id != Process.GetCurrentProcess().Id)
                    {
                        try
                        {
                            proc.Kill();
                        }
                        catch { }
                    }
                }
            }

            // Kill MediaEncoder SDK in case it was not properly disposed on previous App end.
            Process[] matroxProcesses = Process.GetProcessesByName("Matrox");
            if (matroxProcesses.Length > 0)
            {
                foreach (Process proc in matroxProcesses)
                {
                    try
                    {
                        proc.Kill();
                    }
                    catch { }
                }
            }

            // wait for killed copy to release lock on resources
            if (procExist)
                Thread.Sleep(5000);

            // Kill Office applications if running
            Process[] officeProcesses = Process.GetProcessesByName("EXCEL");
            foreach (Process proc in officeProcesses)
            {
                try
                {
                    proc.Kill();
                }
                catch
                {
                }
            }
            officeProcesses = Process.GetProcessesByName("POWERPNT");
            foreach (Process proc in officeProcesses)
            {
                try
                {
                    proc.Kill();
                }
                catch
                {
                }
            }
            officeProcesses = Process.GetProcessesByName("WINWORD");
            foreach (Process proc in officeProcesses)
            {
                try
                {
                    proc.Kill();
                }
                catch
                {
                }
            }

            // Setup top-level exception handling.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            // System tray setup.
            var appContext = new VisualizerHost();
            // Set by the Shown handler, which runs after processIcon has been assigned on the tray
            // thread, so the null check after Run sees the created icon.
            var processIconCreated = new AutoResetEvent(false);
            ProcessIcon processIcon = null;
            var thread = new Thread(() =>
            {
                // Set up Windows Forms and open to the main form.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                using (processIcon = new ProcessIcon())
                {
                    // Raised from the Exit menu item on the tray thread; Stop releases the main
                    // thread blocked in appContext.Run.
                    processIcon.Exited += (sender, args) =>
                    {
                        appContext.Stop();
                    };
                    processIcon.Shown += (sender, args) =>
                    {
                        processIconCreated.Set();
                    };
                    processIcon.Display();
                    // Runs this thread's message loop until Application.Exit is called, after
                    // which the using block disposes the icon.
                    Application.Run();
                }
            });
            thread.Start();

            // Start processing after tray icon is created.
            processIconCreated.WaitOne();

            appContext.Run();

            if (processIcon != null)
            {
                processIcon.Close();
            }
            return;
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Log
            Logger.Error("Top-level domain error.");
            // Allow crash.
            return;
        }
    }
}
