/*
 * Applies Asin or Tan to a double, chosen by a switch over c ^ s.
 */
namespace DataAccess
{
	using System;

	internal sealed class TrigonometryCalculator : StreamFormatter
	{
		public TrigonometryCalculator() : base()
		{
			this.ConfigureWithFlag(4, 5, false);
			this.Depth = 3;
		}

		static TrigonometryCalculator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static double ComputeTrigValue(double value, char c, short s)
		{
			int num = 0;
			double result;
			// A c ^ s of 58 gives Asin, 59 gives Tan, and any other value returns value unchanged.
			// Asin returns NaN for inputs outside -1..1.
			switch (((c ^ s) - 58 ^ num))
			{
			case 0:
				result = Math.Asin(value);
				break;
			case 1:
				result = Math.Tan(value);
				break;
			default:
				result = value;
				break;
			}
			return result;
		}
	}
}
