// Stand-in for the QCAP.NET capture SDK: it reports no capture device, as on a PC without one.
namespace QCAP.NET
{
    public class EXPORTS
    {
        /// <summary>
        /// Counts capture devices and filters; the second value is the device count.
        /// </summary>
        public static uint QCAP_DEVICE_ENUMERATION(ref uint videoCaptureDeviceNumber, ref uint videoCaptureFilterNumber,
            ref uint videoCrossbarNumber, ref uint videoCompressorNumber, ref uint videoRendererNumber,
            ref uint audioCaptureDeviceNumber, ref uint audioCompressorNumber, ref uint audioRendererNumber,
            ref uint deviceReferenceClockNumber, string chipName)
        {
            videoCaptureDeviceNumber = videoCaptureFilterNumber = videoCrossbarNumber = videoCompressorNumber = 0;
            videoRendererNumber = audioCaptureDeviceNumber = audioCompressorNumber = audioRendererNumber = 0;
            deviceReferenceClockNumber = 0;
            return 0;
        }
    }
}
