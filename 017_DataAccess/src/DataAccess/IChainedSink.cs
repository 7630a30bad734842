/*
 * Archive listener that can link to a next listener through ChainSink.
 */
namespace DataAccess {
  internal interface IChainedSink : IArchiveListener {
     void ChainSink(IArchiveListener next);
  }
}
