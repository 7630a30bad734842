// Stand-in for the Kerberos client component of the nsoftware library that the HTTP component
// (HttpRequester2) uses for Negotiate authentication with UseInternalKerberos. The component is not
// part of this tree (017 wraps it as nsoftware.Sys.Internal.Public.Kerberos).
// It keeps the settings it is given; getting a ticket fails with an error saying Kerberos is not available.
namespace App.Messaging
{
	internal class KerberosClient : AuthenticatorSettings
	{
		private string keytabFile = "";
		private string encryptionTypes = "";
		private string spn = "";
		private string user = "";
		private string password = "";
		private string kdc = "";
		private bool mutual;
		private byte[] token = new byte[0];

		public KerberosClient(object host, object context) : base(context)
		{
		}

		/// <summary>The keytab file; empty when the password is used.</summary>
		public string k()
		{
			return keytabFile;
		}

		/// <summary>The password.</summary>
		public void r(string value)
		{
			password = value;
		}

		/// <summary>The service principal name.</summary>
		public void A(string value)
		{
			spn = value;
		}

		/// <summary>The user.</summary>
		public new void L(string value)
		{
			user = value;
		}

		/// <summary>The KDC host.</summary>
		public new void g(string value)
		{
			kdc = value;
		}

		/// <summary>Whether mutual authentication is asked for.</summary>
		public void v(bool value)
		{
			mutual = value;
		}

		/// <summary>Gets a ticket for the service and builds the token; not available here.</summary>
		public void E()
		{
			throw new CodedException(702, "Kerberos authentication is not available: the Kerberos client component is not part of this build.");
		}

		/// <summary>The token built by E.</summary>
		public byte[] g()
		{
			return token;
		}

		/// <summary>The KerberosKeytabFile and KerberosEncryptionTypes settings.</summary>
		public string lq(ConfigRequest request)
		{
			if (request.IsNamed("KerberosKeytabFile"))
			{
				if (request.IsRead())
				{
					return keytabFile;
				}
				keytabFile = request.GetRawValue();
			}
			else if (request.IsNamed("KerberosEncryptionTypes"))
			{
				if (request.IsRead())
				{
					return encryptionTypes;
				}
				encryptionTypes = request.GetRawValue();
			}
			return "";
		}

		public virtual void LogMessage(int level, string message, string data)
		{
		}

		public virtual void LogDirectional(int direction, string description)
		{
		}
	}
}
