/*
 * Win32 interop for windows: it wraps the current process's main window as a WindowHandle, and
 * reads a window's screen rectangle through GetWindowRect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TaltaTor.Library
{
    public class ProcessUtils
    {
        /// <summary>
        /// Field order matches the Win32 RECT that GetWindowRect fills through its out parameter.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

	    public static WindowHandle GetCurrentProcessHandle()
	    {
			return new WindowHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
	    }
		
	    /// <summary>
	    /// Returns [Left, Top, Right, Bottom]. The call's result is not checked, so a failing call
	    /// yields four zeros.
	    /// </summary>
	    public static List<int> GetRectangle(IntPtr h)
        {
            List<int> locationInformation = new List<int>();
            RECT rect = new RECT();
            GetWindowRect(h, out rect);
            locationInformation.Add(rect.Left);
            locationInformation.Add(rect.Top);
            locationInformation.Add(rect.Right);
            locationInformation.Add(rect.Bottom);
            return locationInformation;
        }
	}
}
