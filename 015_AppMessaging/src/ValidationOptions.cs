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

		public int ExpectedLineCount;

		public string ExpectedSource;

		public string ExpectedValue;

		public string ExpectedText;

		public string ExpectedBody;

		public ByteBuffer ExpectedInfo = new ByteBuffer();
	}
}
