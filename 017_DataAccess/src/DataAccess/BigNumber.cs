using System;
using System.Numerics;

namespace DataAccess
{
	/// <summary>
	/// An immutable integer of any size in the manner of java.math.BigInteger, over 015's
	/// App.Messaging.BigNumber2.
	/// </summary>
	internal sealed class BigNumber
	{
		public static readonly BigNumber Zero = new BigNumber(App.Messaging.BigNumber2.Zero);
		public static readonly BigNumber One = new BigNumber(App.Messaging.BigNumber2.One);

		private readonly App.Messaging.BigNumber2 value;

		private BigNumber(App.Messaging.BigNumber2 value)
		{
			this.value = value;
		}

		/// <summary>
		/// The number of the given sign (-1, 0 or 1) whose magnitude is the big-endian bytes.
		/// </summary>
		public BigNumber(int signum, byte[] magnitude)
		{
			value = new App.Messaging.BigNumber2(signum, magnitude);
		}

		/// <summary>
		/// The number of the given two's complement big-endian bytes.
		/// </summary>
		public BigNumber(byte[] bytes)
		{
			value = FromTwosComplement(bytes);
		}

		/// <summary>
		/// The number written in the given radix (2 to 36), with an optional leading minus sign.
		/// </summary>
		public BigNumber(string text, int radix)
		{
			value = Parse(text, radix);
		}

		/// <summary>
		/// A random number from 0 to 2^bits - 1.
		/// </summary>
		public BigNumber(int bits, Random random)
		{
			value = new App.Messaging.BigNumber2(bits, random);
		}

		/// <summary>
		/// A random probable prime of exactly the given bit length.
		/// </summary>
		public BigNumber(int bits, int certainty, Random random)
		{
			value = new App.Messaging.BigNumber2(bits, certainty, random);
		}

		internal static App.Messaging.BigNumber2 FromTwosComplement(byte[] bytes)
		{
			byte[] little = new byte[bytes.Length];
			for (int index = 0; index < bytes.Length; index++)
			{
				little[index] = bytes[bytes.Length - 1 - index];
			}
			return FromInteger(new BigInteger(little));
		}

		internal static App.Messaging.BigNumber2 Parse(string text, int radix)
		{
			if (text == null || radix < 2 || radix > 36)
			{
				throw new FormatException();
			}
			int start = text.StartsWith("-") || text.StartsWith("+") ? 1 : 0;
			if (text.Length == start)
			{
				throw new FormatException(text);
			}
			BigInteger number = BigInteger.Zero;
			for (int index = start; index < text.Length; index++)
			{
				int digit = "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(char.ToLowerInvariant(text[index]));
				if (digit < 0 || digit >= radix)
				{
					throw new FormatException(text);
				}
				number = number * radix + digit;
			}
			return FromInteger(text[0] == '-' ? -number : number);
		}

		private static App.Messaging.BigNumber2 FromInteger(BigInteger number)
		{
			byte[] little = BigInteger.Abs(number).ToByteArray();
			Array.Reverse(little);
			return new App.Messaging.BigNumber2(number.Sign, little);
		}

		public static BigNumber ValueOf(long number)
		{
			return new BigNumber(App.Messaging.BigNumber2.ValueOf(number));
		}

		public BigNumber Add(BigNumber other)
		{
			return new BigNumber(value.Add(other.value));
		}

		public BigNumber Subtract(BigNumber other)
		{
			return new BigNumber(value.Subtract(other.value));
		}

		public BigNumber Multiply(BigNumber other)
		{
			return new BigNumber(value.Multiply(other.value));
		}

		public BigNumber Divide(BigNumber other)
		{
			return new BigNumber(value.Divide(other.value));
		}

		/// <summary>
		/// The remainder from 0 to modulus - 1.
		/// </summary>
		public BigNumber Mod(BigNumber modulus)
		{
			return new BigNumber(value.Mod(modulus.value));
		}

		public BigNumber ModInverse(BigNumber modulus)
		{
			return new BigNumber(value.ModInverse(modulus.value));
		}

		public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
		{
			return new BigNumber(value.ModPow(exponent.value, modulus.value));
		}

		public BigNumber Pow(int exponent)
		{
			return new BigNumber(value.Pow(exponent));
		}

		public BigNumber Gcd(BigNumber other)
		{
			return new BigNumber(value.Gcd(other.value));
		}

		public bool TestBit(int bit)
		{
			return value.TestBit(bit);
		}

		public int CompareTo(BigNumber other)
		{
			return value.CompareTo(other.value);
		}

		public bool IsProbablePrime(int certainty)
		{
			return value.IsProbablePrime(certainty);
		}

		/// <summary>
		/// The bits of the number without its sign.
		/// </summary>
		public int BitLength()
		{
			return value.BitLength();
		}

		public int GetBitLength()
		{
			return value.BitLength();
		}

		public int BitCount()
		{
			return value.BitLength();
		}

		/// <summary>
		/// The low 32 bits.
		/// </summary>
		public int IntValue()
		{
			return value.IntValue();
		}

		public int GetIntValue()
		{
			return value.IntValue();
		}

		public int Sign()
		{
			return value.Signum();
		}

		/// <summary>
		/// Two's complement, big-endian, as few bytes as hold the sign.
		/// </summary>
		public byte[] ToByteArray()
		{
			return value.ToByteArray();
		}

		/// <summary>
		/// The magnitude as unsigned big-endian bytes without a leading zero, as RSAParameters takes
		/// them.
		/// </summary>
		public byte[] GetBytes()
		{
			return value.ToUnsignedByteArray();
		}

		public string ToRadixString(int radix)
		{
			return value.ToString(radix);
		}

		public string ToString(int radix)
		{
			return value.ToString(radix);
		}

		public override bool Equals(object other)
		{
			return other is BigNumber && ((BigNumber)other).value.Equals(value);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
