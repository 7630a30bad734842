/*
 * Decodes RSA keys into RsaKeyParameters fields from ASN.1 private and public blobs (PKCS#1, or
 * wrapped as PKCS#8 and SubjectPublicKeyInfo), from SSH buffers and from a platform RSAParameters
 * value. Each reader then calls InitializeKey to build the key objects. Decoding errors are
 * rethrown as CodedException 280.
 */
using System;

namespace App.Messaging
{
	// These classes are only for key import.
	// ===============================================

	// Private Blob
	internal sealed class RsaPrivateKeyReader : RsaKeyParameters
	{
        public RsaPrivateKeyReader(byte[] data, string provider)
		{
			// Decode the ASN.1 blob.
            Asn1Writer parser = new Asn1Writer(data);

            byte[] value;
			try
			{
                // The parser gets all the major ASN.1 structs.
                parser.TruncateToElement();
                parser.ReadInteger();
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            value = parser.ReadContentBytes();
            // A SEQUENCE after the version means PKCS#8. The algorithm identifier (an OID and a
            // NULL) is skipped, and when the next element is an OCTET STRING its content is
            // reparsed as the inner PKCS#1 key, whose version is skipped so that value holds the
            // modulus. Otherwise value is already the modulus.
            if ((parser.GetTagByte() & 16) == 16)
			{
                Asn1Writer algorithmParser = new Asn1Writer(value);
                algorithmParser.ReadOidString();
                algorithmParser.ReadNull();
                value = parser.ReadContentBytes();
                if ((parser.GetTagByte() & 4) == 4)
				{
                    parser = new Asn1Writer(value);
                    parser.TruncateToElement();
                    parser.ReadInteger();
                    value = parser.ReadContentBytes();
				}
			}

            if ((parser.GetTagByte() & 2) != 2)
			{
				string msg = "Unknown ASN.1 format for RSA key.";
				throw new CodedException(280, msg);
			}

			try
			{
                // PKCS#1 order after the modulus is: public exponent, private exponent, p, q, dP,
                // dQ, qInv. All eight values are required here, so InitializeKey derives nothing.
                Modulus = new BigNumber2(1, value);
                PublicExponent = new BigNumber2(1, parser.ReadContentBytes());
                PrivateExponent = new BigNumber2(1, parser.ReadContentBytes());
                Prime1 = new BigNumber2(1, parser.ReadContentBytes());
                Prime2 = new BigNumber2(1, parser.ReadContentBytes());
                Exponent1 = new BigNumber2(1, parser.ReadContentBytes());
                Exponent2 = new BigNumber2(1, parser.ReadContentBytes());
                Coefficient = new BigNumber2(1, parser.ReadContentBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.InitializeKey(provider);
		}
	}
	
	//PKCS #1 format RSA Key
    internal sealed class RsaPublicKeyReader : RsaKeyParameters
    {
        public RsaPublicKeyReader(byte[] data, string provider)
		{
			// Decode the ASN.1 blob of data.
            Asn1Writer parser = new Asn1Writer(data);

			byte[] value = null;
			try
			{                
                parser.TruncateToElement();
                value = parser.ReadContentBytes();
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            // A SEQUENCE as the first element is the algorithm identifier of a
            // SubjectPublicKeyInfo, and the BIT STRING follows it. Otherwise the first element is
            // the PKCS#1 modulus.
            if ((parser.GetTagByte() & 16) == 16)
			{
				Asn1Writer publicKeyInfo = new Asn1Writer(value);
				publicKeyInfo.ReadOidString();
				publicKeyInfo.ReadNull();
				value = parser.ReadContentBytes();
			}

            // The BIT STRING content begins with one extra byte, which is skipped before the inner
            // SEQUENCE of modulus and exponent is parsed.
            if ((parser.GetTagByte() & 3) == 3)
			{
				// remove the first zero byte
				byte version = value[0];
                parser = new Asn1Writer(StringUtil2.CopyRange(value, 1, value.Length - 1));
                parser.TruncateToElement();
                value = parser.ReadContentBytes();
			}

            if ((parser.GetTagByte() & 2) != 2)
			{
				string msg = "Unknown ASN.1 format for RSA key.";
				throw new CodedException(280, msg);
			}

			try
			{
                // Only the modulus and the public exponent are set, so only a public key results.
                Modulus = new BigNumber2(1, value);
                PublicExponent = new BigNumber2(1, parser.ReadContentBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.InitializeKey(provider);
		}
	}

	// These two are for OpenSSH key read.

	internal sealed class RsaSshKeyReader : RsaKeyParameters
	{
        public RsaSshKeyReader(byte[] data, string provider)
		{
			try
			{
                PacketBuffer buffer = new PacketBuffer(data);
                // One leading 32-bit value is skipped. The values then fill PublicExponent,
                // PrivateExponent, Modulus, Coefficient, Prime2 and Prime1 in that order.
                // Exponent1 and Exponent2 stay null and are derived by InitializeKey.
                buffer.ReadInt32Next();
                PublicExponent = new BigNumber2(1, buffer.ReadBitmapBytes());
                PrivateExponent = new BigNumber2(1, buffer.ReadBitmapBytes());
                Modulus = new BigNumber2(1, buffer.ReadBitmapBytes());
                Coefficient = new BigNumber2(1, buffer.ReadBitmapBytes());
                Prime2 = new BigNumber2(1, buffer.ReadBitmapBytes());
                Prime1 = new BigNumber2(1, buffer.ReadBitmapBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.InitializeKey(provider);
		}
	}

	internal sealed class RsaSshPublicKeyReader : RsaKeyParameters
	{
		// Just pubexp and modulus.
        public RsaSshPublicKeyReader(PacketBuffer reader, string provider)
		{
			try
			{
                // OpenSSH order puts the exponent first and the modulus second, each
                // length-prefixed.
                PublicExponent = new BigNumber2(1, reader.ReadPrefixedBytes());
                Modulus = new BigNumber2(1, reader.ReadPrefixedBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.InitializeKey(provider);
		}
	}

	internal sealed class RsaParametersKeyReader : RsaKeyParameters
	{
        public RsaParametersKeyReader(System.Security.Cryptography.RSAParameters rsaPs, string provider)
		{
			try
			{
                // Null or empty arrays leave fields null. DP and DQ are not copied, so
                // InitializeKey derives them whenever Exponent, D, P and Q are all present.
                // Otherwise it falls back to a private key built from the modulus and exponent
                // alone.
                if (rsaPs.Exponent != null && rsaPs.Exponent.Length != 0)
				{
                    PublicExponent = new BigNumber2(1, rsaPs.Exponent);
				}

                if (rsaPs.Modulus != null && rsaPs.Modulus.Length != 0)
				{
                    Modulus = new BigNumber2(1, rsaPs.Modulus);
				}

                if (rsaPs.D != null && rsaPs.D.Length != 0)
				{
                    PrivateExponent = new BigNumber2(1, rsaPs.D);
				}

                if (rsaPs.P != null && rsaPs.P.Length != 0)
				{
                    Prime1 = new BigNumber2(1, rsaPs.P);
				}

                if (rsaPs.Q != null && rsaPs.Q.Length != 0)
				{
                    Prime2 = new BigNumber2(1, rsaPs.Q);
				}

                if (rsaPs.InverseQ != null && rsaPs.InverseQ.Length != 0)
				{
                    Coefficient = new BigNumber2(1, rsaPs.InverseQ);
				}
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.InitializeKey(provider);
		}
	}
}
