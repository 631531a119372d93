/*
 * Wraps a raw window handle as an IWin32Window so it can be passed as an owner to WinForms calls;
 * it also switches a form to DPI scaling.
 */
using System;
using System.Windows.Forms;

namespace TaltaTor.Library
{
	public class WindowHandle : IWin32Window
	{
		private IntPtr _hwnd;

		public static void FixDisplayScaling(Form form)
		{
			form.AutoScaleMode = AutoScaleMode.Dpi;
		}

		public WindowHandle(IntPtr h)
		{
			_hwnd = h;
		}

		public IntPtr Handle
		{
			get
			{
				return _hwnd;
			}
		}
	}
}
