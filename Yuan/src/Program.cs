/*
 * Runs as the plugin's process entry point in one of two modes, chosen by the first argument. With
 * "InputsFetcher" it opens a ping channel to the main process, starts a background thread that
 * keeps pinging, and writes one .vmfu meta-info file per detected capture device. With any other
 * argument it shows MainForm wired to the WCF controller. The _isClosed flag is shared between the
 * ping thread and the failure handlers, and the first ping failure sets it.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Configuration;
using Interfaces;
using Plugins.ProcessCommunication;
using Yuan.ProcessCommunication;
using Yuan.UI;
using NLog;
using NetTools;
using QCAP.NET;

namespace Yuan
{
  public class YuanProgram : Program
  {
    private static Thread _pingThread;
    /// <summary>
    /// Set only by CloseApp; the ping loop checks it before each ping.
    /// </summary>
    private static bool _isClosed = false;
    private static IMainProcessPing _mainProcessPing;

    private static void CloseApp()
    {
      _isClosed = true;
    }

    /// <summary>
    /// Pings every two seconds; the first exception ends the loop through CloseApp. The thread is a
    /// background thread, so it does not keep the process alive after Main returns.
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

    private static void CreatePingToMainProcess()
    {
      var binding = new NetTcpBinding(SecurityMode.None)
        {
          ReaderQuotas = {MaxStringContentLength = 300000}
        };
      // Stays null if channel creation throws, so PingProc's first call then fails and stops the
      // loop.
      _mainProcessPing = null;
      try
      {
        _mainProcessPing =
          ChannelFactory<IMainProcessPing>.CreateChannel(binding,
                                                     new EndpointAddress(LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping")));
        _mainProcessPing.Ping();
      }
      catch (Exception)
      {
        CloseApp();
      }
    }

    /// <summary>
    /// Returns the device count reported by the QCAP enumeration, or 0 if the call throws.
    /// </summary>
    public static int InputsAvailable()
    {
      try
      {
        uint pFilterCount = 0;
        uint pDeviceCount = 0;
        uint hRes = 0;
        uint vRes = 0;
        uint useLegacy = 0;
        uint useGlobalXBar = 0;
        uint nCount = 0;
        EXPORTS.QCAP_DEVICE_ENUMERATION(ref pFilterCount, ref pDeviceCount, ref hRes, ref vRes, ref useLegacy,
                                        ref useGlobalXBar, ref nCount, ref nCount, nCount);
        return (int)pDeviceCount;
      }
      catch (Exception)
      {
      }
      return 0;
    }

    private static void RefreshInputs()
    {
      var pathToInputs = Path.Combine(ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath, "Yuan");
      if (!Directory.Exists(pathToInputs))
        Directory.CreateDirectory(pathToInputs);
      // InputsAvailable is called again on each pass, so the devices are enumerated once per
      // iteration. With two devices, this writes "<model> Input 0.vmfu" and "<model> Input
      // 1.vmfu".
      for (var i = 0; i < InputsAvailable(); i++)
      {
        var name = ConfigurationManager.Instance.Configuration.Plugins.Videowall.YuanModel + " Input " + i;
        var path = Path.Combine(pathToInputs, name + ".vmfu");
        if (File.Exists(path))
        {
          try
          {
            // Delete and write failures are swallowed, so a file that can't be written is simply
            // skipped.
            File.Delete(path);
          }
          catch
          {
          }
        }
        try
        {
          const int width = 1920;
          const int height = 1080;
          const string volume = "0";
          var roomId = ConfigurationManager.Instance.Configuration.RoomID;
          var displayId = ConfigurationManager.Instance.Configuration.DisplayID.ToString();
          // The name fills both content-url and displayname. The loop index i becomes inputID,
          // which MainForm parses as the device number. The media size is fixed at 1920x1080 and
          // the volume at 0.
          var content = string.Format("<?xml version='1.0' encoding='utf-8'?>\r\n" +
            "                                            <meta-info type='videowall' content-url='{0}' displayname='{0}' file-content-size='0' file-content-modified-date='2012-05-21 16:19:03 UTC+4'>\r\n" +
            "                                            <parameter name='comment'></parameter>\r\n" +
            "                                            <parameter name='inputID'>{1}</parameter>\r\n" +
            "                                            <parameter name='displayID'>{2}</parameter>\r\n" +
            "                                            <parameter name='roomID'>{3}</parameter>\r\n" +
            "                                            <parameter name='icon'></parameter>\r\n" +
            "                                            <parameter name='preview'></parameter>\r\n" +
            "                                            <parameter name='media-size'>{4}x{5}</parameter>\r\n" +
            "                                            <parameter name='volume'>{6}</parameter>\r\n" +
            "                                            </meta-info>", name, i, displayId, roomId, width, height, volume);
          File.WriteAllBytes(path, System.Text.Encoding.UTF8.GetBytes(content));
        }
        catch
        {
        }
      }
    }

    [STAThread]
    private static void Main(string[] args)
    {
      // With no arguments nothing runs and the process exits at once.
      if (args.Length > 0)
        try
        {
          // "InputsFetcher" is the argument YuanVisualizatorModule passes when it starts this
          // assembly.
          if (args[0].Equals("InputsFetcher"))
          {
            _isClosed = false;
            CreatePingToMainProcess();
            _pingThread = new Thread(PingProc)
                            {IsBackground = true, Name = "PingThread"};
            _pingThread.Start();
            RefreshInputs();
          }
          else
            Program.FormInitAndShow(new MainForm(), args[0], new YuanProcessCommunicationController());
        }
        catch (Exception e)
        {
          // Startup failures in either mode are only logged; Main then returns.
          logger.ErrorException("Error starting plugin.", e);
        }
    }
      
    private static Logger logger = LogManager.GetCurrentClassLogger();
  }
}
