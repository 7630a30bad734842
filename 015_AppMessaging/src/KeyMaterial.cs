/*
 * Collects raw key components by type (1 RSA, 2 DSA, 3 EC, 4 EdDSA, 0 unset) plus a secret-key
 * dictionary, and defines a small cloneable passphrase holder. IsValid checks only that the fields
 * needed for a private key of the current type are non-empty. Reset returns everything to the
 * unset state.
 */
namespace App.Messaging
{
	internal sealed class KeyMaterial
	{
		public int KeyType;
		public System.Security.Cryptography.RSAParameters RsaParameters;
		
		public DhPublicParameters DsaParameters = new DhPublicParameters();		
		public DsaPublicKey EcParameters = new DsaPublicKey();
		public DsaPublicKey EdDsaParameters = new DsaPublicKey();

		public CloneableDictionary SecretKey = new CloneableDictionary();

		public KeyMaterial()
		{
			Reset();
		}

		// Validate whether there is enough data to create a key.
		// Subfields get validated elsewhere.
		public bool IsValid()
		{
			switch (this.KeyType)
			{
				case 1:
					// RSA needs the modulus and either D or all of P, Q, DP and DQ; InverseQ and
					// Exponent are not checked.
					return this.RsaParameters.Modulus != null && this.RsaParameters.Modulus.Length != 0 &&
						(
							(this.RsaParameters.D != null && this.RsaParameters.D.Length != 0)
							||
							((this.RsaParameters.P != null && this.RsaParameters.P.Length != 0)
							&&
							(this.RsaParameters.Q != null && this.RsaParameters.Q.Length != 0)
							&&
							(this.RsaParameters.DP != null && this.RsaParameters.DP.Length != 0)
							&&
							(this.RsaParameters.DQ != null && this.RsaParameters.DQ.Length != 0)
							)
						);

				case 2:
					return this.DsaParameters.P != null && this.DsaParameters.P.Length != 0
						&& this.DsaParameters.Q != null && this.DsaParameters.Q.Length != 0
						&& this.DsaParameters.G != null && this.DsaParameters.G.Length != 0
						&& this.DsaParameters.Y != null && this.DsaParameters.Y.Length != 0
						&& this.DsaParameters.X != null && this.DsaParameters.X.Length != 0;

				case 3:
					return EcParameters.privateValue != null && EcParameters.privateValue.Length != 0;
					
				case 4:
					return EdDsaParameters.privateKeyBytes != null && EdDsaParameters.privateKeyBytes.Length != 0;
			}

			// Any other type, including 0 after Reset, is invalid.
			return false;
		}
		
		// Init.
		public void Reset()
		{
			this.KeyType = 0; //init undefined;
			
			this.RsaParameters = default(System.Security.Cryptography.RSAParameters);
			this.DsaParameters = new DhPublicParameters();			
			EcParameters = new DsaPublicKey();
			EdDsaParameters = new DsaPublicKey();
			
			// The dictionary is cleared in place rather than replaced, so anything else holding
			// this instance sees it emptied.
			SecretKey.Clear();
		}
	}

	internal sealed class PassphraseHolder : CloneableBase
	{
		private string U = "";

		public PassphraseHolder()
		{
		}

		public PassphraseHolder(string type)
		{
			U = type;
		}

		public string GetValue()
		{
			return U;
		}

		public void SetValue(string host)
		{
			// Null is stored as an empty string.
			U = host == null ? "" : host;
		}

		public override object Clone()
		{
			// This is a pass-by-value object and has no deeper fields.
			return this.MemberwiseClone();
		}
	}

}
