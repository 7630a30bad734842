/*
 * Builds an exception whose detail text joins the messages of a list of exceptions, one per line,
 * and passes it with the given message to the MIRORELException base constructor.
 */
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class AggregateErrorException : MIRORELException
	{
		private static string BuildMessage(IList<Exception> errors)
		{
			ByteBuffer buffer = new ByteBuffer();
			foreach (Exception error in errors)
			{
				// The separator goes only between messages, so no line separator is added before
				// the first message or after the last.
				if (buffer.Length > 0)
				{
					buffer.Append(Utilities.SYS_LINESEPARATOR);
				}
				buffer.Append(Utilities.GetExceptionMessage(error));
			}
			return (string)ValueConverter.GetValueOr<object>(buffer, 65, 'v');
		}

		public AggregateErrorException(string message, IList<Exception> errors)
			: base(message, BuildMessage(errors))
		{
		}
	}
}
