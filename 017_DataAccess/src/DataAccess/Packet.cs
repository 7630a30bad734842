/*
 * Parses a 4-byte packet header made of a 3-byte little-endian body length and a 1-byte sequence
 * id. Read returns a header-only Packet whose Length counts the header plus the body, and callers
 * use it to cut the whole packet from a buffer.
 */
using MelmeTro.Formatters;
using MelmeTro.core;

namespace DataAccess
{
	sealed class Packet
	{
		public readonly byte SequenceId;
		public readonly int Length;
		public readonly byte[] Payload;
		public static readonly byte DefaultSequence = 0;

		static Packet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Packet(byte _flags, byte[] _dat)
		{
			SequenceId = _flags;
			Payload = _dat;
			Length = _dat.Length;
		}

		private Packet(byte _flags, int _len)
		{
			SequenceId = _flags;
			Length = _len;
			Payload = new byte[0];
		}
		public static Packet Read(byte[] _buff, long _maxLen)
		{
			int _len = Remote.Common.CoreReader._3Bytes2Int_LE(_buff, 0);
			if (_len < 0 || _len > _maxLen)
				throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(6, 1116057711, 8), MySQL.Core.MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(_maxLen, null, 994095710, 6), new object[0]));
			int _seq = Remote.Common.CoreReader._1Bytes2Int_LE(_buff, 3);
			// Length adds the 4 header bytes. For example, the header 05 00 00 02 gives _len 5,
			// sequence 2 and Length 9.
			object retme = new Packet((byte)_seq, (int)_len + 4);
			return retme as Packet;
		}
		public static byte NextSequence(byte _v)
		{
			return ++_v;
		}
	}
}
