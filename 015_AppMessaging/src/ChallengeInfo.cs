namespace App.Messaging
{
	internal sealed class ChallengeInfo : ChallengeBase
	{
		private byte[] data;

		public void ResetTranscript()
		{
			this.transcript = new TextBuilder();
		}

		public string GetUserName()
		{
			return this.userName;
		}

		public void SetUserName(string name)
		{
			this.userName = name;
		}

		public string GetRealm()
		{
			return this.realm;
		}

		public void SetRealm(string pubkeyThumb)
		{
			this.realm = pubkeyThumb;
		}

		public string GetDomain()
		{
			return this.domain;
		}

		public void SetDomain(string pubkeyAlg)
		{
			this.domain = pubkeyAlg;
		}

		public string GetThumbprint()
		{
			return this.thumbprint;
		}

		public void SetThumbprint(string issuerDN)
		{
			this.thumbprint = issuerDN;
		}

		public byte[] GetData()
		{
			return this.data;
		}

		public string GetLocation()
		{
			return this.location;
		}

		public string GetTarget()
		{
			return this.target;
		}

		public string GetMethod()
		{
			return this.method;
		}

		public string GetPath()
		{
			return this.path;
		}

		public string GetTranscript()
		{
			return this.transcript.ToString();
		}

		/// <summary>
		/// Records the certificate and names, then sets filtered[0] when every non-empty criterion
		/// matches; an already set flag is left alone and criteria all empty never set it.
		/// </summary>
		public void Matches(byte[] DERcert, string svrname, string hostname, string machineName, bool[] filtered)
		{
			this.data = DERcert;
			this.method = svrname;
			this.location = hostname;
			this.target = machineName;
			if (filtered[0])
			{
				return;
			}
			if (this.userName.Length == 0 && this.realm.Length == 0
				&& this.domain.Length == 0 && this.thumbprint.Length == 0)
			{
				return;
			}
			// The domain criterion is compared with svrname, the user name with hostname and the
			// realm with machineName, exactly and case-sensitively.
			if (this.domain.Length != 0 && !this.domain.Equals(svrname))
			{
				return;
			}
			if (this.userName.Length != 0 && !this.userName.Equals(hostname))
			{
				return;
			}
			if (this.realm.Length != 0 && !this.realm.Equals(machineName))
			{
				return;
			}
			if (this.thumbprint.Length != 0)
			{
				// A certificate that fails to parse with MailException counts as no match.
				try
				{
					Certificate2 oCert = new Certificate2(DERcert);
					if (!this.thumbprint.Equals(oCert.GetThumbprint()))
					{
						return;
					}
				}
				catch (MailException)
				{
					return;
				}
			}
			filtered[0] = true;
		}

		public void AppendLine(string strRawdata)
		{
			// Each line is stored with a CRLF ending.
			this.transcript.Append(strRawdata + "\r\n");
		}

		private TextBuilder transcript = new TextBuilder();

		private string userName = "";

		private string realm = "";

		private string domain = "";

		private string thumbprint = "";

		private string location = "";

		private string target = "";

		private string method = "";

		private string path = "";
	}
}
