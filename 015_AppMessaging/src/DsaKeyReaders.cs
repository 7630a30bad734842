/*
 * Decodes DSA keys from several sources into the inherited DsaKeyParameters fields: ASN.1 private
 * keys in traditional or PKCS#8 layout, ASN.1 public keys wrapped in an algorithm identifier and a
 * BIT STRING, SSH buffers, and a DhPublicParameters holder. Each constructor only fills fields and
 * then calls InitializeKey, which validates them and builds the key objects, so a reader that
 * supplies only y yields only a public key. Failures inside the try blocks are rethrown as
 * CodedException 280, and this replaces any more specific message raised inside them.
 */
using System;

namespace App.Messaging
{
	internal sealed class DsaPrivateKeyReader : DsaKeyParameters
	{
        internal DsaPrivateKeyReader(byte[] data, string provider)
		{
			try
			{
				// the first ASN.1 struct.
                Asn1Writer parser = new Asn1Writer(data);

                // paramParser starts as the outer parser, so in the traditional layout p, q and g
                // are read straight from the outer sequence. Only the PKCS#8 branch points it at a
                // separate parameter sequence.
                Asn1Writer paramParser = parser;

				byte[] value;

				// The parser gets all the major ASN.1 structs.
				try
				{
                    parser.TruncateToElement();
                    parser.ReadInteger();
				}
				catch (System.Exception e)
				{
					string msg = "Error decoding key: password was incorrect.";
					throw new CodedException(280, msg);
				}

                value = parser.ReadContentBytes();
                // A SEQUENCE here (tag bit 0x10 set) is an algorithm identifier, meaning PKCS#8:
                // its OID is skipped and its parameter sequence supplies p, q and g. Otherwise
                // value already holds p, the integer after the version.
                if ((parser.GetTagByte() & 16) == 16)
				{
                    Asn1Writer algorithmParser = new Asn1Writer(value);
                    algorithmParser.ReadOidString();
                    paramParser = new Asn1Writer(algorithmParser.ReadContentBytes());
                    value = paramParser.ReadContentBytes();
				}

                if ((paramParser.GetTagByte() & 2) != 2)
				{
					string msg = "Unknown ASN.1 format for DSA key.";
					throw new CodedException(280, msg);
				}

                PrimeP = new BigNumber2(1, value);
                PrimeQ = new BigNumber2(1, paramParser.ReadContentBytes());
                this.GeneratorG = new BigNumber2(1, paramParser.ReadContentBytes());

                value = parser.ReadContentBytes();

                // In PKCS#8 the private value arrives inside an OCTET STRING (tag bit 0x04), so
                // its content is reparsed and the inner INTEGER is read.
                if ((parser.GetTagByte() & 4) == 4)
				{
                    parser = new Asn1Writer(value);
                    value = parser.ReadContentBytes();
				}

                if ((parser.GetTagByte() & 2) != 2)
				{
					string msg = "Unknown ASN.1 format for DSA key.";
					throw new CodedException(280, msg);
				}

                // Only the traditional layout has both y and x after g. If another element
                // follows, the value just read is y and the next INTEGER is x; when nothing
                // follows, y stays null and InitializeKey derives it.
                if (parser.HasMoreData())
				{
                    this.PublicValue = new BigNumber2(1, value);
                    value = parser.ReadContentBytes();
                    if ((parser.GetTagByte() & 2) != 2)
					{
						string msg = "Unknown ASN.1 format for DSA key.";
						throw new CodedException(280, msg);
					}
				}

				// parse the X.
                PrivateValue = new BigNumber2(1, value);
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            InitializeKey(provider);
		}
	}

	internal sealed class DsaPkcs8KeyReader : DsaKeyParameters
	{
        internal DsaPkcs8KeyReader(byte[] data, string provider)
		{
			try
			{
				// the first ASN.1 struct.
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

                Asn1Writer paramParser = parser;
                // Same algorithm identifier handling as the private reader. If the first element
                // is not a SEQUENCE, it must itself be the INTEGER p.
                if ((parser.GetTagByte() & 16) == 16)
				{
                    Asn1Writer algorithmParser = new Asn1Writer(value);
                    algorithmParser.ReadOidString();
                    paramParser = new Asn1Writer(algorithmParser.ReadContentBytes());
                    value = paramParser.ReadContentBytes();
				}

                if ((paramParser.GetTagByte() & 2) != 2)
				{
					string msg = "Unknown ASN.1 format for DSA key.";
					throw new CodedException(280, msg);
				}

                PrimeP = new BigNumber2(1, value);
                PrimeQ = new BigNumber2(1, paramParser.ReadContentBytes());
                this.GeneratorG = new BigNumber2(1, paramParser.ReadContentBytes());
				
                value = parser.ReadContentBytes();

                // A BIT STRING (tag 0x03 under this bit test) holds y: its first content byte is
                // dropped and the rest is parsed as an INTEGER. This reader never sets x, so only
                // a public key results.
                if ((parser.GetTagByte() & 3) == 3)
				{
					// remove the first zero byte
					byte version = value[0];
					// decode just the integer value.
                    parser = new Asn1Writer(StringUtil2.CopyRange(value, 1, value.Length - 1));
                    value = parser.ReadContentBytes();
				}

                if ((parser.GetTagByte() & 2) != 2)
				{
					string msg = "Unknown ASN.1 format for DSA key.";
					throw new CodedException(280, msg);
				}

                this.PublicValue = new BigNumber2(1, value);
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            InitializeKey(provider);
		}
	}

	internal sealed class DsaSshKeyReader : DsaKeyParameters
	{
        public DsaSshKeyReader(byte[] data, string provider)
		{
            PacketBuffer buffer = new PacketBuffer(data);
			try
			{
                // The two leading 32-bit values are skipped unread. The values then come in the
                // order p, g, q, y, x, with g before q, unlike the public SSH layout below.
                buffer.ReadInt32Next();
                buffer.ReadInt32Next();
                PrimeP = new BigNumber2(1, buffer.ReadBitmapBytes());
                GeneratorG = new BigNumber2(1, buffer.ReadBitmapBytes());
                PrimeQ = new BigNumber2(1, buffer.ReadBitmapBytes());
                PublicValue = new BigNumber2(1, buffer.ReadBitmapBytes());
                PrivateValue = new BigNumber2(1, buffer.ReadBitmapBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            InitializeKey(provider);
		}
	}

	// openssh
	internal sealed class DsaSshPublicKeyReader : DsaKeyParameters
	{
        public DsaSshPublicKeyReader(PacketBuffer reader, string provider)
		{
			try
			{
                // Values follow in the order p, q, g, y, each one length-prefixed. No x is
                // present, so only a public key is built.
                PrimeP = new BigNumber2(1, reader.ReadPrefixedBytes());
                PrimeQ = new BigNumber2(1, reader.ReadPrefixedBytes());
                GeneratorG = new BigNumber2(1, reader.ReadPrefixedBytes());
                this.PublicValue = new BigNumber2(1, reader.ReadPrefixedBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            InitializeKey(provider);
		}
	}

	internal sealed class DsaParametersKeyReader : DsaKeyParameters
	{
        public DsaParametersKeyReader(DhPublicParameters dp, string provider)
		{
			try
			{
                // Null or empty arrays leave a field null, so InitializeKey's missing-parameter
                // checks apply instead of a zero-length number being built. An X without a Y is
                // accepted, because y is then derived.
                if (dp.P != null && dp.P.Length != 0)
				{
                    PrimeP = new BigNumber2(1, dp.P);
				}

                if (dp.Q != null && dp.Q.Length != 0)
				{
                    PrimeQ = new BigNumber2(1, dp.Q);
				}

                if (dp.G != null && dp.G.Length != 0)
				{
                    this.GeneratorG = new BigNumber2(1, dp.G);
				}

                if (dp.Y != null && dp.Y.Length != 0)
				{
                    this.PublicValue = new BigNumber2(1, dp.Y);
				}

                if (dp.X != null && dp.X.Length != 0)
				{
                    PrivateValue = new BigNumber2(1, dp.X);
				}
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            InitializeKey(provider);
		}
	}
}
