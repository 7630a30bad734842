/*
 * Resolve returns another IQueryResolver, so lookups can be chained before a final
 * ResolveWithIndex.
 */
namespace DataAccess {
  internal interface IQueryResolver {
     IQueryResolver Resolve(string name);
     MethodResolver ResolveWithIndex(string name, int index);
  }
}
