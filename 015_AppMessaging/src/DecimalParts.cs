/*
 * Holds a decimal number as an unsigned digit string, a power-of-ten exponent and a sign, and
 * turns it into scientific text or into a decimal cut to a given number of digits.
 * ToDecimalWithScale compares GetPrecision with the requested count. It then either parses the
 * scientific form directly or truncates the digits around the decimal point before parsing.
 */
using System.Globalization;
using System.Text;

namespace App.Messaging
{
	public class DecimalParts
	{
		private int exponent = 0;

		private bool positive;

		private BigNumber digits = null;

		private object value;

		public DecimalParts(string digitText, int exponent, bool positive)
		{
			digits = new BigNumber(digitText);
			this.exponent = exponent;
			this.positive = positive;
		}

		public object GetValue()
		{
			return value;
		}

		public int GetExponent()
		{
			return exponent;
		}

		/// <summary>
		/// Counts the digits needed to write the number without an exponent: 123 with exponent 2
		/// gives 5 (12300), with exponent -5 gives 5 (0.00123), and with exponent -1 gives 3
		/// (12.3).
		/// </summary>
		public int GetPrecision()
		{
			int length = digits.ToString().Length;
			if (exponent < 0)
			{
				if (-exponent > length)
				{
					return -exponent;
				}
				return length;
			}
			return length + exponent;
		}

		public bool IsPositive()
		{
			return positive;
		}

		public string ToScientificString()
		{
			StringBuilder builder = new StringBuilder();
			if (!positive)
			{
				builder.Append("-");
			}
			builder.Append(digits.ToString());
			if (exponent != 0)
			{
				if (exponent > 0)
				{
					builder.Append("E+");
					builder.Append(exponent);
				}
				else
				{
					builder.Append("E-");
					builder.Append(-exponent);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// A precision of zero or less gives zero; if the value already fits, it is parsed exactly,
		/// otherwise the digits are truncated, not rounded. Example: digits 12345, exponent -2,
		/// precision 4 give pointPosition 3 and take the last branch, so integer 123 and fraction 4
		/// give 123.4.
		/// </summary>
		public decimal ToDecimalWithScale(int precision)
		{
			if (precision <= 0)
			{
				return decimal.Zero;
			}
			if (GetPrecision() > precision)
			{
				string integerPart;
				string fractionPart;
				string digitText = digits.ToString();
				// pointPosition is where the decimal point falls in the digit string; zero or less
				// means the value is below one and the fraction needs leading zeros.
				int pointPosition = digitText.Length + GetExponent();
				if (pointPosition <= 0)
				{
					integerPart = "0";
					if (precision <= -pointPosition)
					{
						fractionPart = "0";
					}
					else if (precision >= digitText.Length + -pointPosition)
					{
						fractionPart = Zeros(-pointPosition) + digitText;
					}
					else
					{
						fractionPart = Zeros(-pointPosition) + digitText.Substring(0, precision - -pointPosition);
					}
				}
				else if (pointPosition >= digitText.Length)
				{
					fractionPart = "0";
					if (precision <= digitText.Length)
					{
						integerPart = ((digitText.Length != precision) ? digitText.Substring(0, precision) : digitText);
					}
					else if (precision >= pointPosition)
					{
						integerPart = ((pointPosition != digitText.Length) ? (digitText + Zeros(pointPosition - digitText.Length)) : digitText);
					}
					else
					{
						integerPart = digitText + Zeros(precision - digitText.Length);
					}
				}
				else if (precision <= pointPosition)
				{
					integerPart = digitText.Substring(0, (pointPosition != precision) ? precision : pointPosition);
					fractionPart = "0";
				}
				else if (precision >= digitText.Length)
				{
					integerPart = digitText.Substring(0, pointPosition);
					fractionPart = digitText.Substring(pointPosition, digitText.Length - pointPosition);
				}
				else
				{
					integerPart = digitText.Substring(0, pointPosition);
					fractionPart = digitText.Substring(pointPosition, precision - pointPosition);
				}
				return decimal.Parse((IsPositive() ? "" : "-") + integerPart + "." + fractionPart, CultureInfo.InvariantCulture);
			}
			return decimal.Parse(ToScientificString(), NumberStyles.Any);
		}

		private string Zeros(int count)
		{
			StringBuilder builder = new StringBuilder();
			while (count-- > 0)
			{
				builder.Append('0');
			}
			return builder.ToString();
		}
	}
}
