/*
 * Pairs a PageBuffer2 with an integer position, so callers can read or write a char there and
 * rewrap the same position as a Frame, PageRecord or Page. SetKey and AddToKey change the position
 * in place, so CloneKey is needed when one holder must not see another's moves.
 */
namespace DataAccess
{
     internal class CursorKey
     {
          public PageBuffer2 Owner;
          public int Key;

          public CursorKey(PageBuffer2 owner, int key)
          {
               this.Owner = owner;
               this.Key = key;
          }

          public int GetKey()
          {
               return Key;
          }

          public void SetKey(int key)
          {
               Key = key;
          }

          public void AddToKey(int delta)
          {
               Key += delta;
          }

          public char ReadChar()
          {
               return Owner.ReadChar(Key);
          }

          public void WriteCharAtKey(char value)
          {
               Owner.WriteChar(Key, value);
          }

          public CursorKey CloneKey()
          {
               return new CursorKey(Owner, Key);
          }

          public static Frame ToRecord(CursorKey key)
          {
               return new Frame(key.Owner, key.Key);
          }

          /// <summary>
          /// Only ToNode maps a null key to null; ToRecord and ToView dereference the key directly.
          /// </summary>
          public static PageRecord ToNode(CursorKey key)
          {
               if (key == null)
               {
                    return null;
               }
               else
               {
                    return new PageRecord(key.Owner, key.Key);
               }
          }

          public static Page ToView(CursorKey key)
          {
               return new Page(key.Owner, key.Key);
          }

          /// <summary>
          /// Ignores both arguments and always returns the invariant culture.
          /// </summary>
          internal static System.Globalization.CultureInfo PickCulture(int key1, int key2)
          {
              return System.Globalization.CultureInfo.InvariantCulture;
          }
     }
}
