/*
 * Session host that returns PageNode info and attaches a FeedContext.
 */
namespace DataAccess {
  internal interface ISessionHost {
     PageNode GetSessionInfo();
     void Attach(FeedContext context);
  }
}
