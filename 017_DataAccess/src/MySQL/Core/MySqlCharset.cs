using System.Text;

namespace MySQL.Core
{
	/// <summary>
	/// A character set and collation as the MySQL protocol numbers them (the id a handshake and a
	/// column definition carry), with what SHOW CHARACTER SET and SHOW COLLATION list and the
	/// .NET encoding of its text.
	/// </summary>
	internal sealed class MySqlCharset
	{
		public static readonly Encoding E_LATIN_1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// The first collation of each charset is its default.
		/// </summary>
		public static readonly MySqlCharset[] CHARSETS = new MySqlCharset[]
		{
			new MySqlCharset(1, "big5", "big5_chinese_ci", true, 2, "Big5 Traditional Chinese", 950),
			new MySqlCharset(84, "big5", "big5_bin", false, 2, "Big5 Traditional Chinese", 950),
			new MySqlCharset(8, "latin1", "latin1_swedish_ci", true, 1, "cp1252 West European", 1252),
			new MySqlCharset(5, "latin1", "latin1_german1_ci", false, 1, "cp1252 West European", 1252),
			new MySqlCharset(47, "latin1", "latin1_bin", false, 1, "cp1252 West European", 1252),
			new MySqlCharset(9, "latin2", "latin2_general_ci", true, 1, "ISO 8859-2 Central European", 28592),
			new MySqlCharset(11, "ascii", "ascii_general_ci", true, 1, "US ASCII", 20127),
			new MySqlCharset(65, "ascii", "ascii_bin", false, 1, "US ASCII", 20127),
			new MySqlCharset(12, "ujis", "ujis_japanese_ci", true, 3, "EUC-JP Japanese", 51932),
			new MySqlCharset(91, "ujis", "ujis_bin", false, 3, "EUC-JP Japanese", 51932),
			new MySqlCharset(13, "sjis", "sjis_japanese_ci", true, 2, "Shift-JIS Japanese", 932),
			new MySqlCharset(88, "sjis", "sjis_bin", false, 2, "Shift-JIS Japanese", 932),
			new MySqlCharset(19, "euckr", "euckr_korean_ci", true, 2, "EUC-KR Korean", 51949),
			new MySqlCharset(24, "gb2312", "gb2312_chinese_ci", true, 2, "GB2312 Simplified Chinese", 936),
			new MySqlCharset(28, "gbk", "gbk_chinese_ci", true, 2, "GBK Simplified Chinese", 936),
			new MySqlCharset(26, "cp1250", "cp1250_general_ci", true, 1, "Windows Central European", 1250),
			new MySqlCharset(51, "cp1251", "cp1251_general_ci", true, 1, "Windows Cyrillic", 1251),
			new MySqlCharset(33, "utf8", "utf8_general_ci", true, 3, "UTF-8 Unicode", 65001),
			new MySqlCharset(83, "utf8", "utf8_bin", false, 3, "UTF-8 Unicode", 65001),
			new MySqlCharset(35, "ucs2", "ucs2_general_ci", true, 2, "UCS-2 Unicode", 1201),
			new MySqlCharset(45, "utf8mb4", "utf8mb4_general_ci", true, 4, "UTF-8 Unicode", 65001),
			new MySqlCharset(46, "utf8mb4", "utf8mb4_bin", false, 4, "UTF-8 Unicode", 65001),
			new MySqlCharset(54, "utf16", "utf16_general_ci", true, 4, "UTF-16 Unicode", 1201),
			new MySqlCharset(60, "utf32", "utf32_general_ci", true, 4, "UTF-32 Unicode", 12001),
			new MySqlCharset(63, "binary", "binary", true, 1, "Binary pseudo charset", 28591),
			new MySqlCharset(95, "cp932", "cp932_japanese_ci", true, 2, "SJIS for Windows Japanese", 932),
			new MySqlCharset(96, "cp932", "cp932_bin", false, 2, "SJIS for Windows Japanese", 932),
			new MySqlCharset(97, "eucjpms", "eucjpms_japanese_ci", true, 3, "UJIS for Windows Japanese", 51932),
			new MySqlCharset(98, "eucjpms", "eucjpms_bin", false, 3, "UJIS for Windows Japanese", 51932),
		};

		private readonly int id;
		private readonly string charsetName;
		private readonly string collation;
		private readonly bool isDefault;
		private readonly int maxLen;
		private readonly string description;
		private readonly int codePage;

		private MySqlCharset(int id, string charsetName, string collation, bool isDefault, int maxLen, string description, int codePage)
		{
			this.id = id;
			this.charsetName = charsetName;
			this.collation = collation;
			this.isDefault = isDefault;
			this.maxLen = maxLen;
			this.description = description;
			this.codePage = codePage;
		}

		/// <summary>
		/// The default collation of the charset named, or null.
		/// </summary>
		public static MySqlCharset FromCharsetName(string name)
		{
			foreach (MySqlCharset charset in CHARSETS)
			{
				if (charset.isDefault && string.Equals(charset.charsetName, name, System.StringComparison.OrdinalIgnoreCase))
				{
					return charset;
				}
			}
			return null;
		}

		/// <summary>
		/// The charset of the collation named, or null.
		/// </summary>
		public static MySqlCharset FindCharset(string collation)
		{
			foreach (MySqlCharset charset in CHARSETS)
			{
				if (string.Equals(charset.collation, collation, System.StringComparison.OrdinalIgnoreCase))
				{
					return charset;
				}
			}
			return null;
		}

		public static MySqlCharset FindCharset(int id)
		{
			foreach (MySqlCharset charset in CHARSETS)
			{
				if (charset.id == id)
				{
					return charset;
				}
			}
			return null;
		}

		/// <summary>
		/// The text of bytes in the charset with this id (Latin-1 for an unknown id).
		/// </summary>
		public static string BytesToString(byte[] bytes, int id)
		{
			if (bytes == null)
			{
				return null;
			}
			MySqlCharset charset = FindCharset(id);
			return (charset == null ? E_LATIN_1 : charset.GetCharset()).GetString(bytes);
		}

		public Encoding GetCharset()
		{
			return Encoding.GetEncoding(codePage);
		}

		/// <summary>
		/// The length of the zero that ends a string in this charset: 2 in UTF-16 and UCS-2, 4 in
		/// UTF-32, else 1.
		/// </summary>
		public int GetNtsLength()
		{
			return codePage == 1201 ? 2 : codePage == 12001 ? 4 : 1;
		}

		public int GetId()
		{
			return id;
		}

		public string GetCharsetName()
		{
			return charsetName;
		}

		public string GetCollation()
		{
			return collation;
		}

		public string GetDescription()
		{
			return description;
		}

		public int GetMaxLen()
		{
			return maxLen;
		}

		public bool GetIsDefault()
		{
			return isDefault;
		}

		/// <summary>
		/// Every charset here is built in.
		/// </summary>
		public bool GetIsCompiled()
		{
			return true;
		}

		public int GetSortlen()
		{
			return 1;
		}
	}
}
