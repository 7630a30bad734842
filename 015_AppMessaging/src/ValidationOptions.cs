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

		// The names the request runner reads and writes these by: the sent headers (j), received
		// headers (X) and sent body (U) of the recorded exchange, the reply bytes (o), the file it
		// is written to (R) and the line it continues at (c).

		public string b
		{
			get { return LineEnding; }
			set { LineEnding = value; }
		}

		public int c
		{
			get { return ExpectedLineCount; }
			set { ExpectedLineCount = value; }
		}

		public string R
		{
			get { return ExpectedSource; }
			set { ExpectedSource = value; }
		}

		public string j
		{
			get { return ExpectedValue; }
			set { ExpectedValue = value; }
		}

		public string X
		{
			get { return ExpectedText; }
			set { ExpectedText = value; }
		}

		public string U
		{
			get { return ExpectedBody; }
			set { ExpectedBody = value; }
		}

		public ByteBuffer o
		{
			get { return ExpectedInfo; }
			set { ExpectedInfo = value; }
		}

		public bool J
		{
			get { return StatusCodeCheck; }
			set { StatusCodeCheck = value; }
		}

		public bool O
		{
			get { return ResponseHeadersCheck; }
			set { ResponseHeadersCheck = value; }
		}

		public bool E
		{
			get { return RequestHeadersCheck; }
			set { RequestHeadersCheck = value; }
		}

		public bool A
		{
			get { return ResponseLinesCheck; }
			set { ResponseLinesCheck = value; }
		}

		public bool m
		{
			get { return RequestLinesCheck; }
			set { RequestLinesCheck = value; }
		}

		public bool T
		{
			get { return ValidateUrl; }
			set { ValidateUrl = value; }
		}

		public bool u
		{
			get { return ValidateHttpMethod; }
			set { ValidateHttpMethod = value; }
		}

		public bool g
		{
			get { return CaseInsensitive; }
			set { CaseInsensitive = value; }
		}

		public bool V
		{
			get { return IgnoreOrder; }
			set { IgnoreOrder = value; }
		}

		public bool L
		{
			get { return EncodeRequest; }
			set { EncodeRequest = value; }
		}

		public bool w
		{
			get { return EncodeResponse; }
			set { EncodeResponse = value; }
		}
	}
}
