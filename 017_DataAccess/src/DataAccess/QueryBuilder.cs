/*
 * Adds two QueryBuilder methods that take a string; their empty bodies make every call a no-op.
 */
namespace DataAccess
{
    sealed partial class QueryBuilder : CacheItem
    {
        public void FireCharacters(string a) { }
        public void FireComment(string a) { }
    }
}
