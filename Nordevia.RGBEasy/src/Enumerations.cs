namespace Nordevia.RGBEasy
{
    /// <summary>
    /// Specifies the analog input type:
    /// <para>VGA or video</para>
    /// </summary>
    public enum ANALOG_INPUT_TYPE
    {
        VGA             = 0,
        VIDEO           = 1,
    }

    /// <summary>
    /// Capture card models.
    /// </summary>
    public enum CAPTURECARD
    {       
        DGC103          = 0,
        DGC133          = 1,
    }

    /// <summary>
    /// Specifies the current capture logic status
    /// </summary>
    public enum CAPTURESTATE
    {
        /// <summary>
        /// Logic is capturing correctly
        /// </summary>
        CAPTURING       = 0,

        /// <summary>
        /// No signal detected on the selected input
        /// </summary>
        NOSIGNAL        = 1,

        /// <summary>
        /// Unknown signal detected on the selected input
        /// </summary>
        INVALIDSIGNAL   = 2,

        /// <summary>
        /// Capture is paused
        /// </summary>
        PAUSED         = 3,

        /// <summary>
        /// Capture has stopped because an error occurered
        /// </summary>
        ERROR          = 4,
    }

    /// <summary>
    /// Defines the deinterlacing algorithm used in the capture logic
    /// </summary>
    public enum DEINTERLACE
    {
        /// <summary>
        /// Sets the capture device to weave procedural deinterlacing mode
        /// </summary>
        WEAVE           = 0,

        /// <summary>
        /// Sets the capture device to bob deinterlacing mode
        /// </summary>
        BOB             = 1,

        /// <summary>
        /// Sets the capture device to field0 procedural deinterlacing mode
        /// </summary>
        FIELD_0         = 2,

        /// <summary>
        /// Sets the capture device to field1 procedural deinterlacing mode
        /// </summary>
        FIELD_1         = 3,
    }

    /// <summary>
    /// Channel layouts the card reports in AUDIOCAPS; stereo is the only one listed.
    /// </summary>
    public enum AUDIOCAPTURECHANNELS
    {
        AUDIOCAPTURECHANNELS_STEREO = 2,
    }

    /// <summary>
    /// Values are the sample rate in hertz, passed straight to WaveFormat as the rate.
    /// </summary>
    public enum AUDIOCAPTURESAMPLESPERSEC
    {
        AUDIOCAPTURESAMPLESPERSEC_32000 = 32000,
        AUDIOCAPTURESAMPLESPERSEC_44100 = 44100,
        AUDIOCAPTURESAMPLESPERSEC_48000 = 48000,
        AUDIOCAPTURESAMPLESPERSEC_96000 = 96000,
    }

    /// <summary>
    /// Values are bits per sample, passed straight to WaveFormat as the bit depth.
    /// </summary>
    public enum AUDIOCAPTURESAMPLEDEPTH
    {
        AUDIOCAPTURESAMPLEDEPTH_16BPS = 16,
        AUDIOCAPTURESAMPLEDEPTH_24BPS = 24,
    }

    /// <summary>
    /// Capture states passed to AudioSetState: STOP is 0 and ACQUIRE is 1.
    /// </summary>
    public enum AUDIOCAPTURESTATE : int
    {
        STOP,
        ACQUIRE,
    }
}
