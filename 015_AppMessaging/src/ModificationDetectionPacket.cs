/*
 * TypedPacket set up by c(19, 4) in its constructor, with nothing added.
 */
namespace App.Messaging
{
   sealed class ModificationDetectionPacket : TypedPacket
   {
      public ModificationDetectionPacket()
      {
         this.c(19, 4);
      }
   }
}
