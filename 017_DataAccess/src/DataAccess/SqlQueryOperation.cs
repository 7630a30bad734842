/*
 * Runs a SQL query described by an input item and feeds its rows into the feed context behind the
 * context's connection. Exec either parses a query from the item and binds its parameters by name
 * or position, or, when the item has no query text, takes a parser, parameter collection and query
 * string from the context and copies the item's attributes into query settings. The query runs on
 * a data access object from the context, and this operation registers as page watcher before
 * handing the result set to WriteMetadata. WriteMetadata maps column labels to indexes, may emit
 * one output item per column, and applies each row to every feed setting. OnPageEnd stores the
 * page token in the shared options, and WriteMetadata writes it into a row.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;

namespace DataAccess
{
	internal sealed class SqlQueryOperation : MIRORELOperation, INextPageWatcher
	{
		/// <summary>
		/// Returns a fixed string looked up from the string table.
		/// </summary>
		public string Info()
		{
			object obj = ReturnValueCommand.DecodeTableEntry(1079450622, 12, 1, 3L);
			return (string)obj;
		}

		public void Exec(MIRORELContext context)
		{
			object inputItem = context.GetInputItem();
			QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
			// ParseQuery fills queryParameterCollection as a side effect and returns null when the
			// item has no query text, which selects the context-supplied branch below.
			object input = SqlQueryOperation.ParseQuery((MIRORELItem)inputItem, queryParameterCollection);
			string pageToken = context.GetInput(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.fileext), 8, 1094170646)) as string;
			// The default converter is replaced only when the context holds an EvdeFenConnection;
			// WriteMetadata uses the converter to turn non-string column values into text.
			bool flag = !(context.GetObject(ResponseParser.DecodeStringFromTable(6, 851967325, '\u0086')) is EvdeFenConnection);
			if (!flag)
			{
				this.options.Converter = ((EvdeFenConnection)context.GetObject(ResponseParser.DecodeStringFromTable(4, 851967327, 'K'))).GetClientTypeConverter() as CoreTypeConverter;
			}
			object query;
			flag = input != null;
			if (!flag)
			{
				// With no query on the item, the parser, parameters and extra query string all
				// come from the context, and the collection created above is discarded.
				input = (SqlParser)context.GetObject(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeApi.ReleaseModuleDelegate), 8, 1094175997));
				queryParameterCollection = (QueryParameterCollection)context.GetObject(nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675256665));
				object obj = (string)context.GetObject(nsoftware.IPWorks.ECertMgr.DecodeString(12, 7, 675257902));
				// A parser without a statement runs as SELECT, otherwise as SQL.
				query = new SQLQuery((SqlParser)input, ((SqlParser)input).GetStatement() == null ? Common.StatementType.SELECT : Common.StatementType.SQL, (string)obj);
				App.Messaging.KeyValueMap<string, object> settings = new App.Messaging.KeyValueMap<string, object>();
				((SQLQuery)query).SetSettings(settings);
				// Every item attribute is copied into the settings map: one with several values
				// becomes a string array holding all of them in order, one with a single value a
				// plain string. Example: an attribute with three values yields a three-element
				// array.
				string[] array = (string[])((MIRORELItem)inputItem).ListAttrs();
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];
					int attrCount = ((MIRORELItem)inputItem).GetAttrCount(text);
					object obj2;
					if (attrCount > 1)
					{
						obj2 = new string[attrCount];
						for (int j = 0; j < attrCount; j++)
						{
							((string[])obj2)[j] = ((MIRORELItem)inputItem).GetAttr(text, j);
						}
					}
					else
					{
						obj2 = ((MIRORELItem)inputItem).GetAttr(text);
					}
					settings.Put(text, obj2);
				}
				// A non-empty pageToken adds PageInfo to the settings and sets IsEnabled, which
				// later suppresses the per-column metadata items; only this branch can turn it on.
				if (pageToken != null && execmodel.ExistsExecutor.GetLength<string>(pageToken, 'Ʒ', 'ƃ') > 0)
				{
					settings.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(RangeStream), 0, 1094170654), new PageInfo(pageToken));
					this.options.IsEnabled = true;
				}
			}
			else
			{
				// When the item carries its own query, no settings or page info are attached.
				query = new SQLQuery((SqlParser)input, ((SqlParser)input).GetStatement() == null ? Common.StatementType.SELECT : Common.StatementType.SQL);
			}
			IDataAccess dataAccess = (IDataAccess)context.GetObject(ReturnValueCommand.DecodeTableEntry(1079444119, 28, 6, 14L));
			object resultSet = null;
			try
			{
				// If GetNext returns another IDataAccess, the query runs on that object instead of
				// the one from the context.
				object dataAccess2 = dataAccess.GetNext();
				flag = !(dataAccess2 is IDataAccess);
				if (!flag)
				{
					resultSet = ((IDataAccess)dataAccess2).ExecuteQuery((SQLQuery)query, queryParameterCollection, 0);
				}
				else
				{
					resultSet = dataAccess.ExecuteQuery((SQLQuery)query, queryParameterCollection, 0);
				}
				((IResultSet)resultSet).AddNextPageWatcher(this);
				this.WriteMetadata(context, (IResultSet)resultSet);
			}
			catch (Exception ex)
			{
				// resultSet is non-null only once ExecuteQuery has returned, so the close covers
				// failures in watcher registration or WriteMetadata; an error while closing is
				// ignored so the original exception is the one wrapped and rethrown.
				flag = resultSet is IResultSet;
				if (flag)
				{
					try
					{
						((IResultSet)resultSet).Close();
					}
					catch (Exception)
					{
					}
				}
				throw new MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675255972), Utilities.GetExceptionMessage(ex), ex);
			}
		}

		public void WriteMetadata(MIRORELContext context, IResultSet resultSet)
		{
			JavaHashtable javaHashtable = new JavaHashtable();
			object metadata = resultSet.GetMetadata();
			// Without a ColumnInfo array nothing is emitted and the result set is left open.
			bool flag = metadata is ColumnInfo[];
			if (!flag)
			{
				return;
			}
			for (int i = 0; i < ((ColumnInfo[])metadata).Length; i++)
			{
				ColumnInfo obj = ((ColumnInfo[])metadata)[i];
				string obj2;
				// The label is the alias when present, else the column name, normalized before use
				// as a key; columns with the same normalized label share one key and the later
				// index wins.
				if (obj.GetColumnAlias() != null)
				{
					obj2 = obj.GetColumnAlias();
				}
				else
				{
					obj2 = obj.GetColumnName();
				}
				javaHashtable.Put(StringConverter2.Normalize<string>(obj2, 'Ñ', 'Ë'), i);
			}
			// One extra entry holds the column count. Example: three distinct labels give keys for
			// 0, 1 and 2 plus this entry holding 3, four entries in all.
			javaHashtable.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessThanLessOrEqual), 0, 1094170654), ((ColumnInfo[])metadata).Length);
			// Column items are emitted only when paging is off; the SetOutput calls set one
			// attribute each and PushItem closes the item, giving one item per column.
			if (!this.options.IsEnabled)
			{
				for (int i = 0; i < ((ColumnInfo[])metadata).Length; i++)
				{
					ColumnInfo obj = ((ColumnInfo[])metadata)[i];
					context.SetOutput(TDS.Core.TDS_Token.DecodeCachedString(typeof(TemplateWriter.FieldBinding), 6, 1094172504), SubExpressionWrapper.ToText<object>(i, 'Ɇ', 517));
					context.SetOutput(ReturnValueCommand.DecodeTableEntry(1079450819, 26, 7, 3L), ReturnValueCommand.DecodeTableEntry(1079452921, 21, 0, 11L));
					context.SetOutput(ReturnValueCommand.DecodeTableEntry(1079456136, 4, 8, 2L), obj.GetIsKey() ? ReturnValueCommand.DecodeTableEntry(1079452922, 16, 3, 10L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.INntpEvents), 5, 1094166854));
					context.SetOutput(TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlColumnVisitor), 6, 1094172498), SubExpressionWrapper.ToText<object>(obj.GetScale(), '˩', 682));
					context.SetOutput(MelmeTro.Formatters.toitalic.DecodeString(991551694, '»', 5), SubExpressionWrapper.ToText<object>(obj.GetPrecision(), 'Į', 365));
					context.SetOutput(StringResolver.DecodeString(7L, null, 994152179, 7), SubExpressionWrapper.ToText<object>(obj.GetColumnSize(), 'ŉ', 266));
					context.SetOutput(ResponseParser.DecodeStringAlternate(8, 333522188, 'p'), MetadataUtil.GetTypeName(obj.GetDataType()));
					context.SetOutput(MelmeTro.Formatters.toitalic.DecodeString(991553330, '\u0082', 0), obj.GetDescription());
					context.SetOutput(TDS.Core.TDS_Token.DecodeCachedString(typeof(AssemblyCatalog), 5, 1094172478), obj.GetIsAutoIncrement() ? ReturnValueCommand.DecodeTableEntry(1079452926, 26, 7, 4L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(ExpressionRewriter), 1, 1094166850));
					context.SetOutput(ResponseParser.DecodeStringFromTable(7, 851965893, 'A'), obj.GetCatalogName());
					context.SetOutput(nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675252252), obj.GetSchemaName());
					context.SetOutput(MelmeTro.Formatters.toitalic.DecodeString(991552547, 'N', 6), obj.GetTableName());
					context.SetOutput(MelmeTro.core.MIMEPart.DecodeString(null, 2, '<', 278969629), obj.GetTableAlias());
					context.SetOutput(ReturnValueCommand.DecodeTableEntry(1079447457, 20, 0, 11L), obj.GetColumnName());
					context.SetOutput(ResponseParser.DecodeStringFromTable(5, 851965929, '7'), obj.GetColumnAlias());
					context.PushItem();
				}
			}
			// The cast to FeedContext2 requires the context to be one; rows are applied to the
			// FeedContext its connection returns.
			FeedContext feed = ((FeedContext2)(object)context).GetConnection() as FeedContext;
			JavaVector javaVector = null;
			bool flag2 = false;
			while (true)
			{
				bool flag5 = resultSet.Next();
				if (!flag5)
				{
					break;
				}
				// Each row vector is sized to the map's entry count, so it has room past the
				// column values for the slot the extra entry addresses.
				javaVector = new JavaVector(javaHashtable.Size());
				javaVector.SetSize(javaHashtable.Size());
				for (int i = 0; i < ((ColumnInfo[])metadata).Length; i++)
				{
					// Strings pass through unchanged; other values go through options.Converter.
					object value2 = resultSet.GetValue(i, 16);
					if (value2 is string)
					{
						javaVector.Set(i, (string)value2);
					}
					else
					{
						javaVector.Set(i, this.options.Converter.ConvertToString(value2));
					}
				}
				// options.Name is written at most once per call, into the first row read after it
				// becomes non-null, at the index the map stores for its key.
				if (!flag2 && this.options.Name != null)
				{
					javaVector.Set((int)javaHashtable.Get(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DAYOFYEAR), 1, 1094170655)), this.options.Name);
					flag2 = true;
				}
				// Each row gets its own ValueCache sharing the one label map, wrapped in an
				// unnamed ConfigNode that is applied to all feed settings.
				ValueCache valueCache = new ValueCache(false, javaHashtable, javaVector, (JavaVector)null);
				ConfigNode configNode = new ConfigNode((string)null, valueCache);
				feed.ApplyToAllSettings(configNode);
			}
			resultSet.Close();
			// If Name became non-null only after the last row was read, for example through
			// OnPageEnd during the final Next, it goes into the last row's vector.
			if (!flag2 && this.options.Name != null)
			{
				javaVector.Set((int)javaHashtable.Get(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DB2Dialect), 2, 1094170652)), this.options.Name);
			}
		}

		/// <summary>
		/// Returns null when the query attribute is missing or empty. A parse failure with a
		/// recorded exception is raised as an MIRORELException.
		/// </summary>
		private static SqlParser ParseQuery(MIRORELItem item, QueryParameterCollection parameters)
		{
			// An empty or missing query attribute returns null, which makes Exec use the
			// context-supplied parser.
			string attr = item.GetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(TableCollection), 2, 1094175991));
			bool flag = Utilities.IsNullOrEmpty(attr);
			if (flag)
			{
				return null;
			}
			SqlParser sqlParser = SqlParser.Parse(attr);
			// A parse that yields no statement throws only when the parser recorded an exception.
			bool flag2 = sqlParser.GetStatement() == null;
			if (flag2)
			{
				bool flag3 = sqlParser.GetFailedParseException() != null;
				if (flag3)
				{
					throw new MIRORELException(ResponseParser.DecodeStringAlternate(6, 333513044, ']'), Utilities.GetExceptionMessage(sqlParser.GetFailedParseException()));
				}
			}
			SqlCollection<SqlValueExpression> parameterList = sqlParser.GetStatement().GetParameterList();
			for (int i = 0; i < parameterList.Size(); i++)
			{
				object instance = parameterList.Get(i);
				string text = (string)((SqlValueExpression)instance).GetParameterName();
				string name = text;
				// A parameter name with the prefix loses its first character to form the attribute
				// name looked up, while the QueryParameter keeps the original name.
				bool flag4 = StringMatcher3.HasPrefix<string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString(3, 4, 675265714), 'Ł', 'ġ');
				if (flag4)
				{
					name = MelmeTro.core.j2cs.Converter.GetSubstring(text, 1);
				}
				string attr2 = item.GetAttr(name);
				// If the named attribute is empty, the value falls back to the i-th value of a
				// shared attribute, so unnamed parameters bind by position. Example: the third
				// parameter with no named value takes value index 2.
				flag = Utilities.IsNullOrEmpty(attr2);
				if (flag)
				{
					attr2 = item.GetAttr(ResponseParser.DecodeStringFromTable(3, 851967390, 'Z'), i);
				}
				QueryParameter queryParameter = new QueryParameter((object)text, (object)attr2);
				parameters.Add(queryParameter);
			}
			try
			{
				// Parameter values are resolved against the statement here, using the default
				// date-time format. A failure is reported as an MIRORELException.
				App.Messaging.ProviderHelper.BindStatementParameters(sqlParser, parameters, SqlValue.DEFAULTDATETIMEFORMAT);
			}
			catch (Exception ex)
			{
				throw new MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(10, 7, 675255968), Utilities.GetExceptionMessage(ex), ex);
			}
			return sqlParser;
		}

		public void OnNextPage()
		{
		}

		public void OnPageEnd(PageInfo pageInfo)
		{
			object pageToken = pageInfo.GetPageToken();
			// A non-string token sets Name to null; a string token is written into a row by
			// WriteMetadata.
			this.options.Name = pageToken as string;
		}

		public SqlQueryOperation()
		{
			// Paging starts off and the converter starts as CoreTypeConverter.Default until Exec
			// finds a connection.
			this.options.IsEnabled = false;
			object def = CoreTypeConverter.Default;
			this.options.Converter = def as CoreTypeConverter;
		}

		/// <summary>
		/// Shared state read and written by Exec, WriteMetadata and OnPageEnd: the paging flag, the
		/// value converter and the page token Name.
		/// </summary>
		private YearRange.ConverterOptions options;

		internal sealed class QueryContext2
		{
			internal IResultSet Results;

			internal EvdeFenConnection Connection;
		}
	}
}
