namespace App.Messaging
{
	/// <summary>The CRC-32 of BZip2 (polynomial 0x04C11DB7, most significant bit first).</summary>
	internal sealed class Bzip2Crc
	{
		private static readonly uint[] Table = BuildTable();

		private uint crc = 0xFFFFFFFF;

		private static uint[] BuildTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n << 24;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 0x80000000) != 0 ? (c << 1) ^ 0x04C11DB7 : c << 1;
				}
				table[n] = c;
			}
			return table;
		}

		/// <summary>Starts a new CRC.</summary>
		public void Reset()
		{
			crc = 0xFFFFFFFF;
		}

		/// <summary>Adds a byte.</summary>
		public void Update(int value)
		{
			crc = (crc << 8) ^ Table[((crc >> 24) ^ (uint)value) & 0xFF];
		}

		/// <summary>The CRC of the bytes added since Reset.</summary>
		public int GetValue()
		{
			return (int)~crc;
		}
	}
}
