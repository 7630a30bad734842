/*
 * Sends text and sets or reads acknowledgement state for each FeedContext.
 */
namespace DataAccess {
  internal interface IPacketSink {
     void SendText(string text);
     void SetAck(FeedContext context, bool ack);
     QueryBuilder GetAckState(FeedContext context);
  }
}
