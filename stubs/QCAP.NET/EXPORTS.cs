// Stand-in for the QCAP.NET capture SDK: it reports no capture device, as on a PC without one,
// unless the environment variable QCAP_DEVICES gives a number of devices (e.g. QCAP_DEVICES=2).
// A running device fills its window with its input's colour (input 0 red, 1 green, 2 blue, ...)
// in place of the picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QCAP.NET
{
    public class EXPORTS
    {
        private const uint Ok = 0;
        private const uint Error = 1;

        private static readonly Color[] Colours = { Color.Red, Color.Lime, Color.Blue };
        /// <summary>
        /// Input and window of each created device.
        /// </summary>
        private static readonly Dictionary<uint, uint[]> Devices = new Dictionary<uint, uint[]>();
        private static uint _lastDevice;

        private static uint DeviceCount()
        {
            uint count;
            return uint.TryParse(Environment.GetEnvironmentVariable("QCAP_DEVICES"), out count) ? count : 0;
        }

        /// <summary>
        /// Counts capture devices and filters; the second value is the device count.
        /// </summary>
        public static uint QCAP_DEVICE_ENUMERATION(ref uint videoCaptureDeviceNumber, ref uint videoCaptureFilterNumber,
            ref uint videoCrossbarNumber, ref uint videoCompressorNumber, ref uint videoRendererNumber,
            ref uint audioCaptureDeviceNumber, ref uint audioCompressorNumber, ref uint audioRendererNumber,
            ref uint deviceReferenceClockNumber, string chipName)
        {
            videoCaptureDeviceNumber = videoCrossbarNumber = videoCompressorNumber = 0;
            videoRendererNumber = audioCaptureDeviceNumber = audioCompressorNumber = audioRendererNumber = 0;
            deviceReferenceClockNumber = 0;
            videoCaptureFilterNumber = DeviceCount();
            return Ok;
        }

        /// <summary>
        /// The shorter form: again the second value is the device count.
        /// </summary>
        public static uint QCAP_DEVICE_ENUMERATION(ref uint value1, ref uint deviceCount, ref uint value3, ref uint value4,
            ref uint value5, ref uint value6, ref uint value7, ref uint value8, uint value9)
        {
            value1 = value3 = value4 = value5 = value6 = value7 = value8 = 0;
            deviceCount = DeviceCount();
            return Ok;
        }

        /// <summary>
        /// Opens capture input number input (counted from 0) of the chip; hDevice stays as it is when
        /// there is no such input.
        /// </summary>
        public static uint QCAP_CREATE(ref string chipName, uint input, uint hWnd, ref uint hDevice, uint value5, uint aspectRatio)
        {
            if (input >= DeviceCount())
                return Error;
            lock (Devices)
            {
                hDevice = ++_lastDevice;
                Devices[hDevice] = new[] { input, hWnd };
            }
            return Ok;
        }

        public static uint QCAP_SET_VIDEO_INPUT(uint hDevice, uint input)
        {
            return Known(hDevice);
        }

        public static uint QCAP_SET_VIDEO_DEINTERLACE(uint hDevice, uint mode)
        {
            return Known(hDevice);
        }

        public static uint QCAP_RUN(uint hDevice)
        {
            return Paint(hDevice, true);
        }

        public static uint QCAP_STOP(uint hDevice)
        {
            return Paint(hDevice, false);
        }

        public static uint QCAP_DESTROY(uint hDevice)
        {
            lock (Devices)
                return Devices.Remove(hDevice) ? Ok : Error;
        }

        public static uint QCAP_SET_AUDIO_VOLUME(uint hDevice, uint volume)
        {
            return Known(hDevice);
        }

        private static uint Known(uint hDevice)
        {
            lock (Devices)
                return Devices.ContainsKey(hDevice) ? Ok : Error;
        }

        private static uint Paint(uint hDevice, bool running)
        {
            uint[] device;
            lock (Devices)
                if (!Devices.TryGetValue(hDevice, out device))
                    return Error;
            var window = Control.FromHandle(new IntPtr(device[1]));
            if (window != null)
                window.BackColor = running ? Colours[device[0] % Colours.Length] : Color.Black;
            return Ok;
        }
    }
}
