using System;
using System.IO.Compression;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// The zip (jar) archive reader over ProviderBase: BeginBatch lists the entries of the archive
	/// read from the stream given to SetOutputStream (name in the archive as the entry's password,
	/// file name as its user name), and ProcessItem extracts one through the base's file copy,
	/// which hands the data to the listener with SetSealed and writes no file without
	/// ShouldContinue. The archive itself is read with System.IO.Compression.
	/// </summary>
	internal sealed class TelnetConnection : ProviderBase
	{
		private ZipArchive archive;

		public TelnetConnection(object events, object owner) : base(owner)
		{
			if (events is ArchiveHandler)
			{
				Listener = (ArchiveHandler)events;
			}
		}

		public void SetOutputStream(CoreStream stream)
		{
			GetException();
			OutputStream = stream;
		}

		public override void BeginBatch()
		{
			GetException();
			try
			{
				archive = new ZipArchive(OutputStream, ZipArchiveMode.Read, true);
				Entries.Clear();
				foreach (ZipArchiveEntry item in archive.Entries)
				{
					ConnectionContext2 entry = new ConnectionContext2();
					entry.SetPassword(item.FullName);
					entry.SetUserName(item.FullName.Replace('/', PathSeparator));
					Entries.Add(entry);
				}
				State = 1;
			}
			catch (Exception ex)
			{
				Entries.Clear();
				HandleException(ex);
			}
		}

		/// <summary>
		/// A folder entry has no data to extract.
		/// </summary>
		protected internal override void ProcessItem(int index)
		{
			ZipArchiveEntry item = archive.Entries[index];
			ConnectionContext2 entry = (ConnectionContext2)Entries.ElementAt(index);
			if (item.FullName.EndsWith("/"))
			{
				return;
			}
			TryProcessFile(entry.GetUserName(), entry.GetPassword(), new CoreStream(item.Open()),
				item.LastWriteTime.ToUnixTimeMilliseconds(), index);
		}

		public override void Prepare()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The archive stays open from one extraction to the next, until CloseWriter.
		/// </summary>
		protected internal override void ResetCounters()
		{
		}

		protected internal override void FinishBatch()
		{
		}

		protected internal override void Execute()
		{
			if (archive != null)
			{
				archive.Dispose();
				archive = null;
			}
		}

		public void CloseWriter()
		{
			GetException();
		}
	}
}
