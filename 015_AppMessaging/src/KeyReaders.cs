/*
 * Turns key material from several encodings into provider key objects, and supplies a shared base
 * for archive extraction with file output and progress callbacks. Each key class fills the number
 * fields of its RSA, DSA or EC base in its constructor. The source is ASN.1 DER through
 * Asn1Buffer, a ByteReader, or a parameter structure. In most paths the constructor then calls
 * that base's ImportKey, which checks which values are present and asks the CryptoProvider3 picked
 * by providerName for public and private keys. ArchiveWriterBase holds archive name, state,
 * counters and option flags, checks output files against overwrite and read-only rules, and copies
 * entry data in BufferSize chunks. It relays progress, overwrite and error questions to an
 * optional ProgressListener through one-element arrays it reads back.
 */
namespace App.Messaging {
	using System;
	using System.IO;

	/// <summary>
	/// Base for every key class here. Subclass constructors set Algorithm to 1 for RSA, 2 for DSA
	/// and 3 for EC. PrivateKey and PublicKey stay null until an ImportKey assigns them, and the
	/// getters only return the fields.
	/// </summary>
	internal abstract class KeyBase {
		protected internal PrivateKey PrivateKey;
		protected internal PublicKey PublicKey;
		protected internal int Algorithm;
		public abstract int KeySize();
		public PrivateKey GetPrivateKey() {
			return this.PrivateKey;
		}
		public PublicKey GetPublicKey() {
			return this.PublicKey;
		}
		public int GetAlgorithm() {
			return this.Algorithm;
		}
		/// <summary>
		/// A non-null, non-empty providerName selects the two-argument lookup. Null or "" falls
		/// back to the one-argument lookup with only the algorithm name.
		/// </summary>
		protected internal static CryptoProvider3 GetAlgorithmProvider(string algorithm, string providerName) {
			if (providerName != null && providerName.Length > 0) {
				return CryptoProvider3.w(algorithm, providerName);
			}
			return CryptoProvider3.A(algorithm);
		}
		/// <summary>
		/// Array.Reverse works in place, so the caller's array is changed and the same instance is
		/// returned, not a copy.
		/// </summary>
		protected static byte[] ReverseBytes(byte[] data) {
			System.Array.Reverse(data, 0, data.Length);
			return data;
		}
		protected KeyBase() {
		}
	}

	/// <summary>
	/// Fields hold the RSA private-key components: modulus, public and private exponent, the two
	/// primes, the two CRT exponents and the CRT coefficient. A reader fills only what its format
	/// carries; null means absent, and ImportKey decides what can be built from that.
	/// </summary>
	internal abstract class RsaKeyBase : KeyBase {
		protected internal BigNumber Modulus2;
		protected internal BigNumber PublicExponent;
		protected internal BigNumber PrivateExponent;
		protected internal BigNumber Prime1;
		protected internal BigNumber Prime2;
		protected internal BigNumber Exponent1;
		protected internal BigNumber Exponent2;
		protected internal BigNumber Coefficient;
		protected internal RsaKeyBase() {
			this.Algorithm = 1;
		}
		/// <summary>
		/// Precondition: a modulus and at least one exponent. A public key is built when the public
		/// exponent is known. The full CRT private form needs e, p and q, and any missing CRT value
		/// is derived first. With only n and d, the reduced private form is used. Its own checks
		/// throw outside the try, so their messages reach the caller unchanged.
		/// </summary>
		protected internal void ImportKey(string providerName) {
			if (this.Modulus2 == null) {
				string message = "RSA key data contained no modulus.";
				throw new MailException(280, message);
			}
			if (this.PublicExponent == null && this.PrivateExponent == null) {
				string message = "RSA key data contained no public or private values.";
				throw new MailException(280, message);
			}
			try {
				CryptoProvider3 provider = KeyBase.GetAlgorithmProvider("RSA", providerName);
				if (this.PublicExponent != null) {
					this.PublicKey = provider.RCf(new RsaPublicInput(this.Modulus2, this.PublicExponent));
				}
				if (this.PrivateExponent != null) {
					// Without e, p and q the CRT values cannot be completed. Such keys take the
					// n-and-d branch below even if some CRT fields were supplied.
					if (this.PublicExponent != null && this.Prime1 != null && this.Prime2 != null) {
						if (this.Exponent1 == null) {
							// Exponent1 = d mod (p-1), and Exponent2 below uses q the same way.
							// Example: p=61, q=53, d=2753 gives 2753 mod 60 = 53 and 2753 mod 52 =
							// 49.
							this.Exponent1 = this.PrivateExponent.Mod(this.Prime1.Subtract(BigNumber.One));
						}
						if (this.Exponent2 == null) {
							this.Exponent2 = this.PrivateExponent.Mod(this.Prime2.Subtract(BigNumber.One));
						}
						if (this.Coefficient == null) {
							// Coefficient is q⁻¹ mod p. With p=61 and q=53 it is 38, since 53·38 =
							// 2014 = 33·61 + 1.
							this.Coefficient = this.Prime2.ModInverse(this.Prime1);
						}
						this.PrivateKey = provider.RCV(new RsaFullPrivateInput(this.Modulus2, this.PublicExponent, this.PrivateExponent, this.Prime1,
							this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient));
					} else {
						this.PrivateKey = provider.RCV(new RsaPrivateInput(this.Modulus2, this.PrivateExponent));
					}
				}
			}
			catch (Exception) {
				string message = "Could not validate RSA key data.";
				throw new MailException(280, message);
			}
		}
		/// <summary>
		/// Key size is the modulus bit length, so a 2048-bit modulus gives 2048. Without a modulus
		/// it reports 0 instead of throwing.
		/// </summary>
		public override int KeySize() {
			if (this.Modulus2 == null) {
				return 0;
			}
			return this.Modulus2.BitLength();
		}
	}

	/// <summary>
	/// Reads a DER private key in either of two layouts. One is PKCS#8: version,
	/// AlgorithmIdentifier, then an OCTET STRING holding the RSA key. The other is the bare RSA
	/// private-key sequence: version, n, e, d, p, q, dP, dQ, qInv. Both layouts meet at the same
	/// point, where content holds the modulus.
	/// </summary>
	internal sealed class EncryptedRsaKeyReader : RsaKeyBase {
		public EncryptedRsaKeyReader(byte[] data, string providerName) {
			Asn1Buffer reader = new Asn1Buffer(data);
			byte[] content;
			// Failing to reach the outer element or read the leading version integer is reported
			// as an incorrect password, not as a format error.
			try {
				reader.TrimToElement();
				reader.DecodeInt32();
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			content = reader.ReadOctetContent();
			// The tag is tested by bit masks. A SEQUENCE tag (0x30) has bit 16 set, so a sequence
			// here is the PKCS#8 AlgorithmIdentifier. Its OID and NULL are consumed but not
			// compared with anything.
			if ((reader.GetCurrentTag() & 16) == 16) {
				Asn1Buffer algorithmId = new Asn1Buffer(content);
				algorithmId.ReadObjectIdentifierString();
				algorithmId.ReadNull();
				content = reader.ReadOctetContent();
				// An OCTET STRING tag (0x04) means the wrapped RSA key follows. Its bytes are
				// parsed as a new sequence, its own version is skipped, and content becomes the
				// modulus.
				if ((reader.GetCurrentTag() & 4) == 4) {
					reader = new Asn1Buffer(content);
					reader.TrimToElement();
					reader.DecodeInt32();
					content = reader.ReadOctetContent();
				}
			}
			// Whichever layout matched, content must now be an INTEGER (tag 0x02) holding the
			// modulus. Anything else stops with the format message.
			if ((reader.GetCurrentTag() & 2) != 2) {
				string message = "Unknown ASN.1 format for RSA key.";
				throw new MailException(280, message);
			}
			try {
				// The remaining integers are read in the fixed sequence order: e, d, p, q, dP, dQ,
				// qInv. Running out of elements midway lands in the password message below.
				this.Modulus2 = new BigNumber(1, content);
				this.PublicExponent = new BigNumber(1, reader.ReadOctetContent());
				this.PrivateExponent = new BigNumber(1, reader.ReadOctetContent());
				this.Prime1 = new BigNumber(1, reader.ReadOctetContent());
				this.Prime2 = new BigNumber(1, reader.ReadOctetContent());
				this.Exponent1 = new BigNumber(1, reader.ReadOctetContent());
				this.Exponent2 = new BigNumber(1, reader.ReadOctetContent());
				this.Coefficient = new BigNumber(1, reader.ReadOctetContent());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Reads a DER RSA public key, either wrapped as AlgorithmIdentifier plus BIT STRING, or as a
	/// bare {modulus, exponent} sequence.
	/// </summary>
	internal sealed class Pkcs1RsaKeyReader : RsaKeyBase {
		public Pkcs1RsaKeyReader(byte[] data, string providerName) {
			Asn1Buffer reader = new Asn1Buffer(data);
			byte[] content = null;
			try {
				reader.TrimToElement();
				content = reader.ReadOctetContent();
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			// The wrapped form: the AlgorithmIdentifier's OID and NULL are skipped unchecked and
			// the next element, the BIT STRING, is read.
			if ((reader.GetCurrentTag() & 16) == 16) {
				Asn1Buffer algorithmId = new Asn1Buffer(content);
				algorithmId.ReadObjectIdentifierString();
				algorithmId.ReadNull();
				content = reader.ReadOctetContent();
			}
			// A BIT STRING (tag 0x03) starts with one count-of-unused-bits byte. Only the bytes
			// after it are parsed as the inner {modulus, exponent} sequence, whose first INTEGER
			// becomes content.
			if ((reader.GetCurrentTag() & 3) == 3) {
				byte unusedBits = content[0];
				reader = new Asn1Buffer(StringUtilities.CopyRange(content, 1, content.Length - 1));
				reader.TrimToElement();
				content = reader.ReadOctetContent();
			}
			if ((reader.GetCurrentTag() & 2) != 2) {
				string message = "Unknown ASN.1 format for RSA key.";
				throw new MailException(280, message);
			}
			// Only n and e are set, so ImportKey builds just the PublicKey and PrivateKey stays
			// null.
			try {
				this.Modulus2 = new BigNumber(1, content);
				this.PublicExponent = new BigNumber(1, reader.ReadOctetContent());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Values come from the ByteReader in this fixed order: e, d, n, coefficient, then Prime2
	/// before Prime1. Swapping these assignments would mix up p and q against the supplied
	/// coefficient. The CRT exponents are left null for ImportKey to derive.
	/// </summary>
	internal sealed class RsaPrivateKeyReader2 : RsaKeyBase {
		public RsaPrivateKeyReader2(byte[] data, string providerName) {
			try {
				ByteReader reader = new ByteReader(data);
				reader.Td();
				this.PublicExponent = new BigNumber(1, reader.Ty());
				this.PrivateExponent = new BigNumber(1, reader.Ty());
				this.Modulus2 = new BigNumber(1, reader.Ty());
				this.Coefficient = new BigNumber(1, reader.Ty());
				this.Prime2 = new BigNumber(1, reader.Ty());
				this.Prime1 = new BigNumber(1, reader.Ty());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// The caller supplies a ByteReader already positioned at the key values, taken as exponent
	/// first, then modulus. Only a public key results.
	/// </summary>
	internal sealed class RsaPublicKeyReader2 : RsaKeyBase {
		public RsaPublicKeyReader2(ByteReader reader, string providerName) {
			try {
				this.PublicExponent = new BigNumber(1, reader.TO());
				this.Modulus2 = new BigNumber(1, reader.TO());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Public values come from one reader as e then n. Private values come from the other as d, p,
	/// q, coefficient. ImportKey derives dP and dQ because they are not read.
	/// </summary>
	internal sealed class RsaPrivateKeyFromParts : RsaKeyBase {
		public RsaPrivateKeyFromParts(ByteReader publicReader, ByteReader privateReader, string providerName) {
			try {
				this.PublicExponent = new BigNumber(1, publicReader.TO());
				this.Modulus2 = new BigNumber(1, publicReader.TO());
				this.PrivateExponent = new BigNumber(1, privateReader.TO());
				this.Prime1 = new BigNumber(1, privateReader.TO());
				this.Prime2 = new BigNumber(1, privateReader.TO());
				this.Coefficient = new BigNumber(1, privateReader.TO());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Each RSAParameters array that is null or empty leaves its field null, so public-only
	/// parameters yield only a PublicKey. DP and DQ are not read; ImportKey recomputes them when
	/// Exponent, P and Q are present. InverseQ is taken as the coefficient as given.
	/// </summary>
	internal sealed class RsaParametersKey : RsaKeyBase {
		public RsaParametersKey(System.Security.Cryptography.RSAParameters parameters, string providerName) {
			try {
				if (parameters.Exponent != null && parameters.Exponent.Length != 0) {
					this.PublicExponent = new BigNumber(1, parameters.Exponent);
				}
				if (parameters.Modulus != null && parameters.Modulus.Length != 0) {
					this.Modulus2 = new BigNumber(1, parameters.Modulus);
				}
				if (parameters.D != null && parameters.D.Length != 0) {
					this.PrivateExponent = new BigNumber(1, parameters.D);
				}
				if (parameters.P != null && parameters.P.Length != 0) {
					this.Prime1 = new BigNumber(1, parameters.P);
				}
				if (parameters.Q != null && parameters.Q.Length != 0) {
					this.Prime2 = new BigNumber(1, parameters.Q);
				}
				if (parameters.InverseQ != null && parameters.InverseQ.Length != 0) {
					this.Coefficient = new BigNumber(1, parameters.InverseQ);
				}
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Fields hold DSA domain values p, q and g, the public value y and the private value x.
	/// </summary>
	internal abstract class DsaKeyBase : KeyBase {
		protected internal BigNumber PrivateValueX;
		protected internal BigNumber PrimeP;
		protected internal BigNumber PrimeQ;
		protected internal BigNumber GeneratorG;
		protected internal BigNumber PublicValueY;
		protected internal DsaKeyBase() {
			this.Algorithm = 2;
		}
		/// <summary>
		/// p, q and g are mandatory and at least one of y or x must be given. These checks run
		/// before the try, so their messages are not replaced by the validation message.
		/// </summary>
		protected internal void ImportKey(string providerName) {
			if (this.PrimeP == null || this.PrimeQ == null || this.GeneratorG == null) {
				string message = "DSA key data is missing one or more parameters.";
				throw new MailException(280, message);
			}
			if (this.PublicValueY == null && this.PrivateValueX == null) {
				string message = "DSA key data contained no public or private values.";
				throw new MailException(280, message);
			}
			if (this.PublicValueY == null) {
				// When only x is known, y = g^x mod p is derived. Example: p=23, g=5, x=6 gives
				// 5^6 = 15625 = 679·23 + 8, so y = 8.
				this.PublicValueY = this.GeneratorG.ModPow(this.PrivateValueX, this.PrimeP);
			}
			try {
				CryptoProvider3 provider = KeyBase.GetAlgorithmProvider("DSA", providerName);
				// After the derivation above y is never null at this point. A PublicKey is
				// therefore always built, while a PrivateKey is built only when x was given.
				if (this.PublicValueY != null) {
					this.PublicKey = provider.RCf(new DsaPublicInput(this.PublicValueY, this.PrimeP, this.PrimeQ, this.GeneratorG));
				}
				if (this.PrivateValueX != null) {
					this.PrivateKey = provider.RCV(new DsaPrivateInput(this.PrivateValueX, this.PrimeP, this.PrimeQ, this.GeneratorG));
				}
			}
			catch (Exception) {
				string message = "Could not validate DSA key data.";
				throw new MailException(280, message);
			}
		}
		/// <summary>
		/// Key size is the bit length of p, for example 1024 for a 1024-bit prime, or 0 when p is
		/// absent.
		/// </summary>
		public override int KeySize() {
			if (this.PrimeP == null) {
				return 0;
			}
			return this.PrimeP.BitLength();
		}
	}

	/// <summary>
	/// Accepts two private-key layouts. PKCS#8 is version, AlgorithmIdentifier {OID, {p, q, g}},
	/// then an OCTET STRING wrapping x. The flat layout is a single sequence {version, p, q, g, y,
	/// x}.
	/// </summary>
	internal sealed class EncryptedDsaKeyReader : DsaKeyBase {
		internal EncryptedDsaKeyReader(byte[] data, string providerName) {
			try {
				Asn1Buffer reader = new Asn1Buffer(data);
				// parameters starts as the outer reader. In the flat layout, p, q and g are then
				// read straight from the outer sequence right after the version.
				Asn1Buffer parameters = reader;
				byte[] content;
				try {
					reader.TrimToElement();
					reader.DecodeInt32();
				}
				catch (Exception) {
					string message = "Error decoding key: password was incorrect.";
					throw new MailException(280, message);
				}
				content = reader.ReadOctetContent();
				// PKCS#8 path: after the unchecked algorithm OID, the next element is the {p, q,
				// g} sequence. parameters switches to it and content becomes p.
				if ((reader.GetCurrentTag() & 16) == 16) {
					Asn1Buffer algorithmId = new Asn1Buffer(content);
					algorithmId.ReadObjectIdentifierString();
					parameters = new Asn1Buffer(algorithmId.ReadOctetContent());
					content = parameters.ReadOctetContent();
				}
				if ((parameters.GetCurrentTag() & 2) != 2) {
					string message = "Unknown ASN.1 format for DSA key.";
					throw new MailException(280, message);
				}
				this.PrimeP = new BigNumber(1, content);
				this.PrimeQ = new BigNumber(1, parameters.ReadOctetContent());
				this.GeneratorG = new BigNumber(1, parameters.ReadOctetContent());
				// The next outer element is the OCTET STRING holding x (PKCS#8), or y (flat
				// layout).
				content = reader.ReadOctetContent();
				if ((reader.GetCurrentTag() & 4) == 4) {
					reader = new Asn1Buffer(content);
					content = reader.ReadOctetContent();
				}
				if ((reader.GetCurrentTag() & 2) != 2) {
					string message = "Unknown ASN.1 format for DSA key.";
					throw new MailException(280, message);
				}
				// The flat layout still has x after y, so a remaining element marks the current
				// integer as y and the next one as x. In PKCS#8 the inner element is x alone.
				if (reader.HasMoreElements()) {
					this.PublicValueY = new BigNumber(1, content);
					content = reader.ReadOctetContent();
					if ((reader.GetCurrentTag() & 2) != 2) {
						string message = "Unknown ASN.1 format for DSA key.";
						throw new MailException(280, message);
					}
				}
				this.PrivateValueX = new BigNumber(1, content);
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Reads a DSA public key: AlgorithmIdentifier {OID, {p, q, g}} followed by a BIT STRING
	/// wrapping the INTEGER y, or a flat p, q, g, y sequence. Only y is set, so ImportKey builds
	/// just the PublicKey.
	/// </summary>
	internal sealed class Pkcs8DsaKeyReader : DsaKeyBase {
		internal Pkcs8DsaKeyReader(byte[] data, string providerName) {
			try {
				Asn1Buffer reader = new Asn1Buffer(data);
				Asn1Buffer parameters = reader;
				byte[] content = null;
				try {
					reader.TrimToElement();
					content = reader.ReadOctetContent();
				}
				catch (Exception) {
					string message = "Error decoding key: password was incorrect.";
					throw new MailException(280, message);
				}
				if ((reader.GetCurrentTag() & 16) == 16) {
					Asn1Buffer algorithmId = new Asn1Buffer(content);
					algorithmId.ReadObjectIdentifierString();
					parameters = new Asn1Buffer(algorithmId.ReadOctetContent());
					content = parameters.ReadOctetContent();
				}
				if ((parameters.GetCurrentTag() & 2) != 2) {
					string message = "Unknown ASN.1 format for DSA key.";
					throw new MailException(280, message);
				}
				this.PrimeP = new BigNumber(1, content);
				this.PrimeQ = new BigNumber(1, parameters.ReadOctetContent());
				this.GeneratorG = new BigNumber(1, parameters.ReadOctetContent());
				content = reader.ReadOctetContent();
				// The first byte of the BIT STRING counts unused bits. The rest is parsed again
				// and its first INTEGER becomes y.
				if ((reader.GetCurrentTag() & 3) == 3) {
					byte unusedBits = content[0];
					reader = new Asn1Buffer(StringUtilities.CopyRange(content, 1, content.Length - 1));
					content = reader.ReadOctetContent();
				}
				if ((reader.GetCurrentTag() & 2) != 2) {
					string message = "Unknown ASN.1 format for DSA key.";
					throw new MailException(280, message);
				}
				this.PublicValueY = new BigNumber(1, content);
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Values are assigned in the order P, G, Q, Y, X, with g before q. Both key halves come from
	/// the same data, so both keys are built.
	/// </summary>
	internal sealed class DsaPrivateKeyReader2 : DsaKeyBase {
		public DsaPrivateKeyReader2(byte[] data, string providerName) {
			ByteReader reader = new ByteReader(data);
			try {
				reader.Td();
				reader.Td();
				this.PrimeP = new BigNumber(1, reader.Ty());
				this.GeneratorG = new BigNumber(1, reader.Ty());
				this.PrimeQ = new BigNumber(1, reader.Ty());
				this.PublicValueY = new BigNumber(1, reader.Ty());
				this.PrivateValueX = new BigNumber(1, reader.Ty());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Values are read as P, Q, G, Y. No x is present, so only a PublicKey results.
	/// </summary>
	internal sealed class DsaPublicKeyReader : DsaKeyBase {
		public DsaPublicKeyReader(ByteReader reader, string providerName) {
			try {
				this.PrimeP = new BigNumber(1, reader.TO());
				this.PrimeQ = new BigNumber(1, reader.TO());
				this.GeneratorG = new BigNumber(1, reader.TO());
				this.PublicValueY = new BigNumber(1, reader.TO());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// The public reader gives P, Q, G, Y and the private reader gives only X.
	/// </summary>
	internal sealed class DsaKeyFromParts : DsaKeyBase {
		public DsaKeyFromParts(ByteReader publicReader, ByteReader privateReader, string providerName) {
			try {
				this.PrimeP = new BigNumber(1, publicReader.TO());
				this.PrimeQ = new BigNumber(1, publicReader.TO());
				this.GeneratorG = new BigNumber(1, publicReader.TO());
				this.PublicValueY = new BigNumber(1, publicReader.TO());
				this.PrivateValueX = new BigNumber(1, privateReader.TO());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Null or empty arrays leave fields null. Missing P, Q or G makes ImportKey throw its
	/// parameter message, and Y absent with X present is derived there.
	/// </summary>
	internal sealed class DsaParametersKey : DsaKeyBase {
		public DsaParametersKey(DsaParameters parameters, string providerName) {
			try {
				if (parameters.P != null && parameters.P.Length != 0) {
					this.PrimeP = new BigNumber(1, parameters.P);
				}
				if (parameters.Q != null && parameters.Q.Length != 0) {
					this.PrimeQ = new BigNumber(1, parameters.Q);
				}
				if (parameters.G != null && parameters.G.Length != 0) {
					this.GeneratorG = new BigNumber(1, parameters.G);
				}
				if (parameters.Y != null && parameters.Y.Length != 0) {
					this.PublicValueY = new BigNumber(1, parameters.Y);
				}
				if (parameters.X != null && parameters.X.Length != 0) {
					this.PrivateValueX = new BigNumber(1, parameters.X);
				}
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// An EC key is a curve plus a public point and/or a private scalar. Either value may be null
	/// as long as ImportKey finds at least one.
	/// </summary>
	internal abstract class EcKeyBase : KeyBase {
		protected internal EcPoint PublicPoint;
		protected internal BigNumber PrivateValue;
		protected internal EcCurve Curve;
		protected internal EcKeyBase() {
			this.Algorithm = 3;
		}
		/// <summary>
		/// A curve is mandatory. The public and private keys are built independently from whichever
		/// values exist, and provider failures become the generic validation message.
		/// </summary>
		protected internal void ImportKey(string providerName) {
			if (this.Curve == null) {
				string message = "EC key data contained no EC parameter.";
				throw new MailException(280, message);
			}
			if (this.PublicPoint == null && this.PrivateValue == null) {
				string message = "EC key data contained no public or private values.";
				throw new MailException(280, message);
			}
			try {
				CryptoProvider3 provider = KeyBase.GetAlgorithmProvider("EC", providerName);
				if (this.PublicPoint != null) {
					this.PublicKey = provider.RCf(new EcPublicInput(this.PublicPoint, this.Curve));
				}
				if (this.PrivateValue != null) {
					this.PrivateKey = provider.RCV(new EcPrivateInput(this.PrivateValue, this.Curve));
				}
			}
			catch (Exception) {
				string message = "Could not validate EC key data.";
				throw new MailException(280, message);
			}
		}
		/// <summary>
		/// Uses the private scalar's bit length when present, otherwise a value taken from the
		/// public point, and 0 when neither is known.
		/// </summary>
		public override int KeySize() {
			if (this.PrivateValue != null) {
				return this.PrivateValue.BitLength();
			}
			if (this.PublicPoint != null) {
				return this.PublicPoint.y().d();
			}
			return 0;
		}
		public static byte[] DeriveKeyBytes(byte[] secret, byte[] info, int length) {
			ByteBuffer5 buffer = new ByteBuffer5();
			return buffer.ToArray();
		}
		public static EcPoint DecodePublicPoint(byte[] encoded, string curveName) {
			if (encoded == null) {
				return null;
			}
			encoded = CryptoHelper.StripLeadingZero(encoded);
			int fieldLength = -1;
			if (fieldLength < 0) {
				throw new MailException(280, "Error decoding key: unknown curve information.");
			}
			if (encoded[0] != 4 || encoded.Length != 2 * fieldLength + 1) {
				throw new MailException(280, "Error decoding key: invalid EC public key.")
					;
			}
			return new EcPoint(new BigNumber(1, StringUtilities.CopyRange(encoded, 1, fieldLength)), new BigNumber(1, StringUtilities.CopyRange
				(encoded, fieldLength + 1, fieldLength)));
		}
		protected internal static EcCurve LookupCurve(string name) {
			return null;
		}
		public static string GetCurveOid(string name) {
			return null;
		}
		public static string MapCurveName(string name) {
			return null;
		}
		public static int GetCurveBitLength(EcCurve curve) {
			return -1;
		}
		/// <summary>
		/// Null maps to null, so absent optional values can be passed through without a check.
		/// </summary>
		protected internal static byte[] ToByteArray(BigNumber value) {
			if (value == null) {
				return null;
			}
			return value.ToByteArray();
		}
	}

	/// <summary>
	/// Decodes an EC private-key sequence: version, private scalar as OCTET STRING, optional [0]
	/// curve parameters and optional [1] public point.
	/// </summary>
	internal class EcKeyBlobReader : EcKeyBase {
		/// <summary>
		/// The parameterless constructor lets a subclass set Curve from an outer wrapper before it
		/// calls DecodeKeyData itself.
		/// </summary>
		protected internal EcKeyBlobReader() {
		}
		public EcKeyBlobReader(byte[] data, string providerName) {
			this.DecodeKeyData(data, providerName, null);
		}
		/// <summary>
		/// Walks explicit curve parameters: version, field id {OID, prime}, curve {a, b, optional
		/// seed BIT STRING}, then the base point.
		/// </summary>
		protected internal static EcCurve ParseCurveParameters(byte[] data) {
			Asn1Buffer reader = new Asn1Buffer(data);
			reader.DecodeInt32();
			Asn1Buffer fieldId = new Asn1Buffer(reader.ReadOctetContent());
			fieldId.DecodeObjectIdentifier();
			EcFieldInfo field = new EcFieldInfo(new BigNumber(1, fieldId.ReadOctetContent()));
			Asn1Buffer curve = new Asn1Buffer(reader.ReadOctetContent());
			BigNumber coefficientA = new BigNumber(1, curve.ReadOctetContent());
			BigNumber coefficientB = new BigNumber(1, curve.ReadOctetContent());
			byte[] seed = null;
			if (!curve.IsEndOfData()) {
				seed = curve.ReadBitStringContent();
			}
			EcDomainParams domain = new EcDomainParams(field, coefficientA, coefficientB, seed);
			// The encoded base point is one prefix byte plus x and y of equal length, so a 65-byte
			// point gives (65 - 1) / 2 = 32 bytes per coordinate.
			int pointLength = (reader.ReadOctetContent().Length - 1) / 2;
			byte[] pointX = new byte[pointLength];
			byte[] pointY = new byte[pointLength];
			return null;
		}
		/// <summary>
		/// curveName is an input only for wrapped keys. It is replaced when the structure carries
		/// its own named curve.
		/// </summary>
		protected internal void DecodeKeyData(byte[] data, string providerName, string curveName) {
			Asn1Buffer reader = new Asn1Buffer(data);
			try {
				reader.TrimToElement();
				reader.DecodeInt32();
			}
			catch (Exception) {
				// Failure to find the outer sequence or its version is reported as an incorrect
				// password.
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			try {
				this.PrivateValue = new BigNumber(1, reader.ReadOctetContent());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			byte[] content = null;
			// The trailing elements are optional. content stays null when the sequence ends after
			// the private scalar, which skips both checks below.
			if (!reader.IsEndOfData()) {
				content = reader.ReadOctetContent();
			}
			// A context tag such as 0xA0 has bit 32 (constructed) set and low four bits 0, which
			// marks [0] curve parameters. 0xA1 has low bits 1 and marks [1], the public key.
			if (content != null && (reader.GetCurrentTag() & 32) == 32 && (reader.GetCurrentTag() & 15) == 0) {
				Asn1Buffer parameters = new Asn1Buffer(content);
				// Explicit parameters start with a SEQUENCE tag (0x30), which has bit 16 set. A
				// named curve starts with an OID tag (0x06), which does not.
				if ((parameters.PeekByte() & 16) == 16) {
					this.Curve = EcKeyBlobReader.ParseCurveParameters(parameters.ReadOctetContent());
				}
				else {
					curveName = parameters.ReadObjectIdentifierString();
					this.Curve = EcKeyBase.LookupCurve(curveName);
				}
				// After [0] the reader advances once more so that a following [1] element can be
				// checked below.
				if (!reader.IsEndOfData()) {
					content = reader.ReadOctetContent();
				}
			}
			// The [1] element wraps a BIT STRING with the encoded point. Without it PublicPoint
			// stays null and only a private key is built.
			if (content != null && (reader.GetCurrentTag() & 32) == 32 && (reader.GetCurrentTag() & 15) == 1) {
				Asn1Buffer publicKeyData = new Asn1Buffer(content);
				this.PublicPoint = EcKeyBase.DecodePublicPoint(publicKeyData.ReadBitStringContent(), curveName);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Unwraps a PKCS#8 EC key. The curve comes from the AlgorithmIdentifier, and the OCTET STRING
	/// holding the EC private-key sequence goes to DecodeKeyData together with the curve name. A
	/// [0] element inside that sequence replaces this Curve.
	/// </summary>
	internal sealed class EncryptedEcKeyReader : EcKeyBlobReader {
		public EncryptedEcKeyReader(byte[] data, string providerName) {
			Asn1Buffer reader = new Asn1Buffer(data);
			byte[] content;
			try {
				reader.TrimToElement();
				reader.DecodeInt32();
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			content = reader.ReadOctetContent();
			// Decoding and ImportKey happen only when the second element is a sequence. Other
			// input leaves every field null without an exception from this constructor.
			if ((reader.GetCurrentTag() & 16) == 16) {
				Asn1Buffer algorithmId = new Asn1Buffer(content);
				// The first OID names the key algorithm and is not compared. The following element
				// is either an explicit parameter sequence or a curve OID.
				algorithmId.ReadObjectIdentifierString();
				string curveName = null;
				if ((algorithmId.PeekByte() & 16) == 16) {
					this.Curve = EcKeyBlobReader.ParseCurveParameters(algorithmId.ReadOctetContent());
				}
				else {
					curveName = algorithmId.ReadObjectIdentifierString();
					this.Curve = EcKeyBase.LookupCurve(curveName);
				}
				content = reader.ReadOctetContent();
				this.DecodeKeyData(content, providerName, curveName);
			}
		}
	}

	/// <summary>
	/// Reads a DER public-key info: algorithm identifier {algorithm OID, curve}, then a BIT STRING
	/// with the point.
	/// </summary>
	internal sealed class EcPublicKeyInfoReader : EcKeyBase {
		public EcPublicKeyInfoReader(byte[] data, string providerName) {
			Asn1Buffer reader = new Asn1Buffer(data);
			Asn1Buffer algorithmId;
			try {
				reader.TrimToElement();
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			algorithmId = reader.ReadNestedElement();
			// The algorithm OID must equal this fixed identifier. Any other value is rejected with
			// its own message, not the password one.
			if (!"1.2.840.10045.2.1".Equals(algorithmId.ReadObjectIdentifierString())) {
				throw new MailException(280, "Unknown EC public key format.");
			}
			string curveName = null;
			if ((algorithmId.PeekByte() & 16) == 16) {
				this.Curve = EcKeyBlobReader.ParseCurveParameters(algorithmId.ReadOctetContent());
			}
			else {
				curveName = algorithmId.ReadObjectIdentifierString();
				this.Curve = EcKeyBase.LookupCurve(curveName);
			}
			// The last element is the BIT STRING with the encoded point. No private value exists,
			// so only a PublicKey results.
			this.PublicPoint = EcKeyBase.DecodePublicPoint(reader.ReadBitStringContent(), curveName);
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// The reader supplies a curve identifier first and then the encoded point. A failure in either
	/// read becomes the password message, while LookupCurve and ImportKey run outside those try
	/// blocks.
	/// </summary>
	internal sealed class EcPublicKeyFromReader : EcKeyBase {
		public EcPublicKeyFromReader(ByteReader reader, string providerName) {
			string curveName = null;
			try {
				curveName = EcKeyBase.GetCurveOid(reader.Tc());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.Curve = EcKeyBase.LookupCurve(curveName);
			try {
				this.PublicPoint = EcKeyBase.DecodePublicPoint(reader.TO(), curveName);
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
		public static void AppendCurveInfo(CurveInfo curveInfo, ByteReader reader) {
			if (curveInfo != null) {
			}
		}
	}

	/// <summary>
	/// After two leading reader calls, the curve identifier and then the private scalar are read.
	/// Only a PrivateKey results because no point is set.
	/// </summary>
	internal sealed class EcPrivateKeyInfoReader : EcKeyBase {
		public EcPrivateKeyInfoReader(byte[] data, string providerName) {
			string curveName = null;
			ByteReader reader = null;
			try {
				reader = new ByteReader(data);
				reader.Td();
				reader.Td();
				curveName = EcKeyBase.GetCurveOid(reader.Tc());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.Curve = EcKeyBase.LookupCurve(curveName);
			try {
				this.PrivateValue = new BigNumber(1, reader.Ty());
			}
			catch (Exception) {
				string message = "Error decoding key: password was incorrect.";
				throw new MailException(280, message);
			}
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// No decoding happens: the given point and scalar are used as they are, and either may be
	/// null. ImportKey still requires a curve and at least one of them.
	/// </summary>
	internal sealed class EcKeyFromParts : EcKeyBase {
		public EcKeyFromParts(string curveName, EcPoint publicPoint, BigNumber privateValue, string providerName) {
			this.Curve = EcKeyBase.LookupCurve(curveName);
			this.PublicPoint = publicPoint;
			this.PrivateValue = privateValue;
			this.ImportKey(providerName);
		}
	}

	/// <summary>
	/// Shared state for archive processing. Option flags are set through setters or GetOrSetOption.
	/// PrepareOutput resets counters before a run, and ExtractEntry writes one entry while
	/// consulting the listener.
	/// </summary>
	internal abstract class ArchiveWriterBase : ArchiveEntryBase {
		/// <summary>
		/// State values: IsBusy treats StateWriting and StateBusy as busy, so setters guarded by it
		/// are still allowed in StateReading.
		/// </summary>
		protected internal const int StateNone = 0;
		protected internal const int StateReading = 1;
		protected internal const int StateWriting = 2;
		protected internal const int StateBusy = 3;
		protected internal const char DirectorySeparatorChar = '/';
		protected internal bool AllowOverwrite;
		protected internal bool OverwriteReadOnly;
		protected internal bool StreamingEnabled;
		protected internal long BytesProcessed;
		protected internal long TotalSize;
		protected internal long TotalBytes;
		protected internal int State;
		protected internal bool IsCancelled;
		protected internal ByteStream2 InputStream;
		protected internal ByteStream2 OutputStream;
		protected internal bool VerifySize;
		internal ProgressListener ProgressListener;
		protected internal abstract void CloseStream();
		protected internal bool IsBusy() {
			return this.State == 2 || this.State == 3;
		}
		protected internal string TextEncoding = "";
		protected internal bool DeleteOnAbort = true;
		protected internal bool CloseStreamAfterCompress = true;
		protected internal bool CloseStreamAfterExtract = true;
		protected internal bool WriteToFile = true;
		protected internal bool PreserveModifiedTime = true;
		protected internal string FileHashAlgorithm = "";
		protected internal bool OverwriteDefault = true;
		/// <summary>
		/// Default level 4 lies inside the 0..6 range that SetCompressionLevel enforces.
		/// </summary>
		protected internal int CompressionLevel = 4;
		protected internal string ArchiveFileName = "";
		public ArchiveWriterBase(object owner) : base(owner) {
			this.RUe(0);
		}
		protected internal int GetFileAttributes(CommandDetector file, bool isDirectory) {
			return this.BuildFileAttributes(file, isDirectory, true);
		}
		protected internal int GetAttributesOfFile(CommandDetector file) {
			return this.BuildFileAttributes(file, false, false);
		}
		/// <summary>
		/// Each output bit equals the matching System.IO.FileAttributes value: ReadOnly 1, Hidden
		/// 2, System 4, Directory 16, Archive 32. That is why SetFileAttributes can cast the
		/// integer straight back. Example: a hidden read-only file gives 2 | 1 = 3.
		/// </summary>
		protected internal int BuildFileAttributes(CommandDetector file, bool isDirectory, bool useGivenDirectoryFlag) {
			int attributes = 0;
			// With useGivenDirectoryFlag false, the directory bit is taken from the file itself,
			// ignoring the isDirectory argument.
			if (!useGivenDirectoryFlag) {
				isDirectory = file.IsDirectory();
			}
			if (isDirectory) {
				attributes |= 16;
			}
			// The attributes are read from the file system, so the path has to exist when this
			// runs.
			System.IO.FileAttributes fileAttributes = new System.IO.FileInfo(file.GetFullPath())
				.Attributes;
			if ((fileAttributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) {
				attributes |= 2;
			}
			if ((fileAttributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
				attributes |= 1;
			}
			if ((fileAttributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive) {
				attributes |= 32;
			}
			if ((fileAttributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System) {
				attributes |= 4;
			}
			return attributes;
		}
		/// <summary>
		/// The integer replaces all attributes at once. Passing 33 sets exactly ReadOnly and
		/// Archive and clears everything else.
		/// </summary>
		protected internal void SetFileAttributes(CommandDetector file, int attributes) {
			new System.IO.FileInfo(file.GetFullPath()).Attributes = (System.IO.FileAttributes)
				attributes;
		}
		public bool GetWriteToFile() {
			return this.WriteToFile;
		}
		public void SetWriteToFile(bool value) {
			this.WriteToFile = value;
		}
		public string GetFileHashAlgorithm() {
			return this.FileHashAlgorithm;
		}
		public void SetFileHashAlgorithm(string value) {
			this.FileHashAlgorithm = value;
		}
		protected internal void ThrowError(int code, string message) {
			this.OnBeforeError();
			throw new MailException(code, message);
		}
		protected internal void ThrowUnspecifiedError() {
			this.OnBeforeError();
			throw new MailException(0, "Unspecified error.");
		}
		/// <summary>
		/// A MailException is rethrown as is and any other exception is wrapped, so callers only
		/// see MailException.
		/// </summary>
		protected internal void ThrowWrapped(Exception error) {
			this.OnBeforeError();
			if (error is MailException) {
				throw (MailException)error;
			}
			throw new MailException(error);
		}
		protected internal void ReportFileError(string message, int code, int index, string fileName) {
			this.ReportOrThrow(message, code, index, fileName, false);
		}
		/// <summary>
		/// The ignore flag starts as AllowOverwrite OR the given value. The listener may change it,
		/// and an unset flag throws. Without a listener, ReportFileError throws unless
		/// AllowOverwrite is true.
		/// </summary>
		protected internal void ReportOrThrow(string message, int code, int index, string fileName, bool ignore) {
			bool[] ignoreResult = new bool[1];
			ignoreResult[0] = this.AllowOverwrite | ignore;
			this.NotifyFileError(message, code, index, fileName, ignoreResult);
			if (!ignoreResult[0]) {
				throw new MailException(code, message);
			}
		}
		private void OnBeforeError() {
		}
		/// <summary>
		/// Refused with code 125 while busy. Otherwise any open stream is closed first, the bytes
		/// become the stream, and the archive name is cleared so that this source is used.
		/// </summary>
		protected internal void SetInputBytes(byte[] data) {
			if (this.IsBusy()) {
				this.ThrowError(125, "Component is busy.");
			}
			this.CloseOutput();
			this.OutputStream = new ByteInputStream(data);
			this.ArchiveFileName = "";
		}
		/// <summary>
		/// CloseStream is skipped in StateNone. An IOException while closing is ignored, and State
		/// always ends at StateNone.
		/// </summary>
		protected internal void CloseOutput() {
			if (this.State != 0) {
				try {
					this.CloseStream();
				}
				catch (System.IO.IOException) {
				}
			}
			this.State = 0;
		}
		/// <summary>
		/// Any exception from CloseStream is swallowed so that base.Dispose always runs.
		/// </summary>
		public override void Dispose(bool disposing) {
			if (disposing && !this.ijj) {
				try {
					this.CloseStream();
				}
				catch (Exception) {
				}
			}
			base.Dispose(disposing);
		}
		public int GetCompressionLevel() {
			return this.CompressionLevel;
		}
		/// <summary>
		/// Out-of-range values are clamped: 9 becomes 6 and -2 becomes 0.
		/// </summary>
		public virtual void SetCompressionLevel(int level) {
			this.CompressionLevel = level;
			if (this.CompressionLevel < 0) {
				this.CompressionLevel = 0;
			}
			if (this.CompressionLevel > 6) {
				this.CompressionLevel = 6;
			}
		}
		public bool IsOverwriteAllowed() {
			return this.AllowOverwrite;
		}
		public void SetOverwriteAll(bool value) {
			this.AllowOverwrite = value;
		}
		public void SetStreamingEnabled(bool value) {
			if (this.IsBusy()) {
				this.ThrowError(125, "Component is busy.");
			}
			this.StreamingEnabled = value;
		}
		public bool IsStreamingEnabled() {
			return this.StreamingEnabled;
		}
		protected internal void SetTextEncoding(string encoding) {
			this.TextEncoding = encoding;
		}
		public virtual void SetArchiveFileName(string fileName) {
			if (this.IsBusy()) {
				this.ThrowError(125, "Component is busy.");
			}
			this.ArchiveFileName = fileName;
		}
		public string GetArchiveFileName() {
			return this.ArchiveFileName;
		}
		/// <summary>
		/// Only sets a flag. ExtractEntry checks it per chunk and PrepareOutput clears it.
		/// </summary>
		public virtual void Abort() {
			this.IsCancelled = true;
		}
		/// <summary>
		/// fileName is a one-element in/out array. The listener may rename the target, and the
		/// final name is left in fileName[0]. Returns whether the caller should write the file.
		/// </summary>
		internal bool CheckOutputFile(string[] fileName, int index, bool append) {
			bool overwrite = false;
			string originalName = fileName[0];
			CommandDetector file = new CommandDetector(fileName[0]);
			if (!file.Exists()) {
				overwrite = true;
			}
			else {
				bool[] confirm = new bool[1];
				confirm[0] = this.OverwriteDefault;
				this.ConfirmOverwrite(fileName, confirm);
				// A rename by the listener counts as permission to write, whatever the confirm
				// flag says.
				overwrite = !originalName.Equals(fileName[0]) || confirm[0];
			}
			file = new CommandDetector(fileName[0]);
			if (file.Exists() & overwrite) {
				System.IO.FileInfo info = new System.IO.FileInfo(fileName[0]);
				if ((info.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO
					.FileAttributes.ReadOnly) {
					if (this.OverwriteReadOnly) {
						// Clearing value 1 removes ReadOnly so that the delete can succeed.
						info.Attributes &= unchecked((System.IO.FileAttributes)(~1));
						file.Delete();
					}
					else {
						// The report throws unless AllowOverwrite or the listener marks it
						// ignored. When ignored, the method returns false and the file is left
						// untouched.
						overwrite = false;
						this.ReportFileError("File " + fileName[0] + " exists and is readonly.", 112, 
							index, fileName[0]);
					}
				}
			}
			// Opening and closing a writer creates or empties the file up front. An append keeps
			// the existing content.
			if (overwrite && !append) {
				try {
					new FileWriter(fileName[0]).Close();
				}
				catch (System.IO.IOException ex) {
					this.ReportFileError("Unable to write file: " + MailException.GetMessage(ex), 112, index, fileName[0]);
					return false;
				}
			}
			return overwrite;
		}
		/// <summary>
		/// Busy state throws 125. Without an archive name, output needs a stream or streaming mode,
		/// or it fails with 119. With a name, the return value tells whether the archive file may
		/// be written.
		/// </summary>
		protected internal virtual bool PrepareOutput() {
			if (this.IsBusy()) {
				this.ThrowError(125, "Component is busy.");
			}
			this.BytesProcessed = 0L;
			this.IsCancelled = false;
			if (this.ArchiveFileName.Equals("")) {
				if (this.InputStream == null && !this.StreamingEnabled) {
					this.ThrowError(119, "No output would be produced. Specify an archive or enable streaming."
						);
				}
				return true;
			}
			try {
				string[] fileName = new string[1];
				fileName[0] = this.ArchiveFileName;
				// Directories are created for the requested name and again after CheckOutputFile,
				// because the listener may have moved the target elsewhere.
				this.CreateParentDirectories(this.ArchiveFileName);
				bool overwrite = this.CheckOutputFile(fileName, 0, false);
				this.ArchiveFileName = fileName[0];
				if (overwrite) {
					this.CreateParentDirectories(this.ArchiveFileName);
				}
				return overwrite;
			}
			catch (System.IO.IOException ex) {
				this.ThrowWrapped(ex);
				return false;
			}
		}
		/// <summary>
		/// An empty directory part, as for a bare file name, needs nothing. A directory that cannot
		/// be created raises code 113.
		/// </summary>
		protected internal void CreateParentDirectories(string path) {
			string directory = this.GetDirectoryPart(path);
			if (directory == null || directory.Length == 0) {
				return;
			}
			CommandDetector file = new CommandDetector(directory);
			if (!file.Exists() && !this.TryCreateDirectory(directory)) {
				this.ThrowError(113, "Failed to create necessary directories.");
			}
		}
		/// <summary>
		/// Any exception becomes false so that the caller reports code 113 in one place.
		/// </summary>
		private bool TryCreateDirectory(string path) {
			try {
				System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(new CommandDetector(
					path).GetFullPath()));
			}
			catch (Exception) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Copies one entry from source to fileName, or only to progress callbacks when streaming.
		/// Returns false when there is nowhere to write or the target was refused, otherwise true,
		/// including after a cancel.
		/// </summary>
		internal bool ExtractEntry(string fileName, string entryName, ByteStream2 source, long modifiedTime, int index, bool append) {
			if (fileName.Equals("") && !this.StreamingEnabled) {
				return false;
			}
			ByteStream2 output = null;
			if (!fileName.Equals("") && this.WriteToFile) {
				// Full paths are compared so that an entry cannot overwrite the archive being
				// read, even when it is spelled differently.
				if (!this.ArchiveFileName.Equals("") && new CommandDetector(fileName).GetFullPath().Equals(new CommandDetector(this.ArchiveFileName
					).GetFullPath())) {
					throw new System.IO.IOException("Archive may not be overwritten when decompressing."
						);
				}
				string[] fileNames = new string[1];
				fileNames[0] = fileName;
				if (!this.CheckOutputFile(fileNames, index, append)) {
					return false;
				}
				fileName = fileNames[0];
				output = new FileWriter(fileName, append);
			}
			try {
				byte[] buffer = new byte[ArchiveWriterBase.BufferSize];
				int read;
				int totalRead = 0;
				int expectedSize = 0;
				if (this.VerifySize) {
					// The expected size is captured before any read, so the later comparison
					// checks the bytes the source said it had available.
					expectedSize = source.Available();
				}
				// The loop keeps draining the source after a cancel but stops counting, reporting
				// and writing. The source is therefore consumed to its end in every case.
				for (; (read = source.Read(buffer, 0, buffer.Length)) > 0;) {
					if (!this.IsCancelled) {
						// A CountingStream reports its own total unless a subclass uses a custom
						// counter. Otherwise the chunk sizes are added up.
						if (source is CountingStream && !this.UsesCustomCounter()) {
							this.BytesProcessed = ((CountingStream)source).GetBytesRead();
						}
						else {
							this.BytesProcessed += read;
						}
						if (this.StreamingEnabled) {
							this.ReportProgress(buffer, read, entryName, this.BytesProcessed);
						}
						else {
							this.ReportProgress(null, 0, entryName, this.BytesProcessed);
						}
						totalRead += read;
						if (output != null) {
							output.Write(buffer, 0, read);
						}
						this.RUh(0);
					}
				}
				// With no known total, percentages cannot be computed, so a single 100 percent
				// event is sent.
				if (this.TotalSize == 0L) {
					this.OnProgress(PlatformInfo.EmptyBytes, entryName, 0L, 100);
				}
				// A size mismatch is reported as code 156 unless the listener ignores it. A
				// cancelled run is exempt.
				if (this.VerifySize && totalRead != expectedSize && !this.IsCancelled) {
					bool[] ignore = new bool[1];
					string message = "Unexpected EOF in archive.";
					this.NotifyFileError(message, 156, index, fileName, ignore);
					if (!ignore[0]) {
						this.ThrowError(156, message);
					}
				}
			}
			catch (Exception ex) {
				try {
					if (output != null) {
						output.Close();
					}
				}
				catch (Exception) {
				}
				this.ThrowWrapped(ex);
			}
			try {
				// These two stream types are left open. Any other source is closed, and a
				// MailException with code 127 from that close is treated as a checksum failure.
				if (!(source is SequentialStream) && !(source is FileBackedStream)) {
					source.Close();
				}
			}
			catch (MailException ex) {
				try {
					if (output != null) {
						output.Close();
					}
				}
				catch (Exception) {
				}
				// A checksum failure is reported only when not cancelled and may still throw
				// through ReportFileError. Every other code is rethrown.
				if (ex.ErrorCodeValue() == 127) {
					if (!this.IsCancelled) {
						this.ReportFileError("The CRC checksum is incorrect.", 127, index, fileName);
					}
				}
				else {
					throw ex;
				}
			}
			// After a cancel with DeleteOnAbort the partial file is deleted. Otherwise the entry's
			// modification time is applied, and a failure is reported as code 128.
			if (!fileName.Equals("") && this.WriteToFile) {
				output.Close();
				if (this.IsCancelled && this.DeleteOnAbort) {
					try {
						new CommandDetector(fileName).Delete();
					}
					catch (Exception) {
					}
				}
				else {
					if (this.PreserveModifiedTime) {
						try {
							if (!new CommandDetector(fileName).SetLastModified(modifiedTime)) {
								this.ReportFileError("Unable to set file date.", 128, index, fileName);
							}
						}
						catch (Exception) {
							this.ReportFileError("Unable to set file date.", 128, index, fileName);
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Each known name either returns the current value as text, like "True" for a bool, or
		/// stores the new one and returns "". Unknown names go to the base class.
		/// </summary>
		protected internal override string GetOrSetOption(ConfigParser option) {
			if (option.IsNamed("encoding")) {
				if (option.IsRead()) {
					return this.TextEncoding;
				}
				this.SetTextEncoding(option.GetRawValue());
				return "";
			}
			if (option.IsNamed("overwritereadonlyfiles")) {
				if (option.IsRead()) {
					return this.OverwriteReadOnly.ToString() ?? "";
				}
				this.OverwriteReadOnly = option.GetBool();
				return "";
			}
			if (option.IsNamed("DeleteOnAbort")) {
				if (option.IsRead()) {
					return this.DeleteOnAbort.ToString() ?? "";
				}
				this.DeleteOnAbort = option.GetBool();
				return "";
			}
			if (option.IsNamed("CloseStreamAfterCompress")) {
				if (option.IsRead()) {
					return this.CloseStreamAfterCompress.ToString() ?? "";
				}
				this.CloseStreamAfterCompress = option.GetBool();
				return "";
			}
			if (option.IsNamed("CloseStreamAfterExtract")) {
				if (option.IsRead()) {
					return this.CloseStreamAfterExtract.ToString() ?? "";
				}
				this.CloseStreamAfterExtract = option.GetBool();
				return "";
			}
			if (option.IsNamed("WriteToFile")) {
				if (option.IsRead()) {
					return this.WriteToFile.ToString() ?? "";
				}
				this.WriteToFile = option.GetBool();
				return "";
			}
			if (option.IsNamed("PreserveModifiedTime")) {
				if (option.IsRead()) {
					return this.PreserveModifiedTime.ToString() ?? "";
				}
				this.PreserveModifiedTime = option.GetBool();
				return "";
			}
			if (option.IsNamed("fileHashAlgorithm")) {
				if (option.IsRead()) {
					return this.FileHashAlgorithm ?? "";
				}
				this.FileHashAlgorithm = option.GetRawValue();
				return "";
			}
			return base.GetOrSetOption(option);
		}
		/// <summary>
		/// Percent is 100·bytes/TotalSize, so 2048 of 8192 gives 25. It stays 0 when TotalSize is
		/// 0.
		/// </summary>
		public void ReportProgress(byte[] data, int length, string entryName, long bytesProcessed) {
			long percent = 0L;
			if (this.TotalSize != 0L) {
				percent = 100L * bytesProcessed / this.TotalSize;
			}
			// A partly filled buffer is copied so that the listener only sees the bytes read. A
			// zero length passes data through unchanged, which is null in non-streaming mode.
			if (length != 0 && length < data.Length) {
				byte[] chunk = new byte[length];
				ArrayUtil.Copy(data, 0, chunk, 0, length);
				this.OnProgress(chunk, entryName, bytesProcessed, (int)percent);
				return;
			}
			this.OnProgress(data, entryName, bytesProcessed, (int)percent);
		}
		protected internal virtual void OnProgress(byte[] data, string entryName, long bytesProcessed, int percent) {
			if (this.ProgressListener != null) {
				this.ProgressListener.J(data, entryName, bytesProcessed, percent);
			}
		}
		/// <summary>
		/// Without a listener, the arrays keep the values the caller put in, so the caller's
		/// defaults decide.
		/// </summary>
		public void ConfirmOverwrite(string[] fileName, bool[] overwrite) {
			if (this.ProgressListener != null) {
				this.ProgressListener.b(fileName, overwrite);
			}
		}
		public void NotifyFileError(string message, int code, int index, string fileName, bool[] ignore) {
			if (this.ProgressListener != null) {
				this.ProgressListener.c(message, code, index, fileName, ignore);
			}
		}
		public void ConfirmCode(int code, bool[] result) {
			if (this.ProgressListener != null) {
				this.ProgressListener.R(code, result);
			}
		}
		public void NotifyEntry(int index) {
			if (this.ProgressListener != null) {
				this.ProgressListener.o(index);
			}
		}
		/// <summary>
		/// '/' from archive paths becomes PathSeparator. On a platform where PathSeparator is '/'
		/// the text is unchanged.
		/// </summary>
		protected internal string ToArchivePath(string path) {
			return path.Replace('/', ArchiveWriterBase.PathSeparator);
		}
		/// <summary>
		/// Everything up to the last ':' is dropped first. With '\\' as PathSeparator,
		/// "C:\\dir\\a.txt" becomes "/dir/a.txt".
		/// </summary>
		protected internal string FromArchivePath(string path) {
			int colonIndex = path.LastIndexOf(':');
			if (colonIndex != -1) {
				path = StringHelper.Substring(path, colonIndex + 1);
			}
			return path.Replace(ArchiveWriterBase.PathSeparator, '/');
		}
		/// <summary>
		/// Examples: "/a" gives "/", "a.txt" gives "", "C:\\x" keeps the separator as "C:\\", and
		/// "dir/file" gives "dir".
		/// </summary>
		protected internal string GetDirectoryPart(string path) {
			int separatorIndex = this.GetLastSeparatorIndex(path);
			if (separatorIndex == 0) {
				return StringHelper.Substring(path, 0, 1);
			}
			if (separatorIndex == -1) {
				return "";
			}
			if (separatorIndex > 1 && path[separatorIndex - 1] == ':') {
				return StringHelper.Substring(path, 0, separatorIndex + 1);
			}
			return StringHelper.Substring(path, 0, separatorIndex);
		}
		protected internal string GetFileNamePart(string path) {
			int separatorIndex = this.GetLastSeparatorIndex(path);
			if (separatorIndex == -1) {
				return path;
			}
			return StringHelper.Substring(path, separatorIndex + 1);
		}
		/// <summary>
		/// Both '\\' and '/' count as separators whatever the platform, and the later one wins. The
		/// result is -1 when neither occurs.
		/// </summary>
		protected internal int GetLastSeparatorIndex(string path) {
			int backslashIndex = path.LastIndexOf('\\');
			int slashIndex = path.LastIndexOf('/');
			if (backslashIndex > slashIndex) {
				slashIndex = backslashIndex;
			}
			return slashIndex;
		}
		protected internal virtual bool UsesCustomCounter() {
			return false;
		}
		/// <summary>
		/// Chunk size used by ExtractEntry for each read and write.
		/// </summary>
		protected internal static int BufferSize = 4096;
		protected internal static char PathSeparator = CommandDetector.SeparatorChar;
		protected internal static bool UsesForwardSlash = '/' == ArchiveWriterBase.PathSeparator;
	}

	/// <summary>
	/// A failure to create the MD5 digest is rethrown as MailException. Salt is prepared once from
	/// the key and reused by every ComputeHash call.
	/// </summary>
	internal sealed class Md5Hasher : HashBase {
		internal byte[] Salt;
		internal DigestBase HashAlgorithm;
		internal Md5Hasher(byte[] key) {
			try {
				this.HashAlgorithm = DigestBase.CreateByName("MD5");
			}
			catch (Exception ex) {
				throw new MailException(ex);
			}
			this.Salt = HashBase.y(this.HashAlgorithm, key);
		}
		public byte[] ComputeHash(byte[] data) {
			return HashBase.O(this.HashAlgorithm, this.Salt, data);
		}
	}
}
