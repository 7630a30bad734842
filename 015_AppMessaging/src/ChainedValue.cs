/*
 * A CountingValue that also holds a replaceable inner IValue, which starts as a RankedValue
 * wrapping decimal zero.
 */
namespace App.Messaging
{
	internal sealed class ChainedValue : CountingValue
	{
		private IValue innerValue;

		public ChainedValue(object value)
			: base(value)
		{
			innerValue = new RankedValue(0m);
		}

		public IValue GetInnerValue()
		{
			return innerValue;
		}

		public void SetInnerValue(IValue value)
		{
			innerValue = value;
		}
	}
}
