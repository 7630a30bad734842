/*
 * Serves an in-memory result set built from two vectors: one of column descriptor items and one of
 * rows, each row itself a vector of values. A cursor starts before the first row. MoveNext
 * advances it, and GetValue reads from the current row. GetColumns converts the descriptors into
 * TDSFieldInfo objects once and caches them, and ToMirorelItem maps a TDSFieldInfo back into an
 * attribute item. Close drops the cache and empties the vectors.
 */
using System;
using MelmeTro;
using MelmeTro.core;
using TDS.Core;
using EvdeFen.Sql;
using nsoftware.IPWorks;
using System.Collections;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class TdsResultSet:ITDSResult
	{
		public TdsResultSet(JavaVector types, JavaVector rows)
		{
			this.types = types;
			this.rows = rows;
			// Starting at -1 makes the first MoveNext land on row 0.
			row = -1;
		}

		static TdsResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

        private int row;
		private JavaVector types;
		private JavaVector rows;
		private TDSFieldInfo[] columns;

		public bool MoveNext()
		{
			bool retFlag;
			// The cursor advances even past the end or when rows is null, so repeated calls keep
			// increasing it.
			row++;
			if (rows != null)
			{
				retFlag = (row < rows.Size());
			}
			else
			{
				retFlag = false;
			}
			return retFlag;
		}

		public object GetValue(int i)
		{
			object obj;
			try
			{
				// Any failure here is rethrown as a TDSProtocolException with code 20. That
				// includes reading with no current row after MoveNext returned false, or using an
				// out-of-range column index.
				obj = (((JavaVector)rows.Get(row)).Get(i));
			}
			catch (Exception ex)
			{
				throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
			}
			return obj;
		}

		public SqlTable GetTableName()
		{
			return null;
		}

		public TDSFieldInfo[] GetColumns()
		{
			// Descriptors are converted only on the first call, and later calls return the same
			// array until Close clears it.
			if (columns != null)
				return columns;

			int count = types.Size();
			columns = new TDSFieldInfo[count];
			for (int i = 0; i < count; i++)
			{
				TDSFieldInfo ti = new TDSFieldInfo();
				MIRORELItem m = (MIRORELItem)types.Get(i);
				try
				{
					ti.ColumnName = m.GetAttr(MIMEPart.DecodeString(null, 1, '©', 278968995));
					// The second argument of each Utilities call is the fallback: type 231, size
					// 2000, scale 0, nullable true, and read-only and key false.
					ti.TDSType = Utilities.GetValueAsByte(m.GetAttr(ConnectionOption.DecodeString(6, 1116064328, 0)), (byte)231);
					ti.ColumnSize = Utilities.GetValueAsInt(m.GetAttr(ResponseParser.DecodeStringAlternate(3, 333521061, 'U')), 2000);
					// Precision falls back to the column size already read, so size must be
					// assigned before it.
					ti.Precision = Utilities.GetValueAsInt(m.GetAttr(StringResolver.DecodeString(11L, null, 994086145, 8)), ti.ColumnSize);
					ti.Scale = Utilities.GetValueAsInt(m.GetAttr(ResponseParser.DecodeStringAlternate(4, 333554412, 'G')), 0);
					ti.IsNullable = Utilities.GetValueAsBool(m.GetAttr(TDS_Token.DecodeCachedString(typeof(DbOptions), 5, 1094169017)), true);
					ti.IsReadOnly = Utilities.GetValueAsBool(m.GetAttr(ECertMgr.DecodeString(2, 5, 675252324)), false);
					ti.IsKey = Utilities.GetValueAsBool(m.GetAttr(TDS_Token.DecodeCachedString(typeof(JarProfileManager.ProfileData), 2, 1094137472)), false);
					columns[i] = ti;
				}
				catch (MIRORELException ex)
				{
					throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
				}
			}
			return columns;
		}

        public static MIRORELItem ToMirorelItem(TDSFieldInfo cs)
		{
            // Each field is stored as a text attribute, and attribute errors become a
            // TDSProtocolException with code 20.
            object retObj = new AttributeItem();
            try
            {
                ((MIRORELItem)retObj).SetAttr(MIMEPart.DecodeString(null, 4, 'ð', 278968998), cs.ColumnName);
                ((MIRORELItem)retObj).SetAttr(ConnectionOption.DecodeString(0, 1116064331, 3), SubExpressionWrapper.ToText<object>(cs.TDSType, '5', 118));
                ((MIRORELItem)retObj).SetAttr(ResponseParser.DecodeStringAlternate(1, 333521063, 'y'), SubExpressionWrapper.ToText<object>(cs.ColumnSize, '{', 56));
                ((MIRORELItem)retObj).SetAttr(StringResolver.DecodeString(3L, null, 994086154, 3), SubExpressionWrapper.ToText<object>(cs.Precision, 'Ŝ', 287));
                ((MIRORELItem)retObj).SetAttr(ResponseParser.DecodeStringAlternate(8, 333554400, '´'), SubExpressionWrapper.ToText<object>(cs.Scale, 'ã', 160));
                ((MIRORELItem)retObj).SetAttr(TDS_Token.DecodeCachedString(typeof(DefaultEFileMailerEvents), 4, 1094169016), SubExpressionWrapper.ToText<object>(cs.IsNullable, ' ', 99));
                ((MIRORELItem)retObj).SetAttr(ECertMgr.DecodeString(15, 2, 675252323), SubExpressionWrapper.ToText<object>(cs.IsReadOnly, 'ǥ', 422));
                ((MIRORELItem)retObj).SetAttr(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultEPoly1305Events), 2, 1094137472), string.Concat((object)cs.IsKey));
                return (MIRORELItem)retObj;
            }
            catch (MIRORELException ex)
            {
                throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
            }
		}

		public void Close()
		{
            // Clearing the cache makes the next GetColumns call rebuild the array from types.
            columns = null;
            NextMonthRange2.ClearList<ArrayList>(types, '˭', 668);
            if (rows != null)
                rows.Clear();
		}
    }
}
