/*
 * Supplies the SQL Server dialect settings to the data-access layer. It provides column type
 * strings, identifier quoting, and which of limit, offset and top are supported. It also
 * normalizes booleans and out-of-range dates, and builds rename and merge statements.
 * NormalizeQuery is the main query path: select statements are normalized, rewritten in place by
 * QueryModifier, then rebuilt as text by BuildRebuildQuery. A query with both a limit and an
 * offset is rebuilt as a numbered subquery ordered by its ORDER BY columns. The dialect, config
 * loader and date bounds are static, set once in the static constructor and shared by every
 * instance.
 */
using System;
using System.Data;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class SqlDbFactory : DbFactory
    {
        /// <summary>
        /// A single SqlServerDialect shared by all instances and clones; GetDialect hands out this
        /// same object.
        /// </summary>
        private static Dialect dialect;

        private static ConfigLoader configLoader;

        /// <summary>
        /// Upper bound for NormalizeValue's date check, set in the static constructor to 9999-12-31
        /// 23:59:59. It is public and writable, and any change affects every instance.
        /// </summary>
        public static DateTime MaxDate;

        /// <summary>
        /// Lower bound for the same check, set to 1753-01-01 00:00:00.
        /// </summary>
        public static DateTime MinDate;

        public SqlDbFactory()
        {
        }

        public override Dialect GetDialect()
        {
            return dialect as Dialect;
        }

        public override string CreateDbDateColumn()
        {
            string text = ConnectionOption.DecodeString(10, 1116023041, 0);
            return text as string;
        }

        public override string CreateDbDateTimeColumn()
        {
            string text = ReturnValueCommand.DecodeTableEntry(1079457949, 8, 4, 3L);
            return text as string;
        }

        public override string CreateDbDoubleColumn()
        {
            string text = MIMEPart.DecodeString(null, 5, 'a', 278969841);
            return text as string;
        }

        public override string CreateDbBigIntColumn()
        {
            string text = MIMEPart.DecodeString(null, 2, 'Þ', 278967383);
            return text as string;
        }

        protected internal override int GetMaxPrecision()
        {
            return 38;
        }

        public override string CreateDbTimeColumn()
        {
            string text = DaemonDataSourceFactory.ResolveName('r', 6, 1485127722, typeof(IPositionSetter));
            return text as string;
        }

        public override string CreateDbIntColumn()
        {
            string text = ResponseParser.DecodeStringFromTable(5, 851954506, '\f');
            return text as string;
        }

        public override string CreateDbSmallIntColumn()
        {
            string text = StringResolver.DecodeString(12L, null, 994149546, 2);
            return text as string;
        }

        public override string CreateDbBooleanColumn()
        {
            string text = nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675252238);
            return text as string;
        }

        public override string CreateDbTextColumn()
        {
            string result = StringResolver.DecodeString(6L, null, 994177885, 1);
            return result as string;
        }

        /// <summary>
        /// The sized form is used when isSized is true or size is at most 4000. For size 255 the
        /// result is the prefix, then 255, then the suffix. For size 8000 it is sized only if
        /// isSized is true; otherwise the fixed unsized type is returned.
        /// </summary>
        public override string CreateDbTextColumn(bool isSized, int size)
        {
            string result;
            if (isSized || size <= 4000)
            {
                result = SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(14L, null, 994177871, 3), size, ConnectionOption.DecodeString(0, 1116023037, 7), 234, 253) as string;
            }
            else
            {
                result = StringResolver.DecodeString(10L, null, 994177884, 0);
            }
            return result;
        }

        public override string CreateDbIntegerAutoIncrementColumn()
        {
            string text = ResponseParser.DecodeStringFromTable(0, 851937419, '6');
            return text as string;
        }

        public override string GetDefaultDriver()
        {
            string text = TDS.Core.TDS_Token.DecodeCachedString(typeof(CoalesceFunction), 1, 1094171563);
            return text as string;
        }

        /// <summary>
        /// Only TOP is reported as supported, so a limit combined with an offset is rewritten by
        /// BuildRebuildQuery.
        /// </summary>
        public override bool IsLimitSupport()
        {
            return false;
        }

        public override bool IsTopSupport()
        {
            bool result = true;
            return result;
        }

        public override bool IsOffsetSupport()
        {
            bool result = false;
            return result;
        }

        public override string GetIdentifierQuotePattern()
        {
            string result = StringResolver.DecodeString(1L, null, 994151717, 3);
            return result as string;
        }

        /// <summary>
        /// The clone gets only a new instance; it shares all static state, so it sees the same
        /// dialect and date bounds.
        /// </summary>
        protected internal override DbFactory CloneInternal()
        {
            return new SqlDbFactory() as DbFactory;
        }

        public override DbType NormalizeDbType(DbType dbType)
        {
            // Booleans are stored as Int32. QueryModifier relies on this mapping when it rewrites
            // boolean literals.
            if (dbType == DbType.Boolean)
            {
                return DbType.Int32;
            }
            return dbType;
        }

        public override object NormalizeValue(object value, DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Boolean:
                    // A Boolean-typed value that is not a bool throws instead of being converted;
                    // the value's string form is passed into the exception.
                    if (!(value is bool))
                    {
                        throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.DecodeString(5, 2, 675258100), ResponseParser.DecodeStringFromTable(8, 851964636, 'ê'), new object[1] { ObjectHelper.ConvertToString<object>(value, 883, '\u0344') });
                    }
                    // The result is boxed as an int: true becomes 1 and false becomes 0.
                    return (bool)value ? 1 : 0;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTimeOffset:
                    if (value is DateTime)
                    {
                        DateTime valueDt = (DateTime)value;
                        // A date is invalid when the MaxDate check or the MinDate check reports
                        // true. Only DateTime values are checked. Strings and DateTimeOffset
                        // instances pass through unchanged.
                        bool isValid = !EvdeFen.Functions.GREATEST.CompareDates(valueDt, MaxDate, 552, 610) && !ExceptionHelper.IsEarlier(valueDt, MinDate, '\u0332', '\u0300');
                        // Invalid dates become null only when the replace setting is on; otherwise
                        // they are returned as they are and left for the database to reject.
                        if (!isValid && GetReplaceInvalidDatesWithNull())
                        {
                            return null;
                        }
                    }
                    return value;
                default:
                    return value;
            }
        }

        public override string CreateRenameStatement(string tableName, string newTableName)
        {
            ByteBuffer byteBuffer = new ByteBuffer();
            byteBuffer.Append(MIMEPart.DecodeString(null, 8, 'E', 278983794));
            // Both table names are appended as given, with no quoting here, so callers must pass
            // names already quoted if needed.
            byteBuffer.Append(tableName);
            byteBuffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675265679));
            byteBuffer.Append(newTableName);
            return ObjectHelper.ConvertToString<object>(byteBuffer, 300, '\u011B') as string;
        }

        public override string NormalizeQuery(SqlParser parser)
        {
            // Only SELECT statements are normalized and rewritten; all other statements go
            // straight to the rebuild.
            if (parser.GetStatement() != null && parser.GetStatement() is SqlSelectStatement)
            {
                NormalizationOptionBuilder normalizationOptionBuilder = new NormalizationOptionBuilder();
                normalizationOptionBuilder.Config(NormalizationOptions.PredictTrue, true);
                parser.Normalize(normalizationOptionBuilder.Build(), (IDataMetadata)null);
                // The modifier changes the parser's statement tree in place, so its rewrites show
                // up in the text built on the next line.
                QueryModifier visitor = new QueryModifier(this);
                visitor.Modify(parser);
            }
            return BuildRebuildQuery(parser, GetRebuildOptions(), GetDialect());
        }

        internal static string BuildRebuildQuery(SqlParser parser, RebuildOptions buildOptions, Dialect dialect)
        {
            SqlStatement statement = parser.GetSelect();
            SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder(dialect);
            sqlBuilder.SetBuildOptions(buildOptions);
            SqlQueryStatement query = statement as SqlQueryStatement;
            // A query without both a positive limit and a positive offset is built as is. For
            // example, limit 10 with offset 0 takes this path.
            if (query == null || query.GetLimit() <= 0 || query.GetOffset() <= 0)
            {
                return sqlBuilder.Build(parser.GetStatement()) as string;
            }
            // Numbering rows needs an ordering, so a limit and offset without ORDER BY fails with
            // exception 403.
            if (query.GetOrderBy().Size() <= 0)
            {
                throw ExceptionHelper.CreateException(403);
            }
            int offset = query.GetOffset();
            int limit = query.GetLimit();
            query.SetLimitExpr(new SqlValueExpression(SqlValueType.NUMBER, SubExpressionWrapper.ToText<object>(query.GetLimit() + offset, '\u037F', 828)));
            query.SetLimitExpr(new SqlValueExpression(SqlValueType.NUMBER, SubExpressionWrapper.ToText<object>(limit, '\u0012', 81)));
            // Starts from a default text and is replaced by a prefix plus the built criteria only
            // when the query has a non-empty WHERE condition.
            string criteria = ResponseParser.DecodeStringAlternate(4, 333513046, '8');
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(sqlBuilder.BuildCriteria(query.GetCriteria())))
            {
                criteria = QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079455852, 30, 8, 0L), sqlBuilder.BuildCriteria(query.GetCriteria()), 850, 836) as string;
            }
            // The twelve pieces are constant text around the order clause, columns, table name,
            // criteria and two row bounds. For offset 20 and limit 10 the bounds are 21 and 31.
            object[] parts = new object[12];
            parts[0] = StringResolver.DecodeString(11L, null, 994177861, 5);
            parts[1] = BuildOrderBy(query, buildOptions);
            parts[2] = StringResolver.DecodeString(1L, null, 994177939, 7);
            parts[3] = sqlBuilder.BuildColumns(query.GetColumns());
            parts[4] = ReturnValueCommand.DecodeTableEntry(1079457250, 23, 6, 8L);
            parts[5] = query.GetTable().GetFullName();
            parts[6] = criteria;
            parts[7] = nsoftware.IPWorks.ECertMgr.DecodeString(7, 5, 675280995);
            parts[8] = offset + 1;
            parts[9] = ResponseParser.DecodeStringAlternate(3, 333532176, '@');
            parts[10] = limit + offset + 1;
            parts[11] = ResponseParser.DecodeStringFromTable(5, 851937440, 't');
            return ArrayJoiner.JoinValues(parts, '\u02D8', '\u02B2') as string;
        }

        private static string BuildOrderBy(SqlQueryStatement statement, RebuildOptions buildOptions)
        {
            // The text starts from a fixed prefix. Each ORDER BY item adds a separator, the quoted
            // column and an ascending or descending suffix. The first item uses a different
            // separator from the rest.
            string result = DaemonDataSourceFactory.ResolveName('\u0097', 1, 1485121022, typeof(Community.CsharpSqlite.Sqlite3.dxFDestroy)) as string;
            for (int i = 0; i < statement.GetOrderBy().Size(); i++)
            {
                string separator = nsoftware.IPWorks.ECertMgr.DecodeString(10, 0, 675265674) as string;
                SqlOrderSpec orderSpec = (SqlOrderSpec)statement.GetOrderBy().Get(i);
                // The column is quoted with the build options' rule, not with this factory's
                // QuoteIdentifier.
                string column = buildOptions.QuoteIdentifier(orderSpec.GetResolvedColumnName()) as string;
                bool ascending = orderSpec.GetOrder() == EvdeFen.Sql.SortOrder.Asc;
                if (i == 0)
                {
                    separator = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0011') as string;
                }
                result = EvdeFen.Functions.MINUTE.ConcatStrings<string, string, string, string>(result, separator, column, ascending ? MelmeTro.Formatters.toitalic.DecodeString(991534377, 'b', 6) : TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IElement<>), 0, 1094181834), '\u0343', '\u035F') as string;
            }
            return result;
        }

        public override string GetMergeStatement(string tableToUpdate, string tableToCompare, JavaArrayList<string> cols, int[] pkCols)
        {
            ByteBuffer matchCondition = new ByteBuffer();
            ByteBuffer updateSet = new ByteBuffer();
            ByteBuffer insertColumns = new ByteBuffer();
            ByteBuffer insertValues = new ByteBuffer();
            // A single pass sorts each column into up to four lists. Every column goes into the
            // insert column list and the insert value list. Key columns go into the match
            // condition, and all other columns go into the update set.
            for (int i = 0; i < cols.Size(); i++)
            {
                string columnName = cols.Get(i);
                if (insertColumns.Length > 0)
                {
                    insertColumns.Append(nsoftware.IPWorks.ECertMgr.DecodeString(8, 7, 675265677));
                }
                insertColumns.Append(QuoteColumnName(columnName));
                bool isKey = false;
                // pkCols holds indexes into cols. For cols [id, name, qty] and pkCols [0], id goes
                // into the match condition, and name and qty go into the update set. An index
                // outside cols never matches. A duplicated index adds the same column to the match
                // condition twice.
                for (int j = 0; j < pkCols.Length; j++)
                {
                    if (pkCols[j] != i)
                    {
                        continue;
                    }
                    isKey = true;
                    if (matchCondition.Length > 0)
                    {
                        matchCondition.Append(ResponseParser.DecodeStringAlternate(1, 333520872, '\u0090'));
                    }
                    matchCondition.Append(MIMEPart.DecodeString(null, 4, '\u007f', 278969403)).Append(QuoteColumnName(columnName)).Append(DaemonDataSourceFactory.ResolveName('l', 3, 1485127999, typeof(LoggingStream2))).Append(QuoteColumnName(columnName));
                }
                if (!isKey)
                {
                    if (updateSet.Length > 0)
                    {
                        updateSet.Append(nsoftware.IPWorks.ECertMgr.DecodeString(5, 6, 675265676));
                    }
                    updateSet.Append(MIMEPart.DecodeString(null, 2, '-', 278969405)).Append(QuoteColumnName(columnName)).Append(DaemonDataSourceFactory.ResolveName('m', 1, 1485127997, typeof(SessionOptions))).Append(QuoteColumnName(columnName));
                }
                if (insertValues.Length > 0)
                {
                    insertValues.Append(nsoftware.IPWorks.ECertMgr.DecodeString(7, 7, 675265677));
                }
                insertValues.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.EIDEA), 7, 1094171966)).Append(QuoteColumnName(columnName));
            }
            string[] parts = new string[13];
            parts[0] = nsoftware.IPWorks.ECertMgr.DecodeString(5, 5, 675257663);
            parts[1] = tableToUpdate;
            parts[2] = ReturnValueCommand.DecodeTableEntry(1079446815, 1, 4, 0L);
            parts[3] = tableToCompare;
            parts[4] = nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675253984);
            parts[5] = ObjectHelper.ConvertToString<object>(matchCondition, 190, '\u0089');
            parts[6] = ConnectionOption.DecodeString(5, 1116023038, 4);
            // When every column is a key, the update set is empty, so a fixed alternative text is
            // used in place of the update clause.
            parts[7] = updateSet.Length > 0 ? QueryPreparationStatement.ConcatenateValues<string, string>(ConnectionOption.DecodeString(0, 1116027781, 3), ObjectHelper.ConvertToString<object>(updateSet, 712, '\u02FF'), 351, 329) : ResponseParser.DecodeStringAlternate(8, 333513050, '\u0006');
            parts[8] = ConnectionOption.DecodeString(3, 1116027812, 3);
            parts[9] = ObjectHelper.ConvertToString<object>(insertColumns, 500, '\u01C3');
            parts[10] = DaemonDataSourceFactory.ResolveName('\u0085', 2, 1485128044, typeof(nsoftware.IPWorks.IESOAPEvents));
            parts[11] = ObjectHelper.ConvertToString<object>(insertValues, 305, '\u0106');
            parts[12] = StringResolver.DecodeString(15L, null, 994151623, 1);
            return string.Concat(parts);
        }

        public override string GetDbMinVersionOfMergeSupport()
        {
            string result = TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSession3), 8, 1094181833) as string;
            return result;
        }

        public override string QuoteIdentifier(string name)
        {
            // Names that contain ']' have one text replaced by another before quoting. Null and
            // empty names skip this and go straight to the pattern.
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(name) && Sha256Variant.IndexOfChar<string>(name, ']', 78, 56) != -1)
            {
                name = MelmeTro.core.Utilities.ReplaceString(name, StringResolver.DecodeString(10L, null, 994157576, 5), StringResolver.DecodeString(5L, null, 994177923, 7));
            }
            // The name is placed into the pattern from GetIdentifierQuotePattern, so changing that
            // pattern changes every quoted identifier.
            return ValueConverter.FormatPattern<object, string>(GetIdentifierQuotePattern(), name, 683, '\u02E6') as string;
        }

        /// <summary>
        /// Runs once, before the first instance or static member is used, so MaxDate and MinDate
        /// are set before NormalizeValue can read them.
        /// </summary>
        static SqlDbFactory()
        {
            QueryNormalizer2.RegisterResourceResolver();
            dialect = new SqlServerDialect();
            configLoader = new ConfigLoader(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.ETwofish), 1, 1094164649));
            MaxDate = new DateTime(9999, 12, 31, 23, 59, 59, 0);
            MinDate = new DateTime(1753, 1, 1, 0, 0, 0, 0);
        }
    }
}
