/*
 * Extends IBlockStreamReader with six BigNumber getters, A through F, so implementers also supply
 * stream, payload and header access.
 */
namespace DataAccess {
  internal interface IRecordSetSource : IBlockStreamReader, ValueReader, IBlockPayloadSource, IBlockHeaderSource {
     BigNumber GetRecordSetA();
     BigNumber GetRecordSetB();
     BigNumber GetRecordSetC();
     BigNumber GetRecordSetD();
     BigNumber GetRecordSetE();
     BigNumber GetRecordSetF();
  }
}
