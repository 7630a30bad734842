/*
 * Runs a SELECT INTO. The selection query runs on the current connection, and when the target
 * location names a driver, its rows are copied into a newly created table reached through that
 * driver. OnPrepare splits the target location into Schema, used as the driver, and Alias, used as
 * the connection string. When Schema is set, it replaces the stored query with the inner select
 * alone. ExecuteQuery then opens the target, creates the table from the result metadata, prepares
 * one parameterized insert and runs it once per source row.
 */
using System;
using System.Text;
using System.Data;
using EvdeFen.Sql;

namespace DataAccess
{
/* SELECTINTO
* Creates a new table in the given database and inserts rows using a selection
* query. */
internal sealed class SelectIntoCommand : QueryCommand5
{
	/// <summary>
	/// Target table taken from the statement in OnPrepare and read by ExecuteQuery to build the
	/// create and insert queries, so OnPrepare must run first.
	/// </summary>
	private SqlTable intoTable;

	/// <summary>
	/// Registers the resource resolver once, before any instance of this type is used.
	/// </summary>
	static SelectIntoCommand()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}

	protected internal override void OnPrepare()
	{
		object selectInto = _query.GetSelectInto();
		intoTable = ((SqlSelectIntoStatement)selectInto).GetSelectIntoTable();
		Catalog = (selectInto as SqlSelectIntoStatement).GetSelectIntoDatabase();
		// The location comes from the first non-empty value among the statement's database, the
		// table's catalog, the table's schema and the table's name.
		string location = Catalog;
		SqlTable table = intoTable;
		if (MelmeTro.core.Utilities.IsNullOrEmpty(location))
		{
			location = table.GetCatalog();
		}
		if (MelmeTro.core.Utilities.IsNullOrEmpty(location))
		{
			location = table.GetSchema();
		}
		if (MelmeTro.core.Utilities.IsNullOrEmpty(location))
		{
			location = table.GetName();
		}
		// Schema and Alias are set only when the split yields exactly two parts; otherwise they
		// keep their earlier values.
		string[] parts = SplitLocation(location);
		if (parts != null && parts.Length == 2)
		{
			Schema = parts[0];
			Alias = parts[1];
		}
		// With a target driver, the stored query is rebuilt from the inner select statement alone,
		// so base.OnPrepare prepares only the selection and the INTO part is handled in
		// ExecuteQuery.
		if (!MelmeTro.core.Utilities.IsNullOrEmpty(Schema))
		{
			// Get database connection's dialect (if set)
			var dialect = _dataConnection.GetDbOptionAsObject(DbOptions.Dialect);
			if (null != dialect)
			{
				// The dialect option may hold a Dialect object, which is also passed to the
				// parser, or otherwise a string naming the builder.
				if (dialect is Dialect)
				{
					_query = SqlParser.Parse(SqlBuilder.CreateBuilder((Dialect)dialect).Build((selectInto as SqlSelectIntoStatement).GetSelectStatement()), (Dialect)dialect);
				}
				else
				{
					_query = SqlParser.Parse(SqlBuilder.CreateBuilder((string)dialect).Build((selectInto as SqlSelectIntoStatement).GetSelectStatement()));
				}
			}
			else
			{
				_query = SqlParser.Parse(SqlBuilder.CreateBuilder(DaemonDataSourceFactory.ResolveName('Î', 7, 1485131750, typeof(nsoftware.core.IIpportEvents))).Build(((SqlSelectIntoStatement)selectInto).GetSelectStatement()));
			}
		}
		base.OnPrepare();
	}

	protected internal override void OnVerifyQueryCanExecute()
	{
		bool allowed;
		// The base checks run first; the SELECTINTO constraint is consulted only when the
		// accessibility constraint is enabled, and a failed check throws.
		base.OnVerifyQueryCanExecute();
		if (_enableAccessibilityConstraint)
		{
			allowed = _dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.SELECTINTO);
		}
		else
		{
			allowed = true;
		}
		if (!allowed)
		{
			throw MelmeTro.core.CoreProviderExceptions.Exception(ReturnValueCommand.DecodeTableEntry(1079470980, 7, 7, 1L), nsoftware.IPWorks.ECertMgr.DecodeString(9, 2, 675257420), new object[] { MelmeTro.core.MIMEPart.DecodeString(null, 8, '-', 278973236) });
		}
	}

	protected internal override IResultSet ExecuteQuery()
	{
		var source = base.ExecuteQuery();
		// Without a Schema the query ran as a plain select and its result is returned unchanged.
		if (!MelmeTro.core.Utilities.IsNullOrEmpty(Schema))
		{
			IResultSet result;
			IDataAccess target = null;
			try
			{
				// Use driver for output
				target = CreateTargetAccess(Schema, Alias);
				target.Connect();

				// Create target table and prepare insert query
				ColumnInfo[] columns = ((IResultSet)source).GetMetadata();
				var createParser = SqlParser.Parse(BuildCreateTableQuery(intoTable, columns));
				// The create statement's result carries no rows and is closed at once.
				IResultSet createResult = target.ExecuteQuery(new SQLQuery((SqlParser)createParser, 1, (string)null, (string)null), null, 0);
				createResult.Close();
				var insertParser = SqlParser.Parse(BuildInsertQuery(intoTable, columns));
				SQLQuery insertQuery = new SQLQuery((SqlParser)insertParser, 1, (string)null, (string)null);
				// The insert is prepared once and then run again for each row with new parameter
				// values.
				target.PrepareQuery(insertQuery);

				// Insert values and finish up
				QueryParameterCollection parameters = CreateParameters(columns);
				int rowsAffected = 0;
				// The loop inserts before advancing, so its first pass reads the row the source is
				// on when base.ExecuteQuery returns it.
				do
				{
					for (int index = 0; index < parameters.Size(); index++)
					{
						// Parameters are filled by position, which works because CreateParameters
						// and BuildInsertQuery both follow the metadata column order.
						parameters.Get(index).SetValue(((IResultSet)source).GetValue(index));
					}
					IResultSet insertResult = target.ExecuteQuery(insertQuery, parameters, 0);
					rowsAffected += insertResult.GetRowsAffected();
					insertResult.Close();
				}
				while (((IResultSet)source).Next());

				// For example, three rows each reporting one affected row give an update result of
				// 3.
				result = new MelmeTro.core.UpdateResultSet(rowsAffected);
			}
			finally
			{
				((IResultSet)source).Close();
				if (target != null)
				{
					target.Disconnect();
				}
			}
			return result;
		}
		return source as IResultSet;
	}

	private static string BuildCreateTableQuery(SqlTable table, ColumnInfo[] columns)
	{
		var builder = SqlBuilder.CreateBuilder();
		((SqlBuilder)builder).SetCreateStatement(new SqlCreateTableStatement(null));
		(builder as SqlBuilder).SetTable(table);
		SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
		for (int index = 0; index < columns.Length; index++)
		{
			ColumnInfo column = columns[index];
			var definition = new SqlColumnDefinition();
			// Each column is named by its alias, and its size and scale are stored as text.
			definition.ColumnName = column.GetColumnAlias();
			definition.ColumnSize = SubExpressionWrapper.ToText<object>(column.GetColumnSize(), 'ɀ', 515);
			definition.Scale = SubExpressionWrapper.ToText<object>(column.GetScale(), 'ļ', 383);
			definition.DataType = GetTypeName(column.GetDataType());
			definition.IsKey = column.GetIsKey();
			definitions.Add(definition);
		}
		(builder as SqlBuilder).SetCreateColumns(definitions);
		return (object)((SqlBuilder)builder).Build() as string;
	}

	/// <summary>
	/// Maps a data type code to the column type name used in the create statement. Codes 2, 4, 13
	/// and 14 share one name, and so do 9 and 16; any unlisted code gets the same name as code 10.
	/// </summary>
	private static string GetTypeName(int dataType)
	{
		switch (dataType)
		{
		case 1:
			return ReturnValueCommand.DecodeTableEntry(1079459686, 2, 2, 2L);
		case 2:
		case 4:
		case 13:
		case 14:
			return ReturnValueCommand.DecodeTableEntry(1079459685, 22, 1, 5L);
		case 3:
			return MelmeTro.core.ConnectionOption.DecodeString(dataType, 1116022860, 2);
		case 5:
			return TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.PlugReplacements.ColumnsComparator), 4, 1094168000);
		case 6:
			return MelmeTro.core.MIMEPart.DecodeString(null, 2, '5', 278967291);
		case 7:
			return MelmeTro.Formatters.toitalic.DecodeString(991548684, 'X', 5);
		case 8:
			return nsoftware.IPWorks.ECertMgr.DecodeString(5, 8, 675254182);
		case 9:
		case 16:
			return MelmeTro.core.MIMEPart.DecodeString(null, 4, 's', 278969159);
		case 10:
			return ReturnValueCommand.DecodeTableEntry(1079453577, 25, 4, 14L);
		case 11:
			return StringResolver.DecodeString(15L, null, 994161479, 2);
		case 12:
			return MelmeTro.core.ConnectionOption.DecodeString(2, 1116022861, 5);
		case 15:
			return ResponseParser.DecodeStringFromTable(3, 851954671, '\u0083');
		case 17:
			return ResponseParser.DecodeStringAlternate(3, 333518774, 'k');
		}
		return ReturnValueCommand.DecodeTableEntry(1079453577, 25, 4, 14L);
	}

	private static string BuildInsertQuery(SqlTable table, ColumnInfo[] columns)
	{
		var builder = SqlBuilder.CreateBuilder();
		((SqlBuilder)builder).SetStatement(new SqlInsertStatement(null));
		(builder as SqlBuilder).SetTable(table);
		SqlCollection<SqlColumn> insertColumns = new SqlCollection<SqlColumn>();
		for (int index = 0; index < columns.Length; index++)
		{
			ColumnInfo column = columns[index];
			// Every column is paired with the same value expression, and the same collection
			// serves as both the column list and the value list.
			insertColumns.Add(new SqlGeneralColumn(column.GetColumnAlias(), new SqlValueExpression(ReturnValueCommand.DecodeTableEntry(1079453051, 24, 0, 4L))));
		}
		(builder as SqlBuilder).SetColumns(insertColumns);
		((SqlBuilder)builder).SetValues(insertColumns);
		return (object)(builder as SqlBuilder).Build() as string;
	}

	/// <summary>
	/// Builds one parameter per column, named by alias and typed by data type, with a null starting
	/// value that ExecuteQuery overwrites for each row.
	/// </summary>
	private static QueryParameterCollection CreateParameters(ColumnInfo[] columns)
	{
		var parameters = new QueryParameterCollection();
		for (int index = 0; index < columns.Length; index++)
		{
			ColumnInfo column = columns[index];
			parameters.Add(new QueryParameter(column.GetColumnAlias(), column.GetDataType(), null));
		}
		return parameters;
	}

	private static IDataAccess CreateTargetAccess(string driver, string connectionString)
	{
		IDataConnection connection = new MelmeTro.core.ADODataConnection(TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherTransform), 4, 1094178340));
		(connection as MelmeTro.core.EvdeFenConnection).SetConnectionProperty(MelmeTro.Formatters.toitalic.DecodeString(991557990, 'R', 2), connectionString);
		MelmeTro.core.ConnectionStringParser parser = new MelmeTro.core.ConnectionStringParser(connectionString);
		try
		{
			for (;;)
			{
				var option = parser.Next() as MelmeTro.core.ConnectionOption;
				if (option == null)
				{
					break;
				}
				(connection as MelmeTro.core.EvdeFenConnection).SetConnectionProperty(option.Name, option.Value);
			}
		}
		catch (Exception)
		{
		}
		// Only one driver name is accepted, compared without regard to case; any other name throws
		// with the driver in the message.
		if (!MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(driver, ReturnValueCommand.DecodeTableEntry(1079471038, 25, 7, 2L)))
		{
			throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringAlternate(0, 333513042, 'À'), MelmeTro.core.CoreProviderExceptions.LocalizedMessage(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'È', 278973137), new object[] { driver }));
		}
		return new MelmeTro.core.CSVDbContext((IDataConnection)(connection as MelmeTro.core.EvdeFenConnection), null) as IDataAccess;
	}

	private static string[] SplitLocation(string location)
	{
		if (location != null)
		{
			int index;
			// The match is searched in the normalized string, but both substrings are cut from the
			// original location.
			object converted = StringConverter2.Normalize<string>(location, 'ô', 'î');
			if ((index = IndexEncoder.IndexOfSequence<string, string>(converted as string, MelmeTro.core.MIMEPart.DecodeString(null, 4, '«', 278958143), 557, 562)) > -1)
			{
				var parts = new string[2];
				parts[0] = MelmeTro.core.j2cs.Converter.GetSubstring(location, 0, index);
				// The second part starts three characters past the match position, so a match at
				// index 4 yields the first four characters and everything from index 7.
				parts[1] = MelmeTro.core.j2cs.Converter.GetSubstring(location, index + 3, execmodel.ExistsExecutor.GetLength<string>(location, 'ϻ', 'Ϗ'));
				return parts;
			}
		}
		return null;
	}

	internal static void SelectAllInTextBox<TTextBox>(TTextBox textBox, short key, char salt) where TTextBox : System.Windows.Forms.TextBoxBase
	{
		// Selects all text only when salt XOR key equals 69.
		if (((salt ^ key) - 69) == 0)
		{
			textBox.SelectAll();
		}
	}
}

}
