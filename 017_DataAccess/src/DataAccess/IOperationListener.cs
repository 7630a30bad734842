/*
 * Event sink extended with closing, error and prepare callbacks, each taking a FeedContext.
 */
namespace DataAccess {
  internal interface IOperationListener : IEventSink {
     void WriteClosing(FeedContext context);
     void WriteError(FeedContext context, MelmeTro.MIRORELException error);
     void Prepare(FeedContext context);
  }
}
