using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TwitterInAnApp
{
	public static class FlashWindow
	{
		private const uint FLASHW_ALL = 3;
		private const uint FLASHW_TIMERNOFG = 12;

		[StructLayout(LayoutKind.Sequential)]
		private struct FLASHWINFO
		{
			public uint cbSize;
			public IntPtr hwnd;
			public uint dwFlags;
			public uint uCount;
			public uint dwTimeout;
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

		/// <summary>
		/// Flashes the window's taskbar button until the window comes to the front; nothing happens where Windows' call is not there
		/// </summary>
		public static void Flash(Form form)
		{
			FLASHWINFO info = new FLASHWINFO
			{
				hwnd = form.Handle,
				dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG
			};
			info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
			try
			{
				FlashWindowEx(ref info);
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
		}
	}
}
