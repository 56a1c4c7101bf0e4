/*
 * Plays a capture input's audio through the default render device, on a background thread. Start
 * checks that the input has audio and launches ThreadProc. ThreadProc reads the input's capability
 * list and picks the first format the output device accepts in shared mode. It then arms capture
 * and keeps the output buffer filled whenever the device signals. Stop clears the shared _running
 * flag that ends the loop, and Dispose joins the thread before releasing the input handle that the
 * thread opened.
 */
using CSCore;
using CSCore.CoreAudioAPI;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Nordevia.RGBEasy
{
    public class AudioCapture : IDisposable
    {
        /// <summary>
        /// Target output buffer length in bytes; it becomes a duration once divided by the chosen
        /// format's byte rate.
        /// </summary>
        private const long BUFFER_SIZE = 16384;

        /// <summary>
        /// One second in the 100-nanosecond units that the output client's Initialize expects.
        /// </summary>
        private const long ONE_SECOND = 10000000;

        private uint _input;

        /// <summary>
        /// Written by the caller through Stop and read by the capture thread's loop; volatile so
        /// the loop sees the change.
        /// </summary>
        private volatile bool _running;

        /// <summary>
        /// Set by the capture thread when it opens the input; Dispose reads it only after joining
        /// that thread.
        /// </summary>
        private IntPtr _audioInput = IntPtr.Zero;

        private Thread _thread;

        /// <summary>
        /// True only when the query succeeds and it reports a value of exactly 1.
        /// </summary>
        public static Boolean IsAudioSupported(uint input)
        {
            int audio;
            RGBERROR errorCode = RGB.IsAudioSupported(input, out audio);
            return errorCode == RGBERROR.NO_ERROR && audio == 1;
        }

        public static AudioCapture Instance(uint input)
        {
            return new AudioCapture(input);
        }

        public AudioCapture(uint input)
        {
            _input = input;
        }

        /// <summary>
        /// _running is set even when the input has no audio; in that case no thread is created and
        /// Dispose skips the join.
        /// </summary>
        public void Start()
        {
            _running = true;
            if (IsAudioSupported(_input))
            {
                _thread = new Thread(new ThreadStart(ThreadProc));
                _thread.Start();
            }
        }

        /// <summary>
        /// Only clears the flag, so the loop exits after its current wait returns, which can take
        /// up to 5 seconds.
        /// </summary>
        public void Stop()
        {
            _running = false;
        }

        /// <summary>
        /// Waits for the capture thread to end, then releases the capture input with whatever
        /// handle that thread stored; if the thread never opened it, that handle is still
        /// IntPtr.Zero.
        /// </summary>
        public void Dispose()
        {
            Stop();
            if (_thread != null)
                _thread.Join();
            RGB.AudioSetState(_audioInput, AUDIOCAPTURESTATE.STOP);
            RGB.AudioReleaseOutputBuffers(_audioInput);
            RGB.AudioCloseInput(_audioInput);
        }

        private void ThreadProc()
        {
            try
            {
                using (var mmdeviceEnumerator = new MMDeviceEnumerator())
                {
                    MMDeviceCollection endpoints = mmdeviceEnumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active);
                    // Output goes to the default render endpoint for the Console role.
                    MMDevice outputDevice = mmdeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                    AudioClient outputClient = AudioClient.FromMMDevice(outputDevice);

                    if (RGB.AudioOpenInput(_input, out _audioInput) != RGBERROR.NO_ERROR)
                    {
                        Stop();
                    }

                    int count = 0;
                    if (RGB.AudioGetCapabilitiesCount(_input, out count) != RGBERROR.NO_ERROR)
                    {
                        Stop();
                    }

                    AUDIOCAPS[] caps = new AUDIOCAPS[count];

                    for (uint i = 0; i < count; i++)
                    {
                        AUDIOCAPS cap = new AUDIOCAPS();
                        // The native call receives the struct's own marshaled size in Size, filled
                        // in before each request.
                        cap.Size = (uint)Marshal.SizeOf(cap);
                        if (RGB.AudioGetCapabilities(_input, i, ref cap) != RGBERROR.NO_ERROR)
                        {
                            Stop();
                        }
                        caps[i] = cap;
                    }

                    int selected = -1;
                    WaveFormat selectedFormat = null;
                    // The first capability whose format the device accepts in shared mode wins;
                    // later ones are never tried.
                    foreach (AUDIOCAPS cap in caps)
                    {
                        WaveFormat format = new WaveFormat(
                            (int)cap.SamplesPerSec, (int)cap.SampleDepth, (int)cap.Channels);
                        Boolean supported = outputClient.IsFormatSupported(AudioClientShareMode.Shared, format);

                        if (supported)
                        {
                            selected = Array.IndexOf(caps, cap);
                            selectedFormat = format;

                            // Calculate buffer duration in 100ns units.
                            long bytesPerSecond = format.SampleRate * format.BlockAlign;
                            // Example: 48000 Hz, 16-bit stereo gives BlockAlign 4 and 192000 bytes
                            // per second, so 16384 * 10000000 / 192000 = 853333, about 85 ms.
                            long duration = (BUFFER_SIZE * ONE_SECOND) / bytesPerSecond;

                            // Initialise the Output Device.
                            outputClient.Initialize(
                                AudioClientShareMode.Shared,
                                AudioClientStreamFlags.EventCallback,
                                duration, 0, format, Guid.Empty
                            );

                            break;
                        }
                    }

                    // With no accepted format the thread ends without starting output, and any
                    // input handle already opened stays for Dispose to release.
                    if (selectedFormat == null)
                    {
                        return;
                    }

                    // Because of the EventCallback flag, the output client signals this event each
                    // time it wants more data.
                    EventWaitHandle clientEvent = new AutoResetEvent(false);
                    outputClient.SetEventHandle(clientEvent);

                    // Set Audio Capabilities.
                    if (RGB.AudioSetCapabilities(_input, (uint)selected) != RGBERROR.NO_ERROR)
                    {
                        Stop();
                    }

                    // Cause Audio Capture to start.
                    if (RGB.AudioSetState(_audioInput, AUDIOCAPTURESTATE.ACQUIRE) != RGBERROR.NO_ERROR)
                    {
                        Stop();
                    }

                    // Get instance of render service thats associated with our device.
                    AudioRenderClient renderService = AudioRenderClient.FromAudioClient(outputClient);

                    // Calculate buffer size in frames.
                    int bufferSize = outputClient.GetBufferSize();

                    // The whole buffer is filled once before Start, so playback begins with data
                    // already queued.
                    IntPtr renderBuffer = renderService.GetBuffer(bufferSize);
                    IntPtr dataBuffer;
                    if (RGB.AudioLoadOutputBuffer(_audioInput, (uint)(bufferSize * selectedFormat.BlockAlign), 0, out dataBuffer, renderBuffer) != RGBERROR.NO_ERROR)
                    {
                        Stop();
                    }
                    renderService.ReleaseBuffer(bufferSize, AudioClientBufferFlags.None);

                    // Start the output device.
                    outputClient.Start();

                    while (_running)
                    {
                        // When wait an audio buffer ready request.
                        if (!clientEvent.WaitOne(5000))
                        {
                            break;
                        }

                        // Calculate available buffer size.
                        int padding = outputClient.GetCurrentPadding();
                        // Free space is the total frame count minus the frames still queued.
                        // Example: 4096 - 1024 = 3072 frames, which is 12288 bytes at BlockAlign
                        // 4.
                        int bufferFrames = bufferSize - padding;
                        renderBuffer = renderService.GetBuffer(bufferFrames);
                        if (RGB.AudioLoadOutputBuffer(_audioInput, (uint)(bufferFrames * selectedFormat.BlockAlign), 0, out dataBuffer, renderBuffer) != RGBERROR.NO_ERROR)
                        {
                            Stop();
                        }
                        renderService.ReleaseBuffer(bufferFrames, AudioClientBufferFlags.None);
                    }
                    // Reached when the flag clears or an event wait times out.
                    outputClient.Stop();
                }
            }
            catch {}
        }
    }
}
