/*
 * Tag-17 packet that adds no fields to PgpPacket.
 */
namespace App.Messaging
{
   sealed class UserAttributePacket : PgpPacket
   {
      public UserAttributePacket()
      {
         SetTag(17);
      }
   }
}
