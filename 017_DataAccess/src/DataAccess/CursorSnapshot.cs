/*
 * Captures a cell's cursor key and its two shorts as separate values, so they stay fixed if the
 * cell is later rewritten.
 */
namespace DataAccess
{
     internal sealed class CursorSnapshot
     {
          public CursorKey Cursor;
          public short Header;
          public short Size;

          public CursorSnapshot()
          {
          }

          public CursorSnapshot(CellRef cell)
          {
               this.Cursor = cell.ReadCursor();
               this.Header = cell.ReadShort();
               this.Size = cell.ReadNextShort();
          }

          public CursorSnapshot Copy()
          {
               CursorSnapshot copy = new CursorSnapshot();

               copy.Header = this.Header;
               copy.Size = this.Size;

               // Cloning lets the copy's position move on its own, and it needs a non-null Cursor.
               copy.Cursor = this.Cursor.CloneKey();

               return copy;
          }
     }
}
