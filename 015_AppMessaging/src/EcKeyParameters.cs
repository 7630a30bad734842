/*
 * Decodes EC public and private keys from ASN.1 (SEC1-style private keys, PKCS#8 and
 * SubjectPublicKeyInfo) and from SSH encodings, writes SSH public blobs, and wraps the result in
 * encoded EC key objects. Each reader resolves a curve OID, sets CurveId from it, stores the point
 * and/or the private scalar, and finishes with InitializeKey. InitializeKey loads the named
 * curve's domain parameters and builds EcEncodedPublicKey and EcEncodedPrivateKey. Curves given as
 * explicit parameters are matched back to a named curve through GetCurveId, and points must be
 * uncompressed.
 */
using System;

namespace App.Messaging
{
	// We only provide the P-256, P-384, and P-521 curves.
	internal class EcKeyParameters : KeyParameterBase
	{
		
		// X
		public BigNumber2 PointX;
		// Y
		public BigNumber2 PointY;
		public BigNumber2 PrivateKeyValue;

		/// <summary>
		/// -1 means no curve has been resolved, and InitializeKey rejects it, so every reader must
		/// set CurveId before calling InitializeKey.
		/// </summary>
		public int CurveId = -1;

		// Just the alg.
		public EcKeyParameters()
		{
			KeyType = 3;
		}

		// Readers call this to validate the key after filling it out.
		public void InitializeKey(string provider)
		{
			// Conduct parameter checks.
			if (this.CurveId == -1)
			{
				string msg = "EC key data contained no EC parameter.";
				throw new CodedException(280, msg);
			}
			
			// A key needs either both coordinates or a private scalar. A point missing one
			// coordinate counts as absent, and the private key is then built with whatever
			// coordinates are set.
			if (this.PointX == null || this.PointY == null)
			{
				if (this.PrivateKeyValue == null)
				{
					string msg = "EC key data contained no public or private values.";
					throw new CodedException(280, msg);
				}
			}

			try
			{
				// An unsupported curve id makes GetCurveParameters throw inside this try, and that
				// exception is rethrown as the generic validation error.
				string curveOid = EcdsaCng2.GetCurveOid(CurveId);
				EcParameterSpec domainParameters = GetCurveParameters(CurveId);
				if (this.PointX != null && this.PointY != null)
				{
					this.PublicKey = new EcEncodedPublicKey(PointX, PointY, domainParameters, curveOid);
				}

				if (this.PrivateKeyValue != null)
				{
					this.PrivateKey = new EcEncodedPrivateKey(this.PrivateKeyValue, PointX, PointY, domainParameters, curveOid);
				}
			}
			catch (System.Exception e)
			{
				string msg = "Could not validate EC key data.";
				throw new CodedException(280, msg);
			}
		}

		/// <summary>
		/// Decodes an uncompressed point into PointX and PointY. The length check uses the
		/// coordinate size that belongs to the given OID.
		/// </summary>
		protected internal void ReadPoint(byte[] data, string curveOid)
		{
			EcCurve point = DecodePoint(data, curveOid);
			PointX = point.GetX();
			PointY = point.GetY();
		}

		/// <summary>
		/// Prefers the private scalar's bit length and falls back to the X coordinate; a key with
		/// neither reports 0.
		/// </summary>
		public override int GetKeySize()
		{
			if (this.PrivateKeyValue != null)
			{
				return this.PrivateKeyValue.BitLength();
			}

			if (this.PointX != null)
			{
				return this.PointX.BitLength();
			}

			return 0;
		}

		// Uncompressed point: 0x04 followed by x and y.
		public static byte[] EncodePoint(byte[] X, byte[] Y, int e)
		{
			// The output is one format byte followed by X and then Y, each passed through
			// FitToSize with the coordinate size for curve id e, which is the layout DecodePoint
			// reads back.
			ByteBuffer4 output = new ByteBuffer4();
			// standard format code for ec curve.
			output.AppendByte(4);
			// format x
			output.Append(DsaPublicKey.FitToSize(X, EcdsaCng2.GetCoordinateSize(e)));
			// format y
			output.Append(DsaPublicKey.FitToSize(Y, EcdsaCng2.GetCoordinateSize(e)));

			return output.ToArray();
		}

		public static EcCurve DecodePoint(byte[] data, string curveOid)
		{
			if (data == null)
			{
				return null;
			}

			data = CryptographyHelper.StripLeadingZero(data);

			// The coordinate size is looked up through the OID's curve id. With a coordinate size
			// of 32, data must be exactly 65 bytes and start with 4; X is then taken from bytes 1
			// to 32 and Y from bytes 33 to 64.
			int var_curveSize = EcdsaCng2.GetCoordinateSize(EcdsaCng2.GetCurveIdFromOid(curveOid));

			if (var_curveSize < 0)
			{
				string msg = "Error decoding key: unknown curve information.";
				throw new CodedException(280, msg);
			}

			// Compressed format is not supported.
			if (data[0] != (byte) 4 || data.Length != (2 * var_curveSize + 1))
			{
				string msg = "Error decoding key: invalid EC public key.";
				throw new CodedException(280, msg);
			}

			// The point itself is not checked here.
			return new EcCurve(new BigNumber2(1, StringUtil2.CopyRange(data, 1, var_curveSize)), new BigNumber2(1, StringUtil2.CopyRange(data, var_curveSize + 1, var_curveSize)));
		}

		/// <summary>
		/// Builds the domain parameters from the named-curve table: the prime field, coefficients a
		/// and b with no seed, the base point, the order and the cofactor. An unsupported id throws
		/// CodedException 280.
		/// </summary>
		public static EcParameterSpec GetCurveParameters(int e)
		{
			CurveParams2 curve = CurveParams2.GetNamedCurve(e);
				
			if (curve == null)
			{
				string msg = "Error decoding key: unsupported EC curve.";
				throw new CodedException(280, msg);
			}

			return new EcParameterSpec(new EllipticCurve(new EcPrimeField(new BigNumber2(1, curve.Prime)), new BigNumber2(1, curve.CurveA), new BigNumber2(1, curve.CurveB), null),
				new EcCurve(new BigNumber2(1, curve.BaseX), new BigNumber2(1, curve.BaseY)),
				new BigNumber2(1, curve.Order),
				curve.Cofactor);
		}

		
		/// <summary>
		/// Maps an SSH curve name (nistp256, nistp384 or nistp521) to its OID, ignoring case. Any
		/// other name, or null, gives null.
		/// </summary>
		public static string GetCurveOid(string etmVal)
		{
			if (etmVal == null)
			{
				return null;
			}

			string tw = null;

			if (StringUtil2.EqualsIgnoreCase(etmVal, "nistp256"))
			{
				tw = EcdsaCng2.OidNistP256;
			}
			else if (StringUtil2.EqualsIgnoreCase(etmVal, "nistp384"))
			{
				tw = EcdsaCng2.OidSecp384r1;
			}
			else if (StringUtil2.EqualsIgnoreCase(etmVal, "nistp521"))
			{
				tw = EcdsaCng2.OidSecp521r1;
			}

			return tw;
		}

		/// <summary>
		/// Does the reverse of GetCurveOid, mapping an OID to its SSH curve name, and gives null
		/// for anything it does not recognise.
		/// </summary>
		public static string GetCurveName(string ul)
		{
			if (ul == null)
			{
				return null;
			}

			string tw = null;
			if (StringUtil2.EqualsIgnoreCase(ul, EcdsaCng2.OidNistP256))
			{
				tw = "nistp256";
			}
			else if (StringUtil2.EqualsIgnoreCase(ul, EcdsaCng2.OidSecp384r1))
			{
				tw = "nistp384";
			}
			else if (StringUtil2.EqualsIgnoreCase(ul, EcdsaCng2.OidSecp521r1))
			{
				tw = "nistp521";
			}

			return tw;
		}

		/// <summary>
		/// Identifies a named curve from explicit parameters. It copies the prime, a, b, the
		/// generator's X and Y, the order and the field size into a CurveParams2 and asks it for
		/// the matching id; the cofactor is not copied. A null spec gives -1.
		/// </summary>
		public static int GetCurveId(EcParameterSpec bF)
		{
			if (bF == null)
			{
				return -1;
			}

			CurveParams2 curve = new CurveParams2(ToBytesOrNull(bF.GetCurve().GetField().GetPrime()), ToBytesOrNull(bF.GetCurve().GetA()), ToBytesOrNull(bF.GetCurve().GetB()), ToBytesOrNull(bF.GetGenerator().GetX()), ToBytesOrNull(bF.GetGenerator().GetY()), ToBytesOrNull(bF.GetOrder()), bF.GetCurve().GetFieldSize());
			return curve.GetCurveId();
		}

		protected internal static byte[] ToBytesOrNull(BigNumber2 val)
		{
			if (val == null)
			{
				return null;
			}

			return val.ToUnsignedByteArray();
		}
	}

	internal class EcKeyReader : EcKeyParameters
	{
		protected internal EcKeyReader()
		{
		}

		/// <summary>
		/// A plain EC private key gets no curve hint, so the curve must come from the key's own [0]
		/// parameters.
		/// </summary>
		public EcKeyReader(byte[] data, string provider)
		{
			ReadPrivateKey(data, provider, null);
		}

		/// <summary>
		/// Parses an explicit parameter SEQUENCE in this order: a version, the field id (an OID
		/// then the prime), the curve (two coefficients and an optional seed BIT STRING), the base
		/// point OCTET STRING, the order and an optional cofactor. Callers here pass the result to
		/// GetCurveId.
		/// </summary>
		protected internal static EcParameterSpec ReadKeyParameters(byte[] H)
		{
            Asn1Writer parser = new Asn1Writer(H);

            parser.ReadInteger();

            // Decode the params.
            Asn1Writer varz = new Asn1Writer(parser.ReadContentBytes());
            varz.ReadOid();
			EcPrimeField ap = new EcPrimeField(new BigNumber2(1, varz.ReadContentBytes()));

            // Decode the curve coefficients.
            varz = new Asn1Writer(parser.ReadContentBytes());
            BigNumber2 order = new BigNumber2(1, varz.ReadContentBytes());
            BigNumber2 G = new BigNumber2(1, varz.ReadContentBytes());
			byte[] abc_XON = null;
            if (!varz.IsAtEnd())
			{
                abc_XON = varz.ReadBitString();
			}

			EllipticCurve avm_var_cs = new EllipticCurve(ap, order, G, abc_XON);

			// Construct the point on the curve.
            byte[] q = parser.ReadContentBytes();
			// Splits the uncompressed base point evenly after its format byte, so a 65-byte
			// encoding gives two 32-byte halves.
			int ec_size = (q.Length - 1) / 2;
			byte[] abc_X = new byte[ec_size];
			byte[] abc_Y = new byte[ec_size];
			EcdsaCng2.SplitUncompressedPoint(q, ref abc_X, ref abc_Y);
			EcCurve ECPoint = new EcCurve(new BigNumber2(1, abc_X), new BigNumber2(1, abc_Y));

			BigNumber2 var_D = new BigNumber2(1, parser.ReadContentBytes());

			// The cofactor slot defaults to 1 when the sequence ends after the order.
			int asn1_version = 1;
            if (!parser.IsAtEnd())
			{
                asn1_version = parser.ReadInteger();
			}

            return new EcParameterSpec(avm_var_cs, ECPoint, var_D, asn1_version);
		}

		/// <summary>
		/// Reads a SEC1-style private key in this order: a version, the private scalar, then
		/// optional [0] curve parameters and an optional [1] public key. curveOid is the fallback
		/// curve, and a [0] element replaces it.
		/// </summary>
		protected internal void ReadPrivateKey(byte[] data, string provider, string curveOid)
		{
            Asn1Writer parser = new Asn1Writer(data);
			// Decode the outside struct.                    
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

			try
			{
                this.PrivateKeyValue = new BigNumber2(1, parser.ReadContentBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

			byte[] asn1_data = null;
            // Only one element is read ahead. If it is not [0], the same data is tested as [1]
            // below, which is how an absent [0] is handled.
            if (!parser.IsAtEnd())
			{
                asn1_data = parser.ReadContentBytes();
			}

            // [0] is a constructed context tag (bit 0x20 set, tag number 0). Its content is either
            // an explicit parameter SEQUENCE, which is matched to a named curve, or a named-curve
            // OID.
            if (asn1_data != null && (parser.GetTagByte() & 32) == 32 && (parser.GetTagByte() & 15) == 0)
			{
                Asn1Writer abc_SPKInfo = new Asn1Writer(asn1_data);
				if ((abc_SPKInfo.PeekByte() & 16) == 16)
				{
					curveOid = EcdsaCng2.GetCurveOid(EcKeyParameters.GetCurveId(ReadKeyParameters(abc_SPKInfo.ReadContentBytes())));
				}
				else
				{
					curveOid = abc_SPKInfo.ReadOidString();
				}

                if (!parser.IsAtEnd())
				{
                    asn1_data = parser.ReadContentBytes();
				}
			}

            // [1] wraps the public key as a BIT STRING holding the uncompressed point. When [1] is
            // absent, only the private key is built.
            if (asn1_data != null && (parser.GetTagByte() & 32) == 32 && (parser.GetTagByte() & 15) == 1)
			{
                Asn1Writer abc_SPPKey = new Asn1Writer(asn1_data);
                ReadPoint(abc_SPPKey.ReadBitString(), curveOid);
			}

            // The curve id is derived only here, after any [0] override, so InitializeKey sees the
            // final curve.
            CurveId = EcdsaCng2.GetCurveIdFromOid(curveOid);
            InitializeKey(provider);
		}
	}

	internal sealed class EcPkcs8KeyReader : EcKeyReader
	{
		/// <summary>
		/// A PKCS#8 algorithm identifier supplies the curve, and the next element's content is the
		/// SEC1 private key. That key goes to ReadPrivateKey with the curve as the hint. If the
		/// second element is not a SEQUENCE, no key data is read and InitializeKey is not called.
		/// </summary>
		public EcPkcs8KeyReader(byte[] data, string provider)
		{
            Asn1Writer parser = new Asn1Writer(data);

			// Decode the outside struct.
			byte[] abc_asn1_enveloped;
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

			abc_asn1_enveloped = parser.ReadContentBytes();
            if ((parser.GetTagByte() & 16) == 16)
			{
                Asn1Writer asn1parser = new Asn1Writer(abc_asn1_enveloped);
				asn1parser.ReadOidString();
				string abc_OID_AID_HINT = null;
				if ((asn1parser.PeekByte() & 16) == 16)
				{
					// The OID is a wrapped OID, not direct!
					abc_OID_AID_HINT = EcdsaCng2.GetCurveOid(EcKeyParameters.GetCurveId(EcKeyReader.ReadKeyParameters(asn1parser.ReadContentBytes())));
				}
				else
				{
					abc_OID_AID_HINT = asn1parser.ReadOidString();
				}

				// Step into the real key.
                abc_asn1_enveloped = parser.ReadContentBytes();
                ReadPrivateKey(abc_asn1_enveloped, provider, abc_OID_AID_HINT);
			}
		}
	}

	internal sealed class EcPublicKeyReader : EcKeyParameters
	{
		// This uses the public SPKInfo format.
		public EcPublicKeyReader(byte[] data, string provider)
		{
            // Reads a SubjectPublicKeyInfo: an algorithm identifier whose OID must equal the EC
            // public key OID, then the curve parameters, then the point as a BIT STRING read from
            // the outer parser. Only PointX and PointY are set, so only a public key results.
            Asn1Writer parser = new Asn1Writer(data);
			Asn1Writer asn1parser;
			try
			{
                parser.TruncateToElement();
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            asn1parser = parser.ReadChild();

			if (!"1.2.840.10045.2.1".Equals(asn1parser.ReadOidString()))
			{
				throw new CodedException(280, "Unknown EC public key format.");
			}

			string ui = null;
			if ((asn1parser.PeekByte() & 16) == 16)
			{
				// The OID is a wrapped OID, not direct!
				ui = EcdsaCng2.GetCurveOid(EcKeyParameters.GetCurveId(EcKeyReader.ReadKeyParameters(asn1parser.ReadContentBytes())));
			}
			else
			{
				ui = asn1parser.ReadOidString();
			}


            ReadPoint(parser.ReadBitString(), ui);

            this.CurveId = EcdsaCng2.GetCurveIdFromOid(ui);
            InitializeKey(provider);
		}
	}

	// OpenSSH key format.
	internal sealed class EcSshKeyWriter : EcKeyParameters
	{
        /// <summary>
        /// Reads an SSH public blob after the key type: a curve name string, then the point as
        /// length-prefixed bytes. An unrecognised name gives a null OID.
        /// </summary>
        public EcSshKeyWriter(PacketBuffer reader, string provider)
		{
            string curveOid = null;
			try
			{
                curveOid = EcKeyParameters.GetCurveOid(reader.ReadAsciiString());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.CurveId = EcdsaCng2.GetCurveIdFromOid(curveOid);

			try
			{
                ReadPoint(reader.ReadPrefixedBytes(), curveOid);
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            InitializeKey(provider);
		}

		/// <summary>
		/// Writes the SSH public blob in this order: the key type "ecdsa-sha2-" plus the curve
		/// name, the curve name again, then the uncompressed point. For the P-256 OID this writes
		/// "ecdsa-sha2-nistp256" and then "nistp256". Null arguments write nothing.
		/// </summary>
		public static void WritePublicKey(EcKey key, PacketBuffer buffer)
		{
			if (key == null || buffer == null)
			{
				return;
			}
			
			int ai = EcKeyParameters.GetCurveId(key.GetParameters());
			string ul = EcKeyParameters.GetCurveName(EcdsaCng2.GetCurveOid(ai));
			buffer.WriteString("ecdsa-sha2-" + ul);
			buffer.WriteString(ul);
			buffer.WriteBlock(EcKeyParameters.EncodePoint(EcKeyParameters.ToBytesOrNull(key.GetPublicPoint().GetX()), EcKeyParameters.ToBytesOrNull(key.GetPublicPoint().GetY()), ai));
		}

		/// <summary>
		/// Writes the same blob as WritePublicKey, but takes it from the raw curveId and coordinate
		/// bytes held in a DsaPublicKey.
		/// </summary>
		public static void WriteKeyInfo(DsaPublicKey key, PacketBuffer buffer)
		{
			if (key == null || buffer == null)
			{
				return;
			}
			
			string ui = EcKeyParameters.GetCurveName(EcdsaCng2.GetCurveOid(key.curveId));
			buffer.WriteString("ecdsa-sha2-" + ui);
			buffer.WriteString(ui);
			buffer.WriteBlock(EcKeyParameters.EncodePoint(key.publicX, key.publicY, key.curveId));
		}
	}
	
    internal sealed class EcSshPublicKeyReader : EcKeyParameters
	{
		// Used by key import.
		public EcSshPublicKeyReader(byte[] data, string provider)
		{
            // Reads a private SSH blob: two leading 32-bit values are skipped, then come the curve
            // name and the private scalar. No point is read, so only a private key with null
            // coordinates is built.
            string IA_NAME = null;
			PacketBuffer buffer = null;
			try
			{
				buffer = new PacketBuffer(data);
                buffer.ReadInt32Next();
                buffer.ReadInt32Next();
				IA_NAME = EcKeyParameters.GetCurveOid(buffer.ReadAsciiString());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.CurveId = EcdsaCng2.GetCurveIdFromOid(IA_NAME);
			try
			{
				// D always present.
                this.PrivateKeyValue = new BigNumber2(1, buffer.ReadBitmapBytes());
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

            this.InitializeKey(provider);
		}
	}

	internal sealed class EdDsaSshKeyWriter : EdDsaKeyParameters
	{
		/// <summary>
		/// Defaults to curve id 3, the id that WritePublicKey writes as ssh-ed25519.
		/// </summary>
		public EdDsaSshKeyWriter(PacketBuffer buffer, string pkPsw) 
			: this(buffer, 3, pkPsw)
		{
		}

		/// <summary>
		/// The length-prefixed key bytes go into the base's PrivateKeyBytes argument, with
		/// PublicKeyBytes null and an empty Parameters string. The base constructor then runs
		/// InitializeKey.
		/// </summary>
		public EdDsaSshKeyWriter(PacketBuffer d, int curveValue, string pkPsw)
			: base(curveValue, d.ReadPrefixedBytes(), null, "", pkPsw)
		{
		}

		public static void WritePublicKey(DsaPublicKey key, PacketBuffer buffer)
		{
			if (key == null || buffer == null)
			{
				return;
			}

			// Curve id 3 is written as ssh-ed25519 and any other id as ssh-ed448.
			buffer.WriteString(key.curveId == 3? "ssh-ed25519":"ssh-ed448");
			buffer.WriteBlock(key.publicKeyBytes);
		}
	}

    internal sealed class EcKeyFromParameters : EcKeyParameters
	{
        /// <summary>
        /// point must not be null, since both coordinates are read from it. privateValue may be
        /// null, which gives a public-only key.
        /// </summary>
        public EcKeyFromParameters(string curveOid, EcCurve point, BigNumber2 privateValue, string provider)
		{
            this.CurveId = EcdsaCng2.GetCurveIdFromOid(curveOid);
            PointX = point.GetX();
            PointY = point.GetY();
            this.PrivateKeyValue = privateValue;

            InitializeKey(provider);
		}
	}

	internal sealed class EcEncodedPublicKey : EcKey, CertificateObject, IKey, IEcKey
	{
		private EcCurve point;
		private EcParameterSpec domainParameters;
		private string curveOid;

        public EcEncodedPublicKey(BigNumber2 X509x, BigNumber2 X509y, EcParameterSpec d, string c)
		{
            this.point = new EcCurve(X509x, X509y);
            domainParameters = d;
            this.curveOid = c;
		}

		public EcCurve GetPublicPoint()
		{
            return this.point;
		}

		public string GetAlgorithmName()
		{
			return "IdEcPublicKey";
		}

		public string GetFormatName()
		{
			return "";
		}

		public byte[] GetEncoded()
		{
			int ci = EcdsaCng2.GetCurveIdFromOid(this.curveOid);
			byte[] bufx = EcKeyParameters.EncodePoint(this.point.GetX().ToUnsignedByteArray(), this.point.GetY().ToUnsignedByteArray(), ci);
			return new TypedStringValue(){Text = this.curveOid, Data = bufx}.GetEncodedBytes();
		}

		public EcParameterSpec GetParameters()
		{
			return domainParameters;
		}

		/// <summary>
		/// Two keys are equal when both coordinates and the curve OID match. Domain parameters are
		/// not compared, and a null or different type gives false.
		/// </summary>
		public override bool Equals(object jr)
		{
			if (!(jr is EcEncodedPublicKey))
			{
				return false;
			}

            EcEncodedPublicKey other = (EcEncodedPublicKey)jr;
            return this.point.GetX().Equals(other.point.GetX()) && this.point.GetY().Equals(other.point.GetY()) && this.curveOid.Equals(other.curveOid);
		}
	}

    internal sealed class EcEncodedPrivateKey : global::EcKeyParameters, IPrivateKey, IKey, IEcKey
	{
		/// <summary>
		/// ValueX holds the private scalar, and ValueY and ValueZ hold the public X and Y. The
		/// coordinates are null when the reader had no point.
		/// </summary>
		protected internal BigNumber2 ValueX;
		protected internal BigNumber2 ValueY;
		protected internal BigNumber2 ValueZ;
		private EcParameterSpec domainParameters;
		private string curveOid;

        public EcEncodedPrivateKey(BigNumber2 value, BigNumber2 X509x, BigNumber2 X509y, EcParameterSpec d, string c)
		{
            this.ValueX = value;
            ValueY = X509x;
            this.ValueZ = X509y;
            domainParameters = d;
            curveOid = c;
		}

		public BigNumber2 GetValue()
		{
            return this.ValueX;
		}

        public string GetAlgorithmName()
		{
			return "IdEcPublicKey";
		}

        public string GetFormatName()
		{
			return "";
		}

        public byte[] GetEncoded()
		{
            byte[] b_value = this.ValueX.ToUnsignedByteArray();
            int ci = EcdsaCng2.GetCurveIdFromOid(curveOid);

            CertificateEntry3 encoded = new CertificateEntry3();
            encoded.Certificate = new DsaPublicKey();
            encoded.Certificate.curveId = ci;
            encoded.Certificate.privateValue = b_value;

            // Coordinates are sized to the curve's coordinate length before they are encoded. A key
            // read without its public point (only d) is encoded without it.
            if (ValueY != null && this.ValueZ != null)
            {
                encoded.Certificate.publicX = DsaPublicKey.FitToSize(ValueY.ToUnsignedByteArray(), EcdsaCng2.GetCoordinateSize(ci));
                encoded.Certificate.publicY = DsaPublicKey.FitToSize(this.ValueZ.ToUnsignedByteArray(), EcdsaCng2.GetCoordinateSize(ci));
            }

            return encoded.GetEncodedBytes();
		}

        public EcParameterSpec GetParameters()
		{
            return domainParameters;
		}
	}
}
