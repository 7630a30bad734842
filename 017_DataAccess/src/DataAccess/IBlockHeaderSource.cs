/*
 * Single-method contract that yields a BigNumber header source value.
 */
namespace DataAccess {
  internal interface IBlockHeaderSource {
     BigNumber GetHeaderSource();
  }
}
