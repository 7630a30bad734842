/*
 * TypedPacket set up by c(13, 1), whose user id text is read through GetBody and written through
 * x.
 */
using System;

namespace App.Messaging
{
   sealed class UserIdPacket : TypedPacket
   {
      public UserIdPacket() : base()
      {
         this.c(13, 1);
      }

      public String GetUserId()
      {
         return this.GetBody();
      }

      public void SetUserId(String userId)
      {
         this.x(userId);
      }
   }
}
