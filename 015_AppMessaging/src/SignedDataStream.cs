/*
 * Streams a PKCS #7 signedData message with id-data content as bytes. It first sends a header cut
 * from an envelope encoded in the constructor. Then each chunk read from the DigestStream goes out
 * wrapped as a DER OCTET STRING. Last comes a trailer cut from an envelope rebuilt with the hash
 * the stream computed. FillBuffer moves state through these stages and refills buffer, which
 * ReadByte and Read drain through position and length. BuildEnvelope adds one signer entry per
 * certificate holder and sets header and trailer.
 */
using System;

namespace App.Messaging
{
	internal sealed class SignedDataStream
		: ByteStream
	{
		internal SignedDataStream(DigestStream stream, bool addSignedAttributes, bool includeCertificates, bool includeChain, int digestAlgorithm, ObjectList certificates, bool includeSigningTime, bool includeCapabilities, bool usePss)
		{
			this.stream = stream;
			this.addSignedAttributes = addSignedAttributes;
			this.includeCertificates = includeCertificates;
			this.includeChain = includeChain;
			this.digestAlgorithm = digestAlgorithm;
			this.certificates = certificates;
			this.includeSigningTime = includeSigningTime;
			this.includeCapabilities = includeCapabilities;
			this.usePss = usePss;
			// The first envelope gets an all-zero digest whose length follows digestAlgorithm (20,
			// 16, 32, 48, 64 or 28 bytes); an unlisted value leaves it null. Only the header from
			// this build is ever sent.
			byte[] digest = null;
			if (digestAlgorithm == 1)
			{
				digest = new byte[20];
			}
			else if (digestAlgorithm == 2)
			{
				digest = new byte[16];
			}
			else if (digestAlgorithm == 4)
			{
				digest = new byte[32];
			}
			else if (digestAlgorithm == 5)
			{
				digest = new byte[48];
			}
			else if (digestAlgorithm == 6)
			{
				digest = new byte[64];
			}
			else if (digestAlgorithm == 3)
			{
				digest = new byte[28];
			}
			this.BuildEnvelope(digest);
		}

		public override int ReadByte()
		{
			if (this.position >= this.length)
			{
				this.FillBuffer();
				// FillBuffer leaves length at 0 once the trailer has been handed out, so -1 marks
				// the end of the stream.
				if (this.length == 0)
				{
					return -1;
				}
			}
			return (int)this.buffer[this.position++];
		}

		public override int Read(byte[] data)
		{
			return this.Read(data, 0, data.Length);
		}

		public override int Read(byte[] data, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (this.position >= this.length)
				{
					this.FillBuffer();
				}
				if (this.length <= 0)
				{
					break;
				}
				// Copies as much as both the request and the bytes left in the buffer allow.
				int chunk = System.Math.Min(count - total, this.length - this.position);
				ArrayUtil.Copy(this.buffer, this.position, data, offset + total, chunk);
				total += chunk;
				this.position += chunk;
			}
			return total;
		}

		public override int Available()
		{
			// Buffered bytes plus whatever the DigestStream reports; a negative sum becomes 0.
			int num = this.length - this.position + this.stream.Available();
			if (num <= 0)
			{
				return 0;
			}
			return num;
		}

		public override void Close()
		{
			this.stream.Close();
		}

		private void FillBuffer()
		{
			this.position = (this.length = 0);
			if (this.state == 0)
			{
				this.buffer = StringUtil2.CloneBytes(this.header);
				this.length = this.buffer.Length;
				this.state = 1;
				return;
			}
			if (this.state == 1)
			{
				// Reads up to 65536 bytes and wraps them as an OCTET STRING. The new array gets 6
				// spare bytes because WriteOctetHeader writes at most 6 (the tag, 0x84 and four
				// length bytes).
				this.buffer = new byte[65536];
				this.length = this.stream.Read(this.buffer);
				if (this.length > 0)
				{
					byte[] array = new byte[this.length + 6];
					int num = SignedDataStream.WriteOctetHeader(array, this.length);
					ArrayUtil.Copy(this.buffer, 0, array, num, this.length);
					this.buffer = array;
					this.length += num;
					return;
				}
				// An empty read falls straight into state 3 within the same call, so callers never
				// see an empty buffer before the trailer.
				this.state = 3;
			}
			if (this.state == 3)
			{
				byte[] hash = null;
				if (this.digestAlgorithm != 0)
				{
					// The hash is read only after the DigestStream has reported no more content.
					hash = this.stream.RawHash();
				}
				this.BuildEnvelope(hash);
				this.buffer = StringUtil2.CloneBytes(this.trailer);
				this.length = this.buffer.Length;
				// State 4 has no branch, so later calls leave length at 0 and reads report end of
				// stream.
				this.state = 4;
			}
		}

		private void BuildEnvelope(byte[] digest)
		{
			DigestAlgorithmIdentifier algorithm = SignaturePartStream.GetDigestAlgorithm(this.digestAlgorithm);
			Asn1SignedContent signedContent = new Asn1SignedContent();
			signedContent.P.D = 1;
			signedContent.L.j(algorithm);
			signedContent.e.ContentType.Value = "1.2.840.113549.1.7.1";
			signedContent.e.ExplicitContent.g = new ConstructedOctetString();
			signedContent.e.ExplicitContent.r(true);
			signedContent.ebf.r(this.includeCertificates);
			ExtendedCertificateChoicesSet certificateSet = new ExtendedCertificateChoicesSet();
			// One signer info is built per certificate holder; certificates join the set only when
			// includeCertificates is true.
			for (int i = 0; i < this.certificates.Size(); i++)
			{
				CertificateHolder holder = (CertificateHolder)this.certificates.Get(i);
				Certificate certificate = SignaturePartStream.ParseCertificate(holder);
				if (this.includeCertificates)
				{
					SignaturePartStream.AddCertificates(certificateSet, holder, certificate, this.includeChain);
				}
				signedContent.t.j(SignaturePartStream.BuildSignerInfo(digest, algorithm, this.addSignedAttributes, certificate, holder, this.includeSigningTime, this.includeCapabilities, this.usePss));
			}
			if (this.includeCertificates)
			{
				signedContent.ebf = certificateSet;
			}
			EncapsulatedContent content = new EncapsulatedContent();
			content.ContentType.Value = "1.2.840.113549.1.7.2";
			content.ExplicitContent.g = signedContent;
			EncodedBytes encoded = content.y();
			// The encoding is split at encoded.p. The bytes before it form header and are sent
			// first; the rest form trailer and are sent after the content chunks.
			this.header = StringUtil2.CopyRange(encoded.A, 0, encoded.p);
			this.trailer = StringUtil2.CopyRange(encoded.A, encoded.p, encoded.A.Length - encoded.p);
		}

		private static int WriteOctetHeader(byte[] data, int length)
		{
			int num = 0;
			data[num++] = 4;
			// DER length rule: a length below 128 takes one byte. Otherwise the code writes 0x80
			// plus the count of significant length bytes, then those bytes big-endian. For
			// example, 300 gives 04 82 01 2C, and 65536 gives 04 83 01 00 00, a 5-byte header.
			if (length < 128)
			{
				data[num++] = (byte)length;
			}
			else
			{
				int num2 = 0;
				for (int j = 0; j < 4; j++)
				{
					if (length >> 8 * j != 0)
					{
						num2 = j + 1;
					}
				}
				data[num++] = (byte)(num2 | 128);
				for (int k = num2; k > 0; k--)
				{
					data[num++] = (byte)((uint)(length >> 8 * (k - 1)) & 255u);
				}
			}
			return num;
		}

		private int digestAlgorithm;
		
		private bool addSignedAttributes;
		
		private bool includeCertificates;
		
		private bool includeSigningTime;
		
		private bool includeChain;
		
		private bool usePss;
		
		private int length;
		
		private byte[] buffer;
		
		private byte[] header;
		
		private byte[] trailer;
		
		private int position;
		
		private int state;
		
		private ObjectList certificates;
		
		private bool includeCapabilities = true;
		
		private DigestStream stream;
	}
}
