/*
 * Single-callback contract that receives a FeedContext and a ConfigNode.
 */
namespace DataAccess {
  internal interface IEventSink {
     void OnEvent(FeedContext context, ConfigNode node);
  }
}
