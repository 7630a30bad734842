/*
 * Adapts the compression event interfaces to an IStreamListener. Only progress events are
 * forwarded, passing the byte count and percentage on to Host, and the file-level event methods
 * have empty bodies.
 */
using System;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using System.Media;
using System.Windows.Forms;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Management;
using System.Security.Principal;
using nsoftware.IPWorksSSH;
namespace DataAccess
{
	internal sealed class ProgressRelay
		: global::nsoftware.core.IBzip2Events
		, nsoftware.core.IBaseEvents
	{
		internal IStreamListener Host;
		public ProgressRelay(IStreamListener listener)
		{
			Host = listener;
		}
		public void FireProgress(byte[] data, string name, long bytesProcessed, int percent)
		{
			// When no listener is set, progress is dropped.
			if (Host != null)
			{
				Host.ႰႷႷ(bytesProcessed, percent);
			}
		}
		public void FireOverwrite(string[] fileName, bool[] overwrite)
		{
		}
		public void FireError(string fileName, int errorCode, int index, string description, bool[] ignore)
		{
		}
		public void FireBeginFile(int index, bool[] skip)
		{
		}
		public void FireEndFile(int index)
		{
		}
		/// <summary>
		/// Upper-cases text with the given culture only when key1 XOR key2 equals 92, and otherwise
		/// returns null. The text is cast to string, so a non-string argument makes the cast throw.
		/// </summary>
		internal static string UpperCase<T0, T1>(T1 text, T0 culture, char key1, int key2) where T0 : System.Globalization.CultureInfo where T1 : class
		{
			if (((key1 ^ key2) - 92) == 0) return ((string)(object)text).ToUpper(culture);
			return null;
		}
	}
}
