namespace DataAccess
{
	/// <summary>
	/// The domain parameters of the elliptic curve keys of NCryptKeyStore, the twin of CryptoContext
	/// (Header its Data, Key and Iv its Prefix and Suffix, Footer and Tag its Salt and Nonce, Checksum
	/// its Tag, Capacity its State, Flags its Stage): GetSession takes a named curve from
	/// CryptoContext's presets.
	/// </summary>
	internal sealed partial class CipherState2
	{
		/// <summary>The field prime or reduction polynomial.</summary>
		public byte[] Header;
		/// <summary>The curve coefficients a and b.</summary>
		public byte[] Key;
		public byte[] Iv;
		/// <summary>The base point's x and y.</summary>
		public byte[] Footer;
		public byte[] Tag;
		/// <summary>The order of the base point.</summary>
		public byte[] Checksum;
		/// <summary>24577 for a prime field, 24578 for a binary field.</summary>
		public int Capacity;
		/// <summary>The field's reduction, 24832 to 24842.</summary>
		public int Flags;
		private int leftCount;
		private int offset;
		private FieldState state;

		/// <summary>The curve number, and a binary field's degree and first exponent.</summary>
		private struct FieldState
		{
			public int Level;
			public int BitCount;
			public int Term;
		}

		public static CipherState2 GetSession(int curve)
		{
			CryptoContext context = new CryptoContext();
			context.InitializeState(curve);
			CipherState2 session = new CipherState2();
			session.state.Level = context.GetPosition();
			session.Capacity = context.State;
			session.Flags = context.Stage;
			session.RestoreState(context.Data);
			session.Key = context.Prefix;
			session.Iv = context.Suffix;
			session.Footer = context.Salt;
			session.Tag = context.Nonce;
			session.Checksum = context.Tag;
			return session;
		}
	}
}
