/*
 * Carries a numeric code and message, handing both unchanged to Fwd.
 */
namespace so190b
{

	internal sealed class CodedMessage : Fwd
	{

		public CodedMessage(int code, string message) : base(code, message)
		{
		}
	}

}
