/* Stand-in for the Windows system libraries the print assistant calls through P/Invoke (user32), which Linux
 * lacks; App.config maps them to this library with dllmap.
 *   user32  GetDesktopWindow: a fixed non-null handle for the desktop; FindWindow: no window is found. */
#include <stdint.h>

void *GetDesktopWindow(void) { return (void *)(intptr_t)1; }

void *FindWindow(const char *className, const char *windowName) { (void)className; (void)windowName; return 0; }
