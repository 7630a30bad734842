/*
 * Keeps a start index and a parse-state value, both set by the constructor.
 */
namespace DataAccess
{
	internal sealed class RangeState
	{
		private int start;

		private NetworkUtilities.ParseState state;

		internal RangeState(int first, int value)
		{
			this.start = 0;
			int num = 0;
			this.state.Value = num;
			this.start = first;
			int num2 = value;
			this.state.Value = num2;
		}

		static RangeState()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
