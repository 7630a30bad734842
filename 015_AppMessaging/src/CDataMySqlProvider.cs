/*
 * Variant of MySqlProvider that keeps every MySQL type mapping and SQL rule but reports the
 * System.Data.CData.MySQL driver name.
 */
namespace App.Messaging {
    internal sealed class CDataMySqlProvider : MySqlProvider {
        public const string CDataMySqlDriverName = "System.Data.CData.MySQL";

        public override string GetDefaultProviderName() {
            return CDataMySqlDriverName;
        }

        protected internal override ProviderBase CreateInstance() {
            return new CDataMySqlProvider();
        }
    }
}
