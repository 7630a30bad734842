/*
 * Holds a command text and column definitions over one of two row sources: an in-memory vector of
 * row items or a live result set. The cursor counts as open only when it is backed by a result set
 * and has no vector. Advance moves that result set forward, and GetValueText reads either the
 * current live row (row -1) or a stored row by index. Values become text through
 * MySqlValueConverter keyed by each column's scale, with scales 7, 10, 11 and 12 routed to date
 * formatting. Close releases the result set and drops all references.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.CompilerServices;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class ResultSetCursor : ItemBase
	{
		private DbOptionBuilder.DbOptionState state = new DbOptionBuilder.DbOptionState();

		static ResultSetCursor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ResultSetCursor(string commandText, ColumnDefinition[] columns)
		{
			name = commandText;
			entries = columns;
			valueList = new JavaVector();
			state.Flag = false;
		}

		public ResultSetCursor(string commandText, ColumnDefinition[] columns, MIRORELItem item)
		{
			name = commandText;
			entries = columns;
			valueList = new JavaVector();
			// The vector starts with the single given item, so GetRowCount reports 1.
			ValueResultSet.AddElement<object, ArrayList>(valueList, item, 736, 721);
			state.Flag = false;
		}

		public ResultSetCursor(string commandText, ColumnDefinition[] columns, JavaVector rows)
		{
			name = commandText;
			entries = columns;
			valueList = rows;
			state.Flag = false;
		}

		public ResultSetCursor(string commandText, ColumnDefinition[] columns, IResultSet resultSet)
		{
			name = commandText;
			entries = columns;
			// Leaving the vector null is what makes IsOpen true; every vector-backed constructor
			// yields a cursor that is never open.
			valueList = null;
			state.ResultSet = resultSet;
			state.Flag = false;
		}

		public void Close()
		{
			if (state.ResultSet != null)
			{
				// Errors from closing are swallowed so the fields below are always cleared.
				try
				{
					state.ResultSet.Close();
				}
				catch (Exception)
				{
				}
			}
			entries = null;
			valueList = null;
			state.ResultSet = null;
		}

		public bool IsOpen()
		{
			// After Close both are null, so this returns false.
			return valueList == null && state.ResultSet != null;
		}

		public bool Advance()
		{
			bool result;
			// A closed or vector-backed cursor returns false without touching any source.
			if (!IsOpen())
			{
				result = false;
			}
			else
			{
				result = state.ResultSet.Next();
			}
			return result;
		}

		public string GetCommandText()
		{
			return (string)name;
		}

		public bool GetFlag()
		{
			bool flag = state.Flag;
			return flag;
		}

		public void SetFlag(bool value)
		{
			state.Flag = value;
		}

		public int GetColumnCount()
		{
			int num = entries.Length;
			return num;
		}

		public int GetRowCount()
		{
			int result;
			// A result-set-backed cursor reports 0 here, because its rows are read live through
			// Advance rather than stored.
			if (valueList == null)
			{
				result = 0;
			}
			else
			{
				result = valueList.Size();
			}
			return result;
		}

		public ColumnDefinition GetColumn(int index)
		{
			object obj = entries[index];
			return obj as ColumnDefinition;
		}

		public string GetValueText(int row, int column)
		{
			string result;
			// Any row other than -1 reads the stored vector with conversion turned on.
			if (row == -1)
			{
				result = GetCurrentValue(column);
			}
			else
			{
				result = GetRowValue(row, column, true);
			}
			return result;
		}

		private string GetCurrentValue(int column)
		{
			if (!IsOpen())
			{
				throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(14L, null, 994096529, 2), new object[0]));
			}
			if (column < -1 || column >= GetColumnCount())
			{
				throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(5L, null, 994096892, 5), new object[]
				{
					column
				}));
			}
			string result;
			try
			{
				object obj = entries[column];
				int num = ((ColumnDefinition)obj).GetScale();
				// Scales 7, 10, 11 and 12 read the raw value for date formatting; every other
				// scale reads text.
				switch (num)
				{
					case 7:
					case 10:
					case 11:
					case 12:
						result = FormatDateValue(num, ReadValue(state.ResultSet, column));
						break;
					default:
						string value;
						// If reading text throws, the raw value is formatted instead with a null
						// fallback, so a null or DBNull value passes null to the converter.
						try
						{
							value = ReadString(state.ResultSet, column);
						}
						catch (Exception)
						{
							value = FormatDecimalValue(ReadValue(state.ResultSet, column), null);
						}
						result = MySqlValueConverter.ConvertValueToString(((ColumnDefinition)obj).GetScale(), value);
						break;
				}
			}
			catch (Exception)
			{
				// Any failure while reading or converting yields null rather than an exception.
				result = null;
			}
			return result;
		}

		private string GetRowValue(int row, int column, bool convert)
		{
			if (row < -1 || row >= GetRowCount())
			{
				throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(7L, null, 994096888, 1), new object[]
				{
					row
				}));
			}
			if (column < -1 || column >= GetColumnCount())
			{
				throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(13L, null, 994096895, 6), new object[]
				{
					column
				}));
			}
			object obj = valueList.Get(row);
			object obj2 = entries[column];
			// A missing row item or column definition yields null.
			if ((MIRORELItem)obj != null && (ColumnDefinition)obj2 != null)
			{
				string result;
				try
				{
					// The value is looked up by column name, not position; a MIRORELException
					// returns null, while a failed string cast still propagates.
					object attr = ((MIRORELItem)obj).GetAttr(((ColumnDefinition)obj2).GetColumnName());
					if (!convert)
					{
						// GetValueText always passes true, so its calls never take this raw
						// branch.
						result = (string)attr;
					}
					else
					{
						result = MySqlValueConverter.ConvertValueToString(((ColumnDefinition)obj2).GetScale(), (string)attr);
					}
				}
				catch (MIRORELException)
				{
					result = null;
				}
				return result;
			}
			return null;
		}

		private static object ReadValue(IResultSet resultSet, int column)
		{
			object result;
			try
			{
				result = resultSet.GetValue(column);
			}
			catch (MIRORELException ex)
			{
				throw ex;
			}
			return result;
		}

		private static string ReadString(IResultSet resultSet, int column)
		{
			string result;
			try
			{
				// A result that is not a string throws InvalidCastException, which GetCurrentValue
				// catches before falling back to the raw value.
				result = (string)resultSet.GetValue(column, 16);
			}
			catch (MIRORELException ex)
			{
				throw ex;
			}
			return result;
		}

		private static string FormatDateValue(int type, object value)
		{
			string str;
			// Null and DBNull both yield null, as does any value that is neither an MIRORELDateTime
			// nor a DateTime.
			if (value != null && value != DBNull.Value)
			{
				if (value is MIRORELDateTime || value is DateTime)
				{
					MIRORELDateTime rsbdateTime;
					if (value is DateTime)
					{
						rsbdateTime = new MIRORELDateTime((DateTime)value);
					}
					else
					{
						rsbdateTime = (MIRORELDateTime)value;
					}
					// A DateTime has already been wrapped above; scale 10 uses one format name,
					// while scales 7, 11 and 12 share the other.
					if (type == 10)
					{
						str = CoreTypeConverter.Default.ConvertToString(rsbdateTime, DaemonDataSourceFactory.ResolveName('`', 6, 1485140743, typeof(ColumnBinder.Binding)));
					}
					else
					{
						str = CoreTypeConverter.Default.ConvertToString(rsbdateTime, TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultSetAdapter), 1, 1094168348));
					}
				}
				else
				{
					str = null;
				}
			}
			else
			{
				str = null;
			}
			return str;
		}

		private static string FormatDecimalValue(object value, string fallback)
		{
			string result;
			if (value != null && value != DBNull.Value)
			{
				// Null and DBNull return the fallback instead, which GetCurrentValue passes as
				// null.
				result = ValueConverter.GetValueOr<object>(value, 683, 'ʜ');
			}
			else
			{
				result = fallback;
			}
			return result;
		}
	}
}
