/*
 * Sends a name, or a byte message with from, to, subject and a cancel array.
 */
namespace DataAccess {
  internal interface IMessageSender {
     void SendName(string name);
     void SendMessage(byte[] data, string from, string to, string subject, bool[] cancel);
  }
}
