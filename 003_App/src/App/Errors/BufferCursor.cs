/*
 * Pairs a byte array with an integer position that starts at zero.
 */
namespace App.Errors {
  internal sealed class BufferCursor {
    internal byte[] Bytes;

    internal int Position = 0;
  }
}
