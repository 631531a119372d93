/* Replaces the three Windows user32.dll calls the add-in P/Invokes (SetProcessDPIAware,
 * GetForegroundWindow, GetWindowRect), answering as Windows does on a desktop with no such
 * window, except that GetWindowRect answers the main window's rectangle once the Revit host
 * stand-in has declared it (DeclareMainWindow): Mono reports no main window handle.
 * Built into libUser32.so (for "User32.dll") and libuser32.so (for "user32.dll"). */

typedef struct
{
    int left;
    int top;
    int right;
    int bottom;
} RECT;

static RECT s_mainWindow;
static int s_mainWindowDeclared;

/* Host side: the rectangle of Revit's main window, in screen coordinates. */
void DeclareMainWindow(const RECT *rect)
{
    s_mainWindow = *rect;
    s_mainWindowDeclared = 1;
}

/* BOOL SetProcessDPIAware(void): always succeeds. */
int SetProcessDPIAware(void)
{
    return 1;
}

/* HWND GetForegroundWindow(void): no window has the focus. */
void *GetForegroundWindow(void)
{
    return 0;
}

/* BOOL GetWindowRect(HWND, LPRECT): the main window's rectangle when the host declared one;
 * else no window of that handle, and the rectangle is left as given. */
int GetWindowRect(void *hwnd, RECT *rect)
{
    (void)hwnd;
    if (!s_mainWindowDeclared)
    {
        return 0;
    }
    *rect = s_mainWindow;
    return 1;
}
