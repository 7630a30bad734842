using System;
using System.Numerics;

namespace App.Messaging
{
	/// <summary>
	/// An immutable integer of any size in the manner of java.math.BigInteger, over
	/// System.Numerics.BigInteger, for the RSA, DSA and prime-search code. (BigNumber2 is the
	/// same kind of number.)
	/// </summary>
	internal sealed class BigNumber : IComparable
	{
		public static readonly BigNumber Zero = new BigNumber(BigInteger.Zero);
		public static readonly BigNumber One = new BigNumber(BigInteger.One);

		private readonly BigInteger value;

		private BigNumber(BigInteger value)
		{
			this.value = value;
		}

		/// <summary>
		/// A decimal number.
		/// </summary>
		public BigNumber(string text)
		{
			value = BigInteger.Parse(text, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The number of the given two's complement big-endian bytes.
		/// </summary>
		public BigNumber(byte[] bytes)
		{
			byte[] little = new byte[bytes.Length];
			for (int index = 0; index < bytes.Length; index++)
			{
				little[index] = bytes[bytes.Length - 1 - index];
			}
			value = new BigInteger(little);
		}

		/// <summary>
		/// The number of the given sign (-1, 0 or 1) whose magnitude is the big-endian bytes.
		/// </summary>
		public BigNumber(int signum, byte[] magnitude)
		{
			BigInteger number = FromMagnitude(magnitude);
			if (signum < -1 || signum > 1 || (signum == 0 && !number.IsZero))
			{
				throw new FormatException("Invalid signum value");
			}
			value = signum < 0 ? -number : number;
		}

		/// <summary>
		/// A random number from 0 to 2^bits - 1.
		/// </summary>
		public BigNumber(int bits, Random random)
		{
			value = RandomBits(bits, random);
		}

		/// <summary>
		/// A random probable prime of exactly the given bit length; the chance that it is
		/// composite is below 2^-certainty.
		/// </summary>
		public BigNumber(int bits, int certainty, Random random)
		{
			if (bits < 2)
			{
				throw new ArithmeticException("bitLength < 2");
			}
			while (true)
			{
				BigInteger candidate = RandomBits(bits, random) | BigInteger.One | (BigInteger.One << (bits - 1));
				if (IsProbablePrime(candidate, certainty, random))
				{
					value = candidate;
					return;
				}
			}
		}

		private static BigInteger FromMagnitude(byte[] magnitude)
		{
			byte[] little = new byte[magnitude.Length + 1];
			for (int index = 0; index < magnitude.Length; index++)
			{
				little[index] = magnitude[magnitude.Length - 1 - index];
			}
			return new BigInteger(little);
		}

		private static BigInteger RandomBits(int bits, Random random)
		{
			if (bits < 0)
			{
				throw new ArgumentException("numBits must be non-negative");
			}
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

		public static BigNumber ValueOf(long number)
		{
			return new BigNumber(new BigInteger(number));
		}

		/// <summary>
		/// The magnitude as big-endian 32-bit words without leading zero words (empty for 0).
		/// </summary>
		public int[] MagnitudeWords
		{
			get
			{
				byte[] bytes = MagnitudeBytes();
				int start = 0;
				while (start < bytes.Length && bytes[start] == 0)
				{
					start++;
				}
				int count = bytes.Length - start;
				int[] words = new int[(count + 3) / 4];
				for (int index = 0; index < count; index++)
				{
					int word = words.Length - 1 - index / 4;
					words[word] |= bytes[bytes.Length - 1 - index] << (8 * (index % 4));
				}
				return words;
			}
		}

		public BigNumber Add(BigNumber other)
		{
			return new BigNumber(value + other.value);
		}

		public BigNumber Subtract(BigNumber other)
		{
			return new BigNumber(value - other.value);
		}

		public BigNumber Multiply(BigNumber other)
		{
			return new BigNumber(value * other.value);
		}

		/// <summary>
		/// The quotient, rounded toward zero.
		/// </summary>
		public BigNumber Divide(BigNumber other)
		{
			return new BigNumber(BigInteger.Divide(value, other.value));
		}

		/// <summary>
		/// The remainder from 0 to modulus - 1; the modulus must be positive.
		/// </summary>
		public BigNumber Mod(BigNumber modulus)
		{
			if (modulus.value.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			BigInteger remainder = BigInteger.Remainder(value, modulus.value);
			return new BigNumber(remainder.Sign < 0 ? remainder + modulus.value : remainder);
		}

		/// <summary>
		/// The greatest common divisor (0 when both are 0).
		/// </summary>
		public BigNumber Gcd(BigNumber other)
		{
			return new BigNumber(BigInteger.GreatestCommonDivisor(value, other.value));
		}

		/// <summary>
		/// this^exponent mod modulus; a negative exponent takes the inverse first.
		/// </summary>
		public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
		{
			if (exponent.value.Sign < 0)
			{
				return ModInverse(modulus).ModPow(new BigNumber(-exponent.value), modulus);
			}
			return new BigNumber(BigInteger.ModPow(Mod(modulus).value, exponent.value, modulus.value));
		}

		/// <summary>
		/// The x with this * x = 1 modulo modulus; ArithmeticException when there is none.
		/// </summary>
		public BigNumber ModInverse(BigNumber modulus)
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
			return new BigNumber(oldS).Mod(modulus);
		}

		public BigNumber Pow(int exponent)
		{
			if (exponent < 0)
			{
				throw new ArithmeticException("Negative exponent");
			}
			return new BigNumber(BigInteger.Pow(value, exponent));
		}

		/// <summary>
		/// this * 2^bits (a negative count shifts right).
		/// </summary>
		public BigNumber ShiftLeft(int bits)
		{
			return new BigNumber(bits >= 0 ? value << bits : value >> -bits);
		}

		public int CompareTo(BigNumber other)
		{
			return value.CompareTo(other.value);
		}

		public int CompareTo(object other)
		{
			return CompareTo((BigNumber)other);
		}

		/// <summary>
		/// The bit of the two's complement form (bit 0 is the lowest).
		/// </summary>
		public bool TestBit(int bit)
		{
			if (bit < 0)
			{
				throw new ArithmeticException("Negative bit address");
			}
			return !((value >> bit) & BigInteger.One).IsZero;
		}

		/// <summary>
		/// The bits of the number without its sign.
		/// </summary>
		public int BitLength()
		{
			BigInteger magnitude = value.Sign < 0 ? -value - BigInteger.One : value;
			if (magnitude.IsZero)
			{
				return 0;
			}
			byte[] bytes = magnitude.ToByteArray();
			int top = bytes.Length - 1;
			while (top > 0 && bytes[top] == 0)
			{
				top--;
			}
			int bits = 8 * top;
			for (int rest = bytes[top]; rest != 0; rest >>= 1)
			{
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
		/// Two's complement, big-endian, as few bytes as hold the sign.
		/// </summary>
		public byte[] ToByteArray()
		{
			byte[] bytes = value.ToByteArray();
			Array.Reverse(bytes);
			return bytes;
		}

		private byte[] MagnitudeBytes()
		{
			byte[] bytes = BigInteger.Abs(value).ToByteArray();
			Array.Reverse(bytes);
			return bytes;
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

		/// <summary>
		/// Miller-Rabin: false when the number is surely composite, true when the chance that it
		/// is composite is below 2^-certainty (a certainty of 0 or less always gives true).
		/// </summary>
		public bool IsProbablePrime(int certainty)
		{
			return IsProbablePrime(certainty, new Random());
		}

		public bool IsProbablePrime(int certainty, Random random)
		{
			if (certainty <= 0)
			{
				return true;
			}
			return IsProbablePrime(BigInteger.Abs(value), certainty, random);
		}

		private static bool IsProbablePrime(BigInteger n, int certainty, Random random)
		{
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
			int rounds = Math.Max(1, (certainty + 1) / 2);
			byte[] bytes = n.ToByteArray();
			for (int round = 0; round < rounds; round++)
			{
				random.NextBytes(bytes);
				bytes[bytes.Length - 1] &= 0x7F;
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

		public override bool Equals(object other)
		{
			return other is BigNumber && ((BigNumber)other).value == value;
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
