/*
 * Combines parent, key blob and bytes access, and adds a BigNumber4 getter.
 */
namespace DataAccess {
  internal interface ICompositeWriter : IParentProvider, IKeyBlob, IBytesProvider {
     BigNumber4 GetCompositeWriter();
  }
}
