/*
 * Single-method contract that returns a BigNumber4 sibling.
 */
namespace DataAccess {
  internal interface ISiblingProvider {
     BigNumber4 GetSibling();
  }
}
