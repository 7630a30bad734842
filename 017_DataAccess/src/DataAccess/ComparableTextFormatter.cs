/*
 * Uses the same rendering pattern with a different configuration code, separator and per-byte name
 * lookup (GetCodeName).
 */
namespace DataAccess
{
	internal sealed class ComparableTextFormatter : StreamFormatter
	{
		public ComparableTextFormatter()
		{
			this.ConfigureWithFlag(21, 4, false);
			this.Depth = 3;
		}
		
		public override string ToString()
		{
			base.ToString();
			object b = this.Reset();
			for (int i = 0; i < this.GetQuoteString(); i++)
			{
				this.Output.AppendText(ResponseParser.DecodeStringAlternate(5, 333517659, 'Á'));
				// The as-cast yields null when Reset returns something other than a byte[], so
				// indexing then throws NullReferenceException.
				this.Output.AppendText(CryptoHelpers2.GetCodeName((b as byte[])[i]));
			}
			return (string)(object)this.Output.GetText();
		}

		static ComparableTextFormatter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
