namespace App.Messaging
{
	/// <summary>
	/// An INTEGER that fits an int: Value is read from the content and written in the fewest
	/// octets.
	/// </summary>
	internal class Asn1Integer : AlgorithmParams
	{
		internal int Value;

		public Asn1Integer()
		{
			tagNumber = 2;
		}

		public override void Write(Asn1Writer output)
		{
			output.WriteIntegerWithTag(Value, tagNumber);
		}

		protected internal override void Read()
		{
			int value = binPayLoadArray.Length > 0 && (binPayLoadArray[0] & 0x80) != 0 ? -1 : 0;
			foreach (byte octet in binPayLoadArray)
			{
				value = (value << 8) | octet;
			}
			Value = value;
		}
	}
}
