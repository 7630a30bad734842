/*
 * Supplies SQL column type names and capability flags for a database connection, as a DbFactory
 * subclass whose overrides mostly return fixed answers. The driver string passed to the
 * constructor is kept in a holder, returned by GetDefaultDriver and reused by CloneInternal.
 * DbTypes and values pass through unchanged. NormalizeQuery rebuilds a parsed statement through an
 * SqlBuilder set up from GetDialect and the rebuild options.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using EvdeFen.Sql;
using MelmeTro.core;
namespace DataAccess {
    internal sealed partial class ConnectionDbFactory : DbFactory {
		/// <summary>
		/// Holds the driver name; each instance gets its own holder, so a clone never shares it
		/// with the original.
		/// </summary>
		private FeedSession.StringHolder driverHolder = new FeedSession.StringHolder();
        public ConnectionDbFactory(string driver) {
            driverHolder.Text = driver;
        }

        public override string GetDefaultDriver() {
            return driverHolder.Text;
        }

        public override string CreateDbSmallIntColumn() {
            return "SMALLINT";
        }

        /// <summary>
        /// Booleans are stored in the same SMALLINT type as small integers.
        /// </summary>
        public override string CreateDbBooleanColumn() {
            return "SMALLINT";
        }

        public override string CreateDbIntColumn() {
            return "INT";
        }

        public override string CreateDbBigIntColumn() {
            return "BIGINT";
        }

        public override string CreateDbDoubleColumn() {
            return "DOUBLE";
        }

        public override string CreateDbTimeColumn() {
            return "TIME";
        }

        public override string CreateDbDateColumn() {
            return "DATE";
        }

        public override string CreateDbDateTimeColumn() {
            return "TIMESTAMP";
        }

        public override string CreateDbTextColumn() {
            return "TEXT";
        }

        public override string CreateDbTextColumn(bool isLong, int size) {
            // Only the size reaches the type string, so a size of 50 gives "VARCHAR(50)" whatever
            // isLong is.
            return MelmeTro.core.Utilities.FormatString("{0}({1})", new string[] { "VARCHAR", size.ToString() });
        }

        public override string CreateDbDecimalColumn(int precision, int scale) {
            // A precision of 10 and a scale of 2 give "DECIMAL(10,2)".
            return "DECIMAL(" + precision + "," + scale + ")";
        }

        public override bool IsLimitSupport() {
            return true;
        }

        public override bool	IsTopSupport()
        {
            return true;
        }
        
        public override bool IsOffsetSupport() {
            return true;
        }

        public override string GetIdentifierQuotePattern() {
            return "[$]";
        }

        /// <summary>
        /// Every DbType is returned as given, as is every value in NormalizeValue below.
        /// </summary>
        public override DbType NormalizeDbType(DbType val) {
            return val;
        }
        
        public override object NormalizeValue(Object val, DbType type)
        {
            return val;
        }

        public override string NormalizeQuery(EvdeFen.Sql.SqlParser parser) {
            EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder(GetDialect());
            builder.SetBuildOptions(GetRebuildOptions());
            // The "as" cast yields null if Build returns something other than a string.
            return builder.Build(parser.GetStatement()) as string;
        }

        protected internal override DbFactory CloneInternal() {
            // The clone carries over only the driver text, which is the factory's only field.
            return new ConnectionDbFactory(driverHolder.Text);
        }

        protected internal override int GetMaxPrecision() {
            return 0;
        }

        public override string CreateRenameStatement(string table, string newname) {
            return null;
        }

        public override Dialect GetDialect() {
            return null;
        }
    }
}
