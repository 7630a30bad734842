/*
 * Stores an ElGamal key as four byte buffers (p, g, y and an optional x) and converts it to
 * labelled PEM text and to ElGamalParameters. Export writes the buffers as length-prefixed fields
 * in the order p, g, y, then x for private keys, and passes them to ComputeMac with a label.
 * Import checks the header, decodes the text with the same label and reads the fields back in the
 * same order. ElGamalCipher2 moves keys in and out through LoadKeyParams and SaveKeyParams.
 */
namespace App.Messaging
{
    internal sealed class ElGamalKey : CloneableBase
    {
        //Member Variables
        private ByteBuffer2 modulus = new ByteBuffer2(); // p
        private ByteBuffer2 generator = new ByteBuffer2(); // g
        private ByteBuffer2 publicValue = new ByteBuffer2(); // y
        private ByteBuffer2 privateValue = new ByteBuffer2(); // x

        // Contain all Key information in Base64 encoding
        private ByteBuffer2 publicPem = new ByteBuffer2();
        /// <summary>
        /// Together with publicPem, holds the text of the last export; Clear empties both and Clone
        /// copies both.
        /// </summary>
        private ByteBuffer2 privatePem = new ByteBuffer2();

        public ElGamalKey()
        {
        }

        /// <summary>
        /// Clear runs first so the key holds only the given values; the three-value form gives a
        /// public-only key.
        /// </summary>
        public ElGamalKey(byte[] p, byte[] g, byte[] y)
        {
            this.Clear();
            this.modulus.Append(p);
            this.generator.Append(g);
            this.publicValue.Append(y);
        }

        public ElGamalKey(byte[] p, byte[] g, byte[] y, byte[] x)
        {
            this.Clear();
            this.modulus.Append(p);
            this.generator.Append(g);
            this.publicValue.Append(y);
            this.privateValue.Append(x);
        }

        public byte[] GetGenerator()
        {
            return this.GetBytes(this.generator);
        }

        public void SetGenerator(byte[] value)
        {
            // Null passes length 0, which makes SetBuffer clear the generator.
            this.SetBuffer(this.generator, value, 0, (value == null) ? 0 : value.Length);
        }

        public void SetGeneratorRange(byte[] value, int offset, int length)
        {
            this.SetBuffer(this.generator, value, offset, length);
        }

        public byte[] GetModulus()
        {
            return this.GetBytes(this.modulus);
        }

        public void SetModulus(byte[] value)
        {
            this.SetBuffer(this.modulus, value, 0, (value == null) ? 0 : value.Length);
        }

        public void SetModulusRange(byte[] value, int offset, int length)
        {
            this.SetBuffer(this.modulus, value, offset, length);
        }

        public byte[] GetPrivateValue()
        {
            return this.GetBytes(this.privateValue);
        }

        public void SetPrivateValue(byte[] value)
        {
            this.SetBuffer(this.privateValue, value, 0, (value == null) ? 0 : value.Length);
        }

        public void SetPrivateValueRange(byte[] value, int offset, int length)
        {
            this.SetBuffer(this.privateValue, value, offset, length);
        }

        public byte[] GetPublicValue()
        {
            return this.GetBytes(this.publicValue);
        }

        public void SetPublicValue(byte[] value)
        {
            this.SetBuffer(this.publicValue, value, 0, (value == null) ? 0 : value.Length);
        }

        public void SetPublicValueRange(byte[] value, int offset, int length)
        {
            this.SetBuffer(this.publicValue, value, offset, length);
        }

        public string ExportPublicPem()
        {
            // Any non-empty field is enough to export; a key with only a modulus still goes
            // through WritePem.
            if (this.IsEmpty())
            {
                return "";
            }
            this.publicPem.Reset();
            this.WritePem(false, this.publicPem);
            return this.publicPem.GetText();
        }

        public void ImportPublicPem(string pem)
        {
            // Null or empty text leaves the key unchanged.
            if (pem == null || pem.Length <= 0)
            {
                return;
            }
            // The header is checked before decoding, and a mismatch throws code 122.
            this.ValidatePemHeader(pem, false);
            this.ParsePem(pem, false);
        }

        public string ExportPrivatePem()
        {
            // Returns an empty string unless x is present.
            if (this.IsPublicOnly())
            {
                return "";
            }
            this.privatePem.Reset();
            this.WritePem(true, this.privatePem);
            return this.privatePem.GetText();
        }

        public void ImportPrivatePem(string pem)
        {
            if (pem == null || pem.Length <= 0)
            {
                return;
            }
            this.ValidatePemHeader(pem, true);
            this.ParsePem(pem, true);
        }

        public void LoadKeyParams(ElGamalParameters parameters)
        {
            // Null fields clear their buffers; non-null ones are appended through SetBuffer.
            this.SetModulus(parameters.Prime);
            this.SetGenerator(parameters.Generator);
            this.SetPublicValue(parameters.PublicValue);
            this.SetPrivateValue(parameters.PrivateKey);
        }

        public int SaveKeyParams(ElGamalParameters parameters)
        {
            // All four values are copied even when empty, and the result is always 0.
            parameters.Prime = this.GetModulus();
            parameters.Generator = this.GetGenerator();
            parameters.PublicValue = this.GetPublicValue();
            parameters.PrivateKey = this.GetPrivateValue();
            return 0;
        }

        public void Clear()
        {
            this.modulus.Reset();
            this.generator.Reset();
            this.publicValue.Reset();
            this.privateValue.Reset();
            this.publicPem.Reset();
            this.privatePem.Reset();
        }

        public bool IsEmpty()
        {
            // The key is empty only when all four buffers are empty; a key holding just g is not
            // empty.
            if (this.modulus.CountBytes() <= 0 && this.publicValue.CountBytes() <= 0 && this.generator.CountBytes() <= 0 && this.privateValue.CountBytes() <= 0)
            {
                return true;
            }
            return false;
        }

        public bool IsPublicOnly()
        {
            if (this.IsEmpty() || this.privateValue.CountBytes() <= 0)
            {
                return true;
            }
            return false;
        }

        public void CopyFrom(ElGamalKey other)
        {
            // Copies p, g and y only; x and the PEM buffers of this key stay as they were.
            this.modulus.SetFromStart(other.modulus.GetBuffer(), other.modulus.CountBytes());
            this.generator.SetFromStart(other.generator.GetBuffer(), other.generator.CountBytes());
            this.publicValue.SetFromStart(other.publicValue.GetBuffer(), other.publicValue.CountBytes());
        }

        public override object Clone()
        {
            // Each buffer is copied, so the clone shares no buffers with the original.
            ElGamalKey copy = (ElGamalKey)this.MemberwiseClone();
            copy.modulus = CopyBuffer(this.modulus);
            copy.generator = CopyBuffer(this.generator);
            copy.publicValue = CopyBuffer(this.publicValue);
            copy.privateValue = CopyBuffer(this.privateValue);
            copy.publicPem = CopyBuffer(this.publicPem);
            copy.privatePem = CopyBuffer(this.privatePem);
            return copy;
        }

        //Private and Protected methods
        private byte[] GetBytes(ByteBuffer2 buffer)
        {
            return buffer.GetBuffer();
        }

        private void SetBuffer(ByteBuffer2 buffer, byte[] value, int offset, int length)
        {
            // Null input or a non-positive length clears the buffer instead of failing.
            if (value == null || length <= 0)
            {
                buffer.Reset();
                return;
            }
            // e.g. value length 128 with offset 0 and length 129 gives 129 > 128 and throws code
            // 105.
            if (offset + length > value.Length)
            {
                throw new CodedException(105, "ElGamal key parameters incorrect.");
            }
            buffer.Append(StringUtil2.CopyRange(value, offset, length));
        }

        private void WritePem(bool includePrivate, ByteBuffer2 output)
        {
            ByteBuffer2 encoded = new ByteBuffer2();
            // The field order here must match the order ParsePem reads them in.
            SignatureHelpers.AppendLengthPrefixed(encoded, this.modulus);
            SignatureHelpers.AppendLengthPrefixed(encoded, this.generator);
            SignatureHelpers.AppendLengthPrefixed(encoded, this.publicValue);
            // x is added only for a private export, so a public export never contains it.
            if (includePrivate)
            {
                SignatureHelpers.AppendLengthPrefixed(encoded, this.privateValue);
            }
            output.Reset();
            SignatureHelpers.ComputeMac(encoded.GetBuffer(), encoded.CountBytes(), includePrivate ? "ELGAMAL PRIVATE KEY" : "ELGAMAL PUBLIC KEY", output);
        }

        private void ParsePem(string pem, bool isPrivate)
        {
            ByteBuffer2 decoded = new ByteBuffer2();
            SignatureHelpers.ComputeKeyedHash(pem, isPrivate ? "ELGAMAL PRIVATE KEY" : "ELGAMAL PUBLIC KEY", decoded);
            // Undecodable text leaves the key unchanged; otherwise the fields are read into the
            // current buffers in write order.
            if (decoded.CountBytes() > 0)
            {
                SignatureHelpers.ReadLengthPrefixed(decoded, this.modulus);
                SignatureHelpers.ReadLengthPrefixed(decoded, this.generator);
                SignatureHelpers.ReadLengthPrefixed(decoded, this.publicValue);
                if (isPrivate)
                {
                    SignatureHelpers.ReadLengthPrefixed(decoded, this.privateValue);
                }
            }
        }

        private void ValidatePemHeader(string pem, bool isPrivate)
        {
            ByteBuffer2 text = new ByteBuffer2();
            text.SetText(pem);
            text.Trim();
            string header;
            if (isPrivate)
            {
                header = "-----BEGIN ELGAMAL PRIVATE";
            }
            else
            {
                // The public prefix also matches text starting with the private header, so such
                // text passes here and is then decoded with the public label.
                header = "-----BEGIN ELGAMAL";
            }
            if (!text.StartsWith(header))
            {
                throw new CodedException(122, "The specified key is invalid.");
            }
        }

    }
}
