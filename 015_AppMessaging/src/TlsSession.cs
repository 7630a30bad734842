/*
 * Holds one session's encoded bytes, digest and optional alias, stamped with the clock at
 * construction so freshness and relative age can be judged.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal class TlsSession
	{
		/// <summary>
		/// Session lifetime in the units Clock.CurrentTimeMillis returns; IsFresh compares creation time plus this
		/// value against the clock.
		/// </summary>
		public static long MaxAge = 36000000L;

		private byte[] encoded;

		private byte[] digest;

		private long created;

		private string alias;

		public TlsSession(byte[] encoded, byte[] digest)
		{
			this.encoded = encoded;
			this.digest = digest;
			created = Clock.CurrentTimeMillis();
		}

		public byte[] GetEncoded()
		{
			return encoded;
		}

		public byte[] GetDigest()
		{
			return digest;
		}

		public void SetAlias(string value)
		{
			alias = value;
		}

		public bool HasAlias(string value)
		{
			return value != null && value.Equals(alias);
		}

		public string ToText()
		{
			return TlsSession.EncodeText(encoded);
		}

		/// <summary>
		/// Null or empty encoded bytes are never fresh; otherwise fresh until MaxAge after
		/// construction, and since MaxAge is static, changing it affects every session.
		/// </summary>
		public bool IsFresh()
		{
			if (encoded == null || encoded.Length == 0)
			{
				return false;
			}
			return Clock.CurrentTimeMillis() < created + MaxAge;
		}

		/// <summary>
		/// A null other counts as newer, so a scan seeded with null always takes its first session.
		/// </summary>
		public bool IsOlderThan(TlsSession other)
		{
			if (other == null)
			{
				return true;
			}
			return created < other.created;
		}

		public static string EncodeText(byte[] data)
		{
			return StringUtilities.ToText(TextEncoder.EncodeBase64(data, true));
		}

		/// <summary>
		/// Throws NullReferenceException if either array is null.
		/// </summary>
		public bool EqualsEncoded(byte[] data)
		{
			if (data.Length != encoded.Length)
			{
				return false;
			}
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != encoded[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
