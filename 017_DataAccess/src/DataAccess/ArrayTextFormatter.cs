/*
 * Renders a byte sequence as text, appending a decoded separator and a looked-up name for each
 * byte into the shared Output.
 */
namespace DataAccess
{
	internal sealed class ArrayTextFormatter : StreamFormatter
	{
		public ArrayTextFormatter()
		{
			this.ConfigureWithFlag(22, 4, false);
			this.Depth = 3;
		}
		
		public override string ToString()
		{
			base.ToString();
			object b = this.Reset();
			// The count comes from GetQuoteString, so it must not exceed the length of the array
			// returned by Reset.
			for (int i = 0; i < this.GetQuoteString(); i++)
			{
				this.Output.AppendText(ResponseParser.DecodeStringAlternate(2, 333517660, 'd'));
				this.Output.AppendText(CryptoHelpers2.LookupNameByIndex(((byte[])b)[i]));
			}
			return (string)this.Output.GetText();
		}

		static ArrayTextFormatter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
