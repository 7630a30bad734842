/*
 * Combines key encoding, bytes and sibling access, and adds a BigNumber4 child-link getter.
 */
namespace DataAccess {
  internal interface IChildLinked : IKeyEncoder, IBytesProvider, ISiblingProvider {
     BigNumber4 GetChildLink();
  }
}
