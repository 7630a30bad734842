/*
 * Wraps one segment of a member name and classifies it for JsonWriter3. It is kind 1 (array) when
 * the text starts with '[' and a ']' search returns a positive index. It is kind 0 (object) when
 * the name it came from had several segments, and kind 2 otherwise.
 */
namespace DataAccess
{
	internal sealed class JsonToken : RecordBase
	{
		private int kind;

		private FeedSession.StringHolder name;

		static JsonToken()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public JsonToken(string text, bool isNested)
		{
			this.name = new FeedSession.StringHolder();
			this.name.Text = text;
			this.kind = DetermineKind(text, isNested);
		}

		public string GetString()
		{
			return this.name.Text as string;
		}

		/// <summary>
		/// True only for the array kind; JsonWriter3 answers this with '[' and ']'.
		/// </summary>
		public bool GetHeaderSeparator()
		{
			return this.kind == 1;
		}

		/// <summary>
		/// True only for the nested object kind; kind 2 tokens open and close nothing.
		/// </summary>
		public bool GetOsMajorVersion()
		{
			return this.kind == 0;
		}

		private static int DetermineKind(string text, bool isNested)
		{
			int num;
			if (!StringDecoder.IsNullOrEmpty(text) && text[0] == '[' && Sha256Variant.IndexOfChar<string>(text, ']', 102, 16) > 0)
			{
				num = 1;
			}
			else if (isNested)
			{
				num = 0;
			}
			else
			{
				num = 2;
			}
			return num;
		}
	}
}
