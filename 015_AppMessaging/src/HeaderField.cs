namespace App.Messaging
{
	/// <summary>
	/// One header of an HTTP/2 header block: a name and a value.
	/// </summary>
	internal sealed class HeaderField
	{
		private readonly string name;
		private readonly string value;

		public HeaderField(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string GetName()
		{
			return name;
		}

		public string GetValue()
		{
			return value;
		}

		/// <summary>The size an entry takes in a header table: name, value and 32 octets (RFC 7541 4.1).</summary>
		public int GetSize()
		{
			return name.Length + value.Length + 32;
		}
	}
}
