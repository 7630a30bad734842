/*
 * Exposes a qOt bit source as a ByteStream2. ReadByte checks bits.E() and calls inflater.Q() when
 * that is true, then reads through bits.y(8).
 */
using System.Resources;

namespace App.Messaging
{
	sealed internal class BitStreamReader : ByteStream2
	{
		
		private qOt bits;
		
		private DecompressingStream inflater;
		
		public BitStreamReader(qOt bits, DecompressingStream inflater)
		{
			this.bits = bits;
			this.inflater = inflater;
		}
		
		public override int ReadByte()
		{
			if(bits.E()) {
				inflater.Q();
			}
			return bits.y(8);
		}
	} /*BitStreamReader*/
}
