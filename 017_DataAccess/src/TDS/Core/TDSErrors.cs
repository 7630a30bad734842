using Remote.Common;

namespace TDS.Core
{
	/// <summary>
	/// The messages of the TDS server's errors (sent to the client with TDSProtocolException's
	/// class) and of its SMP trace, in the current language through RemoteExceptions.
	/// </summary>
	internal static class TDSErrors
	{
		public static readonly string ERR_INTERNAL_UNKNOWN_SETTING = RemoteExceptions.LocalizedMessage("Unknown setting.");
		public static readonly string ERR_INTERNAL_UNSUPPORT_SETTING = RemoteExceptions.LocalizedMessage("The setting is not supported.");
		public static readonly string ERR_INTERNAL_UNSUPPORT_TRANSACTION = RemoteExceptions.LocalizedMessage("Transactions are not supported.");
		public static readonly string ERR_NO_DATABASE_SELECTED = RemoteExceptions.LocalizedMessage("No database selected.");
		/// <summary>
		/// A format: {0} is the handle of the prepared statement.
		/// </summary>
		public static readonly string ERR_NO_PREPARED_STATEMENT = RemoteExceptions.LocalizedMessage("Could not find prepared statement with handle {0}.");

		public static string GetErrExpectParameterMissed(string procedure, string parameter)
		{
			return RemoteExceptions.LocalizedMessage("Procedure or function '{0}' expects parameter '{1}', which was not supplied.", procedure, parameter);
		}

		public static string GetErrInvalidLength(int length, string type)
		{
			return RemoteExceptions.LocalizedMessage("Invalid length {0} in {1}.", length, type);
		}

		public static string GetErrInvalidVariantType(object type, object propBytes)
		{
			return RemoteExceptions.LocalizedMessage("Invalid sql_variant type {0} with {1} property bytes.", type, propBytes);
		}

		public static string GetErrNoColumn(string column)
		{
			return RemoteExceptions.LocalizedMessage("Invalid column name '{0}'.", column);
		}

		public static string GetErrNoProcedure(string procedure)
		{
			return RemoteExceptions.LocalizedMessage("Could not find stored procedure '{0}'.", procedure);
		}

		public static string GetErrNoSupport(string procedure)
		{
			return RemoteExceptions.LocalizedMessage("The procedure '{0}' is not supported.", procedure);
		}

		public static string GetErrNotSupportDataTypeName(string type)
		{
			return RemoteExceptions.LocalizedMessage("The data type is not supported: {0}.", type);
		}

		public static string GetErrNotSupportSQL(string sql)
		{
			return RemoteExceptions.LocalizedMessage("The statement is not supported: {0}", sql);
		}

		public static string GetErrUnexpectedPacketType(int expected, int received)
		{
			return RemoteExceptions.LocalizedMessage("Expected packet type {0}, received {1}.", expected, received);
		}

		public static string GetErrUserPasswordInvalid(string user, string address)
		{
			return RemoteExceptions.LocalizedMessage("Login failed for user '{0}' from {1}.", user, address);
		}

		public static string GetSmpDumping(object session)
		{
			return RemoteExceptions.LocalizedMessage("SMP session: {0}", session);
		}

		public static string GetSmpReqDumping(object packet)
		{
			return RemoteExceptions.LocalizedMessage("SMP request: {0}", packet);
		}

		public static string GetSmpRspDumping(object session, byte flags, long length)
		{
			return RemoteExceptions.LocalizedMessage("SMP response: {0}, flags {1}, length {2}", session, flags, length);
		}
	}
}
