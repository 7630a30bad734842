/*
 * Value subclass that stores a byte payload under s = 4 and hands both to writer.M.
 */
namespace Aggregates
{
	internal class BytesValue : Value
	{
		public BytesValue()
		{
			this.s = 4;
		}

		public BytesValue(byte[] bytes)
		{
			this.s = 4;
			this.cof = bytes;
		}

		public override void WriteTo(ValueWriter writer)
		{
			writer.M(this.cof, this.s);
		}
	}
}
