using System;

namespace DataAccess {
	/// <summary>
	/// Message record with two one-byte numeric fields and no payload; the same field order is used
	/// for writing and reading.
	/// </summary>
	sealed class CounterState : Envelope2
	{
		private KeyBlobBase.SignatureState state = new KeyBlobBase.SignatureState();

		public CounterState()
		{
			Activate(5, false);
			state.ReadCount = 0;
			state.Offset = 0;
		}

		public new int GetQuoteString()
		{
			Process();
			int result = state.ReadCount;
			return result;
		}

		public new int BeginRead()
		{
			int result;

			Process();
			result = state.Offset;

			return result;
		}

		protected internal override void OnBufferReady(ByteBuffer6 buffer)
		{
			// Field order here must match OnStart, which reads the count first and then the
			// offset.
			Envelope2.WriteInt(buffer, state.ReadCount, 1);
			Envelope2.WriteInt(buffer, state.Offset, 1);
		}

		protected internal override void OnStart()
		{
			// Reads back exactly what OnBufferReady wrote: one byte for the count, then one byte
			// for the offset.
			int count = ReadValue(1);
			state.ReadCount = count;
			int offset = ReadValue(1);
			state.Offset = offset;
		}

		public override System.String ToString()
		{
			base.ToString();
			Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506451, 'H', 0));
			Output.AppendNumber(GetQuoteString());
			Output.AppendText(ResponseParser.DecodeStringAlternate(8, 333564729, 'á'));
			Output.AppendNumber(BeginRead());
			System.String result = Output.GetText();
			return result;
		}

		static CounterState()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
