/*
 * Receives decoded characters as a range of a char array.
 */
namespace DataAccess {
  internal interface IDecodedSink {
     void FireDecodedCharacters(char[] chars, int offset, int count);
  }
}
