/*
 * Answers metadata statements against a daemon data source by turning one parsed statement into a
 * ResultSetCursor. Execute reads the statement held in SqlParser, which SetStatement stores,
 * switches on its numeric state and hands off to one of the private builders. Any state the switch
 * does not handle raises a MySQL exception that carries the original statement text. Some builders
 * assemble AttributeItem rows in memory from the static charset table, the DataSource column and
 * table catalog, or session settings, filtering names through StringMatcher2. Others build or
 * parse a SELECT and return the live result set from state.dataSource, and a few return empty
 * rowsets. The state closure, filled once by the constructor, supplies the session selector, data
 * source and depth to those builders.
 */
using System;
using System.Collections;

using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

using MySQL.Core;

namespace DataAccess
{
	/// <summary>
	/// A task that produces one result per call to Execute. SetStatement must be called first,
	/// because Execute reads the statement from the inherited SqlParser.
	/// </summary>
	internal sealed class DaemonMetadataProvider : ExportTaskBase
	{
		/// <summary>
		/// Shared by the builders. metadataInfo supplies database names and session settings,
		/// dataSource runs generated queries, and depth is passed to the column readers. The
		/// closure is created at field initialisation so the constructor only fills its fields.
		/// </summary>
		private QueryTableVisitor.DataSourceClosure state = new QueryTableVisitor.DataSourceClosure();

		/// <summary>
		/// The arguments are stored without checks. A null session or data source fails only when a
		/// builder that uses it runs.
		/// </summary>
		public DaemonMetadataProvider(SessionSelector session, MelmeTro.core.DaemonDataSource dataSource, int depth)
		{
			state.metadataInfo = session;
			state.dataSource = dataSource;
			state.depth = depth;
		}

		/// <summary>
		/// Collects the name of every entry in MySqlCharset.CHARSETS and keeps the ones the
		/// criteria matches. Each match is then looked up again by name, and any name
		/// FromCharsetName cannot resolve is skipped. For example, with three charsets and two
		/// names matching, the rowset holds at most two rows. Each row holds name, description,
		/// collation and max length.
		/// </summary>
		private ResultSetCursor ListCharsets(EvdeFen.Sql.SqlConditionNode criteria)
		{
			ColumnDefinition[] columns = ColumnCatalog2.ServerColumns;
			// The names array has the same length as the table, so names[i] always belongs to
			// CHARSETS[i].
			string[] names = new string[MySQL.Core.MySqlCharset.CHARSETS.Length];
			for (int i = 0; i < MySQL.Core.MySqlCharset.CHARSETS.Length; i++)
			{
				MySQL.Core.MySqlCharset charset = MySQL.Core.MySqlCharset.CHARSETS[i];
				names[i] = charset.GetCharsetName();
			}
			MelmeTro.core.j2cs.JavaVector matches = new MelmeTro.core.j2cs.JavaVector();
			StringMatcher2.CollectMatchingNames(names, criteria, matches);
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			for (int j = 0; j < matches.Size(); j++)
			{
				string name = (string)matches.Get(j);
				// Matches are plain strings, so the charset object has to be recovered from its
				// name; a null result adds no row.
				MySQL.Core.MySqlCharset charset = MySQL.Core.MySqlCharset.FromCharsetName(name);
				if (charset != null)
				{
					AttributeItem row = new AttributeItem();
					row.SetAttr(MelmeTro.Formatters.toitalic.DecodeString(991494954, 'Ï', 6), charset.GetCharsetName());
					row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 1, '¡', 278970256), charset.GetDescription());
					// A null collation is replaced by a fixed string, so this cell is never null.
					row.SetAttr(DaemonDataSourceFactory.ResolveName('\u0085', 4, 1485164325, typeof(ClientBase)), charset.GetCollation() ?? ResponseParser.DecodeStringAlternate(6, 333513044, 'P'));
					// The numeric max length is stored as text, like every other cell in this
					// rowset.
					row.SetAttr(ResponseParser.DecodeStringAlternate(8, 333554128, '§'), SubExpressionWrapper.ToText<object>(charset.GetMaxLen(), 'ɻ', 568));
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 578, 627);
				}
			}
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherKeyHelper), 6, 1094169711), columns, rows);
		}

		/// <summary>
		/// Same flow as ListCharsets, but keyed by collation name and resolved back through
		/// FindCharset. Each row holds collation, charset name, id, two flags and sort length.
		/// </summary>
		private ResultSetCursor ListCollations(EvdeFen.Sql.SqlConditionNode criteria)
		{
			ColumnDefinition[] columns = ColumnCatalog2.ClientColumns;
			string[] names = new string[MySQL.Core.MySqlCharset.CHARSETS.Length];
			for (int i = 0; i < MySQL.Core.MySqlCharset.CHARSETS.Length; i++)
			{
				MySQL.Core.MySqlCharset charset = MySQL.Core.MySqlCharset.CHARSETS[i];
				names[i] = charset.GetCollation();
			}
			MelmeTro.core.j2cs.JavaVector matches = new MelmeTro.core.j2cs.JavaVector();
			StringMatcher2.CollectMatchingNames(names, criteria, matches);
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			for (int j = 0; j < matches.Size(); j++)
			{
				string name = (string)matches.Get(j);
				MySQL.Core.MySqlCharset charset = MySQL.Core.MySqlCharset.FindCharset(name);
				if (charset != null)
				{
					AttributeItem row = new AttributeItem();
					row.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(15, 1116058013, 5), charset.GetCollation());
					row.SetAttr(MelmeTro.Formatters.toitalic.DecodeString(991494948, '|', 8), charset.GetCharsetName());
					row.SetAttr(DaemonDataSourceFactory.ResolveName('ç', 3, 1485128316, typeof(NativeInvoker)), SubExpressionWrapper.ToText<object>(charset.GetId(), 'Ľ', 382));
					// Each boolean flag becomes one of two fixed strings instead of a bool, so the
					// cell stays textual.
					row.SetAttr(ResponseParser.DecodeStringAlternate(2, 333528964, 'U'), charset.GetIsDefault() ? nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675245804) : nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675245797));
					row.SetAttr(StringResolver.DecodeString(4L, null, 994096955, 0), charset.GetIsCompiled() ? nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675245804) : nsoftware.IPWorks.ECertMgr.DecodeString(3, 1, 675245795));
					row.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(10, 1116058079, 4), SubExpressionWrapper.ToText<object>(charset.GetSortlen(), 'ͅ', 774));
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 384, 433);
				}
			}
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(RetryException), 7, 1094169710), columns, rows);
		}

		/// <summary>
		/// Produces one row per column that DataSource.GetColumns reports for the table, with
		/// catalog and schema passed as null. Execute passes Schema as the cursor name and the
		/// statement text as the schema argument. The schema argument only chooses the column set
		/// through a case-insensitive comparison with a fixed name.
		/// </summary>
		private ResultSetCursor ListColumns(string name, string schema, string table)
		{
			// A null schema short-circuits to false without calling the comparison.
			bool isDbo = (schema != null) && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(schema, nsoftware.IPWorks.ECertMgr.DecodeString(14, 6, 675282867));
			ColumnDefinition[] columns = (ColumnDefinition[])ColumnCatalog2.BuildColumnSet(isDbo);
			EvdeFen.Sql.ColumnInfo[] arrayofColumnInfo = DataSource.GetColumns(null, null, table);
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			foreach (EvdeFen.Sql.ColumnInfo columnInfo in arrayofColumnInfo)
			{
				AttributeItem row = new AttributeItem();
				row.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(Adler32Checksum), 2, 1094136135), columnInfo.GetColumnName());
				row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 8, '³', 278969796), MySqlValueConverter.ExtractStringWithBounds(columnInfo.GetDataType(), new int[2]));
				// Nullability and key status are each written as one of two fixed strings.
				row.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(9, 1116016132, 2), columnInfo.GetIsNullable() ? MelmeTro.core.ConnectionOption.DecodeString(13, 1116027506, 1) : MelmeTro.core.MIMEPart.DecodeString(null, 1, '©', 278973610));
				row.SetAttr(StringResolver.DecodeString(3L, null, 994180289, 6), columnInfo.GetIsKey() ? TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.flattenxml), 3, 1094136190) : ResponseParser.DecodeStringAlternate(6, 333513044, 'þ'));
				// The default cell is always null in this rowset.
				row.SetAttr(ResponseParser.DecodeStringAlternate(1, 333528967, '`'), (string)null);
				// Extra starts as a fixed string; for auto-increment columns a second fixed string
				// is appended.
				string extra = ResponseParser.DecodeStringAlternate(0, 333513042, 'È');
				if (columnInfo.GetIsAutoIncrement())
				{
					extra = QueryPreparationStatement.ConcatenateValues<string, string>(extra, MelmeTro.core.ConnectionOption.DecodeString(12, 1116057998, 2), 154, 140);
				}
				row.SetAttr(DaemonDataSourceFactory.ResolveName('\u0085', 3, 1485164302, typeof(ByteStreamBase)), extra);
				row.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432652, 18, 1, 2L), MelmeTro.core.ConnectionOption.DecodeString(1, 1116058044, 1));
				row.SetAttr(StringResolver.DecodeString(9L, null, 994098531, 6), ResponseParser.DecodeStringAlternate(2, 333513040, '\u0093'));
				MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 276, 293);
			}
			return new ResultSetCursor(name, columns, rows);
		}

		/// <summary>
		/// Builds a single-row result whose one cell holds a text script. The script is a header
		/// containing the table name, one clause per column, an optional key clause and a closing
		/// part. Columns are read with the current Schema, unlike ListColumns, which passes null.
		/// </summary>
		private ResultSetCursor ShowCreateTable(string table)
		{
			ColumnDefinition[] columns = ColumnCatalog2.ViewColumns;
			EvdeFen.Sql.ColumnInfo[] arrayofColumnInfo = DataSource.GetColumns(Schema, null, table);
			MelmeTro.core.j2cs.ByteBuffer script = new MelmeTro.core.j2cs.ByteBuffer();
			script.Append(ResponseParser.DecodeStringAlternate(1, 333554112, 'ú')).Append(table).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(TreeNode5), 7, 1094136176));
			MelmeTro.core.j2cs.ByteBuffer keys = new MelmeTro.core.j2cs.ByteBuffer();
			// Saves the header length. The loop compares against it to tell whether a column
			// clause has been written yet.
			int headerLength = script.Length;
			string indent = DaemonDataSourceFactory.ResolveName('1', 0, 1485138568, typeof(execmodel.VariableBoundary.EqualGreaterOrEqual));
			string quote = ResponseParser.DecodeStringAlternate(6, 333518266, '\u009F');
			foreach (EvdeFen.Sql.ColumnInfo columnInfo in arrayofColumnInfo)
			{
				string columnName = columnInfo.GetColumnName();
				int dataType = columnInfo.GetDataType();
				int columnSize = columnInfo.GetColumnSize();
				bool isKey = columnInfo.GetIsKey();
				// Key columns wider than 255 are rendered at size 255 before the type text is
				// built. For example, a key of size 1000 becomes 255, while a non-key column of
				// size 1000 keeps 1000.
				if (isKey && columnSize > 255)
				{
					columnSize = 255;
				}
				string typeName = MySqlValueConverter.BuildDisplayString(dataType, columnSize, true);
				string nullability;
				if (columnInfo.GetIsNullable())
				{
					nullability = ResponseParser.DecodeStringAlternate(8, 333513050, 's');
				}
				else
				{
					nullability = TDS.Core.TDS_Token.DecodeCachedString(typeof(LayeredDataModel), 2, 1094181933);
				}
				// The default value is the same fixed string for every column. It is written out
				// only if the TryMatch check below does not match it against its fixed
				// counterpart.
				string defaultValue = ResponseParser.DecodeStringAlternate(3, 333513041, '(');
				// A separator goes in before each column whenever a column clause has already been
				// written after the header, so the first column gets no separator.
				if (script.Length > headerLength)
				{
					script.Append(nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675265674));
				}
				script.Append(indent).Append(quote).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(RoutingFileService), 4, 1094183780)).Append(columnName).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(TlsPassthroughPump), 8, 1094183784));
				script.Append(ReturnValueCommand.DecodeTableEntry(1079453763, 16, 4, 5L)).Append(typeName);
				// The nullability text is appended only when TryMatch against a fixed string
				// fails, so one of the two nullability values can leave no text in the script.
				if (!LineDecodingStream.TryMatch<string, string>(nullability, ResponseParser.DecodeStringAlternate(1, 333513043, '2'), 181, 157))
				{
					script.Append(ReturnValueCommand.DecodeTableEntry(1079453767, 31, 0, 7L)).Append(nullability);
				}
				if (!LineDecodingStream.TryMatch<string, string>(defaultValue, ResponseParser.DecodeStringAlternate(0, 333513042, '\u0017'), 232, 192))
				{
					script.Append(ReturnValueCommand.DecodeTableEntry(1079453767, 30, 0, 2L)).Append(defaultValue);
				}
				// Key column names go into a separate buffer. A separator is written only when
				// that buffer is already non-empty, so the first key gets none.
				if (isKey)
				{
					if (keys.Length > 0)
					{
						keys.Append(ResponseParser.DecodeStringAlternate(7, 333517657, ']'));
					}
					keys.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerForm.AuthModeItem), 5, 1094183781)).Append(columnName).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(SubItemLocator), 3, 1094183779));
				}
			}
			// The key clause is emitted only if at least one column was a key; the keys buffer is
			// converted to text and placed inside it.
			if (keys.Length > 0)
			{
				script.Append(ResponseParser.DecodeStringAlternate(4, 333517658, '\u0081')).Append(indent).Append(quote).Append(MelmeTro.Formatters.toitalic.DecodeString(991534040, '&', 1)).Append(ObjectHelper.ToText<object>(keys, 12, ';')).Append(MelmeTro.core.ConnectionOption.DecodeString(9, 1116023026, 8));
			}
			script.Append(indent).Append(StringResolver.DecodeString(2L, null, 994096977, 5));

			AttributeItem row = new AttributeItem();
			// The whole script is stored as one cell, and the cursor is named after Schema rather
			// than the table.
			row.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(1, 1116065357, 8), ObjectHelper.ToText<object>(script, 323, 'Ŵ'));

			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			rows.Add(row);

			return new ResultSetCursor(Schema, columns, rows);
		}

		/// <summary>
		/// The column set is built from three fixed strings plus state.depth. One row is added per
		/// database name returned by the session's data model. The cast to string[] throws
		/// InvalidCastException if that call returns any other type.
		/// </summary>
		private ResultSetCursor ListDatabases()
		{
			ColumnDefinition[] columns = (ColumnDefinition[])ColumnCatalog2.CreateSingleEntry(ResponseParser.DecodeStringAlternate(5, 333521204, 'D'), ResponseParser.DecodeStringAlternate(2, 333521203, 'O'), ResponseParser.DecodeStringAlternate(8, 333521209, '\u00AD'), state.depth);
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			string[] databases = (string[])state.metadataInfo.DataModel.ListDatabases();
			for (int i = 0; i < databases.Length; i++)
			{
				string database = databases[i];
				AttributeItem row = new AttributeItem();
				row.SetAttr(ResponseParser.DecodeStringAlternate(4, 333521205, '}'), database);
				MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 8, 57);
			}
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(JsonWriter3), 3, 1094169706), columns, rows);
		}

		/// <summary>
		/// Parses a fixed query text, runs it on state.dataSource and wraps the live result set in
		/// a cursor, which then owns it. If reading the columns or building the cursor throws, the
		/// result set is closed first, errors from Close are ignored, and the original exception is
		/// rethrown.
		/// </summary>
		private ResultSetCursor RunStatusQuery()
		{
			EvdeFen.Sql.IResultSet results = state.dataSource.ExecuteQuery(EvdeFen.Sql.SqlParser.Parse(StringResolver.DecodeString(5L, null, 994097023, 1)), null, 0);
			ResultSetCursor cursor;
			try
			{
				ColumnDefinition[] columns = (ColumnDefinition[])ColumnCatalog2.ReadResultSetColumns(results, state.depth);
				cursor = new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(TypeCheckFormula), 2, 1094169707), columns, results);
			}
			catch (Exception)
			{
				if (results != null)
				{
					try
					{
						// Closing here prevents the open result set from leaking when no cursor
						// was created to own it.
						results.Close();
					}
					catch (Exception)
					{
					}
				}
				// A bare throw keeps the original exception and its stack trace rather than the
				// one from Close.
				throw;
			}
			return cursor;
		}

		/// <summary>
		/// Builds a SELECT of six aliased columns from a fixed table. The WHERE clause tests a
		/// schema column for equality with schemaName, or with Schema when schemaName is null. When
		/// tableName is given, an AND on a second column is added. For example, null schema and
		/// table t gives (schema column = Schema) AND (second column = 't').
		/// </summary>
		private ResultSetCursor ListTableDetails(string schemaName, string tableName)
		{
			EvdeFen.Sql.SqlSelectStatement select = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect)null);
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> selectColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringFromTable(1, 851933679, '\u0083'), MelmeTro.core.ConnectionOption.DecodeString(4, 1116065404, 8)));
			selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(MelmeTro.core.ConnectionOption.DecodeString(12, 1116065405, 5), ReturnValueCommand.DecodeTableEntry(1079432732, 23, 4, 1L)));
			selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(ReturnValueCommand.DecodeTableEntry(1079432711, 14, 4, 2L), MelmeTro.core.ConnectionOption.DecodeString(5, 1116065389, 2)));
			selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(MelmeTro.core.ConnectionOption.DecodeString(9, 1116065433, 3), ReturnValueCommand.DecodeTableEntry(1079432764, 28, 4, 15L)));
			selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(ReturnValueCommand.DecodeTableEntry(1079432748, 12, 3, 13L), MelmeTro.core.ConnectionOption.DecodeString(10, 1116065458, 7)));
			selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(MelmeTro.core.ConnectionOption.DecodeString(2, 1116065454, 2), ReturnValueCommand.DecodeTableEntry(1079432769, 3, 7, 5L)));
			select.SetColumns(selectColumns);
			select.SetTable(new EvdeFen.Sql.SqlTable((string)null, TDS.Core.TDS_Token.DecodeCachedString(typeof(CloseCommand), 4, 1094169709), ReturnValueCommand.DecodeTableEntry(1079432826, 8, 1, 9L)));
			// Values are bound as typed string value expressions and never spliced into SQL text.
			EvdeFen.Sql.SqlConditionNode criteria = new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringFromTable(8, 851933686, 'i')), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.STRING, schemaName != null ? schemaName : Schema));
			if (tableName != null)
			{
				criteria = new EvdeFen.Sql.SqlCondition(criteria, EvdeFen.Sql.SqlLogicalOperator.And, new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringAlternate(5, 333553037, '`')), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.STRING, tableName)));
			}
			select.SetCriteria(criteria);
			// The result set is returned live through the cursor, not copied into rows.
			EvdeFen.Sql.IResultSet results = state.dataSource.ExecuteQuery(new EvdeFen.Sql.SqlParser(select), null, 0);
			ColumnDefinition[] columns = (ColumnDefinition[])ColumnCatalog2.ReadResultSetColumns(results, state.depth);
			return new ResultSetCursor(Schema, columns, results);
		}

		/// <summary>
		/// Produces one row per key column of the table. Non-key columns are skipped and do not
		/// advance the sequence counter. For example, columns a (key), b and c (key) give a
		/// sequence 1 and c sequence 2.
		/// </summary>
		private ResultSetCursor ListKeys(string name, string table)
		{
			ColumnDefinition[] columns = ColumnCatalog2.TableColumns;
			EvdeFen.Sql.ColumnInfo[] arrayofColumnInfo = DataSource.GetColumns(null, null, table);
			int position = 0;
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			for (int k = 0; k < arrayofColumnInfo.Length; k++)
			{
				EvdeFen.Sql.ColumnInfo columnInfo = arrayofColumnInfo[k];
				if (columnInfo.GetIsKey())
				{
					AttributeItem row = new AttributeItem();
					row.SetAttr(ReturnValueCommand.DecodeTableEntry(1079459815, 6, 5, 9L), columnInfo.GetTableName());
					row.SetAttr(ResponseParser.DecodeStringFromTable(8, 851934646, ')'), MelmeTro.core.ConnectionOption.DecodeString(13, 1116023734, 6));
					// The column name plus a fixed suffix fills one cell, and the bare column name
					// fills another.
					row.SetAttr(ResponseParser.DecodeStringFromTable(6, 851934539, '`'), QueryPreparationStatement.ConcatenateValues<string, string>(columnInfo.GetColumnName(), TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlModifier), 1, 1094136168), 632, 622));
					// position += 1 is evaluated before the value is converted, so the first key
					// gets 1, not 0.
					row.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.CriteriaExecutor.ConditionState), 7, 1094136160), SubExpressionWrapper.ToText<object>(position += 1, '͛', 792));
					row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\\', 278968992), columnInfo.GetColumnName());
					row.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(2, 1116016129, 7), ResponseParser.DecodeStringAlternate(3, 333513041, '¸'));
					row.SetAttr(StringResolver.DecodeString(0L, null, 994097034, 2), nsoftware.IPWorks.ECertMgr.DecodeString(14, 3, 675245802));
					row.SetAttr(StringResolver.DecodeString(6L, null, 994098534, 3), ResponseParser.DecodeStringAlternate(5, 333513047, 'Û'));
					row.SetAttr(StringResolver.DecodeString(14L, null, 994097087, 2), ResponseParser.DecodeStringAlternate(6, 333513044, '`'));
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 347, 362);
				}
			}
			return new ResultSetCursor(name, columns, rows);
		}

		/// <summary>
		/// Selects every IndexColumns label, aliased by its comment, from a fixed table. Given
		/// criteria, it is first rewritten by CriteriaRewriter; otherwise the filter is a fixed
		/// column equal to name. Execute passes Schema as name.
		/// </summary>
		private ResultSetCursor ListIndexes(string name, EvdeFen.Sql.SqlConditionNode criteria)
		{
			ColumnDefinition[] columns = ColumnCatalog2.IndexColumns;
			EvdeFen.Sql.SqlSelectStatement select = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect)null);
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> selectColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			for (int k = 0; k < ColumnCatalog2.IndexColumns.Length; k++)
			{
				// The select list follows IndexColumns order, so result columns line up with the
				// column definitions given to the cursor.
				selectColumns.Add(new EvdeFen.Sql.SqlGeneralColumn(ColumnCatalog2.IndexColumns[k].GetLabel(), ColumnCatalog2.IndexColumns[k].GetComment()));
			}
			select.SetColumns(selectColumns);
			select.SetTable(new EvdeFen.Sql.SqlTable(ReturnValueCommand.DecodeTableEntry(1079432827, 30, 0, 2L)));
			if (criteria != null)
			{
				// QueryRewriter uses CriteriaRewriter to swap recognised column references before
				// the condition is attached.
				select.AddCondition((EvdeFen.Sql.SqlConditionNode)QueryRewriter.RewriteExpression(criteria, null, new CriteriaRewriter()));
			}
			else
			{
				select.AddCondition(new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringFromTable(2, 851933692, 'Ä')), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(new EvdeFen.Sql.SqlValue(EvdeFen.Sql.SqlValueType.STRING, name))));
			}
			// Only execution and cursor construction are inside the try; errors while building the
			// SELECT above propagate unwrapped.
			try
			{
				return new ResultSetCursor(name, columns, state.dataSource.ExecuteQuery(new EvdeFen.Sql.SqlParser((string)null, select, EvdeFen.Sql.StatementType.SELECT), null, 0));
			}
			catch (Exception ex)
			{
				// Any failure in running the query is rethrown as MIRORELException. The original
				// exception's message is kept, and the original exception is attached as the inner
				// exception.
				throw new MelmeTro.MIRORELException(null, MelmeTro.core.Utilities.GetExceptionMessage(ex), ex);
			}
		}

		/// <summary>
		/// Returns an empty rowset with archive column definitions; the criteria argument does not
		/// affect the result.
		/// </summary>
		private ResultSetCursor ListArchives(EvdeFen.Sql.SqlConditionNode criteria)
		{
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockAsymmetricAlgorithm), 7, 1094169710), ColumnCatalog2.ArchiveColumns, new MelmeTro.core.j2cs.JavaVector());
		}

		/// <summary>
		/// Returns exactly one row of fixed values keyed by the names of SystemColumns[0] to [3].
		/// SystemColumns must hold at least four entries, or the indexing throws
		/// IndexOutOfRangeException.
		/// </summary>
		private ResultSetCursor ListVariables()
		{
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			MelmeTro.MIRORELItem row = MelmeTro.core.MelmeTroUtil.GetEmptyItem();
			row.SetAttr(ColumnCatalog2.SystemColumns[0].GetColumnName(), PacketSerializer.LegacyOptionKey);
			row.SetAttr(ColumnCatalog2.SystemColumns[1].GetColumnName(), ReturnValueCommand.DecodeTableEntry(1079432803, 0, 5, 12L));
			row.SetAttr(ColumnCatalog2.SystemColumns[2].GetColumnName(), StringResolver.DecodeString(12L, null, 994097065, 4));
			row.SetAttr(ColumnCatalog2.SystemColumns[3].GetColumnName(), DaemonDataSourceFactory.ResolveName('\u000E', 6, 1485164410, typeof(ByteItemWriter)));
			MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 896, 945);

			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexEnter), 2, 1094169707), ColumnCatalog2.SystemColumns, rows);
		}

		/// <summary>
		/// Same shape as ListVariables, with different fixed values in cells 1 to 3 and a different
		/// cursor name.
		/// </summary>
		private ResultSetCursor ListStatus()
		{
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			MelmeTro.MIRORELItem row = MelmeTro.core.MelmeTroUtil.GetEmptyItem();
			row.SetAttr(ColumnCatalog2.SystemColumns[0].GetColumnName(), PacketSerializer.LegacyOptionKey);
			row.SetAttr(ColumnCatalog2.SystemColumns[1].GetColumnName(), ReturnValueCommand.DecodeTableEntry(1079432801, 13, 7, 6L));
			row.SetAttr(ColumnCatalog2.SystemColumns[2].GetColumnName(), StringResolver.DecodeString(11L, null, 994097064, 5));
			row.SetAttr(ColumnCatalog2.SystemColumns[3].GetColumnName(), DaemonDataSourceFactory.ResolveName('Z', 2, 1485164414, typeof(EvdeFen.Sql.FunctionSearchOptions)));
			MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 1016, 969);
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.JSON_SUM), 2, 1094169707), ColumnCatalog2.SystemColumns, rows);
		}

		/// <summary>
		/// Always an empty rowset named after Schema; the criteria is not consulted.
		/// </summary>
		private ResultSetCursor ListProcedures(EvdeFen.Sql.SqlConditionNode criteria)
		{
			return new ResultSetCursor(Schema, ColumnCatalog2.ProcedureColumns, new MelmeTro.core.j2cs.JavaVector());
		}

		/// <summary>
		/// Lists all tables, then all views, from DataSource. Each row holds the object name and
		/// two fixed cells, the third differing between tables and views. A row is kept only if
		/// IsItemMatch accepts it for a fixed attribute. A null array from either call is treated
		/// as empty.
		/// </summary>
		private ResultSetCursor ListTableObjects(string name, string schema, EvdeFen.Sql.SqlConditionNode criteria)
		{
			ColumnDefinition[] columns = ColumnCatalog2.ForeignKeyColumns;
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			EvdeFen.Sql.TableInfo[] arrayofTableInfo = DataSource.GetTables(null, null);
			EvdeFen.Sql.TableInfo[] arrayofViewInfo = DataSource.GetViews(null, null);
			if (arrayofTableInfo != null)
			{
				for (int i = 0; i < arrayofTableInfo.Length; i++)
				{
					EvdeFen.Sql.TableInfo tableInfo = arrayofTableInfo[i];
					AttributeItem row = new AttributeItem();
					row.SetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(9, 4, 675252322), tableInfo.GetTableName());
					row.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432807, 17, 8, 13L), MelmeTro.core.ConnectionOption.DecodeString(11, 1116065500, 5));
					row.SetAttr(StringResolver.DecodeString(13L, null, 994098533, 0), ResponseParser.DecodeStringAlternate(1, 333513043, 'ñ'));
					if (StringMatcher2.IsItemMatch(criteria, row, nsoftware.IPWorks.ECertMgr.DecodeString(0, 5, 675252323)))
					{
						MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 454, 503);
					}
				}
			}
			if (arrayofViewInfo != null)
			{
				for (int k = 0; k < arrayofViewInfo.Length; k++)
				{
					EvdeFen.Sql.TableInfo viewInfo = arrayofViewInfo[k];
					AttributeItem row = new AttributeItem();
					row.SetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(11, 6, 675252320), viewInfo.GetTableName());
					row.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432809, 17, 6, 8L), MelmeTro.core.ConnectionOption.DecodeString(2, 1116065500, 5));
					row.SetAttr(StringResolver.DecodeString(13L, null, 994098535, 2), ResponseParser.DecodeStringAlternate(2, 333513040, 'v'));
					if (StringMatcher2.IsItemMatch(criteria, row, nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675252322)))
					{
						MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 372, 325);
					}
				}
			}
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(HandlerRegistry.TimerHandler), 2, 1094169707), columns, rows);
		}

		/// <summary>
		/// The pattern is a fixed prefix concatenated with name, and it is used for two entries of
		/// the column set. Rows come from GetTableItems and are kept only when IsItemMatch accepts
		/// them for a fixed attribute, so tables come before views in the result.
		/// </summary>
		private ResultSetCursor ListTables(string name, string schema, EvdeFen.Sql.SqlConditionNode criteria)
		{
			string pattern = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(10, 1116065485, 3), name, 728, 718);
			bool isDbo = (schema != null) && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(schema, nsoftware.IPWorks.ECertMgr.DecodeString(1, 7, 675282866));
			ColumnDefinition[] columns = (ColumnDefinition[])ColumnCatalog2.BuildNamedEntries(isDbo, MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0096', 278969627), pattern, pattern);
			MelmeTro.core.j2cs.JavaVector<MelmeTro.MIRORELItem> list = this.GetTableItems(name, DataSource);
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			foreach (MelmeTro.MIRORELItem item in list)
			{
				if (StringMatcher2.IsItemMatch(criteria, item, MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0012', 278969623)))
				{
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, item, 794, 811);
				}
			}
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecondaryDbFactory), 0, 1094169705), columns, rows);
		}

		/// <summary>
		/// Always returns an empty rowset using the table column definitions; neither argument is
		/// used.
		/// </summary>
		private ResultSetCursor ListTriggers(string table, EvdeFen.Sql.SqlConditionNode criteria)
		{
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			return new ResultSetCursor(Schema, ColumnCatalog2.TableColumns, rows);
		}

		/// <summary>
		/// Selects the named session's settings, keeps the keys the criteria matches and adds a row
		/// for each key that has a non-null value. For example, keys a and b that both match, where
		/// b has no value, give one row. A settings object that is not ConnectionSettings7 makes
		/// the cast throw.
		/// </summary>
		private ResultSetCursor ListSessionVariables(string session, EvdeFen.Sql.SqlConditionNode criteria)
		{
			ColumnDefinition[] columns = ColumnCatalog2.ParameterColumns;
			ConnectionSettings7 settings = (ConnectionSettings7)this.state.metadataInfo.SelectSession(session);
			string[] keys = (string[])settings.GetKeys();
			MelmeTro.core.j2cs.JavaVector matches = new MelmeTro.core.j2cs.JavaVector();
			StringMatcher2.CollectMatchingNames(keys, criteria, matches);
			MelmeTro.core.j2cs.JavaVector rows = new MelmeTro.core.j2cs.JavaVector();
			for (int i = 0; i < matches.Size(); i++)
			{
				string key = (string)matches.Get(i);
				string value = (string)settings.GetValue(key);
				if (value != null)
				{
					AttributeItem row = new AttributeItem();
					row.SetAttr(StringResolver.DecodeString(2L, null, 994097112, 6), key);
					row.SetAttr(StringResolver.DecodeString(0L, null, 994148419, 0), value);
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(rows, row, 702, 655);
				}
			}
			return new ResultSetCursor(TDS.Core.TDS_Token.DecodeCachedString(typeof(Last90DaysRange), 6, 1094169711), columns, rows);
		}

		private ResultSetCursor ListFunctions()
		{
			return new ResultSetCursor(ResponseParser.DecodeStringAlternate(4, 333513046, '2'), ColumnCatalog2.FunctionColumns, new MelmeTro.core.j2cs.JavaVector());
		}

		/// <summary>
		/// Builds schema, name and a fixed kind marker for each table and then each view, so tables
		/// always come first. A null array from GetTables or GetViews is treated as empty.
		/// </summary>
		private MelmeTro.core.j2cs.JavaVector<MelmeTro.MIRORELItem> GetTableItems(string name, MelmeTro.core.DaemonDataSource source)
		{
			var items = new MelmeTro.core.j2cs.JavaVector<MelmeTro.MIRORELItem>();
			EvdeFen.Sql.TableInfo[] tables = source.GetTables(null, null);
			EvdeFen.Sql.TableInfo[] views = source.GetViews(null, null);
			if (tables != null)
				for (int i = 0; i < tables.Length; i++)
				{
					EvdeFen.Sql.TableInfo tableInfo = tables[i];
					var row = new AttributeItem();
					row.SetAttr(ReturnValueCommand.DecodeTableEntry(1079457061, 22, 3, 14L), tableInfo.GetSchemaName());
					row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 8, '½', 278969623), tableInfo.GetTableName());
					row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 7, '\u00A0', 278944557), DaemonDataSourceFactory.ResolveName('ã', 1, 1485129135, typeof(TDS.Core.TDSParameterColumn)));
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(items, row, 244, 197);
				}
			if (views != null)
				for (int k = 0; k < views.Length; k++)
				{
					EvdeFen.Sql.TableInfo viewInfo = views[k];
					var row = new AttributeItem();
					row.SetAttr(ReturnValueCommand.DecodeTableEntry(1079457060, 14, 2, 0L), viewInfo.GetSchemaName());
					row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'V', 278969628), viewInfo.GetTableName());
					row.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u00AD', 278944546), ResponseParser.DecodeStringFromTable(1, 851964702, 'T'));
					MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(items, row, 264, 313);
				}
			return items;
		}

		/// <summary>
		/// Replaces the statement that the next Execute call dispatches on.
		/// </summary>
		public void SetStatement(EvdeFen.Sql.SqlParser parser)
		{
			SqlParser = parser;
		}

		/// <summary>
		/// The statement must be a SqlCommandStatement, or the cast throws InvalidCastException.
		/// Its state code alone selects the builder, and codes without a case fall to the default
		/// branch.
		/// </summary>
		public override ItemBase Execute()
		{
			ResultSetCursor result;
			SqlCommandStatement statement = (SqlCommandStatement)SqlParser.GetStatement();
			switch (statement.GetState())
			{
				case 4:
					// Schema becomes the cursor name and the statement text is passed as the
					// schema argument.
					result = ListColumns(Schema, statement.GetText(), statement.GetTableName());
					break;
				case 7:
					// The alias is used as the schema filter; when it is null, ListTableDetails
					// falls back to Schema, and a null table name lists all rows for that schema.
					result = ListTableDetails(statement.GetAlias(), statement.ResolveTableName());
					break;
				case 8:
					result = ShowCreateTable(statement.GetTableName());
					break;
				case 15:
					result = ListProcedures(statement.GetCriteria());
					break;
				case 17:
					result = this.ListKeys(Schema, statement.GetTableName());
					break;
				case 25:
					result = this.ListIndexes(Schema, statement.GetCriteria());
					break;
				case 32:
					// Schema is passed as name and the statement text as schema; ListTableObjects
					// filters only by the criteria.
					result = ListTableObjects(Schema, statement.GetText(), statement.GetCriteria());
					break;
				case 35:
					result = this.ListSessionVariables(statement.GetText(), statement.GetCriteria());
					break;
				case 36:
					result = this.ListFunctions();
					break;
				case 38:
					result = this.ListVariables();
					break;
				default:
					// The exception is built from two fixed strings, with the original statement
					// text as its single format argument.
					throw MySQL.Core.MySqlExceptions.Exception(MelmeTro.core.ConnectionOption.DecodeString(1, 1116025224, 7), MelmeTro.core.ConnectionOption.DecodeString(11, 1116057826, 3), new object[] { SqlParser.GetOriginal() });
			}
			return result;
		}

		/// <summary>
		/// Runs once before the type is first used, so the resolver is registered before any
		/// builder runs.
		/// </summary>
		static DaemonMetadataProvider()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Plugged into QueryRewriter by ListIndexes. IsReplaced decides which nodes to visit and
		/// GetReplacement supplies their rewritten form.
		/// </summary>
		private sealed class CriteriaRewriter : ConditionComparerBase
		{
			public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return MatchesCriteria(expression, parent); }
			public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return RewriteExpression(expression, parent); }

			/// <summary>
			/// Returns true only when a is a SqlCriteria whose left or right side is a
			/// SqlGeneralColumn. For example, col = 'x' gives true, 'x' = 'y' gives false, and an
			/// AND node gives false. The parent argument b is not consulted.
			/// </summary>
			public bool MatchesCriteria(EvdeFen.Sql.SqlExpression a, EvdeFen.Sql.SqlExpression b)
			{
				bool bool_1;
				if (!(a is EvdeFen.Sql.SqlCriteria))
					bool_1 = true;
				else
					bool_1 = !(((EvdeFen.Sql.SqlCriteria)a).GetLeft() is EvdeFen.Sql.SqlGeneralColumn) && !(((EvdeFen.Sql.SqlCriteria)a).GetRight() is EvdeFen.Sql.SqlGeneralColumn);
				bool flag;
				if (bool_1)
					flag = false;
				else
					flag = true;
				return flag;
			}

			/// <summary>
			/// Called only for nodes MatchesCriteria accepted, so the cast to SqlCriteria holds. A
			/// column side is replaced by a fixed column when the criteria's resolved left name
			/// equals a fixed string, ignoring case; both checks use the left name.
			/// </summary>
			public EvdeFen.Sql.SqlExpression RewriteExpression(EvdeFen.Sql.SqlExpression a, EvdeFen.Sql.SqlExpression b)
			{
				EvdeFen.Sql.SqlCriteria sql_criteria = (EvdeFen.Sql.SqlCriteria)a;
				EvdeFen.Sql.SqlExpression sql_expression = sql_criteria.GetLeft();
				EvdeFen.Sql.SqlExpression sql_expression_1 = sql_criteria.GetRight();
				if ((sql_expression is EvdeFen.Sql.SqlGeneralColumn) && MelmeTro.core.Utilities.EqualIgnoreCase(StringResolver.DecodeString(10L, null, 994096957, 3), sql_criteria.GetResolvedLeftName()))
					sql_expression = new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringFromTable(5, 851933691, 'Ç'));
				if ((sql_expression_1 is EvdeFen.Sql.SqlGeneralColumn) && MelmeTro.core.Utilities.EqualIgnoreCase(StringResolver.DecodeString(13L, null, 994096957, 3), sql_criteria.GetResolvedLeftName()))
					sql_expression_1 = new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringFromTable(3, 851933693, '§'));
				EvdeFen.Sql.SqlExpression sql_expression_2;
				// Reference equality shows whether either side was replaced. If neither was, the
				// original node is returned unchanged; otherwise a new criteria keeps the original
				// operator.
				if (sql_expression == sql_criteria.GetLeft() && sql_expression_1 == sql_criteria.GetRight())
					sql_expression_2 = a;
				else
					sql_expression_2 = new EvdeFen.Sql.SqlCriteria(sql_expression, sql_criteria.GetOperator(), sql_expression_1);
				return sql_expression_2;
			}

			/// <summary>
			/// Registers the resolver before the nested type is first used, in the same way as the
			/// outer static constructor.
			/// </summary>
			static CriteriaRewriter()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
