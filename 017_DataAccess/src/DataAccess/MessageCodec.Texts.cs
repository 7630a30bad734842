namespace DataAccess
{
	/// <summary>
	/// MessageCodec is the CIMD2 message of 015's CimdMessage (the same header, fields 900/901 and the reply
	/// code plus 50): its operation and error texts are that class's tables.
	/// </summary>
	internal sealed partial class MessageCodec
	{
		/// <summary>
		/// The name of an operation code of 50 or below (CimdMessage.OperationName); GetPosition names a reply
		/// by its request's code.
		/// </summary>
		private static string GetExtendedText(int operation)
		{
			return App.Messaging.CimdMessage.OperationName(operation);
		}

		/// <summary>
		/// The text of an error code of field 900 (CimdMessage.ErrorDescription), empty when the code is unknown.
		/// </summary>
		private static string GetStatusText(int code)
		{
			return App.Messaging.CimdMessage.ErrorDescription(code);
		}
	}
}
