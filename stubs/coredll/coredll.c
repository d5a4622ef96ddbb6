/* Stand-in for the Windows CE host's coredll.dll: the two calls TM1 makes, on an X display. */
#include <stdio.h>
#include <X11/Xlib.h>

/* The pointer position on the display: x in the low 16 bits, y in the high 16 bits. */
unsigned int GetMessagePos(void)
{
    Display *display = XOpenDisplay(NULL);
    Window root, child;
    int x = 0, y = 0, windowX, windowY;
    unsigned int mask;
    if (display == NULL)
        return 0;
    XQueryPointer(display, DefaultRootWindow(display), &root, &child, &x, &y, &windowX, &windowY, &mask);
    XCloseDisplay(display);
    return ((unsigned int)x & 0xFFFF) | (((unsigned int)y & 0xFFFF) << 16);
}

/* Debug output: Mono hands the text as UTF-8; it goes to stderr as a line. */
void NKDbgPrintfW(const char *text)
{
    fprintf(stderr, "%s\n", text);
    fflush(stderr);
}
