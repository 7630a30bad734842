using System.Globalization;
using System.Text;

namespace TDS.Core
{
	/// <summary>
	/// A collation as TDS sends it: five bytes, the locale id in the low 20 bits of the first four
	/// (little-endian) with the comparison flags and version above it, then the SQL sort id.
	/// </summary>
	public class TDS_COLLATION
	{
		private readonly byte[] raw;
		private readonly string name;

		public TDS_COLLATION(byte[] raw, string name)
		{
			this.raw = raw;
			this.name = name;
		}

		public byte[] GetRaw()
		{
			return raw;
		}

		public string GetName()
		{
			return name;
		}

		public int GetLCID()
		{
			return Remote.Common.CoreReader._4Bytes2Int_LE(raw, 0) & 0xFFFFF;
		}

		public int GetSortId()
		{
			return raw[4];
		}

		/// <summary>
		/// The ANSI code page of the collation's locale, in which its char and varchar values are
		/// sent.
		/// </summary>
		public Encoding GetCharset()
		{
			return Encoding.GetEncoding(new CultureInfo(GetLCID()).TextInfo.ANSICodePage);
		}
	}
}
