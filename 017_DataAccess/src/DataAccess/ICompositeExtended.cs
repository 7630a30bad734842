/*
 * Combines key encoding, bytes and children access, and adds a BigNumber4 getter.
 */
namespace DataAccess {
  internal interface ICompositeExtended : IKeyEncoder, IBytesProvider, IChildProvider {
     BigNumber4 GetCompositeExt();
  }
}
