/*
 * Holds a cipher suite engine with a mode value, a ready flag and a record sequence counter; the
 * byte methods forward straight to Engine, so CreateEngine or SetEngine must run before them.
 */
using App.Messaging;

namespace App.Messaging
{
	internal sealed class TlsRecordCipher
	{
		public CipherSuite Engine;

		private int mode;

		private bool ready;

		private long sequence;

		public void CreateEngine(int suite)
		{
			Engine = CipherSuite.k(suite);
		}

		public void SetEngine(CipherSuite suite)
		{
			Engine = suite.OH();
		}

		public int GetMode()
		{
			return mode;
		}

		public void SetMode(int value)
		{
			mode = value;
		}

		/// <summary>
		/// Marks the cipher ready and restarts numbering, so the next NextSequence call returns 0,
		/// then 1.
		/// </summary>
		public void Reset()
		{
			ready = true;
			sequence = 0L;
		}

		public bool IsReady()
		{
			return ready;
		}

		public long NextSequence()
		{
			TlsRecordCipher cipher = this;
			long current = sequence;
			cipher.sequence = current + 1;
			return current;
		}

		public void Update(byte[] data)
		{
			Engine.O(data);
		}

		public void Transform(byte[] input, byte[] output)
		{
			Engine.u(input, output);
		}

		public byte[] Finish()
		{
			return Engine.Q();
		}

		public void Feed(byte[] data)
		{
			Engine.y(data);
		}

		public byte[] GetOutput()
		{
			return Engine.F();
		}
	}
}
