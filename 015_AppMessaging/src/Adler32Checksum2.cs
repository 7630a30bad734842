/*
 * Computes an Adler-32 checksum incrementally: Update folds byte ranges into two sums modulo
 * 65521, and GetValue and GetValueBytes read the result at any point without resetting it.
 */
using System.Resources;

namespace App.Messaging
{
	sealed internal class Adler32Checksum2 : IChunkReader
	{
		internal int SumLow;

		internal int SumHigh;

		internal int Modulus = 65521; // Big prime number
		
		public Adler32Checksum2()
		{
			SumLow = 1;
			SumHigh = 0;
		}
		
		public void Update(byte[] data, int offset, int count)
		{
			for(int index=offset; index<offset+count; index++) {
				SumLow = (SumLow + (data[index] & 0xff) ) % Modulus; // The rib
				SumHigh = (SumHigh + (SumLow) ) % Modulus; // The spine, sum of all the ribs
			}
		}
		
		public long GetValue()
		{
			// The high sum fills the upper 16 bits; with no input the value is 1, which gives the
			// bytes 00 00 00 01, most significant first.
			return ( (long)(SumHigh) << 16) + SumLow;
		}
		
		public byte[] GetValueBytes()
		{
			long checksum = GetValue();
			byte[] result = new byte[4];
			int i;

		    for(i=0; i<4; i++) {
		        result[i] = (byte) ( (checksum >> (24-8*i)) & 0xFF);
		    }
		    return result;
		}
	}

}
