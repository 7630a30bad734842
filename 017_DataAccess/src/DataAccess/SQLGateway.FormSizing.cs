/*
 * Provides a form-size lookup gated by a key pair, and declares two small nested holder classes.
 */
using System;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using nsoftware.IPWorksSSH;
namespace DataAccess
{
	internal sealed class FormSizing
		: SessionHandler3
	{
		public FormSizing()
		{
		}
		/// <summary>
		/// Returns the form's Size only when key1 XOR key2 equals 54, for example 50 and 4. Any
		/// other pair gives an empty default Size.
		/// </summary>
		internal static global::System.Drawing.Size GetFormSize<T0>(T0 form, int key1, int key2) where T0 : global::System.Windows.Forms.Form
		{
			if (((key1 ^ key2) - 54) == 0)
			{
				return form.Size;
			}
			return default(global::System.Drawing.Size);
		}
		internal sealed class ContextState
		{
			internal int Index;
			internal object Value;
		}
		internal sealed class EventSink
		{
			internal global::nsoftware.IPWorksSSH.IESFTPServerEvents Listener;
		}
	}
}
