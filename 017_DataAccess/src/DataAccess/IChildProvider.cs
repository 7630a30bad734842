/*
 * Single-method contract that returns children as a RequestContext.
 */
namespace DataAccess {
  internal interface IChildProvider {
     RequestContext GetChildren();
  }
}
