/*
 * Stores named items in one file, keeping a single FileStream open and rewriting the whole file on
 * every change. GetItem reads and parses the entire file into a table, then looks up the name.
 * SetItem does the same, inserts the item and writes the whole table back. Each record is a list
 * of options written with ConnectionStringBuilder; its first option carries the item name and the
 * rest become the item's attributes. Open must run before GetItem or SetItem, because the stream
 * starts out null.
 */
using System;
using System.Collections;
using System.IO;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal sealed class FileCache : CacheBase
	{
		/// <summary>
		/// Static, so one lock covers every FileCache instance in the process, not just one object.
		/// </summary>
		private static object syncRoot;

		private FileStream stream;

		private FeedSession.StringHolder path = new FeedSession.StringHolder();

		public FileCache(string fileName)
			: base()
		{
			// With no stream yet, Close does nothing; reading or writing requires Open first.
			stream = null;
			path.Text = fileName;
		}

		public void Open()
		{
			try
			{
				// A second Open closes the previous stream before replacing it, so the old handle
				// is not left open.
				if (stream != null)
				{
					PreEvalModifier.CloseStream(stream, 541, 'Ȍ');
				}
				// OpenOrCreate creates an empty file when none exists, and FileShare.ReadWrite
				// lets other handles read and write the file at the same time.
				stream = EvdeFen.Functions.EXPR.OpenFileStream(path.Text, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 872, 786);
			}
			catch (IOException ex)
			{
				IOException ex2 = ex;
				throw new MIRORELException(toitalic.Ⴃ(991527955, 'Ñ', 5), Utilities.GetExceptionMessage(ex2), ex2);
			}
		}

		public void Close()
		{
			try
			{
				if (stream != null)
				{
					PreEvalModifier.CloseStream(stream, 775, '̖');
					// Clearing the field makes a repeated Close a no-op and lets Open start fresh.
					stream = null;
				}
			}
			catch (IOException ex)
			{
				IOException ex2 = ex;
				throw new MIRORELException(toitalic.Ⴃ(991527953, '\u00AD', 7), Utilities.GetExceptionMessage(ex2), ex2);
			}
		}

		public MIRORELItem GetItem(string name)
		{
			MIRORELItem result = default(MIRORELItem);
			lock (syncRoot)
			{
				// No in-memory copy is kept, so every lookup rereads and reparses the whole file.
				JavaHashtable<string, MIRORELItem> javaHashtable = ParseItems(ReadContents());
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(javaHashtable, name, 676, 694))
				{
					return javaHashtable.Get(name);
				}
				// An unknown name yields the default value rather than an exception.
				return result;
			}
		}

		public void SetItem(string name, MIRORELItem item)
		{
			lock (syncRoot)
			{
				JavaHashtable<string, MIRORELItem> javaHashtable = ParseItems(ReadContents());
				// Put replaces any existing item stored under the same name.
				javaHashtable.Put(name, item);
				// The read, update and rewrite all happen inside the lock, so a concurrent SetItem
				// in this process cannot lose this change.
				WriteContents(SerializeItems(javaHashtable));
			}
		}

		private JavaHashtable<string, MIRORELItem> ParseItems(string data)
		{
			JavaHashtable<string, MIRORELItem> javaHashtable = new JavaHashtable<string, MIRORELItem>();
			try
			{
				string[] array = Converter.Split(data, ResponseParser.DecodeStringFromTable(4, 851940195, 'Q'));
				string[] array2 = array;
				foreach (string text in array2)
				{
					ConnectionStringParser connectionStringParser = new ConnectionStringParser(text);
					// The first option's value is the record's name, matching the order
					// SerializeItems writes.
					ConnectionOption connectionOption = (ConnectionOption)connectionStringParser.Next();
					if (connectionOption == null)
					{
						// A segment with no options produces no item.
						continue;
					}
					string text2 = connectionOption.Value;
					MIRORELItem miroRelItem = MelmeTroUtil.GetEmptyItem();
					connectionOption = (ConnectionOption)connectionStringParser.Next();
					while (connectionOption != null)
					{
						// Options with a null value are not stored as attributes.
						if (connectionOption.Value != null)
						{
							miroRelItem.SetAttr(connectionOption.Key, connectionOption.Value);
						}
						connectionOption = (ConnectionOption)connectionStringParser.Next();
					}
					// A record whose name option has a null value is dropped.
					if (text2 != null)
					{
						javaHashtable.Put(text2, miroRelItem);
					}
				}
				return javaHashtable;
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(0, 333530544, '$'), ProtocolException.FormatException(ex2), ex2);
			}
		}

		private string SerializeItems(JavaHashtable<string, MIRORELItem> items)
		{
			ByteBuffer byteBuffer = new ByteBuffer();
			JavaEnumeration javaEnumeration = (JavaEnumeration)items.Keys();
			while (javaEnumeration.HasMoreElements())
			{
				ConnectionStringBuilder connectionStringBuilder = new ConnectionStringBuilder();
				string key = (string)javaEnumeration.NextElement();
				// The name option is set before the attributes, so ParseItems reads it back as the
				// name.
				connectionStringBuilder.SetOption(DaemonDataSourceFactory.ResolveName('\u0095', 6, 1485134842, typeof(ChannelSession)), key);
				MIRORELItem miroRelItem = items.Get(key);
				string[] array = miroRelItem.ListAttrs();
				for (int i = 0; i < array.Length; i++)
				{
					object attr = miroRelItem.GetAttr(array[i]);
					// Null attributes are omitted, consistent with ParseItems ignoring null
					// values.
					if (attr != null)
					{
						connectionStringBuilder.SetOption(array[i], (string)attr);
					}
				}
				byteBuffer.Append(connectionStringBuilder.GetConnectionString()).Append(ResponseParser.DecodeStringFromTable(7, 851940192, 'Y'));
			}
			return ValueConverter.GetValueOr<object>(byteBuffer, 174, '\u0099') as string;
		}

		private string ReadContents()
		{
			try
			{
				// Rewinding is needed because the previous read or write leaves the position at
				// the end.
				AesManagedCipher.SeekPosition(stream, 0L, SeekOrigin.Begin, 357, 373);
				byte[] array = new byte[255];
				TruncatingStream truncatingStream = new TruncatingStream();
				int num;
				while (true)
				{
					// Reads 255-byte chunks until a read returns 0, collecting all bytes before
					// decoding.
					num = CommandDispatchHandler.ReadFully(stream, array, 0, 255, 'ũ', 314);
					if (num != 0)
					{
						truncatingStream.Write(array, 0, num);
						continue;
					}
					break;
				}
				return (string)DefaultESFTPEvents.DecodeBytes(PacketCipher.GetEncoding(37, 83), truncatingStream.ToByteArray(), 689, 679);
			}
			catch (IOException ex)
			{
				IOException ex2 = ex;
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(8, 333530552, '©'), ProtocolException.FormatException(ex2), ex2);
			}
		}

		private void WriteContents(string data)
		{
			try
			{
				AesManagedCipher.SeekPosition(stream, 0L, SeekOrigin.Begin, 296, 312);
				// Truncating first stops a shorter new content from leaving stale bytes of the old
				// content at the end.
				SharedState.SetStreamLength(stream, 0L, 313, 'ŕ');
				byte[] array = (byte[])DefaultEXMLEvents.EncodeStringBytes(PacketCipher.GetEncoding(449, 439), data, 59, '~');
				mathround.WriteSegment(stream, array, 0, array.Length, '̀', 831);
				// Flushing pushes the bytes to the file before the lock is released.
				ProfileSettings2.FlushStream(stream, 163, 236);
			}
			catch (IOException ex)
			{
				IOException ex2 = ex;
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(3, 333530547, 'ú'), ProtocolException.FormatException(ex2), ex2);
			}
		}

		static FileCache()
		{
			QueryNormalizer2.RegisterResourceResolver();
			syncRoot = new object();
		}
	}
}
