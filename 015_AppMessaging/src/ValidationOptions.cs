/*
 * Holds what ParseValidation builds for comparing a request and reply against an expected source:
 * which parts to check, how to compare them, the line ending and next data line, plus slots for
 * headers and bodies.
 */
namespace App.Messaging
{
	internal class ValidationOptions
	{
		public bool StatusCodeCheck;

		public bool ResponseHeadersCheck;

		public bool RequestHeadersCheck;

		public bool ResponseLinesCheck;

		public bool RequestLinesCheck;

		public bool ValidateUrl;

		public bool ValidateHttpMethod;

		public bool CaseInsensitive;

		public bool IgnoreOrder;

		public bool EncodeRequest;

		public bool EncodeResponse;

		public string LineEnding;

		public int NextDataLine;

		public string ExpectedSource;

		public string RequestHeaders;

		public string ResponseHeaders;

		public string RequestBody;

		public ByteBuffer ResponseBody = new ByteBuffer();
	}
}
