namespace DataAccess {
	/// <summary>
	/// The counter step of the SSH client's CTR cipher, which PacketCipher also calls (the client
	/// itself is left out of the build, see README).
	/// </summary>
	internal abstract partial class ChannelStream
	{
		/// <summary>
		/// Treats counter as a big-endian unsigned integer and adds one, carrying through trailing
		/// 0xFF bytes. For example 00 FF FF becomes 01 00 00.
		/// </summary>
		public static void IncrementCounter(byte[] counter) {
			int index=counter.Length-1;
			while (index >= 0) {
				if ((counter[index] & 0x0FF) != 0xff)
					break;
				
				counter[index] = 0;
				index--;
			}
			
			// If every byte was 0xFF the loop leaves index at -1, so this line throws instead of
			// wrapping to zero.
			counter[index] = (byte) (counter[index]+1);
		}
	}
}
