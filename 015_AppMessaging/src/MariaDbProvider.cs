/*
 * MySQL provider variant that reports the MariaDB driver name and copies itself as a
 * MariaDbProvider, inheriting all MySQL SQL generation.
 */
namespace App.Messaging {
    internal sealed class MariaDbProvider : MySqlProvider {
        public const string MariaDbDriverName = "org.mariadb.jdbc.Driver";

        public override string GetDefaultProviderName() {
            return MariaDbDriverName;
        }

        protected internal override ProviderBase CreateInstance() {
            return new MariaDbProvider();
        }
    }

}
