/*
 * Combines ValueReader, payload and index access, and adds a BigNumber getter.
 */
namespace DataAccess {
  internal interface IIndexedWriter : ValueReader, IBlockPayloadSource, IIndexProvider {
     BigNumber GetIndexedWriter();
  }
}
