/*
 * Collects database provider display names as public string constants; the class holds no state
 * and its public constructor is empty.
 */
namespace App.Messaging {
  internal sealed class DatabaseProviders {
    public const string SqliteProvider = "SQLite";
    public const string MySqlProvider = "MySQL";
    public const string SqlServerProvider = "Microsoft SQL Server";
    public const string OracleProvider = "Oracle";
    public const string AccessProvider = "Microsoft Access";
    public const string CloudSqlProvider = "Google Cloud SQL";
    public const string AzureSqlProvider = "Windows Azure SQL";
    public const string PostgreSqlProvider = "PostgreSQL";
    public const string RedshiftProvider = "Amazon Redshift";

    public DatabaseProviders() {
    }
  }
}
