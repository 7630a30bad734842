/*
 * Holds three integers and a text value. The constructors either take all four values, take only
 * the first with zeros for the rest, or default everything to zero. The single-value and
 * no-argument forms use decoded default text.
 */
namespace DataAccess
{
	internal sealed class LabelValue : ItemBase
	{
		public LabelValue()
		{
			this.sizeHint = 0;
			this.lineCount = 0;
			this.maxLength = 0;
			this.text = ResponseParser.DecodeStringAlternate(8, 333513050, 'v');
		}

		public LabelValue(int first, int second, int third, string text)
		{
			this.sizeHint = first;
			this.lineCount = second;
			this.maxLength = third;
			this.text = text;
		}

		/// <summary>
		/// Sets only the first value, leaving the second and third at zero.
		/// </summary>
		public LabelValue(int first) : this(first, 0, 0, ResponseParser.DecodeStringAlternate(8, 333513050, '\u001D'))
		{
		}

		public int GetFirstValue()
		{
			return this.sizeHint;
		}

		public int GetSecondValue()
		{
			return this.lineCount;
		}

		public int GetThirdValue()
		{
			return this.maxLength;
		}

		public string GetText()
		{
			return this.text;
		}

		private string text;
	}
}
