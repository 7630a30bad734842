/*
 * Combines ComparableValue, payload and index access, and adds a KeyPair getter.
 */
namespace DataAccess {
  internal interface IIndexedReader : ComparableValue, IBlockPayloadSource, IIndexProvider {
     KeyPair GetIndexedReader();
  }
}
