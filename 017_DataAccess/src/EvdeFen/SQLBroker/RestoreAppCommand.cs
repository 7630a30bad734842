/*
 * Implements a start command that, when executed, posts the SQLBrokerForm restore-window message,
 * with both parameters zero, to the window target named by a fixed constant.
 */
using System;

using MelmeTro.core;
using EvdeFen.SQLBroker;

namespace EvdeFen.SQLBroker
{
	public class RestoreAppCommand : IStartCommand
	{
		private const string RestoreWindowTarget = "RESTORE_WINDOW_TARGET_PLACEHOLDER";

		public void Execute()
		{
			Restore();
		}

		private static void Restore()
		{
			WINAPI.PostMessage(RestoreWindowTarget, SQLBrokerForm.SQLBROKER_RESTOREWINDOW, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
