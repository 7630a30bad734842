using System;

namespace TDS.Core
{
	/// <summary>
	/// The type of a column, parameter or variable as TDS describes it: the type code, the maximum
	/// length in bytes (0xFFFF for the max types), precision and scale, and the collation of text.
	/// </summary>
	public class TDS_TYPE_INFO
	{
		public byte _Type;
		public long Length;
		public byte Precision;
		public byte Scale;
		public TDS_COLLATION Collation;

		public static readonly TDS_TYPE_INFO BITNTYPE = new TDS_TYPE_INFO(TDSProtocol.TYPE_BITNTYPE, 1);
		public static readonly TDS_TYPE_INFO INT2TYPE = new TDS_TYPE_INFO(TDSProtocol.TYPE_INT2TYPE, 2);
		public static readonly TDS_TYPE_INFO INT4TYPE = new TDS_TYPE_INFO(TDSProtocol.TYPE_INT4TYPE, 4);
		public static readonly TDS_TYPE_INFO NVARCHARTYPE = Get_NVARCHARTYPE(4000, TDSCollations.GetCollaction(0x0904D00034L));

		public TDS_TYPE_INFO(byte type, long length)
		{
			_Type = type;
			Length = length;
		}

		/// <summary>
		/// nvarchar(length): two bytes a character.
		/// </summary>
		public static TDS_TYPE_INFO Get_NVARCHARTYPE(short length, TDS_COLLATION collation)
		{
			TDS_TYPE_INFO info = new TDS_TYPE_INFO(TDSProtocol.TYPE_NVARCHARTYPE, 2 * length);
			info.Collation = collation;
			return info;
		}

		/// <summary>
		/// The type of a T-SQL type name such as int, nvarchar(50), varchar(max) or decimal(10,2).
		/// </summary>
		public static TDS_TYPE_INFO Parse(string dataType)
		{
			string text = dataType.Trim().ToLowerInvariant();
			string[] args = new string[0];
			int open = text.IndexOf('(');
			if (open > 0 && text.EndsWith(")"))
			{
				args = text.Substring(open + 1, text.Length - open - 2).Split(',');
				text = text.Substring(0, open).Trim();
			}
			bool max = args.Length == 1 && args[0].Trim() == "max";
			int size = args.Length > 0 && !max ? int.Parse(args[0].Trim()) : 1;
			TDS_COLLATION collation = NVARCHARTYPE.Collation;
			switch (text)
			{
				case "bit": return BITNTYPE;
				case "tinyint": return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 1);
				case "smallint": return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 2);
				case "int": return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 4);
				case "bigint": return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 8);
				case "real": return new TDS_TYPE_INFO(TDSProtocol.TYPE_FLTNTYPE, 4);
				case "float": return new TDS_TYPE_INFO(TDSProtocol.TYPE_FLTNTYPE, 8);
				case "smallmoney": return new TDS_TYPE_INFO(TDSProtocol.TYPE_MONEYNTYPE, 4);
				case "money": return new TDS_TYPE_INFO(TDSProtocol.TYPE_MONEYNTYPE, 8);
				case "smalldatetime": return new TDS_TYPE_INFO(TDSProtocol.TYPE_DATETIMNTYPE, 4);
				case "datetime": return new TDS_TYPE_INFO(TDSProtocol.TYPE_DATETIMNTYPE, 8);
				case "date": return new TDS_TYPE_INFO(TDSProtocol.TYPE_DATENTYPE, 3);
				case "uniqueidentifier": return new TDS_TYPE_INFO(TDSProtocol.TYPE_GUIDTYPE, 16);
				case "decimal":
				case "numeric":
				{
					int precision = args.Length > 0 ? size : 18;
					TDS_TYPE_INFO info = new TDS_TYPE_INFO(TDSProtocol.TYPE_DECIMALNTYPE, GetDecimalLength(precision));
					info.Precision = (byte)precision;
					info.Scale = (byte)(args.Length > 1 ? int.Parse(args[1].Trim()) : 0);
					return info;
				}
				case "char":
				case "varchar":
				case "nchar":
				case "nvarchar":
				{
					bool unicode = text[0] == 'n';
					byte type = text.EndsWith("varchar") ? (unicode ? TDSProtocol.TYPE_NVARCHARTYPE : TDSProtocol.TYPE_BIGVARCHRTYPE) : (unicode ? TDSProtocol.TYPE_NCHARTYPE : TDSProtocol.TYPE_BIGCHARTYPE);
					TDS_TYPE_INFO info = new TDS_TYPE_INFO(type, max ? 0xFFFF : (unicode ? 2 * size : size));
					info.Collation = collation;
					return info;
				}
				case "binary": return new TDS_TYPE_INFO(TDSProtocol.TYPE_BIGBINARYTYPE, size);
				case "varbinary": return new TDS_TYPE_INFO(TDSProtocol.TYPE_BIGVARBINTYPE, max ? 0xFFFF : size);
			}
			throw new TDSProtocolException(16, TDSErrors.GetErrNotSupportDataTypeName(dataType));
		}

		/// <summary>
		/// Bytes of a decimal of this precision: a sign byte and 4, 8, 12 or 16 bytes of magnitude.
		/// </summary>
		public static int GetDecimalLength(int precision)
		{
			return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
		}
	}
}
