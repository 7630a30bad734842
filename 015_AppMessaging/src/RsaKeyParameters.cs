/*
 * Holds RSA key components filled by reader subclasses and builds platform key objects from them
 * in InitializeKey through an RSA KeyFactory. A public key is built whenever the public exponent
 * is known. A private key uses the full CRT form when e, p and q are present, deriving any missing
 * CRT values; otherwise it uses the modulus and the private exponent alone.
 */
using System;

namespace App.Messaging
{
	internal class RsaKeyParameters : KeyParameterBase
	{
        public BigNumber2 Modulus;
        public BigNumber2 PublicExponent;

        public BigNumber2 PrivateExponent;
        public BigNumber2 Prime1;
        public BigNumber2 Prime2;
        public BigNumber2 Exponent1;
        public BigNumber2 Exponent2;
        public BigNumber2 Coefficient;



        // Just the alg.
        public RsaKeyParameters()
		{
			this.KeyType = 1;
		}

        public void InitializeKey(string provider)
		{
            if (Modulus == null)
			{
				string msg = "RSA key data contained no modulus.";
				throw new CodedException(280, msg);
			}

            if (PublicExponent == null && PrivateExponent == null)
			{
				string msg = "RSA key data contained no public or private values.";
				throw new CodedException(280, msg);
			}

            try
			{
                KeyFactory kpg = CreateEngine("RSA", provider);
                if (PublicExponent != null)
				{
                    PublicKey = kpg.GeneratePublic(new RsaPublicKeySpec(Modulus, PublicExponent));
				}
                if (PrivateExponent != null)
				{
                    if (PublicExponent != null && Prime1 != null && Prime2 != null)
					{
                        // Missing CRT values are derived as dP = d mod (p−1), dQ = d mod (q−1) and
                        // qInv = q⁻¹ mod p. For p = 7, q = 11 and d = 43 this gives 1, 3 and 2.
                        if (Exponent1 == null)
						{
                            Exponent1 = PrivateExponent.Mod(Prime1.Subtract(BigNumber2.One));
						}
                        if (Exponent2 == null)
						{
                            Exponent2 = PrivateExponent.Mod(Prime2.Subtract(BigNumber2.One));
						}
                        if (Coefficient == null)
						{
                            Coefficient = Prime2.ModInverse(Prime1);
						}
                        PrivateKey = kpg.GeneratePrivate(new global::RsaKeyParameters(Modulus, PublicExponent, PrivateExponent, Prime1, Prime2, Exponent1, Exponent2, Coefficient));
					}
					else
					{
                        PrivateKey = kpg.GeneratePrivate(new RsaPrivateKeySpec(Modulus, PrivateExponent));
					}
				}
			}
			catch (System.Exception e)
			{
				string msg = "Could not validate RSA key data.";
				throw new CodedException(280, msg);
			}
		}

		public override int GetKeySize()
		{
            if (Modulus == null)
			{
				return 0;
			}
            return Modulus.BitLength();
		}
	}
}
