/*
 * Declares four public string constants naming bulk operations, each value equal to its name
 * without the C_ prefix.
 */
namespace MelmeTro.core
{
    public partial class TableCapabilities
    {
        /// <summary>
        /// Being const, these values are compiled into calling assemblies, so changing one requires
        /// rebuilding callers.
        /// </summary>
        public const string C_BULK_INSERT = "BULK_INSERT";
        public const string C_BULK_UPDATE = "BULK_UPDATE";
        public const string C_BULK_DELETE = "BULK_DELETE";
        public const string C_BULK_UPSERT = "BULK_UPSERT";
    }
}
