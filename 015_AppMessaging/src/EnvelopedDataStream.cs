/*
 * Produces an enveloped message as a stream: the constructor creates a random content key and IV,
 * encrypts the key for every recipient certificate, encodes the envelope structure, and splits
 * that encoding into a header and a trailer around the spot where the content goes. Reading then
 * runs the state machine in FillBuffer: first the header, then the optional content headers and
 * the source bytes encrypted chunk by chunk, each chunk wrapped as its own octet string, then the
 * trailer. The cipher and the IV size both follow from pAlgorithmOid, and the single encryptor
 * made at the end of the constructor carries its state across all chunks.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class EnvelopedDataStream : ByteStream
	{
		/// <summary>
		/// States advance Header, Content, Final, Trailer; in Trailer FillBuffer produces nothing,
		/// which reads report as end of data.
		/// </summary>
		private const int StateHeader = 0;

		private const int StateContent = 1;

		private const int StateFinal = 2;

		private const int StateTrailer = 3;

		/// <summary>
		/// Room for the octet-string tag, one length byte and up to four further length bytes.
		/// </summary>
		private const int MaxLengthPrefix = 6;

		private byte[] carryOver = new byte[0];

		private string contentHeaders = "";

		private IStreamCodec encryptor;

		private ByteStream source;

		private byte[] outBuffer;

		private int outPosition;

		private int outLength;

		private byte[] envelopeHeader;

		private byte[] envelopeTrailer;

		private int state;

		internal EnvelopedDataStream(ByteStream pSource, string pContentHeaders, byte[][] pCertificates, int pCertificateCount, string pAlgorithmOid, int pKeySize, bool pUseOaep, bool pUseBuiltInRsa, string pOaepHash, string pMgfHash, string pOaepLabel)
		{
			byte[] iv;
			byte[][] encryptedKeys;
			byte[] contentKey;
			byte[] oaepLabel;
			Certificate[] certificates;
			RsaPublicKey[] publicKeys;
			EncapsulatedContent contentInfo;
			SignedData envelopedData;
			AlgorithmParams algorithmParameters;
			EncodedBytes encoded;
			source = pSource;
			contentHeaders = pContentHeaders;
			certificates = new Certificate[pCertificateCount];
			publicKeys = new RsaPublicKey[pCertificateCount];
			for (int i = 0; i < pCertificateCount; i++)
			{
				// Certificates are checked in order, and the error message numbers them from 1.
				if (pCertificates[i] == null || pCertificates[i].Length == 0)
				{
					throw new CodedException(202, string.Concat("Certificate ", i + 1, " was null."));
				}
				certificates[i] = new Certificate();
				certificates[i].v(pCertificates[i]);
				if (StringUtil2.EqualsIgnoreCase(certificates[i].TbsCertificate.c.y.D.o, "1.2.840.10040.4.1"))
				{
					throw new CodedException(199, "The encryption certificate is a DSA certificate and cannot be used for encryption. Please specify an RSA certificate.");
				}
				publicKeys[i] = (RsaPublicKey)certificates[i].TbsCertificate.c.eax;
			}
			// The IV is 16 bytes for OIDs with the prefix that also selects aes below, and 8 bytes
			// otherwise.
			iv = new byte[(pAlgorithmOid.StartsWith("2.16.840.1.101.3.4.1") ? 16 : 8)];
			encryptedKeys = new byte[pCertificateCount][];
			// The OIDs mapped below to 3des, des and rc4 get fixed key sizes of 192, 64 and 128
			// bits, overriding pKeySize; e.g. 192 bits gives a 24-byte content key.
			if (pAlgorithmOid.Equals("1.2.840.113549.3.7"))
			{
				pKeySize = 192;
			}
			else if (pAlgorithmOid.Equals("1.3.14.3.2.7"))
			{
				pKeySize = 64;
			}
			else if (pAlgorithmOid.Equals("1.2.840.113549.3.4"))
			{
				pKeySize = 128;
			}
			if (pKeySize % 8 != 0)
			{
				throw new CodedException(194, "Illegal encryption key size.");
			}
			contentKey = new byte[pKeySize / 8];
			RandomFiller randomFiller = new RandomFiller();
			randomFiller.y(iv);
			randomFiller.y(contentKey);
			oaepLabel = AuthenticatorSettings.EmptyBytes;
			// Only when OAEP is off and pUseBuiltInRsa is true does RsaPkcs1 encrypt the keys;
			// every other combination goes through CryptographyHelper.
			if (pUseOaep || !pUseBuiltInRsa)
			{
				for (int i = 0; i < pCertificateCount; i++)
				{
					System.Security.Cryptography.RSAParameters rsaParameters = default(System.Security.Cryptography.RSAParameters);
					rsaParameters.Modulus = publicKeys[i].Modulus.w;
					rsaParameters.Exponent = publicKeys[i].PublicExponent.w;
					try
					{
						if (pUseOaep && !StringUtil2.IsNullOrEmpty(pOaepLabel))
						{
							oaepLabel = StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(pOaepLabel));
						}
						// The defaults set here (sha1 for the OAEP hash, and the OAEP hash for the
						// mask hash) carry into the OAEP parameters written below, because that
						// code runs only when pUseOaep is true, which means this branch has
						// already run.
						if (StringUtil2.IsNullOrEmpty(pOaepHash))
						{
							pOaepHash = "sha1";
						}
						if (StringUtil2.IsNullOrEmpty(pMgfHash))
						{
							pMgfHash = pOaepHash;
						}
						encryptedKeys[i] = CryptographyHelper.EncryptPublicDataCore(rsaParameters, contentKey, pUseOaep, oaepLabel, pOaepHash, pMgfHash);
					}
					catch (CryptoException cryptoError)
					{
						throw new CodedException(cryptoError, 220, "Unable to encrypt data");
					}
				}
			}
			else
			{
				for (int j = 0; j < pCertificateCount; j++)
				{
					encryptedKeys[j] = RsaPkcs1.EncryptWithPrivateKey(contentKey, publicKeys[j].Modulus.w, publicKeys[j].PublicExponent.w, false);
				}
			}
			contentInfo = new EncapsulatedContent();
			contentInfo.ContentType.Value = "1.2.840.113549.1.7.3";
			envelopedData = new SignedData();
			envelopedData.Version.D = 0;
			// One recipient entry per certificate, holding the encrypted key from the same index
			// and fields copied from that certificate.
			for (int k = 0; k < pCertificateCount; k++)
			{
				SignerInfo recipient = new SignerInfo();
				recipient.SignatureAlgorithm.w = encryptedKeys[k];
				recipient.Version.D = 0;
				recipient.Issuer.H = certificates[k].TbsCertificate.h;
				recipient.Issuer.H.y = certificates[k].TbsCertificate.h.y;
				recipient.Issuer.n = certificates[k].TbsCertificate.U;
				recipient.Issuer.n.t = certificates[k].TbsCertificate.U.w;
				recipient.DigestAlgorithm.AlgorithmOid.Value = (pUseOaep ? "1.2.840.113549.1.1.7" : "1.2.840.113549.1.1.1");
				recipient.DigestAlgorithm.Parameters = new EmptyParameters();
				// With OAEP the key-transport parameters record the OAEP hash, the mask hash and
				// the label, which stays empty unless pOaepLabel was given.
				if (pUseOaep)
				{
					DigestAndSignatureParams oaepParameters = new DigestAndSignatureParams();
					oaepParameters.HashAlgorithm = new AlgorithmIdentifier();
					oaepParameters.HashAlgorithm.AlgorithmOid.Value = Oids.GetHashOidFromName(pOaepHash);
					oaepParameters.MaskGen = new MaskGenAlgorithm();
					if (StringUtil2.IsNullOrEmpty(pMgfHash))
					{
						pMgfHash = pOaepHash;
					}
					oaepParameters.MaskGen.HashAlgorithm.AlgorithmOid.Value = Oids.GetHashOidFromName(pMgfHash);
					oaepParameters.TrailerField = new AlgorithmIdentifier();
					oaepParameters.TrailerField.AlgorithmOid.Value = "1.2.840.113549.1.1.9";
					OctetStringElement labelElement = new OctetStringElement();
					labelElement.w = oaepLabel;
					oaepParameters.TrailerField.Parameters = labelElement;
					recipient.DigestAlgorithm.Parameters = oaepParameters;
				}
				recipient.Version.D = 0;
				envelopedData.SignerInfos.j(recipient);
			}
			envelopedData.Content.j.Value = "1.2.840.113549.1.7.1";
			envelopedData.Content.B.AlgorithmOid.Value = pAlgorithmOid;
			algorithmParameters = null;
			// The OID that selects rc2 gets parameters carrying both the IV and the key size; the
			// others get the IV alone as an octet string.
			if (pAlgorithmOid.Equals("1.2.840.113549.3.2"))
			{
				algorithmParameters = new Rc2Parameters();
				((Rc2Parameters)algorithmParameters).Iv.w = iv;
				((Rc2Parameters)algorithmParameters).SetKeySize(pKeySize);
			}
			else
			{
				algorithmParameters = new OctetStringElement(iv);
			}
			// For the OID that selects rc4, the IV parameters built above are not attached.
			if (pAlgorithmOid.Equals("1.2.840.113549.3.4"))
			{
				envelopedData.Content.B.Parameters.r(false);
			}
			else
			{
				envelopedData.Content.B.Parameters = algorithmParameters;
			}
			contentInfo.ExplicitContent.g = envelopedData;
			encoded = contentInfo.y();
			// encoded.p splits the encoding: the bytes before it become the header, the rest
			// become the trailer, and the encrypted content is emitted between them.
			envelopeHeader = StringUtil2.CopyRange(encoded.A, 0, encoded.p);
			envelopeTrailer = StringUtil2.CopyRange(encoded.A, encoded.p, encoded.A.Length - encoded.p);
			SymmetricAlgorithm cipher = null;
			try
			{
				if (pAlgorithmOid.Equals("1.2.840.113549.3.7"))
				{
					cipher = CryptographyHelper.CreateSymmetricAlgorithm("3des");
				}
				else if (pAlgorithmOid.Equals("1.2.840.113549.3.2"))
				{
					cipher = CryptographyHelper.CreateSymmetricAlgorithm("rc2");
				}
				else if (pAlgorithmOid.Equals("1.3.14.3.2.7"))
				{
					cipher = CryptographyHelper.CreateSymmetricAlgorithm("des");
				}
				else if (pAlgorithmOid.Equals("1.2.840.113549.3.4"))
				{
					cipher = CryptographyHelper.CreateSymmetricAlgorithm("rc4");
				}
				else
				{
					if (!pAlgorithmOid.StartsWith("2.16.840.1.101.3.4.1"))
					{
						// An OID that matches none of the branches and lacks the aes prefix is
						// rejected with code 194.
						throw new CodedException(194, "Unsupported encryption algorithm \"" + pAlgorithmOid + "\".");
					}
					cipher = CryptographyHelper.CreateSymmetricAlgorithm("aes");
				}
				CryptographyHelper.SetPaddingMode(cipher, CacheLevel.Memory);
				encryptor = cipher.CreateEncryptor(contentKey, iv);
			}
			catch (CryptoException)
			{
				throw new CodedException(220, "Unable to encrypt data");
			}
		}

		public override int ReadByte()
		{
			if (outPosition >= outLength)
			{
				FillBuffer();
				if (outLength <= 0)
				{
					return -1;
				}
			}
			return outBuffer[outPosition++];
		}

		public override int Read(byte[] pBuffer)
		{
			return Read(pBuffer, 0, pBuffer.Length);
		}

		/// <summary>
		/// Calls FillBuffer until pSize bytes are copied or it yields nothing; at end of data this
		/// returns 0, not -1.
		/// </summary>
		public override int Read(byte[] pBuffer, int pPosition, int pSize)
		{
			int result = 0;
			while (result < pSize)
			{
				if (outPosition >= outLength)
				{
					FillBuffer();
				}
				if (outLength <= 0)
				{
					break;
				}
				int num = System.Math.Min(pSize - result, outLength - outPosition);
				ArrayUtil.Copy(outBuffer, outPosition, pBuffer, pPosition + result, num);
				result += num;
				outPosition += num;
			}
			return result;
		}

		public override int Available()
		{
			int available = outLength - outPosition + source.Available();
			if (available <= 0)
			{
				return 0;
			}
			return available;
		}

		public override void Close()
		{
			source.Close();
		}

		/// <summary>
		/// Each call replaces the output buffer with the output of one state; a zero outLength
		/// afterwards is read as end of data, and the Trailer state leaves it at 0.
		/// </summary>
		private void FillBuffer()
		{
			outPosition = 0;
			outLength = 0;
			switch (state)
			{
			case StateHeader:
				outBuffer = StringUtil2.CloneBytes(envelopeHeader);
				outLength = outBuffer.Length;
				state = StateContent;
				if (contentHeaders.Length > 0)
				{
					// Content headers enter the first content chunk through carryOver, so they are
					// encrypted ahead of the source bytes.
					carryOver = StringUtil2.GetLatin1Bytes(contentHeaders);
				}
				break;
			case StateContent:
			{
				byte[] input = new byte[65536];
				ArrayUtil.Copy(carryOver, 0, input, 0, carryOver.Length);
				// Source data is read after the carried-over bytes, so carryOver has to stay
				// smaller than the 65536-byte input array.
				outLength = source.Read(input, carryOver.Length, input.Length - carryOver.Length);
				if (outLength > 0)
				{
					outLength += carryOver.Length;
					// At least one byte, and a whole block when the total is block-aligned, is
					// held back for the final padded block; e.g. with 16-byte blocks, 100 bytes
					// keeps 4 and encrypts 96, while 96 keeps 16 and encrypts 80.
					int remainder = outLength % encryptor.BlockSize;
					int kept = ((remainder == 0) ? encryptor.BlockSize : remainder);
					outLength -= kept;
					carryOver = StringUtil2.CopyRange(input, outLength, kept);
					byte[] encrypted = new byte[outLength];
					try
					{
						outLength = encryptor.Transform(input, 0, outLength, encrypted, 0);
					}
					catch (System.Exception ex)
					{
						throw new CmsDecryptionException(220, "Unknown crypto error: " + CodedException.GetMessage(ex));
					}
					outBuffer = new byte[outLength + MaxLengthPrefix];
					int prefixLength = WriteOctetStringPrefix(outBuffer, outLength);
					ArrayUtil.Copy(encrypted, 0, outBuffer, prefixLength, outLength);
					outLength += prefixLength;
					break;
				}
				// Once the source is exhausted, Process finishes the held-back bytes and the state
				// moves to Final.
				try
				{
					byte[] lastBlock = encryptor.Process(carryOver, 0, carryOver.Length);
					outBuffer = new byte[lastBlock.Length + MaxLengthPrefix];
					int prefixLength = WriteOctetStringPrefix(outBuffer, lastBlock.Length);
					ArrayUtil.Copy(lastBlock, 0, outBuffer, prefixLength, lastBlock.Length);
					outLength = prefixLength + lastBlock.Length;
					state = StateFinal;
				}
				catch (System.Exception)
				{
					throw new CmsDecryptionException(192, "Could not decode message.");
				}
				break;
			}
			case StateFinal:
				outBuffer = StringUtil2.CloneBytes(envelopeTrailer);
				outLength = outBuffer.Length;
				state = StateTrailer;
				break;
			}
		}

		/// <summary>
		/// Writes tag 4 and a definite length: one byte below 128, otherwise 0x80 plus the count of
		/// length bytes and then those bytes high first; e.g. 300 gives 04 82 01 2C and returns 4.
		/// </summary>
		private static int WriteOctetStringPrefix(byte[] pBuffer, int pLength)
		{
			int num = 0;
			pBuffer[num++] = 4;
			if (pLength < 128)
			{
				pBuffer[num++] = (byte)pLength;
			}
			else
			{
				int num2 = 0;
				for (int i = 0; i < 4; i++)
				{
					if (pLength >> 8 * i != 0)
					{
						num2 = i + 1;
					}
				}
				pBuffer[num++] = (byte)(num2 | 0x80);
				for (; num2 > 0; num2--)
				{
					pBuffer[num++] = (byte)((pLength >> 8 * num2 - 8) & 0xFF);
				}
			}
			return num;
		}
	}
}
