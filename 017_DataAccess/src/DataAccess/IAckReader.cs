/*
 * Declares an acknowledge action and a getter for a long acknowledgement id.
 */
namespace DataAccess {
  internal interface IAckReader {
     void Acknowledge();
     long GetAckId();
  }
}
