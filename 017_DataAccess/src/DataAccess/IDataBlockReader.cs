/*
 * Combines ComparableValue with the payload and header sources, and adds a BigNumber block getter.
 */
namespace DataAccess {
  internal interface IDataBlockReader : ComparableValue, IBlockPayloadSource, IBlockHeaderSource {
     BigNumber GetBlockSource();
  }
}
