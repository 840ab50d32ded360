/*
 * Exposes the user32 MessageBox function through P/Invoke and records the Win32 last error.
 */
using System;
using System.Runtime.InteropServices;


namespace TalviVel.Cdp.Service
{
	internal class Win32
	{
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int MessageBox(IntPtr hwnd, string text, string caption, uint type);
	}
}
