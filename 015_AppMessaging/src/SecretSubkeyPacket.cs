namespace App.Messaging
{
	/// <summary> 
	/// 
	/// Secret-Subkey Packet (Tag 7) <br />
	/// 5.5.1.4. Secret-Subkey Packet (Tag 7) <br />
	/// 
	/// <p>
	/// A Secret-Subkey packet (tag 7) is the subkey analog of the Secret Key
	/// packet and has exactly the same format.
	/// 
	/// </p>
	/// </summary>
	internal sealed class SecretSubkeyPacket:SecretKeyPacket {
		/// <summary>
		/// Shares every field and the whole body format with the secret-key packet; only the tag
		/// differs.
		/// </summary>
		public SecretSubkeyPacket():base() {
			SetTag(7);
		}
	}
}
