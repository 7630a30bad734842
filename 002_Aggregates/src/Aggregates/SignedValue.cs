/*
 * Stores a byte payload under s = 3, but writes through writer.S rather than the writer.M that
 * sibling values use.
 */
namespace Aggregates
{
	internal class SignedValue : Value
	{
		public SignedValue()
		{
			this.s = 3;
		}

		public SignedValue(byte[] bytes)
		{
			this.s = 3;
			this.cof = bytes;
		}

		public override void WriteTo(ValueWriter writer)
		{
			writer.S(this.cof, this.s);
		}
	}
}
