// Stand-in for the CSCore audio library (WASAPI output), with only the members AudioCapture
// calls: one default render device that accepts any PCM format and consumes what is written to
// it in real time, so the capture loop runs as it would against a sound card, without sound.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CSCore
{
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bits, int channels)
        {
            SampleRate = sampleRate;
            BlockAlign = bits / 8 * channels;
        }

        public int SampleRate { get; private set; }
        public int BlockAlign { get; private set; }
    }
}

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow { Render, Capture, All }
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, UnPlugged = 8, All = 15 }
    public enum Role { Console, Multimedia, Communications }
    public enum AudioClientShareMode { Shared, Exclusive }
    [Flags] public enum AudioClientStreamFlags { None = 0, EventCallback = 0x40000 }
    [Flags] public enum AudioClientBufferFlags { None = 0, Silent = 2 }

    public class MMDevice
    {
    }

    public class MMDeviceCollection
    {
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public MMDeviceCollection EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            return new MMDeviceCollection();
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return new MMDevice();
        }

        public void Dispose()
        {
        }
    }

    public class AudioClient
    {
        private WaveFormat _format;
        private int _bufferFrames;
        private EventWaitHandle _event;
        private Timer _clock;

        public static AudioClient FromMMDevice(MMDevice device)
        {
            return new AudioClient();
        }

        public bool IsFormatSupported(AudioClientShareMode shareMode, WaveFormat format)
        {
            return format.SampleRate > 0 && format.BlockAlign > 0;
        }

        /// <summary>
        /// The buffer holds bufferDuration (100 ns units) of audio.
        /// </summary>
        public void Initialize(AudioClientShareMode shareMode, AudioClientStreamFlags streamFlags, long bufferDuration, long periodicity, WaveFormat format, Guid sessionGuid)
        {
            _format = format;
            _bufferFrames = (int)Math.Max(1, bufferDuration * format.SampleRate / 10000000);
        }

        public void SetEventHandle(EventWaitHandle handle)
        {
            _event = handle;
        }

        public int GetBufferSize()
        {
            return _bufferFrames;
        }

        /// <summary>
        /// Played at once: nothing stays queued between the device's requests.
        /// </summary>
        public int GetCurrentPadding()
        {
            return 0;
        }

        /// <summary>
        /// Asks for more data once per buffer length.
        /// </summary>
        public void Start()
        {
            var period = Math.Max(1, _bufferFrames * 1000 / _format.SampleRate);
            _clock = new Timer(state => { if (_event != null) _event.Set(); }, null, period, period);
        }

        public void Stop()
        {
            if (_clock != null) _clock.Dispose();
            _clock = null;
        }

        internal int BytesPerFrame { get { return _format.BlockAlign; } }
    }

    public class AudioRenderClient
    {
        private readonly AudioClient _client;
        private IntPtr _buffer = IntPtr.Zero;
        private int _bufferBytes;

        private AudioRenderClient(AudioClient client)
        {
            _client = client;
        }

        public static AudioRenderClient FromAudioClient(AudioClient client)
        {
            return new AudioRenderClient(client);
        }

        public IntPtr GetBuffer(int frames)
        {
            var bytes = Math.Max(1, frames * _client.BytesPerFrame);
            if (bytes > _bufferBytes)
            {
                if (_buffer != IntPtr.Zero) Marshal.FreeHGlobal(_buffer);
                _buffer = Marshal.AllocHGlobal(bytes);
                _bufferBytes = bytes;
            }
            return _buffer;
        }

        public void ReleaseBuffer(int frames, AudioClientBufferFlags flags)
        {
        }
    }
}
