/*
 * Combines cursor provider, ValueReader and payload source, and adds a BigNumber getter.
 */
namespace DataAccess {
  internal interface IRecordSetWriter : IRecordSetProvider, ValueReader, IBlockPayloadSource {
     BigNumber GetWriterSet();
  }
}
