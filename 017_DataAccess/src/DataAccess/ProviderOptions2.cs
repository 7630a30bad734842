/*
 * Holds four public option switches; the first three default to true, DisableFallback to false.
 */
using Microsoft.VisualBasic;
using MelmeTro.core;
using nsoftware.IPWorksSSH;

namespace DataAccess
{
	internal sealed partial class ProviderOptions2
	{
		public bool UseDefaults = true;
		public bool EnableLogging = true;
		public bool EnableTracing = true;
		public bool DisableFallback = false;
	}
}
