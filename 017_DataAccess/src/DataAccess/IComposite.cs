/*
 * Combines parent, key-encoding and bytes access, and adds a BigNumber4 composite getter.
 */
namespace DataAccess {
  internal interface IComposite : IParentProvider, IKeyEncoder, IBytesProvider {
     BigNumber4 GetComposite();
  }
}
