using System;

namespace DataAccess
{
	/// <summary>
	/// A ChaCha20 key stream (ChaCha20Core's block function): Compress sets it up from a 32-byte
	/// key, a nonce and a block counter; Absorb and AbsorbTail XOR the next key stream bytes into
	/// the data in place, carrying on where the previous call stopped; Reset clears it.
	/// </summary>
	internal sealed class HashState2
	{
		private uint[] state = new uint[16];

		private uint[] work = new uint[16];

		private byte[] keystream = new byte[64];

		private int position;

		public void Compress(byte[] key, byte[] nonce, long counter)
		{
			App.Messaging.ChaCha20Core.SetupState(state, key, nonce, counter);
			position = 0;
		}

		public void Absorb(byte[] data)
		{
			App.Messaging.ChaCha20Core.XorKeystream(data, state, work, keystream, position);
			position = (position + data.Length) % 64;
		}

		public void AbsorbTail(byte[] data)
		{
			Absorb(data);
		}

		public void Reset()
		{
			Array.Clear(state, 0, state.Length);
			Array.Clear(work, 0, work.Length);
			Array.Clear(keystream, 0, keystream.Length);
			position = 0;
		}
	}
}
