/*
 * Keeps its payload as a string: TextCodec.QX encodes it on write, and ReadFrom decodes cof back
 * into it with TextCodec.QQ.
 */
namespace Aggregates
{
	internal sealed class StringValue : Value
	{
		internal string text = "";

		public StringValue()
		{
			this.s = 23;
			this.G(false);
		}

		public override void WriteTo(ValueWriter writer)
		{
			writer.M(TextCodec.QX(this.text), this.s);
		}

		protected internal override void ReadFrom()
		{
			this.text = TextCodec.QQ(this.cof);
			this.s = this.cog;
		}
	}
}
