using System;

namespace DataAccess
{
	/// <summary>
	/// An immutable integer of any size in the manner of java.math.BigInteger, over 015's
	/// App.Messaging.BigNumber2.
	/// </summary>
	internal sealed class BigNumber4
	{
		public static readonly BigNumber4 Zero = new BigNumber4(App.Messaging.BigNumber2.Zero);
		public static readonly BigNumber4 One = new BigNumber4(App.Messaging.BigNumber2.One);

		private readonly App.Messaging.BigNumber2 value;

		private BigNumber4(App.Messaging.BigNumber2 value)
		{
			this.value = value;
		}

		/// <summary>
		/// The number of the given sign (-1, 0 or 1) whose magnitude is the big-endian bytes.
		/// </summary>
		public BigNumber4(int signum, byte[] magnitude)
		{
			value = new App.Messaging.BigNumber2(signum, magnitude);
		}

		/// <summary>
		/// The number of the given two's complement big-endian bytes.
		/// </summary>
		public BigNumber4(byte[] bytes)
		{
			value = BigNumber.FromTwosComplement(bytes);
		}

		public BigNumber4(string text, int radix)
		{
			value = BigNumber.Parse(text, radix);
		}

		/// <summary>
		/// A random number from 0 to 2^bits - 1.
		/// </summary>
		public BigNumber4(int bits, Random random)
		{
			value = new App.Messaging.BigNumber2(bits, random);
		}

		/// <summary>
		/// A random probable prime of exactly the given bit length.
		/// </summary>
		public BigNumber4(int bits, int certainty, Random random)
		{
			value = new App.Messaging.BigNumber2(bits, certainty, random);
		}

		public static BigNumber4 ValueOf(long number)
		{
			return new BigNumber4(App.Messaging.BigNumber2.ValueOf(number));
		}

		public BigNumber4 Add(BigNumber4 other)
		{
			return new BigNumber4(value.Add(other.value));
		}

		public BigNumber4 Subtract(BigNumber4 other)
		{
			return new BigNumber4(value.Subtract(other.value));
		}

		public BigNumber4 Multiply(BigNumber4 other)
		{
			return new BigNumber4(value.Multiply(other.value));
		}

		public BigNumber4 Divide(BigNumber4 other)
		{
			return new BigNumber4(value.Divide(other.value));
		}

		/// <summary>
		/// The remainder from 0 to modulus - 1.
		/// </summary>
		public BigNumber4 Mod(BigNumber4 modulus)
		{
			return new BigNumber4(value.Mod(modulus.value));
		}

		public BigNumber4 ModInverse(BigNumber4 modulus)
		{
			return new BigNumber4(value.ModInverse(modulus.value));
		}

		public BigNumber4 ModPow(BigNumber4 exponent, BigNumber4 modulus)
		{
			return new BigNumber4(value.ModPow(exponent.value, modulus.value));
		}

		public BigNumber4 Pow(int exponent)
		{
			return new BigNumber4(value.Pow(exponent));
		}

		public BigNumber4 Gcd(BigNumber4 other)
		{
			return new BigNumber4(value.Gcd(other.value));
		}

		public bool TestBit(int bit)
		{
			return value.TestBit(bit);
		}

		public bool IsProbablePrime(int certainty)
		{
			return value.IsProbablePrime(certainty);
		}

		public int CompareTo(BigNumber4 other)
		{
			return value.CompareTo(other.value);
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

		public int GetBitCount()
		{
			return value.BitLength();
		}

		public int Signum()
		{
			return value.Signum();
		}

		public int GetSign()
		{
			return value.Signum();
		}

		/// <summary>
		/// The low 32 bits.
		/// </summary>
		public int IntValue()
		{
			return value.IntValue();
		}

		/// <summary>
		/// Two's complement, big-endian, as few bytes as hold the sign.
		/// </summary>
		public byte[] ToByteArray()
		{
			return value.ToByteArray();
		}

		/// <summary>
		/// The magnitude as unsigned big-endian bytes without a leading zero.
		/// </summary>
		public byte[] GetBytes()
		{
			return value.ToUnsignedByteArray();
		}

		public override bool Equals(object other)
		{
			return other is BigNumber4 && ((BigNumber4)other).value.Equals(value);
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
