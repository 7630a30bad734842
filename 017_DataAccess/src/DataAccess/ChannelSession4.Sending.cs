/*
 * Builds outgoing records for the channel session and routes errors and notices to whichever sink
 * is attached. Payloads pass through SendPacket, which writes a header, a 16-bit length and the
 * bytes, then hands the buffer to WriteLoginPacket or to WriteChunk. Type-22 messages go through
 * FlushBuffer, which patches their 24-bit length, copies them into outputBuffer, and either holds
 * them in context.State while IsDirty is set or sends them at once.
 */
namespace DataAccess {
	internal sealed partial class ChannelSession4 : ChannelBase2 {
		/// <summary>
		/// The session is checked first, then context.Transform. Either one qualifies when it
		/// reports at least 769 but neither 768 nor 771, and then CreateHashAlgorithm is used;
		/// otherwise the by-name factory is used.
		/// </summary>
		private System.Security.Cryptography.HashAlgorithm CreateHandshakeHash(string a) {
			if (session != null && session.IsAtLeastVersion769() && !session.IsVersion768() && !session.IsVersion771()) {
				return CryptoHelper.CreateHashAlgorithm(a) as System.Security.Cryptography.HashAlgorithm;
			}
			if (context.Transform != null && context.Transform.IsAtLeastVersion769() && !context.Transform.IsVersion768() && !context.Transform.IsVersion771()) {
				return CryptoHelper.CreateHashAlgorithm(a) as System.Security.Cryptography.HashAlgorithm;
			}
			return CryptoHelper.CreateHashAlgorithmByName(a) as System.Security.Cryptography.HashAlgorithm;
		}
		/// <summary>
		/// When Channel is null and context.Kind is not a DeferredResult, the error is dropped.
		/// </summary>
		private void ReportError(int a, string b) {
			if (Channel != null)
				Channel.AttachBuffer(new ProtocolException(a, b));
			else if (context.Kind != null) {
				var logger = context.Kind as DeferredResult;
				if (logger != null)
					logger.OnError(a, b);
			}
		}
		/// <summary>
		/// The logger gets the original exception text, not the wrapper's.
		/// </summary>
		private void ReportException(System.Exception a) {
			ProtocolException excp = null;
			if (a is ProtocolException)
				excp = (ProtocolException)a;
			else
				excp = new ProtocolException(a);
			if (Channel != null)
				Channel.AttachBuffer(excp);
			else if (context.Kind != null) {
				var logger = context.Kind as DeferredResult;
				if (logger != null)
					logger.OnError(excp.GetErrorCode(), a.ToString());
			}
			if (retryCount == 10)
				HandleError(excp);
		}
		private void WriteLine(string a) {
			if (context.Kind != null)
				context.Kind.SendName(a);
		}
		/// <summary>
		/// h starts true only when c equals HashSeedLow, and SendMessage may change it; that final
		/// value is returned.
		/// </summary>
		private bool TryDecodeChunk(byte[] a, Certificate b, uint c, string d) {
			if (context.Kind == null)
				return true;
			bool[] h = new bool[1];
			h[0] = c == ResourceTables.HashSeedLow;
			if (c != ResourceTables.HashSeedLow)
				d = string.Concat("   protocol ", ByteConverter.FormatTimeText((int)c), " mask ", d);
			context.Kind.SendMessage(a, b.GetSubject(), b.GetIssuer(), d, h);
			return h[0];
		}
		/// <summary>
		/// LastError is set only for a BufferedDataStream sink, but Channel is flushed in every
		/// case.
		/// </summary>
		private void HandleError(ProtocolException a) {
			if (context.Kind is BufferedDataStream) {
				var logger = (BufferedDataStream)context.Kind;
				LastError = a;
				logger.ReportFailure(a);
			}
			if (Channel != null)
				Channel.FlushBuffer();
		}
		private void FlushChannel() {
			if (context.Kind != null && Channel != null)
				Channel.ResetBuffer();
		}
		private void AllocateBuffer() {
			outputBuffer2 = new BinaryBuffer(16384);
		}
		/// <summary>
		/// The field is cleared before WriteChunk, so anything that runs during the write sees no
		/// active buffer.
		/// </summary>
		private void ReleaseBuffer() {
			var safe = outputBuffer2;
			outputBuffer2 = null;
			WriteChunk(safe as BinaryBuffer);
		}
		private void InitializeEncryptor() {
			context.State = new BinaryBuffer();
		}
		/// <summary>
		/// Sends all held bytes as one type-22 packet. Once State is null, FlushBuffer sends
		/// messages directly again.
		/// </summary>
		private void SwapEncryptorState() {
			var safe = context.State;
			context.State = null;
			SendBuffer(22, context.Transform.Version, safe as BinaryBuffer);
		}
		/// <summary>
		/// Sends c bytes from offset b in pieces sized by ComputeSlot. Mode 2 also copies each
		/// piece to Channel, and mode 3 writes null. A c of zero or less sends nothing.
		/// </summary>
		private void WriteChunk(byte[] a, int b, int c, int d) {
			int bytesleft = c, sendlen;
			System.Object omsg;
			while (bytesleft > 0) {
				sendlen = TableBuilder.ComputeSlot(16384, bytesleft, 702, '\u02DF');
				FlushChannel();
				if (IsInActiveState())
					SendPacket(23, session.Version, a, b, sendlen);
				if (d == 2 && Channel != null) {
					omsg = ByteConverter.SliceBytes(a, b, sendlen);
					Channel.WriteAll(omsg as byte[]);
				}
				if (d == 3 && Channel != null)
					Channel.WriteAll((byte[])null);
				b += sendlen;
				bytesleft -= sendlen;
			}
		}
		private void SendBuffer(byte a, short b, BinaryBuffer c) {
			SendPacket(a, b, c.GetBuffer(), 0, c.GetLength());
		}
		/// <summary>
		/// Example: with e = 5, the buffer holds the header, then the length 5, then c[d..d+4].
		/// </summary>
		private void SendPacket(byte a, short b, byte[] c, int d, int e) {
			System.Object oms;
			if (IsReady)
				b = 769;
			oms = CreateBuffer(a, b);
			((BinaryBuffer)oms).WriteInt16(e);
			((BinaryBuffer)oms).WriteRange(c, d, e);
			if (session != null && session.CanDecryptRecords()) {
				((BinaryBuffer)oms).Rewind();
				WriteLoginPacket((BinaryBuffer)oms);
				return;
			}
			WriteChunk(oms as BinaryBuffer);
		}
		private void FlushBuffer(BinaryBuffer a) {
			// The length is patched first, so outputBuffer receives the corrected bytes.
			ConsumeBuffer(a);
			outputBuffer.WriteRange(a.GetBuffer(), 0, a.GetLength());

			if (IsDirty && context.State != null) {
				context.State.WriteRange(a.GetBuffer(), 0, a.GetLength());
				return;
			}
			SendBuffer(22, context.Transform.Version, a);
		}
		private void ConsumeBuffer(BinaryBuffer a) {
			// Bytes 1–3 hold the body length. Example: a 104-byte buffer gets 100.
			var len = a.GetLength() - 4;
			a.WriteInt24At(1, len);
		}
		private void ThrowError(int a, string b) {
			SendIntPair(2, a);
			throw new ProtocolException(b);
		}
	}
}
