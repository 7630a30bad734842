/*
 * Exposes a table's column metadata as a list of column definitions. Callers set the data source,
 * schema and table name through ExportTaskBase's setters and then call Execute, which reads those
 * fields. ItemExportTask.Execute has LoadColumns turn each column of the data source into an
 * attribute item, keeps the items picked by StringMatcher2, and converts each kept item with
 * ColumnCatalog2.ReadItemRecord. That conversion uses the session's server charset id and a
 * maximum character length that GetMaxCharLength derives from the session's fallback settings.
 */
using System.Collections;

namespace DataAccess
{
	internal abstract class ExportTaskBase
	{
		protected string Schema;

		protected MelmeTro.core.DaemonDataSource DataSource;

		protected string TableName;

		internal EvdeFen.Sql.SqlParser SqlParser;

		/// <summary>
		/// Implementations read Schema, TableName and DataSource, so the setters must run before
		/// this is called.
		/// </summary>
		public abstract ItemBase Execute();

		public void SetDataSource(MelmeTro.core.DaemonDataSource dataSource)
		{
			DataSource = dataSource;
		}

		public void SetSchema(string schema)
		{
			Schema = schema;
		}

		public void SetTableName(string tableName)
		{
			TableName = tableName;
		}

		protected ExportTaskBase()
		{
		}
	}

	internal sealed class ItemExportTask : ExportTaskBase
	{
		private MelmeTro.Formatters.getfilesize.SessionHolder sessionHolder;

		/// <summary>
		/// The runtime runs this once, before the first instance is created or any static member
		/// such as LoadColumns is used, so the resolver is registered before any export work.
		/// </summary>
		static ItemExportTask()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// The stored session is read again by Execute and GetMaxCharLength, so it must stay valid
		/// for the task's lifetime.
		/// </summary>
		public ItemExportTask(SessionConnectorBase session)
		{
			this.sessionHolder.Session = session;
		}

		public override ItemBase Execute()
		{
			MelmeTro.core.j2cs.JavaVector columns = LoadColumns(this.Schema, this.TableName, this.DataSource);
			// The vector hands back objects, so each element is cast into a typed array for the
			// matcher.
			MelmeTro.MIRORELItem[] items = new MelmeTro.MIRORELItem[columns.Size()];
			for (int i = 0; i < columns.Size(); i++)
			{
				items[i] = (MelmeTro.MIRORELItem)columns.Get(i);
			}
			// Both charset values are computed once and shared by every definition built below.
			int charsetId = this.sessionHolder.Session.GetServerCharsetId();
			int maxCharLength = GetMaxCharLength();
			MelmeTro.core.j2cs.JavaVector matches = new MelmeTro.core.j2cs.JavaVector();
			// Only items the matcher appends to matches become definitions, so the result can be
			// shorter than the column list, or empty if nothing matches.
			StringMatcher2.CollectMatchingItems(items, ResponseParser.DecodeStringFromTable(6, 851965930, '\n'), null, matches);
			ColumnDefinition[] definitions = new ColumnDefinition[matches.Size()];
			for (int i = 0; i < matches.Size(); i++)
			{
				MelmeTro.MIRORELItem item = (MelmeTro.MIRORELItem)matches.Get(i);
				definitions[i] = ColumnCatalog2.ReadItemRecord(item, charsetId, maxCharLength);
			}
			return new ColumnList2(definitions);
		}

		/// <summary>
		/// Builds one AttributeItem per column, in the order the data source returns them, with
		/// each column property stored as a text attribute.
		/// </summary>
		public static MelmeTro.core.j2cs.JavaVector LoadColumns(string schema, string tableName, MelmeTro.core.DaemonDataSource dataSource)
		{
			object columnData = dataSource.GetColumns(null, null, tableName);
			MelmeTro.core.j2cs.JavaVector result = new MelmeTro.core.j2cs.JavaVector();
			// The cast throws InvalidCastException if the data source returns anything other than
			// a ColumnInfo array.
			EvdeFen.Sql.ColumnInfo[] columns = (EvdeFen.Sql.ColumnInfo[])columnData;
			for (int i = 0; i < columns.Length; i++)
			{
				EvdeFen.Sql.ColumnInfo column = columns[i];
				MelmeTro.MIRORELItem item = new AttributeItem();
				item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'Q', 278969628), column.GetTableName());
				item.SetAttr(ResponseParser.DecodeStringFromTable(8, 851965924, '\u00F7'), column.GetColumnName());
				item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(8, 1116028867, 2), SubExpressionWrapper.ToText<object>(column.GetIsNullable(), '\u0309', 842));
				item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079456145, 15, 4, 12L), SubExpressionWrapper.ToText<object>(column.GetDataType(), '\u010D', 334));
				item.SetAttr(StringResolver.DecodeString(10L, null, 994152178, 6), SubExpressionWrapper.ToText<object>(column.GetColumnSize(), '\u02CC', 655));
				item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079456134, 20, 6, 12L), SubExpressionWrapper.ToText<object>(column.GetIsKey(), '\u03EC', 943));
				item.SetAttr(MelmeTro.Formatters.toitalic.DecodeString(991494941, '\u001E', 1), MySqlValueConverter.BuildDisplayString(column.GetDataType(), column.GetColumnSize(), true));
				item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(DialectDbFactory), 1, 1094136132), column.GetColumnName());
				item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'm', 278969803), MySqlValueConverter.BuildDisplayString(column.GetDataType(), column.GetColumnSize(), true));
				// Boolean flags are stored as one of two fixed texts rather than converted with
				// ToText.
				item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(9, 1116016135, 1), column.GetIsNullable() ? MelmeTro.core.ConnectionOption.DecodeString(0, 1116027515, 8) : MelmeTro.core.MIMEPart.DecodeString(null, 0, '9', 278973611));
				item.SetAttr(StringResolver.DecodeString(3L, null, 994180295, 0), column.GetIsKey() ? TDS.Core.TDS_Token.DecodeCachedString(typeof(CompositeNode), 2, 1094136191) : MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u00E4', 278973608));
				item.SetAttr(ResponseParser.DecodeStringAlternate(4, 333528962, '='), MelmeTro.core.ConnectionOption.DecodeString(14, 1116016131, 5));
				// A column counts as generated when it is either auto-increment or
				// database-generated.
				item.SetAttr(DaemonDataSourceFactory.ResolveName('D', 7, 1485164298, typeof(NormalizingTransformer)), column.GetIsAutoIncrement() || column.GetIsDbGenerated() ? MelmeTro.core.ConnectionOption.DecodeString(13, 1116057993, 5) : ResponseParser.DecodeStringAlternate(4, 333513046, 'N'));
				item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432652, 17, 1, 9L), MelmeTro.core.ConnectionOption.DecodeString(13, 1116058047, 2));
				item.SetAttr(StringResolver.DecodeString(11L, null, 994098532, 1), ResponseParser.DecodeStringAlternate(2, 333513040, '&'));
				item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432696, 8, 2, 14L), SubExpressionWrapper.ToText<object>(column.GetColumnSize(), '\u00B7', 244));
				MelmeTro.core.ValueResultSet.AddElement<object, ArrayList>(result, item, 482, 467);
			}
			return result;
		}

		/// <summary>
		/// Falls back from the encoding setting to the collation setting when the encoding is null
		/// or empty, and returns 8 when neither names a known charset.
		/// </summary>
		private int GetMaxCharLength()
		{
			string charsetName = this.sessionHolder.Session.GetRenameTarget().FallbackSession.GetValue(ConnectionSettings7.EncodingKey);
			if (MelmeTro.core.Utilities.IsNullOrEmpty(charsetName))
			{
				charsetName = this.sessionHolder.Session.GetRenameTarget().FallbackSession.GetValue(ConnectionSettings7.CollationKey);
			}
			// The as cast yields null both when the lookup fails and when the result is not a
			// MySqlCharset, and in either case the method returns 8.
			MySQL.Core.MySqlCharset charset = MySQL.Core.MySqlCharset.FromCharsetName(charsetName) as MySQL.Core.MySqlCharset;
			if (charset == null)
			{
				return 8;
			}
			return charset.GetMaxLen();
		}
	}
}
