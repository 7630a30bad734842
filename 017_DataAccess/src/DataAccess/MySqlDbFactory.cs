using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class MySqlDbFactory : DbFactory
    {
        /// <summary>
        /// One dialect instance is created in the static constructor and handed out by every
        /// GetDialect call, including calls on clones.
        /// </summary>
        public static Dialect DefaultDialect;

        static MySqlDbFactory()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DefaultDialect = new MySQLDialect();
        }

        public override string GetDefaultDriver()
        {
            return ConnectionOption.DecodeString(4, 1116021623, 5);
        }

        public override Dialect GetDialect()
        {
            return DefaultDialect;
        }

        public override string CreateDbIntegerAutoIncrementColumn()
        {
            return DaemonDataSourceFactory.ResolveName('\u009A', 6, 1485125702, typeof(TDS.Core.NbcRowToken));
        }

        public override string CreateDbDateColumn()
        {
            return ConnectionOption.DecodeString(10, 1116023046, 7);
        }

        public override string CreateDbDateTimeColumn()
        {
            return ReturnValueCommand.DecodeTableEntry(1079457949, 0, 4, 4L);
        }

        public override string CreateDbTimeColumn()
        {
            return DaemonDataSourceFactory.ResolveName('à', 1, 1485127725, typeof(execmodel.VariableBoundary.LessThanGreaterOrEqual));
        }

        public override string CreateDbDoubleColumn()
        {
            return ResponseParser.DecodeStringAlternate(6, 333518556, '\n');
        }

        /// <summary>
        /// Precision and scale caps for decimal columns. A column may therefore hold at most 65
        /// digits, of which at most 30 follow the decimal point.
        /// </summary>
        protected internal override int GetMaxPrecision()
        {
            return 65;
        }

        protected internal override int GetMaxScale()
        {
            return 30;
        }

        public override string CreateDbBigIntColumn()
        {
            return MelmeTro.core.MIMEPart.Ⴃ(null, 6, '·', 278967379);
        }

        public override string CreateDbIntColumn()
        {
            return ResponseParser.DecodeStringFromTable(2, 851954509, '\u0088');
        }

        public override string CreateDbSmallIntColumn()
        {
            return StringResolver.DecodeString(6L, null, 994149548, 4);
        }

        public override string CreateDbBooleanColumn()
        {
            return nsoftware.IPWorks.ECertMgr.Ⴍ(3, 0, 675252234);
        }

        public override string CreateDbTextColumn()
        {
            return ResponseParser.DecodeStringFromTable(0, 851937370, 'h');
        }

        public override string CreateDbTextColumn(bool forceLength, int length)
        {
            // At or below 255 the caller's length is embedded in the column type; a forced length
            // is embedded even when it exceeds 255. Longer lengths without forcing fall back to a
            // fixed type that carries no length.
            if (forceLength || length <= 255)
            {
                return SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringFromTable(3, 851937388, '»'), length, ConnectionOption.DecodeString(length, 1116023033, 3), 80, 71) as string;
            }
            return ResponseParser.DecodeStringFromTable(6, 851937372, '\u009F');
        }

        public override string GetIdentifierQuotePattern()
        {
            return MelmeTro.core.MIMEPart.Ⴃ(null, 6, '±', 278974257);
        }

        /// <summary>
        /// Both names are appended exactly as given, without QuoteIdentifier, so callers must pass
        /// names that are already quoted if quoting is needed.
        /// </summary>
        public override string CreateRenameStatement(string oldName, string newName)
        {
            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991554744, 'ê', 7));
            buffer.Append(oldName);
            buffer.Append(ResponseParser.DecodeStringFromTable(1, 851937377, 'g'));
            buffer.Append(newName);
            return ObjectHelper.ToText<object>(buffer, 756, '˃') as string;
        }

        /// <summary>
        /// Clones are built fresh rather than copied, so they carry no per-instance state.
        /// </summary>
        protected internal override DbFactory CloneInternal()
        {
            return new MySqlDbFactory();
        }

        /// <summary>
        /// Paging is written with LIMIT and OFFSET; TOP is reported as unsupported.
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
        /// The indexes argument is not read here. Only the column names decide the update list.
        /// </summary>
        public override string GetMergeStatement(string tableName, string source, JavaArrayList<string> columns, int[] indexes)
        {
            ByteBuffer updates = new ByteBuffer();
            for (int i = 0; i < columns.Size(); i++)
            {
                string column = columns.Get(i);
                // A separator goes before every assignment except the first, so the buffer stays
                // empty until the first column is added.
                if (updates.Length > 0)
                {
                    updates.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675265676));
                }
                // Each column's assignment names the same quoted column on both sides, so every
                // listed column takes the incoming row's value when the upsert hits an existing
                // key.
                updates.Append(QuoteColumnName(column)).Append(ResponseParser.DecodeStringAlternate(8, 333513755, 'Á')).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(JsonTreeWriter), 2, 1094171963)).Append(QuoteColumnName(column));
            }

            // The statement is assembled from six pieces in a fixed order: table name second,
            // source fourth, the update list last. Reordering them changes the SQL produced.
            string[] parts = new string[6];
            parts[0] = StringResolver.DecodeString(9L, null, 994148635, 5);
            parts[1] = tableName;
            parts[2] = StringResolver.DecodeString(14L, null, 994178020, 1);
            parts[3] = source;
            parts[4] = ConnectionOption.DecodeString(2, 1116041116, 0);
            parts[5] = ObjectHelper.ToText<object>(updates, 198, 'ñ');
            return nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 1002, 969) as string;
        }

        public override string GetDbMinVersionOfMergeSupport()
        {
            return DaemonDataSourceFactory.ResolveName('^', 1, 1485125775, typeof(HashStream));
        }

        public override string QuoteIdentifier(string identifier)
        {
            // Backticks inside the name are rewritten before quoting so that an embedded backtick
            // cannot end the quoted identifier early. Null or empty names skip the rewrite and go
            // straight to the quote pattern.
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(identifier) && Sha256Variant.IndexOfChar<string>(identifier, '`', 173, 219) != -1)
            {
                identifier = MelmeTro.core.Utilities.ReplaceString(identifier, TDS.Core.TDS_Token.DecodeCachedString(typeof(NextYearRange), 0, 1094183776), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675281106));
            }
            return ValueConverter.Format<object, string>(GetIdentifierQuotePattern(), identifier, 254, '³') as string;
        }
    }

    /// <summary>
    /// Keeps all MySQL behaviour and changes only the default driver and the type produced by
    /// cloning.
    /// </summary>
    internal sealed class AlternateDbFactory2 : MySqlDbFactory
    {
        static AlternateDbFactory2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public override string GetDefaultDriver()
        {
            return StringResolver.DecodeString(7L, null, 994151102, 3);
        }

        protected internal override DbFactory CloneInternal()
        {
            return new AlternateDbFactory2();
        }
    }
}
