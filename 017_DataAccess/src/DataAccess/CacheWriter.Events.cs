/*
 * Relays progress, error, passphrase, recipient, signature, verification and status notifications
 * to Events, skipping each one while Events is null. ProcessBytes adds byte counts to a running
 * total and forwards progress only once enough bytes build up, at 100 percent, or when
 * cancellation is flagged.
 */
namespace DataAccess
{
	internal sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource
	{
		/// <summary>
		/// Returns false without forwarding while bytesProcessed stays below pendingCount, percent
		/// is under 100 and cancel[0] is unset. Otherwise it forwards and resets the counter; with
		/// pendingCount 4096, four calls of 1024 forward on the fourth.
		/// </summary>
		private bool TryAdvanceProgress(long count, long total, int percent, int extra, bool[] cancel)
		{
			bytesProcessed += count;
			if (bytesProcessed < (long)pendingCount && percent < 100 && !cancel[0])
			{
				return false;
			}
			ForwardProgress(total, percent, extra, cancel);
			bytesProcessed = 0L;
			return true;
		}

		public void ProcessBytes(long count)
		{
			// Zero or negative counts change nothing and raise no event.
			if (count <= 0L)
			{
				return;
			}
			// The one-element array lets an event handler set cancel[0].
			bool[] cancel = new bool[1];
			int percent = AddProgress(count);
			TryAdvanceProgress(count, state.ႭႠ, percent, 0, cancel);
		}

		public override void FireError(int code, string description)
		{
			if (Events != null)
			{
				Events.FireError(code, description);
			}
		}

		public void ForwardKeyPassphrase(string userId, string keyId, string[] passphrase)
		{
			if (Events != null)
			{
				Events.FireKeyPassphrase(userId, keyId, passphrase);
			}
		}

		public void ForwardRecipientInfo(string keyId, string publicKeyAlgorithm)
		{
			if (Events != null)
			{
				Events.FireRecipientInfo(keyId, publicKeyAlgorithm);
			}
		}

		public void ForwardSignatureInfo(string keyId, string signatureAlgorithm, string publicKeyAlgorithm)
		{
			if (Events != null)
			{
				Events.FireSignatureInfo(keyId, signatureAlgorithm, publicKeyAlgorithm);
			}
		}

		public void ForwardVerificationStatus(string keyId, int status)
		{
			if (Events != null)
			{
				Events.FireVerificationStatus(keyId, status);
			}
		}

		public void ForwardStatus(string message)
		{
			if (Events != null)
			{
				Events.FireStatus(message);
			}
		}

		public void ForwardProgress(long total, int percent, int extra, bool[] cancel)
		{
			if (Events != null)
			{
				Events.FireProgress(total, percent, extra, cancel);
			}
		}
	}
}
