/*
 * Combines cursor provider, ComparableValue and payload source, and adds a BigNumber getter.
 */
namespace DataAccess {
  internal interface IRecordSetReader : IRecordSetProvider, ComparableValue, IBlockPayloadSource {
     BigNumber GetReaderSet();
  }
}
