/*
 * Adds name-keyed send variants that carry an index, code, tag, flag or nothing extra.
 */
namespace DataAccess {
  internal interface IPayloadSenderExtended : IPayloadSender {
     void SendIndexed(string name, int index, string value);
     /// <summary>
     /// The cancel argument is an array, so the callee can write into it and the caller sees the
     /// change after the call.
     /// </summary>
     void SendFlagged(string name, int code, bool[] cancel);
     void SendBytesFlag(string name, byte[] data, bool flag);
     void SendCoded(string name, int code, string value);
     void SendTagged(string name, int tag, string value);
     void SendSimple(string name);
  }
}
