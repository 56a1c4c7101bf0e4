/*
 * Hosts a QCAP capture device that renders into this window's handle. Init reads the input number,
 * volume and aspect-ratio flag from the source, then Initialize creates, configures and runs the
 * device and applies the volume. Changing AspectRatio tears the device down and rebuilds it, and
 * closing the form releases it. _hCapDev holds the device handle, with zero meaning no device.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Interfaces;
using Plugins.UI;
using Configuration;
using QCAP.NET;

namespace Yuan.UI
{
  public class MainForm : BasePluginForm
  {
    private uint _volume;
    private int _inputId;
    private uint _hCapDev;
    private bool _aspectRatio = true;
    /// <summary>
    /// Passed by reference to QCAP_CREATE as the chip name.
    /// </summary>
    private string _strChipName = ConfigurationManager.Instance.Configuration.Plugins.Videowall.YuanModel;
    private IContainer components = null;

    public MainForm()
    {
      InitializeComponent();
      FormClosed += MainFormFormClosed;
    }

    public bool AspectRatio
    {
      get { return _aspectRatio; }
      set
      {
        // The aspect flag is only a create-time argument, so a change needs a full stop, destroy
        // and create.
        if (_aspectRatio != value)
        {
          _aspectRatio = value;
          HwUnInitialize();
          Initialize();
        }
      }
    }

    public override void Init(ISourceMeta source)
    {
      try
      {
        _aspectRatio = !source.AspectRatio.Equals("no");
        // For example, inputID "1" from a .vmfu file selects device index 1.
        _inputId = int.Parse(((YuanSourceMeta)source).InputId);
        _volume = uint.Parse(((YuanSourceMeta)source).Volume);
      }
      catch (Exception ex)
      {
        Error(string.Empty, ex);
      }
      finally
      {
        // Runs even when parsing fails, so the base setup and the device always happen with
        // whatever fields were parsed before the failure. The form is shown before Init, so the
        // device is created here, once the input is known.
        base.Init(source);
        Initialize();
      }
    }

    private void Initialize()
    {
      try
      {
        _hCapDev = 0;
        // The form's window handle is the render target, and the aspect flag is passed as 1 or 0.
        EXPORTS.QCAP_CREATE(ref _strChipName, (uint) _inputId, (uint) Handle.ToInt32(), ref _hCapDev, 0,
                            (uint) (_aspectRatio ? 1 : 0));
        uint nStandard = 7;
        EXPORTS.QCAP_SET_VIDEO_INPUT(_hCapDev, nStandard);
        EXPORTS.QCAP_SET_VIDEO_DEINTERLACE(_hCapDev, 0);
        EXPORTS.QCAP_RUN(_hCapDev);

        // Reapplies the stored volume, so a rebuild keeps the last volume.
        SetVolume(_volume);
      }
      catch (Exception)
      {
        // Releases a device that was created before a later step threw.
        HwUnInitialize();
      }
    }

    public void HwUnInitialize()
    {
      try
      {
        // Stop comes before destroy; the handle is then reset to zero, so the device is released
        // once.
        if (_hCapDev != 0)
        {
          EXPORTS.QCAP_STOP(_hCapDev);
          EXPORTS.QCAP_DESTROY(_hCapDev);
          _hCapDev = 0;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Text that isn't a valid uint, such as "" or "-1", is ignored and leaves the volume
    /// unchanged.
    /// </summary>
    public void SetVolume(string volume)
    {
      uint vol;
      if (uint.TryParse(volume, out vol))
        SetVolume(vol);
    }

    private void SetVolume(uint volume)
    {
      try
      {
        EXPORTS.QCAP_SET_AUDIO_VOLUME(_hCapDev, volume);
        // Updated only after the device call succeeds, so Initialize reapplies the last accepted
        // value.
        _volume = volume;
      }
      catch (Exception)
      {
      }
    }

    private void MainFormFormClosed(object sender, FormClosedEventArgs e)
    {
      HwUnInitialize();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      components = new Container();
      AutoScaleMode = AutoScaleMode.Font;
      Text = "MainForm";
    }
  }
}
