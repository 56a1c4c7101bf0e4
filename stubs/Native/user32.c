/* Stand-in for user32.dll on Linux: the functions the code imports, answering as Windows does
   for a window that is not there (Mono's window handles are not Windows HWNDs). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>

void *FindWindow(const char *className, const char *windowName) { return 0; }
int ShowWindow(void *hWnd, int command) { return 0; }
int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags) { return 0; }
/* SetParent re-parents Mono's own windows, as Windows does its own: it hands the handles to
   Mono's window driver (XplatUI.SetParent), reached through Mono's embedding API. */
void *SetParent(void *hWndChild, void *hWndNewParent)
{
    void *(*imageLoaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
    void *(*classFromName)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*methodFromName)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    void *(*unbox)(void *) = dlsym(RTLD_DEFAULT, "mono_object_unbox");
    void *args[2] = { &hWndChild, &hWndNewParent }, *exception = 0, *image, *method, *result;

    if (!imageLoaded || !(image = imageLoaded("System.Windows.Forms")))
        return 0;
    method = methodFromName(classFromName(image, "System.Windows.Forms", "XplatUI"), "SetParent", 2);
    result = method ? invoke(method, 0, args, &exception) : 0;
    return result && !exception ? *(void **)unbox(result) : 0;
}
int PostMessage(void *hWnd, unsigned int msg, int wParam, int lParam) { return 0; }
int GetWindowLong(void *hWnd, int index) { return 0; }
int SetWindowLong(void *hWnd, int index, int newLong) { return 0; }
