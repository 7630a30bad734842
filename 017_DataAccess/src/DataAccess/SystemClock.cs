/*
 * Sets the system date through the Visual Basic runtime's Today property, which applies only the
 * date part of the value.
 */
using System;
namespace DataAccess
{
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class SystemClock
  {
    public static void SetDate(System.DateTime value)
    {
      Microsoft.VisualBasic.DateAndTime.@Today = value;
    }
  }
}
