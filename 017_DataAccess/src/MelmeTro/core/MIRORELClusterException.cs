namespace MelmeTro.core
{
	/// <summary>
	/// Generic exception that occurs for a Cluster. It should have the code for the
	/// exception.
	/// </summary>
	public class MIRORELClusterException : System.Exception
	{
		private string details;
		private DataAccess.FeedSession.StringHolder codeHolder = new DataAccess.FeedSession.StringHolder();

		/// <summary>
		/// Constructor for a MIRORELClusterException. It takes in a String representing
		/// the message and code for the exception.
		/// </summary>
		public MIRORELClusterException(string code, string message)
			: base(message)
		{
			// The code is kept as given, null included; details falls back to a fixed text only
			// when the code is null.
			codeHolder.Text = code;
			// Details joins the code, or its fallback, with a fixed separator text and the
			// message; the message itself is passed to the base exception.
			details = DataAccess.ConditionNormalizer2.ConcatOrReplace<string, string, string>(
					code == null ? DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '\u000B') : code,
					DataAccess.ResponseParser.DecodeStringAlternate(1, 333518373, '\u001C'),
					message, 'Ʋ', 472);
		}

		/// <summary>
		/// Constructor for a MIRORELClusterException. It takes in a String representing
		/// the message and code for the exception, as well as another exception, to
		/// be the cause.
		/// </summary>
		public MIRORELClusterException(string code, string message, System.Exception cause)
			: base(message, cause)
		{
			// This overload builds details the same way and also keeps the cause as the inner
			// exception.
			codeHolder.Text = code;
			details = DataAccess.ConditionNormalizer2.ConcatOrReplace<string, string, string>(
					code == null ? DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '@') : code,
					DataAccess.ResponseParser.DecodeStringAlternate(7, 333518371, '!'),
					message, 'Χ', 973);
		}

		/// <summary>
		/// Returns the message for the exception.
		/// </summary>
		public string GetMessage()
		{
			object result;
			result = prirolor.FileMakerDataAccess.GetExceptionMessage<System.Exception>(this, 'Ã', 202);
			return result as string;
		}

		/// <summary>
		/// Returns the detailed message for the exception.
		/// </summary>
		public string GetDetails()
		{
			object result;
			result = details;
			return result as string;
		}

		/// <summary>
		/// Sets the details for the exception.
		/// </summary>
		public void SetDetails(string details)
		{
			// Replaces the details built in the constructor; GetCode and the base message are left
			// as they were.
			this.details = details;
		}

		/// <summary>
		/// Returns the code for the exception.
		/// </summary>
		public string GetCode()
		{
			return codeHolder.Text;
		}
	}
}
