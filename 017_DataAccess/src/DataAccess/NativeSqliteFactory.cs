/*
 * Adapts the generic DbFactory to one SQL dialect by supplying column type text, identifier
 * quoting, a rename statement and capability flags, and by rewriting parsed SQL before it is
 * rebuilt. BuildStatement is the central path. It takes a SqlParser and can replace selected
 * formula columns in the SELECT list. It then checks and rewrites auto-increment columns of a
 * CREATE TABLE and runs ValueNormalizingModifier over the tree before a SqlBuilder renders the
 * result with the shared dialect. NormalizeDbType and NormalizeValue serve both column typing and
 * the modifier, so Boolean maps to Int32 in both places.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class NativeSqliteFactory : MelmeTro.core.DbFactory
    {
        /// <summary>
        /// Shared by every instance and clone; assigned only in the static constructor, which runs
        /// before any instance exists, so GetDialect never returns it unset.
        /// </summary>
        private static Dialect dialect;

        public NativeSqliteFactory()
        {
        }

        public override string GetDefaultDriver()
        {
            return ResponseParser.DecodeStringFromTable(3, 851955062, '/');
        }

        public override Dialect GetDialect()
        {
            return dialect;
        }

        /// <summary>
        /// Boolean is stored as Int32; every other type passes through unchanged.
        /// ValueNormalizingModifier calls this to decide whether a literal needs rewriting.
        /// </summary>
        public override DbType NormalizeDbType(DbType dbType)
        {
            if (dbType == DbType.Boolean)
                return DbType.Int32;
            return dbType;
        }

        /// <summary>
        /// Null returns null before any conversion. Time values are turned into text. A bool tagged
        /// Boolean becomes 1 or 0 (true gives 1) and is then passed to the base normalization. A
        /// non-bool value tagged Boolean reaches the base unchanged.
        /// </summary>
        public override object NormalizeValue(object value, DbType dbType)
        {
            if (value == null)
                return null;
            if (dbType == DbType.Time)
                return ObjectHelper.ToText<object>(value, 684, 'ʛ');
            if (dbType == DbType.Boolean && value is bool)
                value = (bool)value ? 1 : 0;
            return base.NormalizeValue(value, dbType);
        }

        public override string CreateDbTimeColumn()
        {
            return ReturnValueCommand.DecodeTableEntry(1079457949, 24, 4, 14L);
        }

        public override string CreateDbDateColumn()
        {
            return MelmeTro.core.ConnectionOption.DecodeString(15, 1116023043, 2);
        }

        public override string CreateDbDateTimeColumn()
        {
            return ReturnValueCommand.DecodeTableEntry(1079457948, 19, 5, 11L);
        }

        public override string CreateDbDoubleColumn()
        {
            return ResponseParser.DecodeStringAlternate(1, 333518555, 'ý');
        }

        public override bool CheckStringSizes()
        {
            return false;
        }

        public override string CreateDbDecimalColumn(int precision, int scale)
        {
            return nsoftware.IPWorks.ECertMgr.DecodeString(scale, 5, 675252552);
        }

        protected internal override int GetMaxPrecision()
        {
            return 31;
        }

        public override string CreateDbBigIntColumn()
        {
            return MelmeTro.core.MIMEPart.DecodeString(null, 1, 'È', 278967380);
        }

        public override string CreateDbIntColumn()
        {
            return DaemonDataSourceFactory.ResolveName('J', 5, 1485141684, typeof(Endpoint));
        }

        public override string CreateDbSmallIntColumn()
        {
            return StringResolver.DecodeString(7L, null, 994149544, 0);
        }

        public override string CreateDbBooleanColumn()
        {
            return StringResolver.DecodeString(9L, null, 994149550, 6);
        }

        public override string CreateDbTextColumn()
        {
            return MelmeTro.Formatters.toitalic.DecodeString(991548387, 'Q', 4);
        }

        /// <summary>
        /// The flag argument is not read; the result joins a fixed prefix, the size value and a
        /// fixed suffix in that order.
        /// </summary>
        public override string CreateDbTextColumn(bool flag, int size)
        {
            return (string)SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(10L, null, 994177868, 0), size, MelmeTro.core.ConnectionOption.DecodeString(11, 1116023039, 5), 940, 955);
        }

        public override string GetIdentifierQuotePattern()
        {
            return StringResolver.DecodeString(7L, null, 994151714, 4);
        }

        /// <summary>
        /// The only field is static, so a fresh instance carries the same state as the one being
        /// cloned.
        /// </summary>
        protected internal override MelmeTro.core.DbFactory CloneInternal()
        {
            return new NativeSqliteFactory();
        }

        /// <summary>
        /// Rewrites the parsed statement in place and returns the SQL text produced by a builder
        /// bound to the shared dialect. Exceptions 406 to 409 come from CREATE TABLE checks and
        /// stop the build before any text is produced.
        /// </summary>
        protected internal string BuildStatement(SqlParser parser, bool rewriteFormulas)
        {
            SqlBuilder builder = SqlBuilder.CreateBuilder(GetDialect());
            builder.SetBuildOptions(GetRebuildOptions());
            // The statement is set here and set again after the modifier runs, so the builder ends
            // up holding the modified tree.
            builder.SetStatement(parser.GetStatement());

            // Stays null when rewriting is off or there is no SELECT, and in that case the builder
            // keeps its own column list.
            SqlCollection<SqlColumn> columns = null;
            if (rewriteFormulas && parser.GetSelect() != null)
            {
                columns = new SqlCollection<SqlColumn>();
                // Column order is kept: each formula column is replaced in its position by its
                // rewrite, and every other column is copied as is.
                foreach (SqlColumn column in parser.GetSelect().GetColumns())
                {
                    if (column is SqlFormulaColumn)
                        columns.Add(RewriteFormulaColumn((SqlFormulaColumn)column));
                    else
                        columns.Add(column);
                }
            }

            if (parser.GetCreateTable() != null)
            {
                SqlColumnDefinition autoIncrementColumn = null;
                // Counts every key column, including the auto-increment one, for the single-key
                // check after the loop.
                int keyCount = 0;
                foreach (SqlColumnDefinition definition in parser.GetCreateTable().GetColumnDefinitions())
                {
                    // A column counts as auto-increment only when its AutoIncrement text is
                    // non-null and longer than zero; an empty string is ignored.
                    if (definition.AutoIncrement != null && execmodel.ExistsExecutor.GetLength<string>(definition.AutoIncrement, 'Ϝ', 'Ϩ') > 0)
                    {
                        // 406 is raised for auto-increment on a non-key column, 407 for a second
                        // auto-increment column, and 408 when the data type matches neither
                        // accepted name under a case-insensitive comparison.
                        if (!definition.IsKey)
                            throw ExceptionHelper.CreateException(406);
                        if (autoIncrementColumn != null)
                            throw ExceptionHelper.CreateException(407);
                        string dataType = definition.DataType;
                        if (!MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(dataType, MelmeTro.Formatters.toitalic.DecodeString(991554920, '¤', 3))
                            && !MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(dataType, StringResolver.DecodeString(0L, null, 994161476, 1)))
                            throw ExceptionHelper.CreateException(408);
                        autoIncrementColumn = definition;
                    }
                    if (definition.IsKey)
                        keyCount++;
                }

                if (autoIncrementColumn != null)
                {
                    // This runs after the loop, so 409 for more than one key is raised only once
                    // every column has passed the earlier checks. For example, two key columns
                    // where one is auto-increment raise 409.
                    if (keyCount > 1)
                        throw ExceptionHelper.CreateException(409);
                    // The key flag is cleared, and the auto-increment text and data type are
                    // replaced with fixed values from this factory.
                    autoIncrementColumn.IsKey = false;
                    autoIncrementColumn.AutoIncrement = ResponseParser.DecodeStringAlternate(3, 333532202, 'L');
                    autoIncrementColumn.DataType = CreateDbIntColumn();
                }
            }

            // Runs after the CREATE TABLE rewrite so literal normalization sees the final tree;
            // the modifier edits the parser's statement directly.
            ValueNormalizingModifier modifier = new ValueNormalizingModifier(this);
            modifier.Modify(parser);
            builder.SetStatement(parser.GetStatement());

            // Formula rewrites reach the output only through this column list; the parse tree
            // still holds the original columns.
            if (columns != null)
                builder.SetColumns(columns);
            return builder.Build();
        }

        /// <summary>
        /// Formula rewriting is off on this path, so only the CREATE TABLE and literal steps apply.
        /// </summary>
        public override string NormalizeQuery(SqlParser parser)
        {
            return BuildStatement(parser, false);
        }

        private SqlFormulaColumn RewriteFormulaColumn(SqlFormulaColumn column)
        {
            // Only a column whose upper-cased name equals one fixed name is translated; any other
            // column is returned unchanged.
            if (!SmpSessionTable.KeysEqual<string, string>(MelmeTro.core.InfoConsts.ToUpperText<string>(column.GetColumnName(), 697, 'ʀ'), ReturnValueCommand.DecodeTableEntry(1079468413, 26, 2, 6L), '¸', 'Ö'))
                return column;
            return TranslateFormula(column);
        }

        private SqlFormulaColumn TranslateFormula(SqlFormulaColumn column)
        {
            // Expects exactly two parameters, a part name followed by the value expression. Any
            // other count returns the column untouched.
            if (column.GetParameters().Size() != 2)
                return column;

            // The first parameter is converted to text and normalized before any comparison.
            string part = StringConverter2.Normalize<string>(ObjectHelper.ToText<object>(column.GetParameters().Get(0), 238, 'Ù'), '̫', '̱');
            SqlExpression value = column.GetParameters().Get(1);
            // Starts at a fixed default. When no branch below matches, format keeps this value,
            // and the final check then decides whether a new column is built.
            string format = ResponseParser.DecodeStringAlternate(2, 333513040, 't');

            // Branches are tried in order and the first match wins. Each accepts several spellings
            // of part and assigns one format. Most use KeysEqual; the last branch uses
            // string.Equals, which is an ordinal, case-sensitive comparison.
            if (SmpSessionTable.KeysEqual<string, string>(part, nsoftware.IPWorks.ECertMgr.DecodeString(2, 3, 675276556), '̌', '͢')
                || SmpSessionTable.KeysEqual<string, string>(part, ResponseParser.DecodeStringAlternate(5, 333531393, 'o'), 'ʢ', 'ˌ')
                || SmpSessionTable.KeysEqual<string, string>(part, ReturnValueCommand.DecodeTableEntry(1079468333, 31, 3, 2L), 'ˮ', 'ʀ'))
            {
                format = MelmeTro.Formatters.toitalic.DecodeString(991534456, 'õ', 5);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(part, ReturnValueCommand.DecodeTableEntry(1079470451, 17, 1, 8L), 'χ', 'Ω')
                || SmpSessionTable.KeysEqual<string, string>(part, ReturnValueCommand.DecodeTableEntry(1079468371, 19, 6, 14L), 'κ', 'ϔ')
                || SmpSessionTable.KeysEqual<string, string>(part, DaemonDataSourceFactory.ResolveName('Ë', 3, 1485120678, typeof(ErrorResponseTask)), 'ʹ', '̚'))
            {
                format = nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675281139);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(part, TDS.Core.TDS_Token.DecodeCachedString(typeof(IndexInfo), 8, 1094171015), 'ϻ', 'Ε')
                || SmpSessionTable.KeysEqual<string, string>(part, DaemonDataSourceFactory.ResolveName('\u0092', 6, 1485120679, typeof(LookupTables.FixedBlock48)), 'ί', 'ρ')
                || SmpSessionTable.KeysEqual<string, string>(part, MelmeTro.core.MIMEPart.DecodeString(null, 2, '1', 278967472), 'Α', 'Ͽ'))
            {
                format = ResponseParser.DecodeStringAlternate(3, 333532358, 'F');
            }
            else if (SmpSessionTable.KeysEqual<string, string>(part, TDS.Core.TDS_Token.DecodeCachedString(typeof(DeviceListHeader), 0, 1094171009), 'ú', '\u0094')
                || SmpSessionTable.KeysEqual<string, string>(part, ResponseParser.DecodeStringAlternate(5, 333531539, '#'), 'ĩ', 'Ň'))
            {
                format = TDS.Core.TDS_Token.DecodeCachedString(typeof(JoinType), 2, 1094181786);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(part, TDS.Core.TDS_Token.DecodeCachedString(typeof(PasswordEncoder), 3, 1094171065), 'ϗ', 'ι')
                || SmpSessionTable.KeysEqual<string, string>(part, DaemonDataSourceFactory.ResolveName('T', 5, 1485120661, typeof(MelmeTro.core.DaemonConnectionInfo)), '¡', 'Ï')
                || SmpSessionTable.KeysEqual<string, string>(part, ResponseParser.DecodeStringFromTable(5, 851953869, '\u0011'), 'ƀ', 'Ǯ'))
            {
                format = ResponseParser.DecodeStringFromTable(4, 851936598, 'N');
            }
            else if (SmpSessionTable.KeysEqual<string, string>(part, TDS.Core.TDS_Token.DecodeCachedString(typeof(ScriptInvoker), 7, 1094171062), 'ʒ', '˼')
                || SmpSessionTable.KeysEqual<string, string>(part, MelmeTro.core.MIMEPart.DecodeString(null, 3, 'f', 278982800), 'Ȩ', 'Ɇ')
                || SmpSessionTable.KeysEqual<string, string>(part, DaemonDataSourceFactory.ResolveName('Ý', 4, 1485120649, typeof(MelmeTro.Formatters.@or)), '%', 'K'))
            {
                format = StringResolver.DecodeString(0L, null, 994178063, 1);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(part, DaemonDataSourceFactory.ResolveName('\u0091', 5, 1485123085, typeof(EvdeFen.Functions.MASK)), 'Ļ', 'ŕ')
                || SmpSessionTable.KeysEqual<string, string>(part, ResponseParser.DecodeStringAlternate(4, 333531625, '\u0008'), 'Ȳ', 'ɜ')
                || SmpSessionTable.KeysEqual<string, string>(part, ReturnValueCommand.DecodeTableEntry(1079468377, 3, 3, 12L), 'Ż', 'ĕ'))
            {
                format = ReturnValueCommand.DecodeTableEntry(1079469848, 11, 7, 14L);
            }
            else if (part.Equals(DaemonDataSourceFactory.ResolveName('é', 3, 1485120669, typeof(MelmeTro.core.j2cs.DotNetInputStream)))
                || part.Equals(MelmeTro.Formatters.toitalic.DecodeString(991533312, 'v', 4)))
            {
                format = nsoftware.IPWorks.ECertMgr.DecodeString(11, 4, 675281145);
            }

            // A new formula is built only when format differs from a fixed sentinel; otherwise the
            // original column is returned.
            if (!format.Equals(ResponseParser.DecodeStringAlternate(1, 333513043, 'I')))
            {
                SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
                // The format goes in first as a string literal and the original value expression
                // second. The original alias is kept, so result column names do not change.
                parameters.Add(new SqlValueExpression(SqlValueType.STRING, format));
                parameters.Add(value);
                return new SqlFormulaColumn(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EmptyResultSet), 7, 1094181780), column.GetAlias(), parameters);
            }
            return column;
        }

        /// <summary>
        /// LIMIT and OFFSET are reported as supported and TOP is not, so callers of the base
        /// factory can pick the paging form from these flags.
        /// </summary>
        public override bool IsLimitSupport()
        {
            return true;
        }

        public override bool IsTopSupport()
        {
            return false;
        }

        public override bool IsOffsetSupport()
        {
            return true;
        }

        /// <summary>
        /// Adding columns through ALTER TABLE is reported as supported, but dropping them is not.
        /// </summary>
        public override bool CanAlterTableDropColumns()
        {
            return false;
        }

        public override bool CanAlterTableAddColumns()
        {
            return true;
        }

        public override string CreateRenameStatement(string oldName, string newName)
        {
            return BuildRenameSql(oldName, newName);
        }

        /// <summary>
        /// Concatenates a fixed prefix, oldName, a fixed separator and newName in that order; both
        /// names are inserted exactly as given.
        /// </summary>
        internal static string BuildRenameSql(string oldName, string newName)
        {
            MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
            buffer.Append(MelmeTro.Formatters.toitalic.DecodeString(991554744, '¦', 7));
            buffer.Append(oldName);
            buffer.Append(DaemonDataSourceFactory.ResolveName('³', 3, 1485131737, typeof(ColumnWriter)));
            buffer.Append(newName);
            return ObjectHelper.ToText<object>(buffer, 1019, 'ό');
        }

        public override string QuoteIdentifier(string identifier)
        {
            // Identifiers containing [ or ] take a separate path: one fixed substring is replaced
            // and the result is wrapped between two fixed pieces. Null, empty and bracket-free
            // identifiers are formatted into the quote pattern, where the identifier fills
            // placeholder 0.
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(identifier)
                && (Sha256Variant.IndexOfChar<string>(identifier, '[', 932, 978) != -1 || Sha256Variant.IndexOfChar<string>(identifier, ']', 929, 983) != -1))
            {
                identifier = MelmeTro.core.Utilities.ReplaceString(identifier, StringResolver.DecodeString(12L, null, 994163249, 7), ResponseParser.DecodeStringFromTable(7, 851953281, 'h'));
                return ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(8L, null, 994163251, 5), identifier, StringResolver.DecodeString(9L, null, 994163251, 5), 'Č', 358);
            }
            return string.Format(GetIdentifierQuotePattern(), identifier);
        }

        static NativeSqliteFactory()
        {
            // The resolver is registered first, then the shared dialect is created once for the
            // process.
            QueryNormalizer2.RegisterResourceResolver();
            dialect = new App.Messaging.NativeSqliteDialect();
        }

        /// <summary>
        /// Walks a parsed statement and replaces certain constant literals, using the owning
        /// factory's NormalizeDbType and NormalizeValue so literals follow the same mapping as
        /// column types.
        /// </summary>
        internal sealed class ValueNormalizingModifier : SqlModifier
        {
            private NativeSqliteFactory factory;

            public ValueNormalizingModifier(NativeSqliteFactory factory)
            {
                this.factory = factory;
            }

            protected override SqlExpression Visit(SqlExpression expression)
            {
                SqlValueExpression valueExpression = expression as SqlValueExpression;
                // Only literals that can be evaluated now and are not bound parameters are
                // candidates; parameters keep their run-time values.
                if (valueExpression != null && valueExpression.IsEvaluatable() && !valueExpression.IsParameter())
                {
                    SqlValue value = (SqlValue)valueExpression.Evaluate();
                    DbType dbType = factory.NormalizeDbType(MelmeTro.core.ADOUtil.JavaTypeToNativeType(value.GetDataType()));
                    // A literal is replaced only when its normalized type equals the native type
                    // for code 11 and its own type code is 3; every other expression continues
                    // through the base visit.
                    if (dbType == MelmeTro.core.ADOUtil.JavaTypeToNativeType(11) && value.GetDataType() == 3)
                    {
                        object boolValue = value.GetValueAsBool(false);
                        // The value is read as a bool with false as default and normalized against
                        // its own native type, so NormalizeValue's bool branch can turn it into 1
                        // or 0 when that type is Boolean.
                        object normalized = factory.NormalizeValue(boolValue, MelmeTro.core.ADOUtil.JavaTypeToNativeType(value.GetDataType()));
                        // The replacement literal is typed with the normalized dbType cast to int
                        // and has no text form. It is returned directly, so the base visit does
                        // not descend into it.
                        return new SqlValueExpression(new SqlValue((int)dbType, normalized, (string)null));
                    }
                }
                return base.Visit(expression);
            }

            static ValueNormalizingModifier()
            {
                // This nested class has its own static initialization, so it registers the same
                // resolver independently of the outer class.
                QueryNormalizer2.RegisterResourceResolver();
            }
        }
    }
}
