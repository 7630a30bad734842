/*
 * Dispatches by name, method and arguments, or resolves by name and index.
 */
namespace DataAccess {
  internal interface IQueryDispatcher {
     void Dispatch(string name, string method, string arguments);
     MethodResolver DispatchWithIndex(string name, int index);
  }
}
