/*
 * Produces the value of an HTTP Digest Authorization header from a server challenge, the stored
 * credentials and the request being sent. Callers store credentials with SetCredentials and the
 * request with SetRequest, then pass the challenge text to ParseChallenge, which wipes the
 * previous challenge state, picks a qop and, when one is chosen, derives a client nonce.
 * BuildAuthorizationHeader then increments the shared nonce count and calls ComputeResponse, so
 * the nc sent in the header matches the one hashed into the response.
 */
using App.Messaging;

namespace App.Messaging {
	internal sealed class DigestAuthenticator2
	{
		/// <summary>
		/// Counts headers built since the last challenge; BuildAuthorizationHeader increments it
		/// before ComputeResponse reads it, so the first header after ParseChallenge carries count
		/// 1.
		/// </summary>
		private int nonceCount;

		/// <summary>
		/// Clears only per-challenge state; credentials and request details survive it, and
		/// ClearSession wipes those as well.
		/// </summary>
		public void Reset()
		{
			realm = "";
			qop = "";
			nonce = "";
			this.opaque = "";

			algorithm = "MD5";
			clientNonce = "";
			nonceCount = 0;
		}

		public void ClearSession()
		{
			Reset();
			userName = "";
			password = "";

			this.uri = "";
			method = "";
			requestBody = new byte[0];
		}

		private string realm = "";
		private string qop = "";
		private string nonce = "";
		private string opaque = "";

		private string algorithm = "";
		private string clientNonce = "";
		private string userName = "";
		private string password = "";
		private string uri = "";
		private string method = "";
		private byte[] requestBody = new byte[0];

		public DigestAuthenticator2()
		{
			ClearSession();
		}

		public void SetCredentials(string user, string secret)
		{
			userName = user;
			password = secret;
		}

		public void SetRequest(string requestMethod, string requestUri, byte[] body)
		{
			method = requestMethod;
			this.uri = requestUri;
			requestBody = body;
			// A null body becomes an empty array, so the auth-int hash in ComputeResponse has
			// bytes to convert.
			if (requestBody == null)
			{
				requestBody = new byte[0];
			}
		}

		public void ParseChallenge(string challenge)
		{
			// Reset comes first so parameters absent from this challenge come back empty instead
			// of keeping an earlier challenge's values.
			Reset();
			qop = GetParameter(challenge, "qop");
			this.algorithm = GetParameter(challenge, "algorithm");
			if (this.algorithm.Length == 0)
			{
				this.algorithm = "MD5";
			}
			realm = GetParameter(challenge, "realm");
			nonce = GetParameter(challenge, "nonce");
			this.opaque = GetParameter(challenge, "opaque");

			if (qop.Length > 0)
			{
				// Keeps the first offered option that is exactly auth or auth-int; for
				// qop="auth-int,auth" it keeps auth-int, and if neither appears qop ends up empty
				// and the response omits nc, cnonce and qop.
				string[] options = StringUtilities.Split(qop, ",", true);
				qop = "";
				for (int index = 0; index < options.Length; index++)
				{
					if (options[index].Equals("auth") || options[index].Equals("auth-int"))
					{
						qop = options[index];
						break;
					}
				}
			}

			if (qop.Length > 0 && !clientNonce.StartsWith("*"))
			{
				// Hashing the challenge values together with the current time in milliseconds
				// gives a client nonce that differs per challenge; the count restarts at zero with
				// it.
				clientNonce = qop + this.algorithm + realm + nonce + this.opaque + Clock.CurrentTimeMillis();
				clientNonce = Hash(6, clientNonce);
				nonceCount = 0;
			}
		}

		public string ComputeResponse()
		{
			// Stays -1 unless algorithm starts with MD5, in which case code 6 is used for every
			// hash below.
			int hashAlgorithm = -1;
			string cnonce = clientNonce;
			// A leading star is stripped here just as in BuildAuthorizationHeader, so the header
			// and the hash use the same cnonce.
			if (cnonce.StartsWith("*"))
			{
				cnonce = StringHelper.Substring(cnonce, 1);
			}
			string ha1Source = "";
			if (this.algorithm.StartsWith("MD5"))
			{
				hashAlgorithm = 6;
				ha1Source = userName + ":" + realm + ":" + password;
				// For MD5-sess the user:realm:password hash is extended with the server and client
				// nonces, and that string becomes the HA1 input.
				if (this.algorithm.Equals("MD5-sess"))
				{
					ha1Source = Hash(hashAlgorithm, ha1Source) + ":" + nonce + ":" + cnonce;
				}
			}
			string ha2Source = method + ":" + this.uri;

			if (StringHelper.EqualsIgnoreCase(qop, "auth-int"))
			{
				ha2Source = ha2Source + ":" + Hash(hashAlgorithm, StringUtilities.ToText(requestBody));
			}
			
			string response = nonce + ":";
			if (qop.Length > 0)
			{
				// Formatted the same way as the nc field in BuildAuthorizationHeader, from the
				// already incremented count.
				string count = StringUtilities.ToText(StringUtilities.EncodeBytes(8, StringUtilities.FromInt(nonceCount, 4)));
				response = response + count + ":" + cnonce + ":" + qop + ":";
			}
			
			// Result is Hash(Hash(HA1 input) + ":" + nonce + ":" + [nc:cnonce:qop:] +
			// Hash(method:uri[:body hash])), the bracketed parts only when a qop was chosen.
			response += Hash(hashAlgorithm, ha2Source);
			response = HashPair(hashAlgorithm, Hash(hashAlgorithm, ha1Source), response);

			return response;
		}

		public string BuildAuthorizationHeader()
		{
			// An empty string is returned until credentials are set and a parsed challenge has
			// supplied a nonce.
			if (userName.Length == 0 || nonce.Length == 0)
			{
				return "";
			}
			TextBuilder header = new TextBuilder("Digest username=\"" + userName + "\"");
			header.Append(", realm=\"" + realm + "\"");
			if (qop.Length > 0)
			{
				header.Append(", qop=\"" + qop + "\"");
			}
			header.Append(", algorithm=\"" + this.algorithm + "\"");
			header.Append(", uri=\"" + this.uri + "\"");
			header.Append(", nonce=\"" + nonce + "\"");

			int encoding = 8;
			byte[] countBytes;
			string cnonce;

			// Incrementing before ComputeResponse makes each call advance nc: two headers after
			// one challenge carry 1, then 2.
			int count = nonceCount + 1;
			nonceCount = count;
			
			countBytes = StringUtilities.EncodeBytes(encoding, StringUtilities.FromInt(count, 4));

			header.Append(", nc=" + StringUtilities.ToText(countBytes));
			cnonce = clientNonce;
			
			if (cnonce.StartsWith("*"))
			{
				cnonce = StringHelper.Substring(cnonce, 1);
			}
			header.Append(", cnonce=\"" + cnonce + "\"");
			header.Append(", response=\"" + ComputeResponse() + "\"");
			if (this.opaque.Length > 0)
			{
				header.Append(", opaque=\"" + this.opaque + "\"");
			}
			return header.ToString();
		}

		/// <summary>
		/// Returns the value after "name=", with an opening quote skipped; without a comma outside
		/// quotes, the value runs to the string's end, less a closing quote.
		/// </summary>
		private static string GetParameter(string challenge, string name)
		{
			int start = 0;
			int end = -1;
			int quotes = 0;
			// Matches the first occurrence of the name followed by '=' anywhere in the challenge.
			start = challenge.IndexOf(name + "=");
			if (start == -1)
			{
				return "";
			}
			start += name.Length + 1;
			if (challenge[start] == '"')
			{
				// An opening quote is skipped and counted, so commas inside the quoted value do
				// not end it until the closing quote brings the count back to zero.
				start += quotes = quotes + 1;
			}
			for (int index = start; end == -1 && index < challenge.Length; index++)
			{
				char current = challenge[index];
				if (current != '"')
				{
					if (current == ',')
					{
						if (quotes == 0)
						{
							// For realm="a", nonce="x" and name realm, the closing quote drops
							// quotes to 0, the next comma sets end there, and stepping back over
							// the quote leaves the value a.
							end = index;
						}
						if (end > 0 && challenge[end - 1] == '"')
						{
							end--;
						}
					}
				}
				else
				{
					quotes--;
				}
			}
			// Without an ending comma the value runs to the end of the string, less one trailing
			// quote.
			if (end == -1)
			{
				end = challenge.Length;
				if (end > start && challenge[end - 1] == '"')
				{
					end--;
				}
			}
			return StringHelper.Substring(challenge, start, end);
		}

		private static string Hash(int hashAlgorithm, string text)
		{
			// Text is turned into bytes, passed through the chosen algorithm code, then through
			// code 8 before being turned back into text.
			byte[] bytes = StringUtilities.ToBytes(text);
			bytes = StringUtilities.EncodeBytes(hashAlgorithm, bytes);
			bytes = StringUtilities.EncodeBytes(8, bytes);
			return StringUtilities.ToText(bytes);
		}

		private static string HashPair(int hashAlgorithm, string key, string data)
		{
			return Hash(hashAlgorithm, key + ":" + data);
		}
	}
}
