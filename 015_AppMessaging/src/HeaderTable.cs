using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// The HPACK header table (RFC 7541 2.3): the static table at indexes 1 to 61, then the
	/// dynamic table, newest entry first, limited in size by evicting the oldest entries.
	/// </summary>
	internal sealed class HeaderTable
	{
		private static readonly string[] StaticTable =
		{
			":authority", "", ":method", "GET", ":method", "POST", ":path", "/", ":path", "/index.html",
			":scheme", "http", ":scheme", "https", ":status", "200", ":status", "204", ":status", "206",
			":status", "304", ":status", "400", ":status", "404", ":status", "500", "accept-charset", "",
			"accept-encoding", "gzip, deflate", "accept-language", "", "accept-ranges", "", "accept", "",
			"access-control-allow-origin", "", "age", "", "allow", "", "authorization", "",
			"cache-control", "", "content-disposition", "", "content-encoding", "", "content-language", "",
			"content-length", "", "content-location", "", "content-range", "", "content-type", "",
			"cookie", "", "date", "", "etag", "", "expect", "", "expires", "", "from", "", "host", "",
			"if-match", "", "if-modified-since", "", "if-none-match", "", "if-range", "",
			"if-unmodified-since", "", "last-modified", "", "link", "", "location", "", "max-forwards", "",
			"proxy-authenticate", "", "proxy-authorization", "", "range", "", "referer", "", "refresh", "",
			"retry-after", "", "server", "", "set-cookie", "", "strict-transport-security", "",
			"transfer-encoding", "", "user-agent", "", "vary", "", "via", "", "www-authenticate", ""
		};

		private static readonly int StaticCount = StaticTable.Length / 2;

		private readonly List<HeaderField> dynamic = new List<HeaderField>();
		private int size;
		private int maxSize = 4096;

		public void SetMaxSize(int value)
		{
			maxSize = value;
			Evict(0);
		}

		/// <summary>The entry at an index; an index outside both tables is a compression error.</summary>
		public HeaderField Get(int index)
		{
			if (index >= 1 && index <= StaticCount)
			{
				return new HeaderField(StaticTable[2 * index - 2], StaticTable[2 * index - 1]);
			}
			if (index > StaticCount && index <= StaticCount + dynamic.Count)
			{
				return dynamic[index - StaticCount - 1];
			}
			throw new MailException(9, "COMPRESSION_ERROR: Received header block refers to table index " + index + ".");
		}

		/// <summary>The index of an entry with this name and value, or -1.</summary>
		public int IndexOf(HeaderField field)
		{
			for (int index = 1; index <= StaticCount + dynamic.Count; index++)
			{
				HeaderField entry = Get(index);
				if (entry.GetName() == field.GetName() && entry.GetValue() == field.GetValue())
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>The index of the first entry with this name, or -1.</summary>
		public int IndexOfName(string name)
		{
			for (int index = 1; index <= StaticCount + dynamic.Count; index++)
			{
				if (Get(index).GetName() == name)
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>Adds an entry in front of the dynamic table, evicting the oldest ones to make room.</summary>
		public void Add(string name, string value)
		{
			HeaderField field = new HeaderField(name, value);
			Evict(field.GetSize());
			if (field.GetSize() <= maxSize)
			{
				dynamic.Insert(0, field);
				size += field.GetSize();
			}
		}

		private void Evict(int room)
		{
			while (dynamic.Count > 0 && size + room > maxSize)
			{
				size -= dynamic[dynamic.Count - 1].GetSize();
				dynamic.RemoveAt(dynamic.Count - 1);
			}
		}
	}
}
