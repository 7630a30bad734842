using System;
using System.Runtime.InteropServices;

namespace EvdeFen.SQLBroker
{
	/// <summary>
	/// The Windows calls the gateway's start makes to reach a running instance's window.
	/// </summary>
	internal static class WINAPI
	{
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr FindWindow(string className, string windowName);

		[DllImport("user32.dll")]
		private static extern bool PostMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Queues the message to the top-level window with this title; false when there is none.
		/// </summary>
		public static bool PostMessage(string windowName, int message, IntPtr wParam, IntPtr lParam)
		{
			IntPtr window = FindWindow(null, windowName);
			if (window == IntPtr.Zero)
			{
				return false;
			}
			return PostMessage(window, message, wParam, lParam);
		}
	}
}
