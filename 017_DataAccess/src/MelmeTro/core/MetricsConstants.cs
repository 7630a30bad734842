/*
 * Names of connection types, kept as string constants.
 */
namespace MelmeTro.core
{
    public class MetricsConstants
    {
        // Connection Types
        public const string MYSQL = "MySQL";
        public const string TDS = "TDS";
    }
}
