/*
 * Observer with start, completion and failure callbacks, each of which gets the context and the
 * result target.
 */
namespace DataAccess {
  internal interface IExecutionObserver {
     void OnStarted(FeedContext context, IResultTarget target);
     void OnCompleted(FeedContext context, IResultTarget target);
     void OnFailed(FeedContext context, IResultTarget target, MelmeTro.MIRORELException error);
  }
}
