/*
 * Computes a native layout size once, at type initialization: a 4-byte field at offset 0 followed
 * by a pointer. If StructBase.PTR_SIZE is 4, PointerOffset is 4 and TotalSize is 8.
 */
using nsoftware.Sys.Internal.Public;
namespace DataAccess
{
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class RasStructSize : RasBase
  {
    internal static int BaseOffset;
    internal static int PointerOffset;
    internal static int TotalSize;
    protected override int Size
    {
      get
      {
        int size = TotalSize;
        return size;
      }
    }
    static RasStructSize()
    {
      BaseOffset = 0;
      PointerOffset = (BaseOffset + 4);
      TotalSize = (PointerOffset + StructBase.PTR_SIZE);
    }
  }
}
