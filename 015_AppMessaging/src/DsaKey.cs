using System.Text;

namespace App.Messaging 
{
	internal sealed class DsaKey: CloneableBase
	{
		private int encodingFormat; 
		private ByteBuffer2 prime = new ByteBuffer2();
		private ByteBuffer2 subprime = new ByteBuffer2();
		private ByteBuffer2 generator = new ByteBuffer2();
		private ByteBuffer2 publicKey = new ByteBuffer2();
		private ByteBuffer2 privateKey = new ByteBuffer2();
		private ByteBuffer2 publicKeyText = new ByteBuffer2();
		private ByteBuffer2 privateKeyText = new ByteBuffer2();

		/**
		 * Default constructor
		 */
		public DsaKey()
		{
			ResetKey();
			encodingFormat = 0;
		}

		/**
		 * Create from the key components.  Can be null.
		 */
		public DsaKey(byte [] p, byte [] q, byte [] g, byte [] y) : this() 
		{
			this.prime.Append(p);
			this.subprime.Append(q);
			this.generator.Append(g);
			this.publicKey.Append(y);
		}

		/**
		 * Create from the key components.  Can be null.
		 */
		public DsaKey(byte [] p, byte [] q, byte [] g, byte [] y, byte[] x) : this() 
		{
			this.prime.Append(p);
			this.subprime.Append(q);
			this.generator.Append(g);
			this.publicKey.Append(y);
			this.privateKey.Append(x);
		}
	
		/**
		 * Returns the generator.
		 */
		public byte[] GetGenerator()
		{
			return GetKeyValue(generator);
		}

		/**
		 * Sets the generator from the parameter.
		 */
		public void SetGenerator(byte [] value) 
		{
			Set(generator, value, 0, value == null ? 0 : value.Length);
		}

		/**
		 * Sets the generator from the parameter.
		 */
		public void SetGenerator(byte [] value, int offset, int len)  
		{
			Set(generator, value, offset, len);
		}

		/**
		 * Returns the prime.
		 */
		public byte[] GetPrime()
		{
			return GetKeyValue(prime);
		}
		
		/**
		 * Sets the prime from the parameter.
		 */
		public void SetPrime(byte [] value) 
		{
			Set(prime, value, 0, value == null ? 0 : value.Length);
		}

		/**
		 * Sets the prime from the parameter.
		 */
		public void SetPrime(byte [] value, int offset, int len)  
		{
			Set(prime, value, offset, len);
		}

		/**
		 * Returns the subprime.
		 */
		public byte[] GetSubprime()
		{
			return GetKeyValue(subprime);
		}

		/**
		 * Sets the subprime from the parameter.
		 */
		public void SetSubprime(byte [] value) 
		{
			Set(subprime, value, 0, value == null ? 0 : value.Length);
		}

		/**
		 * Sets the subprime from the parameter.
		 */
		public void SetSubprime(byte [] value, int offset, int len)  
		{
			Set(subprime, value, offset, len);
		}

		/**
		 * Returns the private key.
		 */
		public byte[] GetPrivateKey()
		{
			return GetKeyValue(this.privateKey);
		}

		/**
		 * Sets the private key from the parameter.
		 */
		public void SetPrivateKey(byte [] value) 
		{
			Set(this.privateKey, value, 0, value == null ? 0 : value.Length);
		}

		/**
		 * Sets the private key from the parameter.
		 */
		public void SetPrivateKey(byte [] value, int offset, int len)  
		{
			Set(this.privateKey, value, offset, len);
		}

		/**
		 * Returns the public key.
		 */
		public byte[] GetPublicKey()
		{
			return GetKeyValue(this.publicKey);
		}

		/**
		 * Sets the public key from the parameter.
		 */
		public void SetPublicKey(byte [] value) 
		{
			Set(this.publicKey, value, 0, value == null ? 0 : value.Length);
		}

		/**
		 * Sets the public key from the parameter.
		 */
		public void SetPublicKey(byte [] value, int offset, int len)  
		{
			Set(this.publicKey, value, offset, len);
		}

		/**
		 * Get/Set encoding format.
		 */
		public int GetEncodingFormat()
		{
			return encodingFormat;
		}
		
		public void SetEncodingFormat(int value)
		{
			encodingFormat = value;
		}

		/// <summary>
		/// encodingFormat 0 selects ByteEncode, 2 selects ExportBinary, and any other value selects
		/// ExportEncoded.
		/// </summary>
		public string ExportPublicPem() 
		{
			// An empty key yields an empty string instead of an exception.
			if (IsEmpty())
				return (Encoding.ASCII.GetString (new byte [0]));
			publicKeyText.Reset();
			if (encodingFormat == 0)
				ByteEncode(false, publicKeyText);
			else if (encodingFormat == 2) 
				ExportBinary(false, publicKeyText);
			else 
			{
				ExportEncoded(false, publicKeyText);
			}
			return (publicKeyText.GetText());
		}

		/**
		 * Sets the key components by decoding the key string.
		 */
		public void ImportPublicKey(string value)
		{
			if (value == null || value.Length <= 0)
			{
				return;
			}
			// Throws code 122 before any decoding when the text has none of the expected headers,
			// so nothing is changed on rejected input.
			CheckKeyText(value, false);
			// Raw base64 goes through the ascii decoder; any other text that passed the header
			// check goes through ByteDecode.
			if (SignatureHelpers.IsRawBase64(value))
			{
				ImportDecoded(value, false);
			}
			else 
			{
				ByteDecode(value, false);
			}
		}

		public string ExportPrivateKey()
		{
			// Returns an empty string both when the key is empty and when only public components
			// are present.
			if (LacksPrivateKey())
				return (Encoding.ASCII.GetString (new byte [0]));
			privateKeyText.Reset();
			if (encodingFormat == 0)
				ByteEncode(true, privateKeyText);
			else if (encodingFormat == 2)
				ExportBinary(true, privateKeyText);
			else 
			{
				ExportEncoded(true, privateKeyText);
			}
			return (privateKeyText.GetText());
		}

		public void ImportPrivateKey(string value)
		{
			if (value == null || value.Length <= 0)
			{
				return;
			}
			CheckKeyText(value, true);
			if (SignatureHelpers.IsRawBase64(value))
			{
				ImportDecoded(value, true);
			}
			else 
			{
				ByteDecode(value, true);
			}
		}

		public void ImportParameters(DhPublicParameters key)
		{
			ImportParameters(key, true);
		}

		public void ImportParameters(DhPublicParameters key, bool includePrivate)
		{
			SetPrime(key.P);
			SetSubprime(key.Q);
			SetGenerator(key.G);
			SetPublicKey(key.Y);
			if (includePrivate)
				SetPrivateKey(key.X);
			// Leading zero bytes are stripped from every component after import, so a getter may
			// return fewer bytes than were passed in.
			SignatureHelpers.TrimLeadingZeros(prime);
			SignatureHelpers.TrimLeadingZeros(subprime);
			SignatureHelpers.TrimLeadingZeros(generator);
			SignatureHelpers.TrimLeadingZeros(publicKey);
			SignatureHelpers.TrimLeadingZeros(privateKey);
		}

		public void ExportParameters(ref DhPublicParameters key)
		{
			ExportParameters(ref key, true);
		}
	
		public void ExportParameters(ref DhPublicParameters key, bool includePrivate)
		{
			if (prime.CountBytes() > 0)
				key.P = GetPrime();
			if (subprime.CountBytes() > 0)
				key.Q = GetSubprime();
			if (generator.CountBytes() > 0)
				key.G = GetGenerator();
			if (publicKey.CountBytes() > 0)
				key.Y = GetPublicKey();
			// Without includePrivate the private component is never copied out, even when this key
			// holds one.
			if (includePrivate)
				if (privateKey.CountBytes() > 0)
					key.X = GetPrivateKey();
			// The parameter block is handed to KeyCodec.s after the fields are filled; fields
			// whose component is empty are left as the caller supplied them.
			KeyCodec.s (ref key);
		}

		/**
		 * Zero all the components
		 */
		public void ResetKey()
		{
			prime.Reset();
			subprime.Reset();
			generator.Reset();
			publicKey.Reset();
			privateKey.Reset();		
			publicKeyText.Reset();
			privateKeyText.Reset();
		}

		/**
		 * Returns true if this key has no components
		 */
		public bool IsEmpty()
		{
			if ((prime.CountBytes() <= 0) && (subprime.CountBytes() <= 0) && (generator.CountBytes() <= 0) && (publicKey.CountBytes() <= 0) && (privateKey.CountBytes() <= 0))
				return true;
			return false;
		}

		/**
		 * Returns true if there is no private key available in this key.
		 */
		public bool LacksPrivateKey()
		{
			if (this.IsEmpty() || privateKey.CountBytes() <= 0)
				return true;
			return false;
		}

		/// <summary>
		/// Copies only p, q, g and y; the private component and the cached key texts of this key
		/// are left unchanged.
		/// </summary>
		public void CopyFrom(DsaKey other)
		{
			this.prime.SetFromStart (other.prime.GetBuffer(), other.prime.CountBytes());
			this.generator.SetFromStart (other.generator.GetBuffer(), other.generator.CountBytes());
			this.subprime.SetFromStart (other.subprime.GetBuffer(), other.subprime.CountBytes());
			this.publicKey.SetFromStart(other.publicKey.GetBuffer(),other.publicKey.CountBytes());
		}

		/// <summary>
		/// Each buffer is copied, so a setter called on the clone leaves the original unchanged.
		/// </summary>
		public override object Clone()
		{
			DsaKey copy = (DsaKey)MemberwiseClone();
			copy.prime = CopyBuffer(prime);
			copy.subprime = CopyBuffer(subprime);
			copy.generator = CopyBuffer(generator);
			copy.publicKey = CopyBuffer(publicKey);
			copy.privateKey = CopyBuffer(privateKey);
			copy.publicKeyText = CopyBuffer(publicKeyText);
			copy.privateKeyText = CopyBuffer(privateKeyText);
			return copy;
		 }

		private byte[] GetKeyValue(ByteBuffer2 src)
		{
			return src.GetBuffer();
		}

		private void Set(ByteBuffer2 dest, byte [] value, int offset, int len)  
		{
			// A null or empty value clears the buffer, so passing null to any setter erases that
			// component.
			if (value == null || len <= 0)
			{
				dest.Reset();
				return;
			}
			// Rejects a range running past the end of the array; a null value or a length of zero
			// or less clears the component instead of throwing.
			if ((offset + len) > value.Length)
				throw new CodedException(105, "DSA key parameters incorrect.");
			dest.Append(StringUtil2.CopyRange(value, offset, len));
		}

		// write to binary
		private void ByteEncode(bool withPrivate, ByteBuffer2 dst) 
		{
			DhPublicParameters key = new DhPublicParameters();
			ExportParameters(ref key, withPrivate);
			EncodeKeyParams (key, dst);
		}

		// read from binary
		private void ByteDecode(string s, bool withPrivate) 
		{
			ByteBuffer2 src1 = new ByteBuffer2();
			src1.SetText(s);
			// Text that converts to an empty buffer leaves the key unchanged.
			if (src1.CountBytes() > 0)
			{
				DhPublicParameters key = DecodeKeyParams(s);
				ImportParameters (key, withPrivate);
			}
		}

		// write to ascii
		public void ExportEncoded(bool withPrivate, ByteBuffer2 dst)
		{
			// Throws code 102 on an empty key, unlike ExportPublicPem, which returns an empty
			// string.
			if (IsEmpty())
			{
				throw new CodedException(102, "No Key specified.");
			}
			DhPublicParameters key = new DhPublicParameters();
			ExportParameters(ref key, withPrivate);
			dst.SetText(KeyCodec.w(key, withPrivate));
		}

		// read from ascii
		public void ImportDecoded(string s, bool withPrivate)
		{
			DhPublicParameters key = (DhPublicParameters) KeyCodec.Q(new CertificateHolder(17, s, "", "*"));
			ImportParameters(key, withPrivate);
		}

		// write to ascii
		public void ExportBinary(bool withPrivate, ByteBuffer2 dst)
		{
			DhPublicParameters key = new DhPublicParameters();
			ExportParameters(ref key, withPrivate);
			dst.SetText(KeyCodec.DsaPkcs8Pem(key));
		}

		/// <summary>
		/// The text is normalised by Trim() before matching. For a private key it must start with a
		/// DSA or PKCS private header, or be an XML DSAKeyValue that holds an X element; a public
		/// check also accepts any DSA header.
		/// </summary>
		private void CheckKeyText(string keyString, bool withPrivate) 
		{
			bool b=false;
			string str1, str2, str3;
			ByteBuffer2 dst = new ByteBuffer2();
			dst.SetText(keyString);
			dst.Trim();
			if (withPrivate)
			{
				str1 = "-----BEGIN DSA PRIVATE";
				str2 = "-----BEGIN PRIVATE";
				str3 = "<DSAKeyValue>";
				b = dst.StartsWith (str1) || dst.StartsWith (str2);
				if (!b)
				{
					if (dst.StartsWith (str3))
					{
						// An XML key counts as private only when it holds an X element in either
						// case; XML with only the public values is rejected here.
						b = (dst.IndexOf ("<X>") > 0) || (dst.IndexOf ("<x>") > 0);
					}
				}
			}
			else
			{
				str1 = "-----BEGIN DSA";
				str2 = "-----BEGIN PUBLIC";
				str3 = "<DSAKeyValue>";
				b = dst.StartsWith (str1) || dst.StartsWith (str2) || dst.StartsWith (str3);
			}
			if (!b)
                throw new CodedException(122, "The specified key is invalid.");
		}

		public static void EncodeKeyParams(DhPublicParameters key, ByteBuffer2 dst) 
		{
			dst.AppendString (KeyCodec.DsaPrivateKeyPem (key));
		}

		public static DhPublicParameters DecodeKeyParams(string keyAsciiString) 
		{
			return (DhPublicParameters) KeyCodec.Q (new CertificateHolder(7, keyAsciiString, "", "*"));
		}
	}
}
