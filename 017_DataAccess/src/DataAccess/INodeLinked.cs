/*
 * Combines key blob, bytes and sibling access, and adds a node-link getter.
 */
namespace DataAccess {
  internal interface INodeLinked : IKeyBlob, IBytesProvider, ISiblingProvider {
     BigNumber4 GetNodeLink();
  }
}
