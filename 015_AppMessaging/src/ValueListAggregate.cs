/*
 * Collects values for a percentile. Replace appends each value to list j instead of overwriting
 * it. FlushAggregate computes the percentile through MedianCalculator, empties the list and stores
 * the result through the base Replace.
 */
namespace App.Messaging
{
	internal sealed partial class ValueListAggregate : CountingValue
	{
		private ItemList<IValue> j;

		public ValueListAggregate()
			: base((object)null)
		{
			j = new ItemList<IValue>();
		}

		public void FlushAggregate(int percentile)
		{
			IValue result = new MedianCalculator().Percentile(j, percentile);
			j.Clear();
			base.Replace(result.GetRawValue());
		}

		public override bool IsNull()
		{
			return j.Size() == 0;
		}

		public override void Replace(object value)
		{
			j.Add((IValue)value);
		}
	}
}
