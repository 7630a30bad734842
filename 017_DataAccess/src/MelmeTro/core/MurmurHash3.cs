using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MelmeTro.core
{
	/// <summary>
	/// MurmurHash3 (x86, 32 bits) of text taken as UTF-8: of one key with a seed (Hash32), or of
	/// all the texts added so far, as eight hex digits (FinalHash).
	/// </summary>
	public class MurmurHash3
	{
		private readonly List<byte> data = new List<byte>();

		public void Add(string text)
		{
			if (text != null)
			{
				data.AddRange(Encoding.UTF8.GetBytes(text));
			}
		}

		public string FinalHash()
		{
			return ((uint)Hash(data.ToArray(), 0)).ToString("x8", CultureInfo.InvariantCulture);
		}

		public int Hash32(string key, int seed)
		{
			return Hash(Encoding.UTF8.GetBytes(key ?? ""), seed);
		}

		private static int Hash(byte[] bytes, int seed)
		{
			const uint c1 = 0xcc9e2d51;
			const uint c2 = 0x1b873593;
			uint h = (uint)seed;
			int blocks = bytes.Length / 4;
			for (int i = 0; i < blocks; i++)
			{
				uint k = (uint)(bytes[i * 4] | bytes[i * 4 + 1] << 8 | bytes[i * 4 + 2] << 16 | bytes[i * 4 + 3] << 24);
				k *= c1;
				k = k << 15 | k >> 17;
				k *= c2;
				h ^= k;
				h = h << 13 | h >> 19;
				h = h * 5 + 0xe6546b64;
			}
			uint tail = 0;
			int rest = bytes.Length & 3;
			int offset = blocks * 4;
			if (rest == 3)
			{
				tail ^= (uint)bytes[offset + 2] << 16;
			}
			if (rest >= 2)
			{
				tail ^= (uint)bytes[offset + 1] << 8;
			}
			if (rest >= 1)
			{
				tail ^= bytes[offset];
				tail *= c1;
				tail = tail << 15 | tail >> 17;
				tail *= c2;
				h ^= tail;
			}
			h ^= (uint)bytes.Length;
			h ^= h >> 16;
			h *= 0x85ebca6b;
			h ^= h >> 13;
			h *= 0xc2b2ae35;
			h ^= h >> 16;
			return (int)h;
		}
	}
}
