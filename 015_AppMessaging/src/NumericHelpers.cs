/*
 * Static numeric helpers for parsing, rounding, random values and raising localized cast errors.
 * The TryParse methods report success through their return value and hand the number back in
 * element 0 of an array the caller supplies. The Throw methods build their messages through
 * ErrorMessages2.
 */
using System;


namespace App.Messaging
{
	internal class NumericHelpers
	{
		/// <summary>
		/// Every exception is swallowed, so null or unparsable text, or a null or empty result
		/// array, just returns false. result[0] is written only on success, and parsing uses the
		/// current culture.
		/// </summary>
		public static bool TryParseDouble(string text, double[] result)
		{
			bool parsed = false;
			try
			{
				result[0] = double.Parse(text);
				parsed = true;
			}
			catch (System.Exception)
			{
			}
			return parsed;
		}
		public static bool TryParseInt(string text, int[] result)
		{
			bool parsed = false;
			try
			{
				result[0] = int.Parse(text);
				parsed = true;
			}
			catch (System.Exception)
			{
			}
			return parsed;
		}
		public static bool TryParseFloat(string text, float[] result)
		{
			bool parsed = false;
			try
			{
				result[0] = float.Parse(text);
				parsed = true;
			}
			catch (System.Exception)
			{
			}
			return parsed;
		}
		public static double NextRandom()
		{
			// Each call seeds a new Random from the clock, so calls within the same millisecond
			// return the same value.
			return NumericHelpers.SeededRandom(Clock.CurrentTimeMillis());
		}
		public static double SeededRandom(long seed)
		{
			System.Random random = new System.Random((int)(seed));
			return random.NextDouble();
		}
		/// <summary>
		/// Negative digits round to tens, hundreds and so on: RoundToDigits(-2, 1250) divides to
		/// 12.5, rounds that to 13 and returns 1300.
		/// </summary>
		public static double RoundToDigits(int digits, double value)
		{
			if (digits == 0)
			{
				return NumericHelpers.RoundHalfAway(value);
			}
			double factor;
			if (digits > 0)
			{
				factor = System.Math.Pow(10d, (double)digits);
				return NumericHelpers.RoundHalfAway(value * factor) / factor;
			}
			double divisor = System.Math.Pow(10d, (double)System.Math.Abs(digits));
			return NumericHelpers.RoundHalfAway(value / divisor) * divisor;
		}
		/// <summary>
		/// Rounds halves away from zero, unlike the default of Math.Round: -2.5 becomes -3 and 2.5
		/// becomes 3.
		/// </summary>
		public static double RoundHalfAway(double value)
		{
			int sign = value < 0d ? -1 : 1;
			value = System.Math.Abs(value);
			return sign * System.Math.Floor(value + 0.5);
		}
		public static double CeilingValue(double value)
		{
			return System.Math.Ceiling(value);
		}
		/// <summary>
		/// Scales like RoundToDigits but floors toward negative infinity: FloorToDigits(1, -1.25)
		/// gives -13 / 10 = -1.3.
		/// </summary>
		public static double FloorToDigits(int digits, double value)
		{
			if (digits == 0)
			{
				return System.Math.Floor(value);
			}
			double factor;
			if (digits > 0)
			{
				factor = System.Math.Pow(10d, (double)digits);
				return System.Math.Floor(value * factor) / factor;
			}
			double divisor = System.Math.Pow(10d, (double)System.Math.Abs(digits));
			return System.Math.Floor(value / divisor) * divisor;
		}
		public static double RadiansToDegrees(double value)
		{
			return value * 57.29577951308232;
		}
		public static double DegreesToRadians(double value)
		{
			return value * 0.017453292519943295;
		}
		/// <summary>
		/// The literal must stay identical to ErrorMessages2.CastToFloatFailedMessage, or the
		/// Japanese text is not found; the same holds for the other throw helpers.
		/// </summary>
		public static void ThrowCastToFloat(string source, string value)
		{
			throw ErrorMessages2.CreateException(source, "Unable to cast [{0}] to a float.", new Object[]{value});
		}
		public static void ThrowCastToInteger(string source, string value)
		{
			throw ErrorMessages2.CreateException(source, "Unable to cast [{0}] to an integer.", new Object[]{value});
		}
		public static void ThrowCastToNumber(string source, string value)
		{
			throw ErrorMessages2.CreateException(source, "Unable to cast [{0}] to number.", new Object[]{value});
		}
		public static void ThrowPositiveRequired(string source, string value)
		{
			throw ErrorMessages2.CreateException(source, "This argument requires a positive number. Provided: [{0}].", new Object[]{value});
		}
		/// <summary>
		/// Truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public static long ToLong(double value)
		{
			return (long)value;
		}
	}
}
