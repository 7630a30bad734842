/*
 * Runs a modular-exponentiation key agreement: a modulus (Buffer) and base (Input) are chosen, a
 * random exponent (Current) produces this side's public value, and the peer's value raised to the
 * same exponent gives the shared Result. The usual order is ProcessMessage (or SetBuffer,
 * SetInputBytes and Finish), then FeedBytes with the peer's value, then GetOutputBytes. The two
 * nested subclasses differ only in which of ForwardState and ReverseState holds the local value
 * and which holds the peer's.
 */
using System;
using DataAccess;

namespace DataAccess
{
	internal abstract class BlockHashBase
	{
		protected internal BigNumber Buffer = null;

		protected internal BigNumber Input = null;

		protected internal BigNumber Current = null;

		protected internal BigNumber Result = null;

		protected internal BigNumber ForwardState = null;

		protected internal BigNumber ReverseState = null;

		protected internal BigNumber Spare = null;

		protected internal int BitLength;

		protected internal int RoundIndex = 0;

		public static string PrimaryLabel;

		public static string SecondaryLabel;

		public static string TertiaryLabel;

		public static string QuaternaryLabel;

		public static string QuinaryLabel;

		public static string SenaryLabel;

		public static int[] KeySizes;

		public static string[] KeySizeNames;

		public static int[] BlockSizes;

		public static string[] BlockSizeNames;

		public abstract byte[] ReadForward();

		public abstract void WriteForward(BigNumber value);

		public abstract void WriteReverse(BigNumber value);

		public abstract void ComputeResult();

		public int GetRoundIndex()
		{
			int result = RoundIndex;
			return result;
		}

		public byte[] GetInputBytes()
		{
			object obj = Input.ToByteArray();
			return obj as byte[];
		}

		public void SetInputBytes(byte[] data)
		{
			Input = new BigNumber(1, data);
		}

		public byte[] GetBufferBytes()
		{
			object obj = Buffer.ToByteArray();
			return obj as byte[];
		}

		public void SetBuffer(byte[] data)
		{
			// BitLength follows the byte count, so a 128-byte modulus gives 1024 and Finish then
			// draws a 128-byte exponent.
			BitLength = data.Length * 8;
			Buffer = new BigNumber(1, data);
		}

		public void Finish()
		{
			this.PadBlock(BitLength);
		}

		public virtual void PadBlock(int bits)
		{
			// The random exponent is bits / 8 bytes long, taken as a positive number.
			this.ProcessBlock(new BigNumber(1, CryptoHelpers.CreateRandomBytes(bits / 8)));
		}

		public void ProcessBlock(BigNumber value)
		{
			Current = value;
			// Local public value is Input^Current mod Buffer; Current is kept because
			// ComputeResult reuses it.
			this.WriteForward(Input.ModPow(this.Current, this.Buffer));
		}

		public virtual void FeedBytes(byte[] data)
		{
			BigNumber number = new BigNumber(1, data);
			// Stores the peer's public value; it must arrive before the first GetOutputBytes call,
			// which caches Result.
			this.WriteReverse(number);
		}

		public void ProcessMessage(bool useShortModulus, int size, bool extended)
		{
			// In extended mode the caller's size is kept as RoundIndex and the size that is
			// compared is the mapped code value.
			if (extended)
			{
				RoundIndex = size;
				size = CipherTables.MapCodeValue(RoundIndex);
			}
			Buffer = new BigNumber(extended ? SecondaryLabel : PrimaryLabel, 16);
			BitLength = extended ? 2048 : 1024;
			// Table search runs only above the default; index 0 of each table equals the default,
			// so the loop starts at 1. Example: non-extended size 3072 matches KeySizes[3] and
			// loads KeySizeNames[3] with BitLength 3072, while an unlisted size such as 5000 keeps
			// the 1024-bit default.
			if (size > BitLength)
			{
				int[] sizes = extended ? BlockSizes : KeySizes;
				string[] names = extended ? BlockSizeNames : KeySizeNames;
				for (int i = 1; i < sizes.Length; i++)
				{
					if (size != sizes[i])
					{
						continue;
					}
					Buffer = new BigNumber(names[i], 16);
					BitLength = sizes[i];
					break;
				}
			}
			// Applied last, so it overrides any size picked above.
			if (useShortModulus)
			{
				Buffer = new BigNumber(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\0', 278933782), 16);
				BitLength = 512;
			}
			Input = new BigNumber(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0003', 278967180), 10);
			this.Finish();
		}

		public virtual byte[] GetOutputBytes()
		{
			// Result is computed once and reused by later calls.
			if (Result == null)
			{
				this.ComputeResult();
			}
			System.Array array = Result.ToByteArray();
			return (byte[])array;
		}

		public virtual byte[] GetTruncatedOutput()
		{
			// Output is resized to the modulus length, e.g. 2048 bits gives 256 bytes.
			System.Array result = CryptoHelpers.ResizeBytes(this.GetOutputBytes(), BitLength / 8);
			return result as byte[];
		}

		public int GetBitLength()
		{
			int result = BitLength;
			return result;
		}

		public virtual byte[] GetFixedOutput()
		{
			// Fixes the local public value to the modulus length in the same way.
			object obj = CryptoHelpers.ResizeBytes(this.ReadForward(), BitLength / 8);
			return (byte[])obj;
		}

		public static BlockHashBase CreateForward()
		{
			object obj = new BlockHashBase.ForwardDigest();
			return obj as BlockHashBase;
		}

		public static BlockHashBase CreateReverse()
		{
			object obj = new BlockHashBase.ReverseDigest();
			return obj as BlockHashBase;
		}

		public static BlockHashBase CreateCombined()
		{
			return new BlobSessionStore();
		}

		static BlockHashBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
			PrimaryLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(1, 2, 675231736);
			SecondaryLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675231480);
			TertiaryLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675229922);
			QuaternaryLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(3, 3, 675220960);
			QuinaryLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 2, 675219948);
			SenaryLabel = nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675219432);
			// Each size sits at the same index as its hexadecimal modulus string in the paired
			// names array.
			KeySizes = new int[7] { 1024, 1536, 2048, 3072, 4096, 6144, 8192 };
			KeySizeNames = new string[7]
			{
				PrimaryLabel,
				ReturnValueCommand.DecodeTableEntry(1079429658, 28, 1, 1L),
				MelmeTro.core.ConnectionOption.DecodeString(12, 1116057488, 8),
				ReturnValueCommand.DecodeTableEntry(1079430047, 7, 1, 5L),
				MelmeTro.core.ConnectionOption.DecodeString(8, 1116056965, 2),
				ReturnValueCommand.DecodeTableEntry(1079430895, 24, 3, 7L),
				MelmeTro.core.ConnectionOption.DecodeString(5, 1116055049, 8)
			};
			BlockSizes = new int[5] { 2048, 3072, 4096, 6144, 8192 };
			BlockSizeNames = new string[5]
			{
				SecondaryLabel,
				TertiaryLabel,
				QuaternaryLabel,
				QuinaryLabel,
				SenaryLabel
			};
		}

		private sealed class ForwardDigest : BlockHashBase
		{
			public override byte[] ReadForward()
			{
				object obj = ForwardState.ToByteArray();
				return (byte[])obj;
			}

			public override void WriteForward(BigNumber value)
			{
				ForwardState = value;
			}

			public override void WriteReverse(BigNumber value)
			{
				ReverseState = value;
			}

			public override void ComputeResult()
			{
				// Peer value^Current mod Buffer, so both sides reach the same number from their
				// own exponents.
				Result = ReverseState.ModPow(Current, Buffer);
			}

			static ForwardDigest()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}

		private sealed class ReverseDigest : BlockHashBase
		{
			public override byte[] ReadForward()
			{
				System.Array result = this.ReverseState.ToByteArray();
				return result as byte[];
			}

			public override void WriteForward(BigNumber value)
			{
				// The roles of the two state fields are swapped relative to ForwardDigest, so
				// ReadForward and ComputeResult read the swapped fields.
				ReverseState = value;
			}

			public override void WriteReverse(BigNumber value)
			{
				ForwardState = value;
			}

			public override void ComputeResult()
			{
				Result = ForwardState.ModPow(Current, Buffer);
			}

			static ReverseDigest()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
