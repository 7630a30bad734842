/*
 * Holds an RSA key as separate modulus, exponent and CRT fields. ValidateRsaKey turns whatever a
 * reader filled in into public and private key objects stored in the inherited u and v, and
 * readers set the fields first and call it last.
 */
using System;
using System.Security.Cryptography;

namespace App.Caching
{
    internal class RsaKeyBase : AsymmetricKeyBase
    {
        public BigInteger Modulus = null;
        public BigInteger PublicExponent = null;
        public BigInteger PrivateExponent = null;
        public BigInteger PrimeP = null;
        public BigInteger PrimeQ = null;
        public BigInteger PrimeExponentP = null;
        public BigInteger PrimeExponentQ = null;
        public BigInteger CrtCoefficient = null;
        public RsaKeyBase()
            : base()
        {
            this.K = 1;
        }
        /// <summary>
        /// Requires a modulus and at least one exponent. A public object is built when e exists.
        /// The private object uses the full CRT spec when e, p and q are all present, and the plain
        /// modulus-plus-d spec otherwise.
        /// </summary>
        public void ValidateRsaKey(string passphrase)
        {
            string text;
            KeyProcessor processor;
            bool flag = !(this.Modulus == null);
            if (!flag)
            {
                text = "RSA key data contained no modulus.";
                throw new CryptoException(280, text);
            }
            // Because of the inverted flag, this block runs only when some exponent exists, and
            // the throw after it is reached only when both are null.
            flag = (this.PublicExponent == null && this.PrivateExponent == null);
            if (!flag)
            {
                try
                {
                    processor = AsymmetricKeyBase.U("RSA", passphrase);
                    flag = !(this.PublicExponent == null);
                    if (flag)
                    {
                        this.u = processor.mr(new RsaPublicKeySpec(this.Modulus, this.PublicExponent));
                    }
                    flag = !(this.PrivateExponent == null);
                    if (flag)
                    {
                        // Missing CRT exponents and the coefficient are derived from d, p and q
                        // and stored back in the fields, so a later call finds them set and skips
                        // the derivation.
                        flag = !(this.PublicExponent == null || this.PrimeP == null || this.PrimeQ == null);
                        if (flag)
                        {
                            flag = !(this.PrimeExponentP == null);
                            if (!flag)
                            {
                                this.PrimeExponentP = this.PrivateExponent.S(this.PrimeP.Y(BigInteger.dbv));
                            }
                            flag = !(this.PrimeExponentQ == null);
                            if (!flag)
                            {
                                this.PrimeExponentQ = this.PrivateExponent.S(this.PrimeQ.Y(BigInteger.dbv));
                            }
                            flag = !(this.CrtCoefficient == null);
                            if (!flag)
                            {
                                this.CrtCoefficient = this.PrimeQ.JJ(this.PrimeP);
                            }
                            this.v = processor.mI(new RsaPrivateCrtSpec(this.Modulus, this.PublicExponent, this.PrivateExponent, this.PrimeP, this.PrimeQ, this.PrimeExponentP, this.PrimeExponentQ, this.CrtCoefficient));
                        }
                        else
                        {
                            this.v = processor.mI(new RsaPrivateKeySpec(this.Modulus, this.PrivateExponent));
                        }
                    }
                }
                catch (System.Exception)
                {
                    text = "Could not validate RSA key data.";
                    throw new CryptoException(280, text);
                }
                return;
            }
            text = "RSA key data contained no public or private values.";
            throw new CryptoException(280, text);
        }
        public override int KeySize()
        {
            // Returns 0 without a modulus; otherwise the size comes from the modulus alone.
            return (this.Modulus == null) ? 0 : this.Modulus.v();
        }
    }
}
