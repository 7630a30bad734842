/*
 * Holds a byte payload that is serialized with an optional leading padding-length byte and that
 * many trailing zero bytes, then handed to the base class. Serialize builds this body and ORs 8
 * into the value passed to ႠႭ when padding exists; Deserialize runs base.Deserialize first and
 * reads the padding byte only when that bit is present.
 */
using System;

namespace DataAccess
{
	internal sealed class PayloadBuffer : MessageBase2
	{
		private int paddingLength;

		public void FillBuffer(byte[] data, int offset, int length)
		{
			cbj = new byte[length];
			bool flag = length <= 0;
			if (!flag)
			{
				// Copies from the given offset of data. A length of zero or less leaves an empty
				// array.
				TimeHelper.CopyBlock(data, offset, cbj, 0, length);
			}
		}

		public int GetLastByte()
		{
			int result = paddingLength;
			return result;
		}

		public byte[] GetBuffer()
		{
			Array array = cbj;
			return array as byte[];
		}

		public bool IsFlagSet()
		{
			// Tests only the lowest bit; SetFlagBit below sets it without clearing others.
			bool result = (ႠႷ() & 1) == 1;
			return result;
		}

		public void SetFlagBit()
		{
			ႠႭ(ႠႷ() | 1);
		}

		public override byte[] Serialize()
		{
			BinaryBuffer writer = new BinaryBuffer();
			// paddingLength is only ever taken from one byte in Deserialize, so the byte cast
			// cannot lose bits.
			if (paddingLength > 0)
			{
				writer.WriteByte((byte)paddingLength);
				ႠႭ(ႠႷ() | 8);
			}
			writer.WriteAll(cbj);
			if (paddingLength > 0)
			{
				writer.WriteAll(new byte[paddingLength]);
			}
			ႠႰ(0);
			ႠႳ(writer.ToArray());
			Array array = base.Serialize();
			return array as byte[];
		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);
			BinaryBuffer reader = new BinaryBuffer(base.ႠႰ());
			int num = base.ႠႤ();
			bool flag = (ႠႷ() & 8) == 8;
			if (flag)
			{
				paddingLength = reader.ReadByte() & 0xFF;
				// For example, base.ႠႤ() of 20 and a padding byte of 3 leave 16 payload bytes.
				num = num - 1 - paddingLength;
				// A padding length not below base.ႠႤ() is rejected with ProtocolException.
				flag = GetLastByte() < base.ႠႤ();
				if (!flag)
				{
					object obj = new object[5];
					((object[])obj)[0] = ReturnValueCommand.DecodeTableEntry(1079440722, 10, 6, 7L);
					(obj as object[])[1] = GetLastByte();
					(obj as object[])[2] = DaemonDataSourceFactory.ResolveName('\u0087', 5, 1485169189, typeof(EvdeFen.Functions.COT));
					((object[])obj)[3] = num;
					((object[])obj)[4] = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.JsonNode), 1, 1094158639);
					throw new ProtocolException(1, ArrayJoiner.JoinValues((object[])obj, 'ˠ', 'ʊ'));
				}
			}
			cbj = reader.ReadBytes(num);
		}

		static PayloadBuffer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public PayloadBuffer()
		{
			paddingLength = 0;
			cbj = null;
		}
	}
}
