/*
 * Defines an exception that carries an integer error code, with static helpers that turn any
 * exception into message text and a code. Every constructor chains down to the (inner exception,
 * code, message) one, which stores the code in state. When only an inner exception is given, the
 * code and message are taken from it. An AppException supplies its own code, a SocketException is
 * mapped through SocketConnection.GetErrorCode, and anything else gets 700.
 */
namespace DataAccess
{
	using System;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;

	internal class AppException : Exception
	{
		private NetworkUtilities.ParseState state;

		public static string GetMessage(Exception exception)
		{
			string result;
			if (exception is TypeInitializationException)
			{
				// For a TypeInitializationException, the inner exception's message is appended
				// after a separator string.
				result = exception.Message + DaemonDataSourceFactory.ResolveName('ð', 1, 1485138191, typeof(MelmeTro.core.j2cs.DotNetOutputStream)) + exception.InnerException.Message;
			}
			else
			{
				result = exception.Message;
			}
			return result;
		}

		public static string ParseMessageText(Exception exception, bool trim)
		{
			string result = GetMessage(exception);
			if (result == null || !trim)
			{
				return result;
			}
			// Trims spaces, tabs, CR and LF from both ends by moving two indexes inward; for "
			// ab\n" this gives start 1 and end 2.
			int start = 0;
			int end = result.Length - 1;
			while (start <= end && (result[start] == ' ' || result[start] == '\t' || result[start] == '\r' || result[start] == '\n'))
			{
				start++;
			}
			while (start <= end && (result[end] == ' ' || result[end] == '\t' || result[end] == '\r' || result[end] == '\n'))
			{
				end--;
			}
			// An all-whitespace message moves start past end, so the else branch is taken.
			if (start <= end)
			{
				result = StringDecoder.Substring(result, start, end + 1);
			}
			else
			{
				result = ResponseParser.DecodeStringAlternate(3, 333513041, 'B');
			}
			return result;
		}

		public static int GetErrorCode(Exception exception)
		{
			return ResolveErrorCode(exception);
		}

		private static int ResolveErrorCode(Exception exception)
		{
			if (exception is AppException)
			{
				return ((AppException)exception).GetCode();
			}
			if (exception is SocketException)
			{
				return SocketConnection.GetErrorCode<ExternalException>((SocketException)exception, 566, 519);
			}
			return 700;
		}

		private static string ResolveDescription(Exception exception)
		{
			string result;
			if (exception is AppException)
			{
				result = ((AppException)exception).GetDescription();
			}
			else
			{
				result = MelmeTro.Formatters.toitalic.Ⴃ(991541452, 'ü', 6) + GetMessage(exception);
			}
			return result;
		}

		public AppException(Exception innerException, int code, string message)
			: base(message, innerException)
		{
			state.Value = 0;
			state.Value = code;
		}

		public AppException(int code, string message)
			: this(null, code, message)
		{
		}

		/// <summary>
		/// Constructors that take no code use 0.
		/// </summary>
		public AppException()
			: this(0, null)
		{
		}

		public AppException(string message)
			: this(0, message)
		{
		}

		/// <summary>
		/// Wrapping an AppException this way keeps its code, and the constructor below also keeps
		/// its description.
		/// </summary>
		public AppException(Exception innerException, string message)
			: this(innerException, ResolveErrorCode(innerException), message)
		{
		}

		public AppException(Exception innerException)
			: this(innerException, ResolveDescription(innerException))
		{
		}

		public virtual int GetCode()
		{
			return state.Value;
		}

		public virtual string GetDescription()
		{
			string result = Message;
			return result;
		}

		static AppException()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
