/*
 * Converts text to a long with a given format provider, gated on its two char arguments.
 */
namespace DataAccess
{
	using System;

	internal sealed class NumericTextParser : StreamFormatter
	{
		public NumericTextParser() : base()
		{
			this.ConfigureWithFlag(3, 6, false);
			this.Depth = 3;
		}

		static NumericTextParser()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static long ParseInt64<T0, T1>(T1 t, T0 provider, char c, char d) where T0 : IFormatProvider where T1 : class
		{
			int num = 0;
			long value;
			// c ^ d must equal 90 for Convert.ToInt64 to run, and a null string then converts to
			// 0. Any other pair returns 10.
			switch (((c ^ d) - 90 ^ num))
			{
			case 0:
				value = Convert.ToInt64((string)(object)t, (IFormatProvider)provider);
				break;
			default:
				value = 10L;
				break;
			}
			return value;
		}
	}
}
