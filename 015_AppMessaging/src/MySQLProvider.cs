/*
 * Supplies MySQL column type names, backtick quoting, rename SQL and upsert SQL to the shared
 * provider machinery in ProviderBase. The type-name methods are used when building DDL, and
 * QuoteName, through FormatQuoted, quotes the identifiers in the merge statement. GetDialect
 * returns one static MySqlDialect instance for every provider of this class.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
    internal class MySqlProvider : ProviderBase {
        public const string MySqlDriverName = "MySql.Data.MySqlClient";

        public override string GetDefaultProviderName() {
            return MySqlDriverName;
        }

        public override Dialect GetDialect() {
            return MySqlDialect;
        }

        public override string GetAutoIncrementClause() {
            return " INTEGER PRIMARY KEY AUTO_INCREMENT ";
        }

        public override string GetDateTypeName() {
            return "date";
        }

        public override string DateTimeTypeName() {
            return "datetime";
        }

        public override string TimeTypeName() {
            return "time";
        }

        public override string DoubleTypeName() {
            return "double";
        }

        /// <summary>
        /// Together with GetMaxScale this bounds ProviderBase.GetDecimalTypeName. Precision 70 with
        /// scale 40 becomes decimal(65, 30), and precision 10 with scale 12 becomes decimal(10,
        /// 10).
        /// </summary>
        protected internal override int GetMaxPrecision() {
            return 65;
        }

        protected internal override int GetMaxScale() {
            return 30;
        }

        public override string Int64TypeName() {
            return "bigint";
        }

        public override string Int32TypeName() {
            return "int";
        }

        public override string TinyIntTypeName() {
            return "tinyint";
        }

        public override string BooleanTypeName() {
            return "bit";
        }

        public override string MaxStringTypeName() {
            return "longtext";
        }

        /// <summary>
        /// Only non-key columns longer than 255 switch to longtext. Key columns keep their full
        /// length, so length 500 with isKey true gives varchar(500), while length 500 otherwise
        /// gives longtext.
        /// </summary>
        public override string GetStringTypeName(bool isKey, int length) {
            if (!isKey && length > 255) {
                return "longtext";
            }
            return "varchar(" + length + ")";
        }

        public override string QuoteFormat() {
            return "`{0}`";
        }

        public override string BuildRenameSql(string tableName, string newName) {
            TextBuilder lib = new TextBuilder();
            lib.Append("ALTER TABLE ");
            lib.Append(tableName);
            lib.Append(" RENAME ");
            lib.Append(newName);
            return lib.ToString();
        }

        protected internal override ProviderBase CreateInstance() {
            return new MySqlProvider();
        }

        public override bool SupportsAutoIncrement() {
            return true;
        }

        public override bool SupportsNationalStrings() {
            return false;
        }

        public override bool SupportsDuplicateKeyUpdate() {
            return true;
        }

        /// <summary>
        /// keyIndexes is not read. Every column, keys included, goes into the update list, and
        /// matching is left to the target's own unique keys. For columns id and name the tail is
        /// `id`=B.`id`,`name`=B.`name`. SELECT * inserts by position, so the source's column order
        /// has to match the target's.
        /// </summary>
        public override string BuildMergeStatement(string target, string source, ItemList<string> columns, int[] keyIndexes) {
            TextBuilder k = new TextBuilder();
            for (int i = 0; i < columns.Size(); i++) {
                string column = columns.Get(i);
                if (k.Length > 0) {
                    k.Append(",");
                }
                k.Append(QuoteName(column)).Append("=").Append("B.").Append(QuoteName(column));
            }
            return "INSERT INTO " + target + " SELECT * FROM " + source + " AS B ON DUPLICATE KEY UPDATE " + k.ToString();
        }

        public override string GetVersion() {
            return "4.1.0";
        }

        /// <summary>
        /// Embedded backticks are doubled before wrapping, so a`b becomes `a``b`.
        /// </summary>
        public override string FormatQuoted(string name) {
            if (!StringUtil.IsNullOrEmpty(name) && name.IndexOf('`') != -1) {
                name = StringUtil.Replace(name, "`", "``");
            }
            return string.Format(QuoteFormat(), name);
        }

        /// <summary>
        /// Shared through GetDialect by all MySqlProvider and MariaDbProvider instances.
        /// </summary>
        public static Dialect MySqlDialect = new MySQLDialect();
    }
}
