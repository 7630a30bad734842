/*
 * Reads a feed file through the context's "file.service" service and passes it to an RssFeedReader
 * in 2048-byte chunks. A reader error code or an IOException becomes a MirorelException. The path
 * is basePath followed by the name set through Remove, joined with no separator, so "feeds/" and
 * "a.xml" give "feeds/a.xml".
 */
using System;
using System.IO;

namespace App.Messaging
{
	internal sealed class FileCall : IRecordStore
	{
		private RssFeedReader feedReader;

		public FileCall(string e)
		{
			basePath = e;
		}

		public FileCall(string e, bool g)
		{
			basePath = e;
		}

		public void Remove(string e)
		{
			fileName = e;
		}

		private string fileName = "";
		private string basePath = "";

		public void SetActive(RequestContext e, bool g)
		{
			string i = basePath + fileName;
			ByteStream2 h = null;
			try
			{
				byte[] l = new byte[2048];
				int n = 0;
				string o;
				o = i;
				h = (ByteStream2)((FileService)e.GetService("file.service")).OpenRead(o, "r", false);
				feedReader = new RssFeedReader(e);
				while ((n = h.ReadOrMinusOne(l)) != -1)
				{
					String data;
					data = StringUtilities.GetString(l, 0, n);
					feedReader.ParseText(data);

				}
				if (feedReader.GetErrorCode() != null)
				{
					throw new MirorelException(feedReader.GetErrorCode(), feedReader.GetErrorMessage());
				}
				return;
			}
			catch (IOException u)
			{
				throw new MirorelException("mirorel:call", "The feed file " + i + " could not be read because of the following error. " + (MailException.GetMessage(u)));
			}
			finally
			{
				try
				{
					// Failures while closing are ignored, so they cannot replace an error already
					// being thrown.
					if (h != null) h.Close();
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// Always throws, because file calls have no record to report.
		/// </summary>
		public OperationInfo GetRecord(RequestContext e)
		{
			throw new MirorelException("info_not_available", "Info is not available for file calls.");
		}
	}
}
