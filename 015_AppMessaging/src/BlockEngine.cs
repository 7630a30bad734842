namespace App.Messaging
{
	/// <summary>
	/// The ChaCha20 keystream behind ModeCipher: Init sets the state from key, nonce (12 or 8
	/// bytes) and block counter; each call xors the next bytes of the keystream in place, so
	/// calls of any length join into one stream.
	/// </summary>
	internal sealed class BlockEngine
	{
		private uint[] state = new uint[16];
		private uint[] work = new uint[16];
		private byte[] keystream = new byte[64];
		private int position;

		public void Init(byte[] key, byte[] nonce, long counter)
		{
			ChaCha20Core.SetupState(state, key, nonce, counter);
			position = 0;
		}

		public void EncryptBlock(byte[] data)
		{
			ChaCha20Core.XorKeystream(data, state, work, keystream, position);
			position = (position + data.Length) % 64;
		}

		/// <summary>
		/// A stream cipher: the same xor undoes it.
		/// </summary>
		public void DecryptBlock(byte[] data)
		{
			EncryptBlock(data);
		}
	}
}
