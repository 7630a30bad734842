/*
 * Progress callbacks for data chunks, lists, records, codes and counts. Several of them take a
 * bool array that the callee can write into for the caller to read.
 */
namespace DataAccess {
  internal interface IProgressSink {
     void OnChunk(byte[] data, string name, long position, int percent);
     void OnList(string[] items, bool[] cancel);
     void OnRecord(string name, int index, int count, string value, bool[] cancel);
     void OnCode(int code, bool[] cancel);
     void OnCount(int count);
  }
}
