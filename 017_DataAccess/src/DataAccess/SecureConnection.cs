/*
 * Builds a connection description from a user, server, optional certificate and scheme. The
 * shorter constructors fill in missing values from encoded defaults and all chain into the
 * four-argument constructor. When a certificate is present, setting the server also sets the
 * target name.
 */
using nsoftware.IPWorks;

namespace DataAccess
{
	internal sealed class SecureConnection : EntryComparer
	{
		public SecureConnection() : this(ResponseParser.DecodeStringAlternate(2, 333513040, '¾'), ResponseParser.DecodeStringAlternate(3, 333513041, '?'), null, ResponseParser.DecodeStringAlternate(7, 333513045, '\u0091'))
		{
		}

		public SecureConnection(string user) : this(user, ResponseParser.DecodeStringAlternate(2, 333513040, '\u0022'), null, ResponseParser.DecodeStringAlternate(8, 333513050, '\u00AD'))
		{
		}

		public SecureConnection(string server, string user) : this(user, server, null, ResponseParser.DecodeStringAlternate(0, 333513042, '\u0004'))
		{
		}

		public SecureConnection(string server, ByteStream certificate) : this(ResponseParser.DecodeStringAlternate(6, 333513044, 'ª'), server, certificate, ResponseParser.DecodeStringAlternate(7, 333513045, '¸'))
		{
		}

		public SecureConnection(string server, ByteStream certificate, string scheme) : this(ResponseParser.DecodeStringAlternate(1, 333513043, 'M'), server, certificate, scheme)
		{
		}

		/// <summary>
		/// Scheme, user and server are applied only when non-empty, and the certificate only when
		/// non-null; flags are always set last. The server is set before the certificate, so
		/// SetServer sees only a certificate that is already loaded at that point.
		/// </summary>
		public SecureConnection(string user, string server, ByteStream certificate, string scheme)
		{
			if (execmodel.ExistsExecutor.GetLength<string>(scheme, 'ȷ', 'ȃ') > 0)
			{
				this.SetScheme(scheme);
			}
			if (execmodel.ExistsExecutor.GetLength<string>(user, 'ǰ', 'Ǆ') > 0)
			{
				this.SetUser(user);
			}
			if (execmodel.ExistsExecutor.GetLength<string>(server, 'ƫ', 'Ɵ') > 0)
			{
				this.SetServer(server);
			}
			if (certificate != null)
			{
				this.SetCertificate(certificate);
			}
			this.SetFlags(ECertMgr.GetValue(6, 8, 675247717));
		}

		public string GetPasswordText()
		{
			// The "as" cast yields null when the stored object is not a string.
			return this.LoadPassword() as string;
		}

		public ByteStream GetCertificate()
		{
			return this.LoadCertificate() as ByteStream;
		}

		public override void SetServer(string server)
		{
			base.SetServer(server);
			if (this.GetCertificate() != null)
			{
				this.SetTargetName(server);
			}
		}

		public void SetUser(string user)
		{
			this.StoreUser(user);
		}

		public void SetCertificate(ByteStream certificate)
		{
			// A null certificate skips the target-name step but is still stored.
			if (certificate != null)
			{
				this.SetTargetName(this.GetTargetName());
			}
			this.StoreCertificate(certificate);
		}

		public override object Clone()
		{
			// Shallow copy, so the clone shares reference-typed fields.
			return base.MemberwiseClone();
		}

		static SecureConnection()
		{
			// Runs once, before the type is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
