/*
 * Sends a named payload with addressing and a cancel array, or sends a name and value pair.
 */
namespace DataAccess {
  internal interface IPayloadSender {
     void SendPayload(string name, byte[] data, string from, string to, string subject, bool[] cancel);
     void SendPair(string name, string value);
  }
}
