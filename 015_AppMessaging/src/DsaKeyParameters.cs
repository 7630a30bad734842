/*
 * Holds the DSA domain values p, q and g, plus the public value y and the private value x, and
 * turns them into platform key objects. Reader subclasses fill the fields first and then call
 * InitializeKey. InitializeKey checks the fields, derives y from x when it is missing, and builds
 * PublicKey and PrivateKey through a DSA KeyFactory. KeyType 2 marks the key as DSA.
 */
using System;

namespace App.Messaging
{
	internal class DsaKeyParameters : KeyParameterBase
	{
        public BigNumber2 PrivateValue;
        public BigNumber2 PrimeP;
        public BigNumber2 PrimeQ;
        public BigNumber2 GeneratorG;
        public BigNumber2 PublicValue;

        // Just the alg.
        public DsaKeyParameters()
		{
			this.KeyType = 2;
		}

        public void InitializeKey(string provider)
		{
            if (PrimeP == null || PrimeQ == null || this.GeneratorG == null)
			{
				string msg = "DSA key data is missing one or more parameters.";
				throw new CodedException(280, msg);
			}

            if (this.PublicValue == null && PrivateValue == null)
			{
				string msg = "DSA key data contained no public or private values.";
				throw new CodedException(280, msg);
			}

            // Pull y from x if not present.
            if (this.PublicValue == null)
			{
                // y = g^x mod p; for example, p = 23, g = 5 and x = 6 give y = 15625 mod 23 = 8.
                this.PublicValue = this.GeneratorG.ModPow(PrivateValue, PrimeP);
			}
			
			try
			{				
                KeyFactory kpg = CreateEngine("DSA", provider);
                if (this.PublicValue != null)
				{
                    this.PublicKey = kpg.GeneratePublic(new DsaPublicKeySpec(this.PublicValue, PrimeP, PrimeQ, this.GeneratorG));
				}

                if (PrivateValue != null)
				{
                    PrivateKey = kpg.GeneratePrivate(new DsaKeyParameters2(PrivateValue, PrimeP, PrimeQ, this.GeneratorG));
				}
			}
			catch (System.Exception ex)
			{
				string msg = "Could not validate DSA key data.";
				throw new CodedException(280, msg);
			}
		}

		public override int GetKeySize()
		{
            if (PrimeP == null)
			{
				return 0;
			}
            return PrimeP.BitLength();
		}
	}
}
