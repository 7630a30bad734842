namespace prirolor
{
	/// <summary>
	/// A type that BatchTransferHelper names for a field, and the outer type of a holder the
	/// obfuscator moved here.
	/// </summary>
	internal partial class Version
	{
		/// <summary>
		/// The state of an OpenPGP encrypted data packet (SecureChannel2): its version and
		/// algorithm, and the encrypted and decrypted bytes. A struct, as its user never creates it.
		/// </summary>
		internal struct Slot
		{
			internal DataAccess.ByteBuffer6 Anchor;
			internal DataAccess.ByteBuffer6 Target;
			internal int Offset;
			internal byte Flag;
		}
	}
}
