using EvdeFen.Sql;

namespace TDS.Core
{
	/// <summary>
	/// The TDS type a result column of the engine is sent as.
	/// </summary>
	public static class TDSTypes
	{
		/// <summary>
		/// The TDS type of an engine type code (ColumnInfo.DATA_TYPE_*) with the column's size,
		/// precision and scale, for a client of the given TDS version: date and time go as their
		/// own types from SQL Server 2008 on, as datetime before; text and binary longer than one
		/// page go as the max types from 2005 on. Nullability is sent with the field, not here.
		/// </summary>
		public static TDS_TYPE_INFO TypeCode2TDSType(int dataType, long tdsVersion, int columnSize, byte precision, byte scale, bool isNullable)
		{
			bool from2005 = tdsVersion >= TDSProtocol.TDS_VERSION_SQLSVR_2005;
			bool from2008 = tdsVersion >= TDSProtocol.TDS_VERSION_SQLSVR_2008;
			switch (dataType)
			{
				case ColumnInfo.DATA_TYPE_BOOLEAN: return TDS_TYPE_INFO.BITNTYPE;
				case ColumnInfo.DATA_TYPE_TINYINT: return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 1);
				case ColumnInfo.DATA_TYPE_SMALLINT: return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 2);
				case ColumnInfo.DATA_TYPE_INTEGER: return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 4);
				case ColumnInfo.DATA_TYPE_BIGINT: return new TDS_TYPE_INFO(TDSProtocol.TYPE_INTNTYPE, 8);
				case ColumnInfo.DATA_TYPE_FLOAT: return new TDS_TYPE_INFO(TDSProtocol.TYPE_FLTNTYPE, 4);
				case ColumnInfo.DATA_TYPE_DOUBLE: return new TDS_TYPE_INFO(TDSProtocol.TYPE_FLTNTYPE, 8);
				case ColumnInfo.DATA_TYPE_UUID: return new TDS_TYPE_INFO(TDSProtocol.TYPE_GUIDTYPE, 16);
				case ColumnInfo.DATA_TYPE_DECIMAL:
				{
					int digits = precision == 0 ? 18 : precision > 38 ? 38 : precision;
					TDS_TYPE_INFO info = new TDS_TYPE_INFO(TDSProtocol.TYPE_DECIMALNTYPE, TDS_TYPE_INFO.GetDecimalLength(digits));
					info.Precision = (byte)digits;
					info.Scale = scale > digits ? (byte)digits : scale;
					return info;
				}
				case ColumnInfo.DATA_TYPE_DATE:
					return from2008 ? new TDS_TYPE_INFO(TDSProtocol.TYPE_DATENTYPE, 3) : new TDS_TYPE_INFO(TDSProtocol.TYPE_DATETIMNTYPE, 8);
				case ColumnInfo.DATA_TYPE_TIME:
					if (from2008)
					{
						TDS_TYPE_INFO info = new TDS_TYPE_INFO(TDSProtocol.TYPE_TIMENTYPE, 5);
						info.Scale = 7;
						return info;
					}
					return new TDS_TYPE_INFO(TDSProtocol.TYPE_DATETIMNTYPE, 8);
				case ColumnInfo.DATA_TYPE_TIMESTAMP: return new TDS_TYPE_INFO(TDSProtocol.TYPE_DATETIMNTYPE, 8);
				case ColumnInfo.DATA_TYPE_BINARY:
					return new TDS_TYPE_INFO(TDSProtocol.TYPE_BIGVARBINTYPE, columnSize > 0 && columnSize <= 8000 ? columnSize : from2005 ? 0xFFFF : 8000);
			}
			TDS_TYPE_INFO text = new TDS_TYPE_INFO(TDSProtocol.TYPE_NVARCHARTYPE, columnSize > 0 && columnSize <= 4000 ? 2 * columnSize : from2005 ? 0xFFFF : 8000);
			text.Collation = TDS_TYPE_INFO.NVARCHARTYPE.Collation;
			return text;
		}
	}
}
