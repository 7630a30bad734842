/*
 * Combines ValueReader with the payload and header sources, and adds a BigNumber stream-source
 * getter.
 */
namespace DataAccess {
  internal interface IBlockStreamReader : ValueReader, IBlockPayloadSource, IBlockHeaderSource {
     BigNumber GetStreamSource();
  }
}
