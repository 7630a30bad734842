/*
 * SQLite provider variant that reports System.Data.SQLite as its default name, copies itself as
 * this type and inherits everything else from SqliteDialect.
 */
namespace App.Messaging
{
    internal sealed class SystemDataSqliteProvider : SqliteDialect
    {
        /// <summary>System.Data.SQLite</summary>
        public const string SystemDataSqliteName = "System.Data.SQLite";

        public SystemDataSqliteProvider()
        {
        }

        public override string GetDefaultProviderName()
        {
            return SystemDataSqliteName;
        }

        protected internal override ProviderBase CreateInstance()
        {
            return new SystemDataSqliteProvider();
        }
    }
}
