/*
 * Exception for RAS failures that carries a message and an optional inner exception; PumpMessages
 * processes pending Windows Forms messages and ignores both of its arguments.
 */
using System;
namespace DataAccess
{
  internal sealed class RasException : Exception
  {
    public RasException(string message) : this((Exception)null, message)
    {
    }
    public RasException(Exception innerException, string message) : base(message, innerException)
    {
    }

    internal static void PumpMessages(char key1, int key2)
    {
        System.Windows.Forms.Application.DoEvents();
    }
  }
}
