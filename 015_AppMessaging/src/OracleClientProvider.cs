/*
 * Oracle provider variant that keeps all of OracleProvider's type mappings and SQL building but
 * reports the System.Data.OracleClient driver name, and CreateInstance clones it as such.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>System.Data.OracleClient client provider.</summary>
    internal sealed class OracleClientProvider : OracleProvider
    {
        /// <summary>System.Data.OracleClient</summary>
        public const string OracleClientDriverName = "System.Data.OracleClient";

        public override string GetDefaultProviderName()
        {
            return OracleClientDriverName;
        }

        protected internal override ProviderBase CreateInstance()
        {
            return new OracleClientProvider();
        }
    }
}
