/*
 * Sets s to 12 and passes cof with it to writer.M when written.
 */
namespace Aggregates
{
	internal sealed class DecimalValue : Value
	{
		public DecimalValue()
		{
			this.s = 12;
		}

		public override void WriteTo(ValueWriter writer)
		{
			writer.M(this.cof, this.s);
		}
	}
}
