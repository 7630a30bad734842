/*
 * Tag-10 packet that keeps PgpPacket's empty ReadBody and WriteBody.
 */
namespace App.Messaging
{
   sealed class MarkerPacket : PgpPacket
   {
      public MarkerPacket()
      {
         SetTag(10);
      }
   }
}
