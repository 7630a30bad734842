/*
 * Builds a result set listing key and reference columns of tables across the registered data
 * sources. BuildResultSet picks the data sources, gathers table names for each, reads every
 * table's columns and passes each one to CreateColumnItem. CreateColumnItem returns null for
 * columns to drop. The kept items are wrapped with the inherited column infos and type converter.
 */
using EvdeFen.Sql;
using System;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class TableColumnsStatement : QueryResultBuilder
	{
		public TableColumnsStatement(SqlQueryStatement statement, DataSourceRegistry schema, EvdeFen.Sql.MetaInfo[] metaInfos)
			: base(statement, schema, metaInfos)
		{

		}

		public override IResultSet BuildResultSet()
		{
			var columns = new JavaArrayList<MIRORELItem>();
			JavaArrayList<DataSourceEntry> dataSources = Schema.Entries;
			// When TableName is set, only that entry is searched; if no entry has that name, the
			// list stays empty and the result set has no rows.
			if (!string.IsNullOrEmpty(TableName))
			{
				dataSources = new JavaArrayList<DataSourceEntry>();
				DataSourceEntry entry = Schema.FindByName(TableName);
				if (entry != null)
				{
					dataSources.Add(entry);
				}
			}

			var tables = new JavaArrayList<string>();
			foreach (DataSourceEntry rsi in dataSources)
			{
				// A set ColumnName is used as the only table name, and GetTables is not called.
				if (!string.IsNullOrEmpty(ColumnName))
				{
					tables.Add(ColumnName);
				}
				else
				{
					// Starts empty so that if GetTables throws, this data source adds no tables
					// and the loop goes on; the error is logged only when a Logger exists.
					EvdeFen.Sql.TableInfo[] tablesInfo = new EvdeFen.Sql.TableInfo[0];
					try
					{
						tablesInfo = rsi.DataSource.GetTables(null, null);
					}
					catch (Exception ex)
					{
						if (Logger != null)
						{
							Logger.Log(0, LogCategory, Utilities.GetExceptionMessage(ex));
						}
					}
					foreach (EvdeFen.Sql.TableInfo tableInfo in tablesInfo)
					{
						tables.Add(tableInfo.GetTableName());
					}
				}

				int snId;
				foreach (string tableName in tables)
				{
					EvdeFen.Sql.ColumnInfo[] columnsInfo = rsi.DataSource.GetColumns(null, null, tableName);
					// Numbering restarts at zero for each table. snId++ runs before the null
					// check, so dropped columns still use a number: with columns key, plain,
					// reference the items get 0 and 2.
					snId = 0;
					foreach (EvdeFen.Sql.ColumnInfo columnInfo in columnsInfo)
					{
						MIRORELItem item = CreateColumnItem(rsi, columnInfo, snId++);
						if (item == null)
							continue;
						columns.Add(item);
					}
				}
				// Cleared so the next data source does not reuse these table names.
				tables.Clear();
			}

			return new DaemonSysResultSet(ColumnInfos, columns, TypeConverter);
		}

		/// <summary>
		/// The key check comes first, so a key column is kept even without a reference. Non-key
		/// columns with no reference return null, and reference columns get a parsed link
		/// attribute.
		/// </summary>
		private MIRORELItem CreateColumnItem(DataSourceEntry rsi, EvdeFen.Sql.ColumnInfo column, int snId)
		{
			var result = MelmeTroUtil.GetEmptyItem();
			result.SetAttr(DaemonDataSourceFactory.ResolveName('p', 0, 1485128402, typeof(nsoftware.IPWorks.ESOAP)), snId.ToString());
			result.SetAttr(ResponseParser.DecodeStringFromTable(5, 851964033, 'ú'), rsi.Name);
			result.SetAttr(MIMEPart.DecodeString(null, 8, '\u0081', 278969647), column.GetTableName());
			result.SetAttr(MIMEPart.DecodeString(null, 6, 'l', 278968996), column.GetColumnName());
			result.SetAttr(ResponseParser.DecodeStringFromTable(5, 851933595, 'k'), rsi.Name);
			var reference = (string)column.GetReference();
			var isRef = Utilities.IsNullOrEmpty(reference) == false;
			if (column.GetIsKey() == true)
			{
				result.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(AlgorithmRegistry), 4, 1094136163), snId.ToString());
				result.SetAttr(StringResolver.DecodeString(15L, null, 994151619, 0), snId.ToString());
				result.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(JsonStreamRow), 3, 1094136413), snId.ToString());
				result.SetAttr(ReturnValueCommand.DecodeTableEntry(1079389335, 1, 8, 15L), ResponseParser.DecodeStringFromTable(6, 851935428, 'Ô'));
				return result;
			}
			if (!isRef)
			{
				return null;
			}

			string[] tableParts = null;
			try
			{
				// The reference is parsed as a dotted name and its third part is used below; a
				// parse error is rethrown as an MIRORELException.
				tableParts = ParserCore.ParsePeriodTableName(new SqlTokenizer(reference));
			}
			catch (Exception ex)
			{
				throw new MIRORELException(ResponseParser.DecodeStringFromTable(4, 851934286, 'n'), ProtocolException.FormatException(ex), ex);
			}
			// The column name, a separator and the third part of the parsed reference are joined
			// into one value.
			result.SetAttr(ReturnValueCommand.DecodeTableEntry(1079389337, 3, 6, 1L), string.Concat(column.GetColumnName(), ResponseParser.DecodeStringAlternate(5, 333518612, '\u0019'), tableParts[2]));
			result.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(IPayloadSender), 1, 1094136166), ResponseParser.DecodeStringFromTable(0, 851953105, 'V'));
			return result;
		}
	}
}
