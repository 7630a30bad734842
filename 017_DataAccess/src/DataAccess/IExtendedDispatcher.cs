/*
 * Query resolver that also exposes a MessageTable through GetResolver.
 */
namespace DataAccess {
  internal interface IExtendedDispatcher : IQueryResolver {
     MessageTable GetResolver();
  }
}
