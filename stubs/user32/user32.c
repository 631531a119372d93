/* Replaces the three Windows user32.dll calls the add-in P/Invokes (SetProcessDPIAware,
 * GetForegroundWindow, GetWindowRect), answering as Windows does on a desktop with no such
 * window. Built into libUser32.so (for "User32.dll") and libuser32.so (for "user32.dll"). */

typedef struct
{
    int left;
    int top;
    int right;
    int bottom;
} RECT;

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

/* BOOL GetWindowRect(HWND, LPRECT): no window of that handle; the rectangle is left as given. */
int GetWindowRect(void *hwnd, RECT *rect)
{
    (void)hwnd;
    (void)rect;
    return 0;
}
