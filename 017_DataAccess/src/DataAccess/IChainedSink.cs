/*
 * Archive sink contract that can also be linked to a next sink.
 */
namespace DataAccess {
  internal interface IChainedSink : App.Messaging.IArchiveSink {
     void ChainSink(App.Messaging.IArchiveSink next);
  }
}
