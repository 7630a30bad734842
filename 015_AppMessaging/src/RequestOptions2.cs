/*
 * Plain holder of request option strings, each starting as an empty string rather than null, plus
 * an initially empty PropertyMap named Buffer.
 */
using System;

namespace App.Messaging
{
	internal sealed class RequestOptions2
	{
		public string Label = "";

		public string Prefix = "";

		public string Suffix = "";

		public string Separator = "";

		public string Tag = "";

		public string Folder = "";

		public string Category = "";

		public string Note = "";

		public string Source = "";

		public string Target = "";

		public string Mode = "";

		public string Version = "";

		public PropertyMap Buffer = new PropertyMap();
	}
}
