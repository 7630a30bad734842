/*
 * Sets s to 2 and passes cof with it to writer.M when written.
 */
namespace Aggregates
{
	internal class FlagValue : Value
	{
		public FlagValue()
		{
			this.s = 2;
		}

		public override void WriteTo(ValueWriter writer)
		{
			writer.M(this.cof, this.s);
		}
	}
}
