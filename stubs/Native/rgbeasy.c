/* Stand-in for rgbeasy.dll, the capture card library, on Linux. Like a PC without the card it
   fails RGBLoad, unless the environment variable RGBEASY_INPUTS gives a number of inputs
   (e.g. RGBEASY_INPUTS=2). Then every input has a locked 320x180 signal; a started capture hands
   plain one-colour 32-bpp frames (input 1 red, 2 green, 3 blue, ...) to the frame callback from
   its own thread, and the audio is silence. It draws nothing into the window it is given. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { OK = 0, FAILED = 1, SIGNAL_LOCKED = 3, WIDTH = 320, HEIGHT = 180 };

typedef void (*FrameCapturedFn)(void *hWnd, void *hRGB, void *bitmapInfo, void *bits, void *userData);

typedef struct {
    uint32_t biSize;
    int32_t biWidth, biHeight;
    uint16_t biPlanes, biBitCount;
    uint32_t biCompression, biSizeImage;
    int32_t biXPelsPerMeter, biYPelsPerMeter;
    uint32_t biClrUsed, biClrImportant;
} BitmapInfoHeader;

typedef struct {
    uint32_t size;
    int32_t channels, samplesPerSec, sampleDepth;
} AudioCaps;

/* An opened input. It is never freed: a capture thread may still hold it after RGBCloseInput. */
typedef struct {
    unsigned int input;
    void *window;
    FrameCapturedFn frameCaptured;
    void *userData;
    int capturing, threadRunning;
    pthread_mutex_t lock;
} Capture;

static unsigned int Inputs(void)
{
    const char *value = getenv("RGBEASY_INPUTS");
    return value ? (unsigned int)atoi(value) : 0;
}

static int Valid(unsigned int input) { return input < Inputs(); }

unsigned int RGBLoad(void **hDll)
{
    *hDll = Inputs() ? (void *)1 : NULL;
    return Inputs() ? OK : FAILED;
}

unsigned int RGBFree(void *hDll) { return hDll ? OK : FAILED; }

unsigned int RGBGetNumberOfInputs(unsigned int *count)
{
    *count = Inputs();
    return *count ? OK : FAILED;
}

unsigned int RGBGetInputSignalType(unsigned int input, int *signalType, unsigned int *width, unsigned int *height, unsigned int *frameRate)
{
    if (!Valid(input))
        return FAILED;
    *signalType = SIGNAL_LOCKED;
    *width = WIDTH;
    *height = HEIGHT;
    *frameRate = 60;
    return OK;
}

unsigned int RGBOpenInput(unsigned int input, void **hRGB)
{
    Capture *capture;
    if (!Valid(input))
        return FAILED;
    capture = calloc(1, sizeof *capture);
    capture->input = input;
    pthread_mutex_init(&capture->lock, NULL);
    *hRGB = capture;
    return OK;
}

unsigned int RGBStopCapture(void *hRGB);

unsigned int RGBCloseInput(void *hRGB)
{
    return RGBStopCapture(hRGB);
}

unsigned int RGBSetDMADirect(void *hRGB, int dmaDirect) { return hRGB ? OK : FAILED; }
unsigned int RGBSetFrameDropping(void *hRGB, int frameDropping) { return hRGB ? OK : FAILED; }
unsigned int RGBSetPixelFormat(void *hRGB, int pixelFormat) { return hRGB ? OK : FAILED; }

unsigned int RGBSetWindow(void *hRGB, void *hWnd)
{
    if (!hRGB)
        return FAILED;
    ((Capture *)hRGB)->window = hWnd;
    return OK;
}

unsigned int RGBSetFrameCapturedFn(void *hRGB, FrameCapturedFn frameCaptured, void *userData)
{
    Capture *capture = hRGB;
    if (!capture)
        return FAILED;
    pthread_mutex_lock(&capture->lock);
    capture->frameCaptured = frameCaptured;
    capture->userData = userData;
    pthread_mutex_unlock(&capture->lock);
    return OK;
}

/* About 25 frames a second until the capture stops. */
static void *CaptureThread(void *argument)
{
    static const uint32_t colours[] = { 0xFF0000, 0x00FF00, 0x0000FF };
    Capture *capture = argument;
    BitmapInfoHeader header = { sizeof header, WIDTH, HEIGHT, 1, 32, 0, WIDTH * HEIGHT * 4 };
    uint32_t *bits = malloc(header.biSizeImage);
    FrameCapturedFn frameCaptured;
    void *userData;
    int i;

    for (i = 0; i < WIDTH * HEIGHT; i++)
        bits[i] = colours[capture->input % 3];
    for (;;) {
        pthread_mutex_lock(&capture->lock);
        if (!capture->capturing) {
            capture->threadRunning = 0;
            pthread_mutex_unlock(&capture->lock);
            break;
        }
        frameCaptured = capture->frameCaptured;
        userData = capture->userData;
        pthread_mutex_unlock(&capture->lock);
        if (frameCaptured)
            frameCaptured(capture->window, capture, &header, bits, userData);
        usleep(40000);
    }
    free(bits);
    return NULL;
}

unsigned int RGBStartCapture(void *hRGB)
{
    Capture *capture = hRGB;
    pthread_t thread;
    if (!capture)
        return FAILED;
    pthread_mutex_lock(&capture->lock);
    capture->capturing = 1;
    if (!capture->threadRunning && pthread_create(&thread, NULL, CaptureThread, capture) == 0) {
        capture->threadRunning = 1;
        pthread_detach(thread);
    }
    pthread_mutex_unlock(&capture->lock);
    return OK;
}

/* Does not wait for the thread: a frame callback may be waiting for the caller's thread. */
unsigned int RGBStopCapture(void *hRGB)
{
    Capture *capture = hRGB;
    if (!capture)
        return FAILED;
    pthread_mutex_lock(&capture->lock);
    capture->capturing = 0;
    pthread_mutex_unlock(&capture->lock);
    return OK;
}

unsigned int RGBGetCaptureWidth(void *hRGB, unsigned int *width)
{
    if (!hRGB)
        return FAILED;
    *width = WIDTH;
    return OK;
}

unsigned int RGBGetCaptureHeight(void *hRGB, unsigned int *height)
{
    if (!hRGB)
        return FAILED;
    *height = HEIGHT;
    return OK;
}

unsigned int RGBAudioSetDigitalMute(unsigned int input, unsigned int mute) { return Valid(input) ? OK : FAILED; }

unsigned int RGBAudioIsAudioSupported(unsigned int input, int *supported)
{
    *supported = Valid(input);
    return Valid(input) ? OK : FAILED;
}

unsigned int RGBAudioOpenInput(unsigned int input, void **hAudio)
{
    *hAudio = Valid(input) ? (void *)(uintptr_t)(input + 1) : NULL;
    return *hAudio ? OK : FAILED;
}

unsigned int RGBAudioCloseInput(void *hAudio) { return hAudio ? OK : FAILED; }

unsigned int RGBAudioGetCapabilitiesCount(unsigned int input, int *count)
{
    *count = Valid(input);
    return Valid(input) ? OK : FAILED;
}

/* One format: 48000 Hz, 16 bits, stereo. */
unsigned int RGBAudioGetCapabilities(unsigned int input, unsigned int index, AudioCaps *caps)
{
    if (!Valid(input) || index != 0)
        return FAILED;
    caps->channels = 2;
    caps->samplesPerSec = 48000;
    caps->sampleDepth = 16;
    return OK;
}

unsigned int RGBAudioSetCapabilities(unsigned int input, unsigned int index) { return Valid(input) && index == 0 ? OK : FAILED; }
unsigned int RGBAudioSetState(void *hAudio, int state) { return hAudio ? OK : FAILED; }

unsigned int RGBAudioLoadOutputBuffer(void *hAudio, unsigned int size, unsigned int flags, void **data, void *buffer)
{
    if (!hAudio)
        return FAILED;
    memset(buffer, 0, size);
    *data = buffer;
    return OK;
}

unsigned int RGBAudioReleaseOutputBuffers(void *hAudio) { return hAudio ? OK : FAILED; }
