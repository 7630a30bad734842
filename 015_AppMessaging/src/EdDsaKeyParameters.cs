/*
 * Holds EdDSA key material as raw byte arrays with a curve id (3 or 4) and turns it into
 * EdDsaEncodedPublicKey and EdDsaEncodedPrivateKey objects. Readers fill Curve, the two byte
 * arrays and Parameters, then call InitializeKey, which validates the curve through EdDsaCurve.
 * EdDsaPkcs8KeyReader fills these fields from an ASN.1 blob.
 */
using System;

namespace App.Messaging
{
	internal sealed class EdDsaCurve
	{
		private int curve;
		
		public EdDsaCurve(int curveValue)
		{
			// Only ids 3 and 4 are accepted, which are the two ids that GetCurveOid maps to an
			// OID.
			if (curveValue != 3 && curveValue != 4)
			{
				throw new CodedException(280, "Invalid EdDSA curve.");
			}

			this.curve = curveValue;
		}

		public int GetCurveId()
		{
			return curve;
		}
	}

	internal sealed class EdDsaPrivateSeedKey : KeyParameters
	{
		private EdDsaCurve curve;
		private byte[] value;
		
		public EdDsaPrivateSeedKey(byte[] b, EdDsaCurve c)
		{
			this.curve = c;
			this.value = b;
		}
	}

	internal sealed class EdDsaPublicPointKey : KeyParameters
	{
		private EdDsaCurve curve;
		private byte[] value;
		
		public EdDsaPublicPointKey(byte[] b, EdDsaCurve c)
		{
			this.curve = c;
			this.value = b;
		}
	}

	internal class EdDsaKeyParameters : KeyParameterBase
	{
		public int Curve;
		public byte[] PrivateKeyBytes;
		public byte[] PublicKeyBytes;
		public string Parameters;

		public EdDsaKeyParameters()
		{
		}

		public EdDsaKeyParameters(int curveValue, byte[] dValue, byte[] pubXValue, string passwordValue, string pkPsw)
		{			
			this.Curve = curveValue;
			this.PrivateKeyBytes = dValue;
			this.PublicKeyBytes = pubXValue;
			this.Parameters = passwordValue;
			InitializeKey(pkPsw);
		}


		/// <summary>
		/// Returns the byte length of the wrapped array rather than a bit count, and checks the
		/// public-key object first.
		/// </summary>
		override public int GetKeySize()
		{
			if (this.PublicKey != null)
			{
				return ((EdDsaEncodedPublicKey) this.PublicKey).GetLength();
			}
			if (this.PrivateKey != null)
			{
				return ((EdDsaEncodedPrivateKey) this.PrivateKey).GetLength();
			}

			return 0;
		}

		
		public void InitializeKey(string pkPsw)
		{
			// This check and the EdDsaCurve check run outside the try, so their CodedExceptions
			// keep their own messages.
			if (this.PublicKeyBytes == null && this.PrivateKeyBytes == null)
			{
				throw new CodedException("EdDsa key data contained no public or private values.");
			}

			base.KeyType = 4;
			
			EdDsaCurve curve = new EdDsaCurve(this.Curve);

			try
			{
				// The public-key object is built from PrivateKeyBytes, and the private-key object
				// is built only when PublicKeyBytes is set.
				if (this.PrivateKeyBytes != null)
				{
					this.PublicKey = new EdDsaEncodedPublicKey(this.PrivateKeyBytes, curve);
				}

				if (this.PublicKeyBytes != null)
				{
					this.PrivateKey = new EdDsaEncodedPrivateKey(this.PublicKeyBytes, this.PrivateKeyBytes, this.Parameters, curve);					
				}
			}
			catch (System.Exception ex)
			{
				throw new CodedException(280, "Could not validate EdDSA key data.");
			}
		}

		public static string GetCurveOid(int curveValue)
		{
			if (curveValue == 3)
			{
				return "1.3.101.112";
			}
			else if (curveValue == 4)
			{
				return "1.3.101.113";
			}

			return "";
		}
	}

	internal sealed class EdDsaPkcs8KeyReader : EdDsaKeyParameters
	{
		public EdDsaPkcs8KeyReader(byte[] certBytes, string pkPsw)
		{
			//The first ASN.1 struct.                    
            Asn1Writer parser = new Asn1Writer(certBytes);

			// The parser gets all the major ASN.1 structs.
			try
			{
				// Decode the outside.
                parser.TruncateToElement();
                parser.ReadInteger();
			}
			catch (System.Exception e)
			{
				string msg = "Error decoding key: password was incorrect.";
				throw new CodedException(280, msg);
			}

			int eddsaCurve = -1;
			byte[] eddsaPubX = null;
			byte[] eddsaD = null;

			// The element after the version is taken as the algorithm identifier when it is a
			// SEQUENCE. An unrecognised OID leaves the curve at -1, and EdDsaCurve later rejects
			// that.
			byte[] asn1_data = parser.ReadContentBytes();

			if ((parser.GetTagByte() & 16) == 16)
			{
                Asn1Writer algorithmParser = new Asn1Writer(asn1_data);
				string oid = algorithmParser.ReadOidString();
				if ("1.3.101.112".Equals(oid))
				{
					eddsaCurve = 3;
				}
				else if ("1.3.101.113".Equals(oid))
				{
					eddsaCurve = 4;
				}

                asn1_data = parser.ReadContentBytes();
                // The next element's content is itself an encoded element, and its content is kept
                // as the bytes that go into PublicKeyBytes.
                Asn1Writer keyParser = new Asn1Writer(asn1_data);
				eddsaPubX = keyParser.ReadContentBytes();

				// The remaining elements are scanned, and a primitive context-tagged [1] element
				// (a BIT STRING) is kept as the key value without its unused-bits octet. A later
				// match replaces an earlier one.
				while (!parser.IsAtEnd())
				{
					asn1_data = parser.ReadContentBytes();
					if ((parser.GetTagByte() & 32) != 32 && (parser.GetTagByte() & 129) == 129)
					{
						eddsaD = CryptographyHelper.StripLeadingZero(asn1_data);
					}
				}
			}

            // Without an algorithm identifier SEQUENCE no key bytes are read, so this format error
            // is raised.
            if (eddsaPubX == null)
			{
				throw new CodedException(280, "Unknown ASN.1 format for EdDSA key.");
			}

			this.Curve = eddsaCurve;
			this.PrivateKeyBytes = eddsaD;
			this.PublicKeyBytes = eddsaPubX;
			this.Parameters = "";
			
			InitializeKey(pkPsw);
		}
	}
}
