/* Stand-in for user32.dll on Linux: the functions the code imports, answering as Windows does
   for a window that is not there (Mono's window handles are not Windows HWNDs). */
#include <stdint.h>

void *FindWindow(const char *className, const char *windowName) { return 0; }
int ShowWindow(void *hWnd, int command) { return 0; }
int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags) { return 0; }
void *SetParent(void *hWndChild, void *hWndNewParent) { return 0; }
int PostMessage(void *hWnd, unsigned int msg, int wParam, int lParam) { return 0; }
int GetWindowLong(void *hWnd, int index) { return 0; }
int SetWindowLong(void *hWnd, int index, int newLong) { return 0; }
