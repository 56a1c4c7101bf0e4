/* Stand-in for the Matrox video wall driver mtxvwd.dll on Linux: one board whose inputs are listed
   in the file named by the MTXVWD_INPUTS environment variable, a line per input, "<width>x<height>"
   for an input with a signal and "0x0" for one without. The file is read again at every query
   (the number of inputs only the first time). Without the variable the library does not load
   (DllMain answers 0), as on a PC without the board. The desktop's colour key is blue; a stream's
   preview, from a SetStream whose configuration asks for it (the preview input flag) until
   CloseStream, is one plain colour: red, green, blue for inputs 1, 2, 3 and so on, else black. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_INPUTS 16

static int count = -1;
static unsigned int widths[MAX_INPUTS], heights[MAX_INPUTS];
static unsigned int previewWidth, previewHeight;
static int previewing[MAX_INPUTS + 1];

int DllMain(void *module, unsigned int reason, void *reserved)
{
    return getenv("MTXVWD_INPUTS") != NULL;
}

static int Live(unsigned int stream)
{
    return stream >= 1 && (int)stream <= count && widths[stream - 1] != 0;
}

/* The stream configuration is 29 unsigned ints: board, input, stream, flags, width, height,
   format, refresh rate, ... and the status last. */
int QueryStreams(unsigned int *streams)
{
    const char *path = getenv("MTXVWD_INPUTS");
    FILE *file = path ? fopen(path, "r") : NULL;
    unsigned int width, height;
    int i = 0;

    while (file && i < MAX_INPUTS && fscanf(file, "%ux%u", &width, &height) == 2) {
        widths[i] = width;
        heights[i++] = height;
    }
    if (file)
        fclose(file);
    if (count < 0)
        count = i;
    for (; i < count; i++)
        widths[i] = heights[i] = 0;
    for (i = 0; streams && i < count; i++) {
        unsigned int *stream = streams + 29 * i;
        memset(stream, 0, 29 * sizeof *stream);
        stream[1] = i;
        stream[2] = i + 1;
        stream[4] = widths[i];
        stream[5] = heights[i];
        stream[6] = 192;
        stream[7] = 60;
        stream[28] = 0xC0000000u | Live(i + 1);
    }
    return count;
}

unsigned long GetDesktop(unsigned int *desktop)
{
    unsigned int values[6] = { 1920, 1080, 32, 60, 0, 0xFF0000 };
    memcpy(desktop, values, sizeof values);
    return 1;
}

unsigned long SetDesktop(void *desktop) { return 1; }
unsigned int OpenStream(unsigned int board, unsigned int input, unsigned int subInput) { return board == 0 && Live(input + 1) ? input + 1 : 0; }
int AttachStream(unsigned int stream, void *hWnd) { return Live(stream); }

int SetStream(unsigned int stream, unsigned int *config)
{
    if (!Live(stream))
        return 0;
    previewing[stream] = (config[3] & 64) != 0;
    return 1;
}

unsigned long DetachStream(unsigned long stream, void *hWnd) { return 1; }

unsigned long CloseStream(unsigned long stream)
{
    if (stream <= MAX_INPUTS)
        previewing[stream] = 0;
    return 1;
}

unsigned long FreeVWAPI(void) { return 1; }

int CreatePreviewSurface(unsigned int *width, unsigned int *height)
{
    previewWidth = *width;
    previewHeight = *height;
    return 1;
}

int LockPreviewSurfaceCount(unsigned int stream) { return previewWidth * previewHeight * 4; }

int LockPreviewSurface(unsigned int stream, unsigned int *surface)
{
    unsigned int i;
    for (i = 0; i < previewWidth * previewHeight; i++)
        surface[i] = 0xFF000000u | (Live(stream) && previewing[stream] ? 0xFF0000u >> (8 * ((stream - 1) % 3)) : 0);
    return 1;
}

int UnlockPreviewSurface(unsigned int stream) { return 1; }
int ReleasePreviewSurface(void) { return 1; }
