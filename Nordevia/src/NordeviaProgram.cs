/*
 * Runs a plugin process in one of two modes chosen by the first argument. With "InputsFetcher" it
 * polls the capture hardware once a second and keeps one .vmfu descriptor file per input in the
 * configured inputs folder. Any other value loads the RGB library, shows the main form and passes
 * args[0] to FormInitAndShow. In fetcher mode a background thread pings the main process every two
 * seconds, and the first failed ping sets _isClosed, which ends the polling loop and then Main.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Configuration;
using Nordevia.RGBEasy;
using Interfaces;
using NLog;
using NetTools;
using Plugins.ProcessCommunication;

namespace Nordevia
{
    internal class NordeviaProgram : Program
    {
        /// <summary>
        /// Poll period in milliseconds between RefreshInputs calls in fetcher mode.
        /// </summary>
        private const int RefreshInputsTimeout = 1000;
        private static Thread _pingThread;
        /// <summary>
        /// Stop flag shared by the ping thread and the polling loop in Main. CloseApp sets it, and
        /// only the start of fetcher mode clears it.
        /// </summary>
        private static bool _isClosed;
        private static IMainProcessPing _mainProcessPing;
        private static IntPtr _hRgbdll;
        /// <summary>
        /// Inputs from the last poll that wrote files. RefreshInputs compares each new reading
        /// against this list, so files are touched only when the set changes.
        /// </summary>
        private static List<Input> _inputs = new List<Input>();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static void CloseApp()
        {
            _isClosed = true;
        }

        /// <summary>
        /// Runs on the ping thread. Any exception from Ping ends the loop and closes the app, so
        /// the fetcher stops once the main process stops answering.
        /// </summary>
        private static void PingProc()
        {
            try
            {
                while (!_isClosed)
                {
                    _mainProcessPing.Ping();
                    Thread.Sleep(2000);
                }
            }
            catch (Exception)
            {
                CloseApp();
            }
        }

        /// <summary>
        /// The first Ping tests the channel at once. If creating the channel or that call throws,
        /// _isClosed is set before the ping thread starts, so PingProc never calls a null channel
        /// and Main's polling loop is skipped.
        /// </summary>
        private static void CreatePingToMainProcess()
        {
            var mainProcessPingBinding =
                new NetTcpBinding(SecurityMode.None) {ReaderQuotas = {MaxStringContentLength = 300000}};
            _mainProcessPing = null;
            try
            {
                _mainProcessPing =
                    ChannelFactory<IMainProcessPing>.CreateChannel(mainProcessPingBinding,
                                                                   new EndpointAddress(
                                                                       LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping")));
                _mainProcessPing.Ping();
            }
            catch (Exception)
            {
                CloseApp();
            }
        }

        /// <summary>
        /// Returns true when the counts differ or any new input is not found in the old list by
        /// Contains. With equal counts and every input found, it returns false.
        /// </summary>
        private static bool InputsChanged(IEnumerable<Input> oldInputs, IEnumerable<Input> newInputs)
        {
            if (!(oldInputs.Count() == newInputs.Count()))
                return true;
            foreach (var input in newInputs)
            {
                if (!oldInputs.Contains(input))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the descriptor with inputID = OrderId + 1, so input 0 gets inputID 1. inputName
        /// goes into XML attributes escaped, and the modified-date attribute is a fixed literal.
        /// </summary>
        private static void CreateInputFile(string inputName, Input input, string pathToInputVmfuFile)
        {
            var roomId = ConfigurationManager.Instance.Configuration.RoomID;
            var displayId = ConfigurationManager.Instance.Configuration.DisplayID.ToString();
            var inputVmfuFile =
                string.Format(@"<?xml version='1.0' encoding='utf-8'?>
                                            <meta-info type='videowall' content-url='{0}' displayname='{0}' file-content-size='0' file-content-modified-date='2012-05-21 16:19:03 UTC+4'>
                                            <parameter name='comment'></parameter>
                                            <parameter name='inputID'>{1}</parameter>
                                            <parameter name='displayID'>{2}</parameter>
                                            <parameter name='roomID'>{3}</parameter>
                                            <parameter name='icon'></parameter>
                                            <parameter name='preview'></parameter>
                                            <parameter name='mute'>true</parameter>
                                            <parameter name='media-size'>{4}x{5}</parameter>
                                            <parameter name='enabled'>true</parameter>
                                            </meta-info>",
                              System.Security.SecurityElement.Escape(inputName),
                              input.OrderId + 1,
                              displayId,
                              roomId,
                              input.Width,
                              input.Height);

            // Called only when the file does not exist yet. An existing descriptor keeps its
            // content, and SetInputFileAvailability updates only its enabled flag.
            File.WriteAllBytes(pathToInputVmfuFile, Encoding.UTF8.GetBytes(inputVmfuFile));
        }

        /// <summary>
        /// Rewrites only the value of the "parameter" element whose name is "enabled", using
        /// bool.ToString, so the file holds "True" or "False". If no such element exists, enabled
        /// is null and the exception reaches the catch in RefreshInputs.
        /// </summary>
        private static void SetInputFileAvailability(string path, bool isAvailable)
        {
            var document = XDocument.Load(path);
            var enabled =
                document.Root.Elements("parameter")
                        .Where(t => t.Attribute("name").Value.Equals("enabled"))
                        .FirstOrDefault();
            enabled.Value = isAvailable.ToString();
            document.Save(path);
        }

        /// <summary>
        /// Any RGB error returns early without changing _inputs, so the next poll simply tries
        /// again.
        /// </summary>
        private static void RefreshInputs()
        {
            uint numberOfInputs;
            RGBERROR error;
            try
            {
                error = RGB.GetNumberOfInputs(out numberOfInputs);
                if (error != RGBERROR.RGBE_ERR_NONE)
                    return;

                var inputs = new List<Input>();
                for (var inputIndex = 0; inputIndex < numberOfInputs; inputIndex++)
                {
                    SIGNALTYPE type;
                    uint width;
                    uint height;
                    uint frameRate;
                    error = RGB.GetInputSignalType((uint) inputIndex, out type, out width, out height, out frameRate);
                    if (error != RGBERROR.RGBE_ERR_NONE)
                        return;
                    // An input counts as available unless its signal is lost or unlocked. Width
                    // and height are stored as reported.
                    inputs.Add(new Input
                                   {
                                       Available =
                                           type != SIGNALTYPE.Standard_SignalLost &&
                                           type != SIGNALTYPE.Standard_SignalUnlocked,
                                       Width = (int) width,
                                       Height = (int) height,
                                       OrderId = inputIndex
                                   });
                }

                // While the readings match the previous poll, nothing on disk changes.
                if (!InputsChanged(inputs, _inputs))
                    return;

                _inputs = inputs;
                var inputsPath = ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath;
                if (!Directory.Exists(inputsPath))
                    Directory.CreateDirectory(inputsPath);
                var inputsItems = ConfigurationManager.Instance.Configuration.Plugins.Videowall.Inputs;
                foreach (var input in _inputs)
                {
                    // A configured entry with id OrderId + 1 supplies the name. For example, index
                    // 2 with no entry for id 3 becomes "Input 3", stored as "<inputsPath>/Input
                    // 3.vmfu".
                    var inputName = "Input " + (input.OrderId + 1);
                    if (inputsItems.Any(a => a.id == input.OrderId + 1))
                    {
                        var inputsItemType = inputsItems.FirstOrDefault(a => a.id == input.OrderId + 1);
                        inputName = inputsItemType.name;
                    }
                    var pathToInputVmfuFile = inputsPath + "/" + inputName + ".vmfu";
                    // An error for one input is swallowed, so the remaining inputs are still
                    // processed.
                    try
                    {
                        if (!File.Exists(pathToInputVmfuFile))
                            CreateInputFile(inputName, input, pathToInputVmfuFile);
                        SetInputFileAvailability(pathToInputVmfuFile, input.Available);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With no arguments Main does nothing. In both modes the RGB library is freed only after
        /// the loop ends or the form call returns, and a failed RGB.Load makes Main return at once.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                try
                {
                    if (args[0].Equals("InputsFetcher"))
                    {
                        _isClosed = false;
                        // The ping thread is a background thread, so it does not keep the process
                        // alive after Main returns.
                        CreatePingToMainProcess();
                        _pingThread = new Thread(PingProc) {IsBackground = true, Name = "PingThread"};
                        _pingThread.Start();

                        var error = RGB.Load(out _hRgbdll);
                        if (error != RGBERROR.RGBE_ERR_NONE)
                            return;
                        // Keeps polling until a failed ping sets _isClosed.
                        while (!_isClosed)
                        {
                            RefreshInputs();
                            Thread.Sleep(RefreshInputsTimeout);
                        }
                        RGB.Free(_hRgbdll);
                    }
                    else
                    {
                        var error = RGB.Load(out _hRgbdll);
                        if (error != RGBERROR.RGBE_ERR_NONE)
                            return;

                        // The form gets the library handle, so RGB.Free runs only after this call
                        // returns.
                        FormInitAndShow(new UI.MainForm(_hRgbdll), args[0], new ProcessCommunication.NordeviaProcessCommunicationController());

                        RGB.Free(_hRgbdll);
                    }
                }
                catch (Exception ex)
                {
                    // An exception in either mode is logged, and Main then returns.
                    Logger.ErrorException("Error starting plugin.", ex);
                }
            }
        }
    }
}
