/*
 * Single-method contract that returns the parent as an INodeCollection.
 */
namespace DataAccess {
  internal interface IParentProvider {
     INodeCollection GetParent();
  }
}
