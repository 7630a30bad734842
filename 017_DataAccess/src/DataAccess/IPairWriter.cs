/*
 * Single-method contract that writes a name and value pair.
 */
namespace DataAccess {
  internal interface IPairWriter {
     void WritePair(string name, string value);
  }
}
