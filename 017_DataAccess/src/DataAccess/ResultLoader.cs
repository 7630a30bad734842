using System;
using System.Collections.Generic;
using System.IO;

namespace DataAccess
{
	/// <summary>
	/// Reads back a tree that EntryExporter saved (015's TreeFileReader under 017's names): the two
	/// header bytes, then for each node its name, namespace and text, its entries and its
	/// children, every count and length as four big-endian bytes.
	/// </summary>
	internal sealed class ResultLoader
	{
		private byte[] intBuffer = new byte[4];
		private ItemList namespaces = new ItemList();

		public void Load(FileTransfer transfer, string filename)
		{
			ByteStream stream;
			try
			{
				stream = (ByteStream)FileLocator.OpenStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (Exception ex)
			{
				throw new AppException(ex);
			}
			try
			{
				// The header is checked before the parser's document is dropped.
				if (stream.Read(intBuffer, 0, 2) != 2 || intBuffer[0] != 7 || intBuffer[1] != 2)
				{
					throw new AppException(204, filename);
				}
				transfer.LoadRecord();
				transfer.SetFlags(true);
				transfer.PrimarySession = ReadNode(stream);
			}
			catch (Exception ex)
			{
				throw new AppException(ex);
			}
			finally
			{
				try
				{
					stream.Close();
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// With stacks instead of recursion, so a deep tree cannot overflow the call stack; a node
		/// joins its parent once all its children are read.
		/// </summary>
		private CacheNode ReadNode(ByteStream stream)
		{
			Stack<CacheNode> nodes = new Stack<CacheNode>();
			Stack<int> counts = new Stack<int>();
			nodes.Push(ReadNodeHeader(stream, null));
			counts.Push(ReadCount(stream));
			while (true)
			{
				int left = counts.Pop();
				if (left > 0)
				{
					counts.Push(left - 1);
					nodes.Push(ReadNodeHeader(stream, nodes.Peek()));
					counts.Push(ReadCount(stream));
				}
				else
				{
					CacheNode done = nodes.Pop();
					if (nodes.Count == 0)
					{
						return done;
					}
					nodes.Peek().AttachChild(done);
				}
			}
		}

		private CacheNode ReadNodeHeader(ByteStream stream, CacheNode parent)
		{
			string name = ReadString(stream);
			PageData element = ParseName(name, ReadString(stream));
			string text = ReadString(stream);
			int count = ReadCount(stream);
			ItemList entries = new ItemList();
			for (int i = 0; i < count; i++)
			{
				PageData entry = ParseName(ReadString(stream), ReadString(stream));
				entries.AppendItem(new ConnectionEntry3(entry.BasePath, entry.Suffix, entry.Location, ReadString(stream)));
			}
			// Every node shares the list of the namespaces read so far.
			CacheNode node = new CacheNode(parent, element, entries, namespaces, 0, 0);
			node.Content += text;
			return node;
		}

		/// <summary>
		/// Splits "prefix:name" and keeps each prefix and namespace pair once.
		/// </summary>
		private PageData ParseName(string name, string uri)
		{
			string prefix = "";
			string localName = name;
			int index = name.IndexOf(':');
			if (index > 0)
			{
				prefix = name.Substring(0, index);
				localName = name.Substring(index + 1);
			}
			bool known = false;
			for (int i = 0; !known && i < namespaces.CountItems(); i++)
			{
				CellReader entry = (CellReader)namespaces.GetItem(i);
				known = prefix.Equals(entry.GetSecondValue()) && uri.Equals(entry.GetFirstValue());
			}
			if (!known)
			{
				namespaces.AppendItem(new CellReader(uri, prefix));
			}
			return new PageData(prefix, localName, uri, name);
		}

		private int ReadCount(ByteStream stream)
		{
			int count = ReadInt(stream);
			if (count < 0)
			{
				throw new AppException(204, count.ToString());
			}
			return count;
		}

		/// <summary>
		/// A short read at the end of the file gives what was read.
		/// </summary>
		private string ReadString(ByteStream stream)
		{
			int length = ReadCount(stream);
			MemoryStream collected = new MemoryStream();
			byte[] chunk = new byte[Math.Min(length, 8192)];
			int n;
			while (length > 0 && (n = stream.Read(chunk, 0, Math.Min(length, chunk.Length))) > 0)
			{
				collected.Write(chunk, 0, n);
				length -= n;
			}
			return StringDecoder.DecodeDefault(collected.ToArray());
		}

		private int ReadInt(ByteStream stream)
		{
			int total = 0;
			while (total < 4)
			{
				int n = stream.Read(intBuffer, total, 4 - total);
				if (n <= 0)
				{
					throw new AppException(204, total.ToString());
				}
				total += n;
			}
			return StringDecoder.BytesToInt32(intBuffer);
		}
	}
}
