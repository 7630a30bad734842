/*
 * Keeps a cipher's parameters in two forms, chosen by Capacity. For 24577, Header holds raw bytes.
 * For 24578, Header is rebuilt from BitCount, Term, leftCount and offset, or split back into them.
 * The setters and RestoreState keep those fields and Header in step, and GetByteLength and
 * ReadPayloadInt read sizes from whichever form applies. Transform uses that byte length to lay
 * out a prefixed x/y encoding, and IsValid checks ranges and that all six byte arrays are present
 * and non-empty.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class CipherState2
	{
		/// <summary>
		/// Negative values are ignored silently; for Capacity 24578 the new count immediately
		/// regenerates Header through BuildPayload.
		/// </summary>
		public void SetLeftCount(int value)
		{
			if (value < 0)
			{
				return;
			}
			leftCount = value;
			if (Capacity == 24578)
			{
				BuildPayload();
			}
		}

		/// <summary>
		/// Same rule as SetLeftCount, but the value is stored into offset.
		/// </summary>
		public void SetRightCount(int value)
		{
			if (value < 0)
			{
				return;
			}
			offset = value;
			if (Capacity == 24578)
			{
				BuildPayload();
			}
		}

		public void RestoreState(byte[] value)
		{
			Header = StringDecoder.CloneBytes(value);
			// An empty input resets all four components to zero and leaves Header empty.
			if (Header.Length == 0)
			{
				this.state.BitCount = 0;
				this.state.Term = 0;
				leftCount = 0;
				offset = 0;
				return;
			}
			if (Capacity != 24578)
			{
				return;
			}
			BigNumber2 number = new BigNumber2();
			BigNumber2.FromBytes(Header, number);
			// The one-element arrays carry the current values in and let ScanBits write results
			// back, which are then copied into the fields.
			int[] bitCount = new int[] { this.state.BitCount };
			int[] term = new int[] { this.state.Term };
			int[] left = new int[] { leftCount };
			int[] right = new int[] { offset };
			BinaryFieldMath.ScanBits(number, bitCount, term, left, right);
			this.state.BitCount = bitCount[0];
			this.state.Term = term[0];
			leftCount = left[0];
			offset = right[0];
		}

		public int ReadPayloadInt()
		{
			if (Capacity == 24578)
			{
				return this.state.BitCount;
			}
			return CountSignificantBits(Header);
		}

		public int GetByteLength()
		{
			if (Capacity == 24577)
			{
				return Header.Length;
			}
			// Rounds bits up to whole bytes, e.g. BitCount 163 gives (163 + 7) >> 3 = 21.
			return this.state.BitCount + 7 >> 3;
		}

		public bool IsValid()
		{
			if (this.state.Level < 0 || this.state.Level > 80)
			{
				return false;
			}
			if (Capacity != 24577 && Capacity != 24578)
			{
				return false;
			}
			if (Flags < 24832 || Flags > 24842)
			{
				return false;
			}
			if (Key == null || Key.Length == 0 || this.Iv == null || this.Iv.Length == 0)
			{
				return false;
			}
			if (Header == null || Header.Length == 0 || Checksum == null || Checksum.Length == 0)
			{
				return false;
			}
			if (this.Footer == null || this.Footer.Length == 0 || Tag == null || Tag.Length == 0)
			{
				return false;
			}
			return true;
		}

		private void BuildPayload()
		{
			BigNumber2 number = new BigNumber2();
			BinaryFieldMath.SetBitLength(number, this.state.BitCount, this.state.Term, leftCount, offset);
			// The byte count is the number's bit length rounded up, so Header gets no extra
			// leading bytes.
			int num = (BigNumber2.BitLength(number) + 7) / 8;
			Header = BinaryFieldMath.ToFixedBytes(number, num);
		}

		public static byte[] Transform(byte[] xBytes, byte[] yBytes, CipherState2 cipher, bool compressed, bool hybrid)
		{
			if (cipher == null)
			{
				throw new CryptographicException(ResponseParser.DecodeStringFromTable(4, 851929370, 'à'));
			}
			int num = cipher.GetByteLength();
			int num2 = xBytes.Length;
			int num3 = yBytes.Length;
			// Each coordinate must be 1 to num bytes long; shorter ones are left-padded with zeros
			// below.
			if (num2 <= 0 || num3 <= 0 || num2 > num || num3 > num)
			{
				throw new CryptographicException(ResponseParser.DecodeStringAlternate(1, 333556315, '4'));
			}
			int length;
			// With num 32, compressed non-hybrid output is 33 bytes and every other mode is 65.
			if (compressed && !hybrid)
			{
				length = 1 + num;
			}
			else
			{
				length = 1 + (num << 1);
			}
			int prefix;
			if (!compressed)
			{
				prefix = 0;
			}
			else if (cipher.Capacity == 24577)
			{
				prefix = yBytes[num3 - 1] & 1;
			}
			else if (cipher.Capacity == 24578)
			{
				BigNumber2 x = new BigNumber2();
				BigNumber2 y = new BigNumber2();
				BigNumber2 header = new BigNumber2();
				BigNumber2.FromBytes(xBytes, x);
				BigNumber2.FromBytes(yBytes, y);
				BigNumber2.FromBytes(cipher.Header, header);
				prefix = BinaryFieldMath.ModularBit(x, y, header, cipher.Flags);
			}
			else
			{
				throw new CryptographicException(DaemonDataSourceFactory.ResolveName('ç', 0, 1485167223, typeof(SecureRandom)));
			}
			// The final prefix is 4 when uncompressed, otherwise the computed bit plus 6 (hybrid)
			// or 2, e.g. compressed with an odd last y byte gives 3.
			if (!compressed)
			{
				prefix = 4;
			}
			else if (hybrid)
			{
				prefix += 6;
			}
			else
			{
				prefix += 2;
			}
			byte[] array = new byte[length];
			array[0] = (byte)prefix;
			for (int i = 1; i < num - num2; i++)
			{
				array[i] = 0;
			}
			// x is right-aligned in bytes 1..num, so shorter inputs keep leading zeros.
			Array.Copy(xBytes, 0, array, 1 + num - num2, num2);
			if (compressed && !hybrid)
			{
				return array;
			}
			for (int i = 1; i <= num - num3; i++)
			{
				array[num + i] = 0;
			}
			// y is right-aligned in the last num bytes of the array.
			Array.Copy(yBytes, 0, array, length - num3, num3);
			return array;
		}

		public static void InitializeBuffer(byte[] data, BigNumber2 template, ref BigNumber2 result)
		{
			BigNumber2.ReadBytesInto(data, 0, data.Length, result);
			if (template == null)
			{
				return;
			}
			// Pads result with zero words up to template.Length; if result is already longer,
			// Length is cut down to template.Length instead.
			int num = result.Length;
			while (num < template.Length)
			{
				result.Words[num] = 0u;
				num++;
			}
			result.Length = template.Length;
		}
	}
}
