namespace App.Messaging
{
	/// <summary>
	/// Base of the keyed hash algorithms (the HMACs): a hash with a secret key. Key gives and takes
	/// copies; setting it goes through SetKey, which the HMACs override to rebuild their pads.
	/// </summary>
	internal abstract class SecretKey : HashAlgorithmBase
	{
		protected internal byte[] KeyValue = new byte[0];

		public virtual void SetKey(byte[] key)
		{
			KeyValue = key == null ? new byte[0] : (byte[])key.Clone();
		}

		public virtual byte[] Key
		{
			get { return (byte[])KeyValue.Clone(); }
			set { SetKey(value); }
		}

		public byte[] h
		{
			get { return Key; }
			set { Key = value; }
		}
	}
}
