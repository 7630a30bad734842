/*
 * Writer contract that takes ints, bools, longs, names, records and byte ranges, and has separate
 * Commit, Finish and Close steps. The interface itself fixes no order among these calls.
 */
namespace DataAccess {
  internal interface IBinaryWriter {
     void WriteByteValue(int value);
     void WriteFlag(bool value);
     void WriteReader(DataRecord record);
     void Finish();
     void SetFlag(bool value);
     void Write(byte[] buffer, int offset, int count);
     void Write(int value);
     void Commit();
     void Close();
     void WriteName(string name);
     void WriteLong(long value);
  }
}
