/* Stand-in for the two user32.dll functions that the setup calls on a left press, for Mono where
   there is no Windows: Windows itself is not rebuilt, so the window is not moved. Mapped by
   DerslikoSetup.exe.config beside the exe. */
#include <stdint.h>

int ReleaseCapture(void) { return 1; }

intptr_t SendMessage(void *hwnd, int msg, int wparam, int lparam) { return 0; }
