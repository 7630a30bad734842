/*
 * Opens a file for writing and stores the stream in buf. Every shorter constructor chains to the
 * four-argument one, which by default overwrites the file and shares it with no one. Any failure
 * while opening is rethrown as an IOException.
 */
using System;
using System.Data.Common;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.CompilerServices;
using System.Management;
using Microsoft.VisualBasic;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Streams
{
	internal sealed class FileOutputStream : OutputStream
	{
		internal FileOutputStream(FileEntry file) : this(file.GetPath(), false) { }

		internal FileOutputStream(string path) : this(path, false) { }

		internal FileOutputStream(string path, bool append) : this(path, append, FileShare.None) { }

		internal FileOutputStream(string path, bool append, System.IO.FileShare share)
		{
			try
			{
				// When append is false, FileMode.Create is requested, which in .NET replaces an
				// existing file's contents instead of extending them.
				buf = FileEntry.OpenStream(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
			}
			catch (Exception ex)
			{
				// The original exception is kept as InnerException, so callers only need to catch
				// IOException.
				throw new System.IO.IOException(ex.Message, ex);
			}
		}
	}
}
