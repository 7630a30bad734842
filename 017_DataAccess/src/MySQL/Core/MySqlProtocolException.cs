using System;

namespace MySQL.Core
{
	/// <summary>
	/// A failure of the MySQL server in reading a request or answering it, with its error code.
	/// </summary>
	internal partial class MySqlProtocolException : DataAccess.ProtocolException
	{
		public MySqlProtocolException(int code, string message) : base(code, message)
		{
		}
	}
}
