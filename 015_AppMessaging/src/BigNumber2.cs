using System;
using System.Numerics;

namespace App.Messaging
{
	/// <summary>
	/// An immutable integer of any size in the manner of java.math.BigInteger, over
	/// System.Numerics.BigInteger.
	/// </summary>
	internal sealed class BigNumber2 : IComparable
	{
		public static readonly BigNumber2 Zero = new BigNumber2(BigInteger.Zero);
		public static readonly BigNumber2 One = new BigNumber2(BigInteger.One);

		private readonly BigInteger value;

		private BigNumber2(BigInteger value)
		{
			this.value = value;
		}

		/// <summary>
		/// A decimal number.
		/// </summary>
		public BigNumber2(string text)
		{
			value = BigInteger.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The number of the given sign (-1, 0 or 1) whose magnitude is the big-endian bytes.
		/// </summary>
		public BigNumber2(int signum, byte[] magnitude)
		{
			byte[] little = new byte[magnitude.Length + 1];
			for (int index = 0; index < magnitude.Length; index++)
			{
				little[index] = magnitude[magnitude.Length - 1 - index];
			}
			BigInteger number = new BigInteger(little);
			value = signum < 0 ? -number : (signum == 0 ? BigInteger.Zero : number);
		}

		/// <summary>
		/// A random number from 0 to 2^bits - 1.
		/// </summary>
		public BigNumber2(int bits, Random random)
		{
			value = RandomBits(bits, random);
		}

		/// <summary>
		/// A random probable prime of exactly the given bit length.
		/// </summary>
		public BigNumber2(int bits, int certainty, Random random)
		{
			while (true)
			{
				BigInteger candidate = RandomBits(bits, random) | BigInteger.One | (BigInteger.One << (bits - 1));
				if (new BigNumber2(candidate).IsProbablePrime(certainty))
				{
					value = candidate;
					return;
				}
			}
		}

		private static BigInteger RandomBits(int bits, Random random)
		{
			int length = (bits + 7) / 8;
			byte[] bytes = new byte[length + 1];
			random.NextBytes(bytes);
			bytes[length] = 0;
			if (bits % 8 != 0)
			{
				bytes[length - 1] &= (byte)((1 << (bits % 8)) - 1);
			}
			return new BigInteger(bytes);
		}

		public static BigNumber2 ValueOf(long number)
		{
			return new BigNumber2(new BigInteger(number));
		}

		public BigNumber2 Add(BigNumber2 other)
		{
			return new BigNumber2(value + other.value);
		}

		public BigNumber2 Subtract(BigNumber2 other)
		{
			return new BigNumber2(value - other.value);
		}

		public BigNumber2 Multiply(BigNumber2 other)
		{
			return new BigNumber2(value * other.value);
		}

		public BigNumber2 Divide(BigNumber2 other)
		{
			return new BigNumber2(BigInteger.Divide(value, other.value));
		}

		/// <summary>
		/// The remainder from 0 to modulus - 1.
		/// </summary>
		public BigNumber2 Mod(BigNumber2 modulus)
		{
			BigInteger remainder = BigInteger.Remainder(value, modulus.value);
			return new BigNumber2(remainder.Sign < 0 ? remainder + modulus.value : remainder);
		}

		public BigNumber2 Pow(int exponent)
		{
			return new BigNumber2(BigInteger.Pow(value, exponent));
		}

		public BigNumber2 ModPow(BigNumber2 exponent, BigNumber2 modulus)
		{
			if (exponent.value.Sign < 0)
			{
				return ModInverse(modulus).ModPow(new BigNumber2(-exponent.value), modulus);
			}
			return new BigNumber2(BigInteger.ModPow(Mod(modulus).value, exponent.value, modulus.value));
		}

		/// <summary>
		/// The x with this * x = 1 modulo modulus; ArithmeticException when there is none.
		/// </summary>
		public BigNumber2 ModInverse(BigNumber2 modulus)
		{
			BigInteger m = modulus.value;
			BigInteger a = Mod(modulus).value;
			BigInteger oldR = a, r = m, oldS = BigInteger.One, s = BigInteger.Zero;
			while (!r.IsZero)
			{
				BigInteger quotient = BigInteger.Divide(oldR, r);
				BigInteger next = oldR - quotient * r;
				oldR = r;
				r = next;
				next = oldS - quotient * s;
				oldS = s;
				s = next;
			}
			if (!oldR.IsOne)
			{
				throw new ArithmeticException("BigInteger not invertible.");
			}
			return new BigNumber2(oldS).Mod(modulus);
		}

		public BigNumber2 Gcd(BigNumber2 other)
		{
			return new BigNumber2(BigInteger.GreatestCommonDivisor(value, other.value));
		}

		public BigNumber2 ShiftLeft(int bits)
		{
			return new BigNumber2(value << bits);
		}

		public int CompareTo(BigNumber2 other)
		{
			return value.CompareTo(other.value);
		}

		public int CompareTo(object other)
		{
			return CompareTo((BigNumber2)other);
		}

		public int Signum()
		{
			return value.Sign;
		}

		public bool TestBit(int bit)
		{
			return !((value >> bit) & BigInteger.One).IsZero;
		}

		/// <summary>
		/// The bits of the number without its sign.
		/// </summary>
		public int BitLength()
		{
			BigInteger magnitude = value.Sign < 0 ? -value - BigInteger.One : value;
			int bits = 0;
			while (!magnitude.IsZero)
			{
				magnitude >>= 1;
				bits++;
			}
			return bits;
		}

		/// <summary>
		/// The low 32 bits.
		/// </summary>
		public int IntValue()
		{
			return (int)(uint)(value & uint.MaxValue);
		}

		/// <summary>
		/// Miller-Rabin with enough rounds for a chance of error below 2^-certainty.
		/// </summary>
		public bool IsProbablePrime(int certainty)
		{
			BigInteger n = BigInteger.Abs(value);
			if (n < 2)
			{
				return false;
			}
			if (n < 4)
			{
				return true;
			}
			if (n.IsEven)
			{
				return false;
			}
			BigInteger d = n - 1;
			int shifts = 0;
			while (d.IsEven)
			{
				d >>= 1;
				shifts++;
			}
			Random random = new Random();
			int rounds = Math.Max(1, (certainty + 1) / 2);
			byte[] bytes = n.ToByteArray();
			for (int round = 0; round < rounds; round++)
			{
				random.NextBytes(bytes);
				bytes[bytes.Length - 1] = 0;
				BigInteger a = BigInteger.Remainder(new BigInteger(bytes), n - 3) + 2;
				BigInteger x = BigInteger.ModPow(a, d, n);
				if (x.IsOne || x == n - 1)
				{
					continue;
				}
				bool composite = true;
				for (int step = 1; step < shifts; step++)
				{
					x = BigInteger.ModPow(x, 2, n);
					if (x == n - 1)
					{
						composite = false;
						break;
					}
				}
				if (composite)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Two's complement, big-endian, as few bytes as hold the sign.
		/// </summary>
		public byte[] ToByteArray()
		{
			byte[] little = value.ToByteArray();
			Array.Reverse(little);
			return little;
		}

		/// <summary>
		/// The magnitude as unsigned big-endian bytes without a leading zero.
		/// </summary>
		public byte[] ToUnsignedByteArray()
		{
			byte[] bytes = BigInteger.Abs(value).ToByteArray();
			int length = bytes.Length;
			if (length > 1 && bytes[length - 1] == 0)
			{
				length--;
			}
			byte[] result = new byte[length];
			for (int index = 0; index < length; index++)
			{
				result[index] = bytes[length - 1 - index];
			}
			return result;
		}

		/// <summary>
		/// The number in the given radix (2 to 36), lowercase digits, a minus sign when negative.
		/// </summary>
		public string ToString(int radix)
		{
			if (value.IsZero)
			{
				return "0";
			}
			BigInteger rest = BigInteger.Abs(value);
			System.Text.StringBuilder digits = new System.Text.StringBuilder();
			while (!rest.IsZero)
			{
				int digit = (int)BigInteger.Remainder(rest, radix);
				digits.Insert(0, "0123456789abcdefghijklmnopqrstuvwxyz"[digit]);
				rest = BigInteger.Divide(rest, radix);
			}
			if (value.Sign < 0)
			{
				digits.Insert(0, '-');
			}
			return digits.ToString();
		}

		public override bool Equals(object other)
		{
			return other is BigNumber2 && ((BigNumber2)other).value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
