/* Stand-in for sqxeasy.dll, the network stream decoder library, on Linux. Like a PC without the
   decoder it fails SQXLoad, unless the environment variable SQXEASY_ON is set (e.g. SQXEASY_ON=1).
   Then any non-empty URL opens, and a started stream reports its first decoded frame through the
   error callback, from its own thread. It decodes nothing and draws nothing into the window. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

enum {
    NO_ERROR = 0,
    INVALID_HANDLE = 0x01340104,
    INVALID_ARGUMENT = 0x01340105,
    HARDWARE_NOT_FOUND = 0x0134010C,
    DECODED_FIRST_FRAME = 0x01342102
};

typedef void (*ErrorFn)(void *hSQX, int error, void *userData);

/* An opened stream. It is never freed: a started stream's thread may still hold it. */
typedef struct {
    ErrorFn errorFn;
    void *userData;
    void *window;
    int started;
} Stream;

static int On(void) { return getenv("SQXEASY_ON") != NULL; }

int SQXLoad(void **hSQXDll)
{
    *hSQXDll = On() ? (void *)1 : NULL;
    return On() ? NO_ERROR : HARDWARE_NOT_FOUND;
}

int SQXFree(void *hSQXDll) { return hSQXDll ? NO_ERROR : INVALID_HANDLE; }

/* The URL comes as a BSTR: UTF-16 characters. */
int SQXOpen(const uint16_t *url, void **hSQX)
{
    if (!On())
        return HARDWARE_NOT_FOUND;
    if (!url || !url[0])
        return INVALID_ARGUMENT;
    *hSQX = calloc(1, sizeof(Stream));
    return NO_ERROR;
}

int SQXClose(void *hSQX)
{
    if (!hSQX)
        return INVALID_HANDLE;
    ((Stream *)hSQX)->started = 0;
    return NO_ERROR;
}

int SQXSetErrorFn(void *hSQX, ErrorFn errorFn, void *userData)
{
    Stream *stream = hSQX;
    if (!stream)
        return INVALID_HANDLE;
    stream->errorFn = errorFn;
    stream->userData = userData;
    return NO_ERROR;
}

int SQXSetWindow(void *hSQX, void *hWnd)
{
    if (!hSQX)
        return INVALID_HANDLE;
    ((Stream *)hSQX)->window = hWnd;
    return NO_ERROR;
}

static void *FirstFrame(void *argument)
{
    Stream *stream = argument;
    usleep(100000);
    if (stream->started && stream->errorFn)
        stream->errorFn(stream, DECODED_FIRST_FRAME, stream->userData);
    return NULL;
}

int SQXStart(void *hSQX)
{
    pthread_t thread;
    if (!hSQX)
        return INVALID_HANDLE;
    ((Stream *)hSQX)->started = 1;
    if (pthread_create(&thread, NULL, FirstFrame, hSQX) == 0)
        pthread_detach(thread);
    return NO_ERROR;
}

int SQXStop(void *hSQX)
{
    return SQXClose(hSQX);
}

/* Frames per second drawn: 25 while started. */
int SQXGetRenderRate(void *hSQX, int *renderRate)
{
    if (!hSQX)
        return INVALID_HANDLE;
    *renderRate = ((Stream *)hSQX)->started ? 25 : 0;
    return NO_ERROR;
}
