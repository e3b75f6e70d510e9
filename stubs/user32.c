/*
 * Stand-in for user32.dll on machines without Windows (built into libuser32.so by src/ZhuBaoTool.csproj).
 * Only the two functions that src/NativeWin.cs imports, answered from the X server:
 * the foreground window is the X input focus, and a handle is a window when X can read its attributes.
 */
#include <stdint.h>
#include <X11/Xlib.h>

static Display *OpenDisplayOnce(void)
{
    static Display *display;
    if (display == NULL)
        display = XOpenDisplay(NULL);
    return display;
}

static int IgnoreXError(Display *display, XErrorEvent *error)
{
    (void)display;
    (void)error;
    return 0;
}

/* The window that has the X input focus; 0 when none has it or it follows the pointer. */
intptr_t GetForegroundWindow(void)
{
    Display *display = OpenDisplayOnce();
    Window focus;
    int revertTo;
    if (display == NULL)
        return 0;

    XGetInputFocus(display, &focus, &revertTo);
    if (focus == None || focus == PointerRoot)
        return 0;
    return (intptr_t)focus;
}

/* Non-zero when the handle names a window that X knows. */
int IsWindow(intptr_t handle)
{
    Display *display = OpenDisplayOnce();
    XWindowAttributes attributes;
    int (*previous)(Display *, XErrorEvent *);
    Status ok;
    if (display == NULL)
        return 0;

    XSync(display, False);
    previous = XSetErrorHandler(IgnoreXError);
    ok = XGetWindowAttributes(display, (Window)handle, &attributes);
    XSync(display, False);
    XSetErrorHandler(previous);
    return ok != 0;
}
