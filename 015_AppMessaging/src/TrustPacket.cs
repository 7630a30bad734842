/*
 * TypedPacket set up by c(12, 4) in its constructor, with nothing added.
 */
namespace App.Messaging
{
   sealed class TrustPacket : TypedPacket
   {
      public TrustPacket()
      {
         this.c(12, 4);
      }
   }
}
