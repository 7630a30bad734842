/*
 * Handles connection events: connecting resets the attempt counter, disconnecting resets it and
 * the state as well, and readiness to send calls UpdateItems(1); the empty request hooks exist for
 * subclasses to override.
 */
using DataAccess;
using System.Data.SqlTypes;
using System.Security.Cryptography;

namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
	{
		protected internal static bool IsSupported(string a)
		{
			// Null or empty input returns false before any comparison; otherwise either of two
			// decoded names matches, ignoring case.
			return !StringDecoder.IsNullOrEmpty(a) && (StringDecoder.EqualsIgnoreCase(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(CustomSymmetricAlgorithm), 6, 1094155461)) || StringDecoder.EqualsIgnoreCase(a, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 0, 675196178)));
		}

		public override void OnDisconnected(int a, string b)
		{
			base.OnDisconnected(a, b);
			Attempts = 0;
			// Only a disconnect clears state.
			state = 0;
		}

		public override void OnConnected(int a, string b)
		{
			base.OnConnected(a, b);
			Attempts = 0;
		}

		public override void OnReadyToSend()
		{
			UpdateItems(1);
		}

		protected internal virtual void OnBeforeRequest(StreamBuffer buffer)
		{
		}

		protected internal virtual void OnRequestError(StreamBuffer buffer, ByteBuffer3 data)
		{
		}

		protected internal virtual void OnAfterRequest(StreamBuffer buffer)
		{
		}

		static ChannelStream()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
			SharedKeyBytes = new byte[] { 120, 156 };
		}
	}
}
