/*
 * Combines key blob, bytes and children access, and adds a ConnectionPair2 getter.
 */
namespace DataAccess {
  internal interface ICompositeReader : IKeyBlob, IBytesProvider, IChildProvider {
     ConnectionPair2 GetCompositeReader();
  }
}
