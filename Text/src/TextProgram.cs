/*
 * Entry point of the text plugin process. It loads CEF from the "cef" folder beside the assembly,
 * or exits if this launch is a CEF sub-process. Otherwise it initialises the runtime, runs the
 * text form with a TextProcessCommunicationController, then shuts CEF down.
 */
using System;
using Plugins.ProcessCommunication;
using System.Windows.Forms;
using Text.UI;
using Text.ProcessCommunication;
using Xilium.CefGlue;
using System.Reflection;
using System.IO;
using NLog;

namespace Text
{
    public class TextProgram : Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        [STAThread]        
        public static new void Main(string[] args)
        {
            // With no arguments the method returns at once and shows nothing.
            if (args.Length > 0)
            {
                try
                {
                    // CodeBase is a file URI, so it is turned into a local path before its
                    // directory is taken.
                    string asmCodeBase = Assembly.GetExecutingAssembly().CodeBase;
                    string asmPath = new Uri(asmCodeBase).LocalPath;
                    string appDir = System.IO.Path.GetDirectoryName(asmPath);

                    CefRuntime.Load(Path.Combine(appDir, "cef"));
                    var mainArgs = new CefMainArgs(args);
                    var app = new TextCefApp();

                    // ExecuteProcess returns -1 only in the browser process itself; any other
                    // value is a sub-process's exit code.
                    var exitCode = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
                    if (exitCode != -1)
                    {
                        // The sub-process has completed so return here.
                        return;
                    }

                    string resDir = System.IO.Path.Combine(appDir, "cef");
                    // The native files, the log and the cache all live under the same "cef"
                    // directory.
                    var settings = new CefSettings
                    {
                        SingleProcess = true,
                        MultiThreadedMessageLoop = true,
                        LogSeverity = CefLogSeverity.Default,
                        LogFile = System.IO.Path.Combine(resDir, "cef.log"),
                        ResourcesDirPath = resDir,
                        NoSandbox = true,
                        CachePath = System.IO.Path.Combine(resDir, "cache"),
                        IgnoreCertificateErrors = false,
                    };
                    CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
                    // Shutdown runs only after FormInitAndShow returns.
                    FormInitAndShow(new TextForm(), args[0], new TextProcessCommunicationController());                    
                    CefRuntime.Shutdown();
                }
                catch (Exception ex)
                {
                    // Any failure while loading or starting is logged, and the process then ends
                    // without a form.
                    logger.ErrorException("Error starting plugin.", ex);
                }
            }
        }
    }
}
