/*
 * An exception type that carries only a message.
 */
using System;


namespace App.Messaging
{
	internal sealed class DialectException2 : System.Exception
	{
		public DialectException2(string message) : base(message) {}
	}
}
