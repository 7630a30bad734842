namespace DataAccess
{
	/// <summary>
	/// What a certificate store gives of the certificate it found (015's DocumentInfo under 017's
	/// names): the encoded certificate or key, validity, extensions, issuer, subject, key and
	/// signature algorithms, serial, fingerprints, version, the entry's names and whether its private
	/// key is held. Strings start empty and the extension list empty but present.
	/// </summary>
	internal sealed partial class ProfileSettings2
	{
		private byte[] payload = DataChannelBase.EmptyBytes;
		private string label = "";
		private string recordTag = "";
		private ItemList profiles = new ItemList();
		private string host = "";
		private string token = "";
		private string user = "";
		private string password = "";
		private int revision;
		private string schema = "";
		private string locale = "";
		private string database = "";
		private string server = "";
		private string charset = "";
		private string ownerName = "";
		private string filePath = "";
		private string encoding = "";
		private string alias = "";
		private bool enabled;

		public byte[] GetPayload()
		{
			return payload;
		}

		/// <summary>
		/// Keeps a copy, so later changes to the caller's array do not reach the stored payload.
		/// </summary>
		public void SetPayload(byte[] value)
		{
			payload = StringDecoder.CloneBytes(value);
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public void SetRecordTag(string value)
		{
			recordTag = value;
		}

		public void SetProfiles(ItemList value)
		{
			profiles = value;
		}

		public void SetHost(string value)
		{
			host = value;
		}

		public void SetToken(string value)
		{
			token = value;
		}

		public void SetUser(string value)
		{
			user = value;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		public void SetRevision(int value)
		{
			revision = value;
		}

		public void SetSchema(string value)
		{
			schema = value;
		}

		public void SetLocale(string value)
		{
			locale = value;
		}

		public void SetDatabase(string value)
		{
			database = value;
		}

		public void SetServer(string value)
		{
			server = value;
		}

		public void SetCharset(string value)
		{
			charset = value;
		}

		public void SetOwnerName(string value)
		{
			ownerName = value;
		}

		public void SetFilePath(string value)
		{
			filePath = value;
		}

		public void SetEncoding(string value)
		{
			encoding = value;
		}

		public void SetAlias(string value)
		{
			alias = value;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}
	}
}
