/*
 * Holds the secret half of an asymmetric key record and moves it between plain and
 * passphrase-protected byte form. On parse, OnStart reads a protection byte, an optional cipher id
 * and hash settings, and keeps the rest as raw bytes in encryptedData. OpenStream and
 * EncryptLegacy write those bytes from the in-memory secret fields, and ProcessData and
 * DecryptLegacy turn them back into fields. BuildRecord and WriteKeyParameters convert between
 * those fields and RSAParameters, DSAParameters or KeyMaterial values. Getters first run the
 * Envelope2 Process step and setters then run its BeginRead step, and OnBufferReady writes the
 * header ahead of encryptedData.
 */
using System.Security.Cryptography;

namespace DataAccess {
    internal class SecureChannel3 : KeyParameterCodec {
        /// <summary>
        /// Key-derivation settings, read and written only when the protection byte is 254 or 255,
        /// and used to turn the passphrase into a cipher key.
        /// </summary>
        private HashedStreamWriter hashWriter;
        /// <summary>
        /// Bytes that follow the header: the optional IV, then ciphertext or plain fields, then a
        /// check value. ProcessData and OnBufferReady both require it to be non-empty.
        /// </summary>
        private ByteBuffer6 encryptedData;
        /// <summary>
        /// Secret coefficient slot for key types 1 to 3, filled from P and Q in WriteKeyParameters
        /// or from decrypted data.
        /// </summary>
        private ByteBuffer6 coefficient;
        /// <summary>
        /// Offset holds the protection byte, Length the cipher id, Count the position where this
        /// class's part of the record starts, and Owner the private-exponent buffer.
        /// </summary>
        private BlockCipherTransform.RoundState state;

        /// <summary>
        /// New instances have empty secret buffers and an empty encryptedData, so OnBufferReady
        /// throws until OpenStream, EncryptLegacy or a parse fills encryptedData.
        /// </summary>
        public SecureChannel3() {
            this.state = new BlockCipherTransform.RoundState();
            hashWriter = new HashedStreamWriter();
            encryptedData = new ByteBuffer6();
            this.state.Owner = new ByteBuffer6();
            coefficient = new ByteBuffer6();
            Scratch2 = new ByteBuffer6();
            base.SetMode(5);
            // Default protection byte 254 with cipher id 3, so a fresh record takes the
            // hashed-check branch in OpenStream.
            this.state.Offset = 254;
            this.state.Length = 3;
            this.state.Count = 0;
        }

        /// <summary>
        /// Returns the protection byte: 0 means no cipher; 254 and 255 mean a separate cipher id
        /// and hash settings follow; any other value is itself the cipher id (see OnStart).
        /// </summary>
        public int GetOsMajorVersion() {
            ((Envelope2)this).Process();
            return this.state.Offset;
        }

        /// <summary>
        /// Runs the base BeginRead step only when the value actually changes, so setting the
        /// current value again has no side effect.
        /// </summary>
        public void SetStatusByte(int a) {
            if (this.state.Offset != a) {
                this.state.Offset = a;
                ((Envelope2)this).BeginRead();
            }
        }

        /// <summary>
        /// Returns the cipher id that CreateSymmetricAlgorithm and GetUtf8ByteCount take throughout
        /// this class.
        /// </summary>
        public int BeginRead() {
            ((Envelope2)this).Process();
            return this.state.Length;
        }

        /// <summary>
        /// Like SetStatusByte, it runs the base BeginRead step only when the cipher id changes.
        /// </summary>
        public void SetSequenceNumber(int a) {
            if (this.state.Length != a) {
                this.state.Length = a;
                ((Envelope2)this).BeginRead();
            }
        }

        /// <summary>
        /// Returns the shared key-derivation settings object itself, so changes made by a caller
        /// show up in the next serialization.
        /// </summary>
        public HashedStreamWriter GetCrLf() {
            ((Envelope2)this).Process();
            return hashWriter;
        }

        /// <summary>
        /// Returns the private exponent bytes; its length comes from GetQuoteString.
        /// </summary>
        public byte[] IsMarked() {
            ((Envelope2)this).Process();
            return this.state.Owner.GetBytes();
        }

        public int GetQuoteString() {
            ((Envelope2)this).Process();
            return this.state.Owner.GetLength();
        }

        /// <summary>
        /// Stores the first b bytes of a as the private exponent.
        /// </summary>
        public void WriteBuffer(byte[] a, int b) {
            this.state.Owner.SetBytes(a, b);
            ((Envelope2)this).BeginRead();
        }

        public byte[] Process() {
            ((Envelope2)this).Process();
            return coefficient.GetBytes();
        }

        public int Reset() {
            ((Envelope2)this).Process();
            return coefficient.GetLength();
        }

        /// <summary>
        /// Stores the first b bytes of a as the coefficient; WriteKeyParameters fills it with the
        /// derived value.
        /// </summary>
        public void AppendBytes2(byte[] a, int b) {
            coefficient.SetBytes(a, b);
            ((Envelope2)this).BeginRead();
        }

        public byte[] GetMode() {
            ((Envelope2)this).Process();
            return Scratch2.GetBytes();
        }

        public int GetHeaderSeparator() {
            ((Envelope2)this).Process();
            return Scratch2.GetLength();
        }

        /// <summary>
        /// Stores the single secret value used by key types 16 and 17.
        /// </summary>
        public void AppendModulus(byte[] a, int b) {
            Scratch2.SetBytes(a, b);
            ((Envelope2)this).BeginRead();
        }

        /// <summary>
        /// Count is the offset where this class's data begins, set from GetPosition in OnStart or
        /// from the buffer length in OnBufferReady.
        /// </summary>
        public override int GetHeaderLength() {
            ((Envelope2)this).GetHeaderSeparator();
            ((Envelope2)this).Process();
            return this.state.Count;
        }

        /// <summary>
        /// Secret material counts as present when both the private exponent and the coefficient are
        /// non-empty, or when the single secret value is.
        /// </summary>
        public bool BeginWrite() {
            return (this.GetQuoteString() > 0 && Reset() > 0) || this.GetHeaderSeparator() > 0;
        }

        /// <summary>
        /// Builds the full key-parameter object. If no secret material is in memory yet, it first
        /// decrypts encryptedData with passphrase a through ProcessData.
        /// </summary>
        public object BuildRecord(string a) {
            object keyParameters = this.ReadKeyParameters();
            if (!this.BeginWrite()) {
                ProcessData(a);
            }
            // Version must be 3 or 4, checked after the decrypt because ProcessData checks it too.
            ValidateVersion(base.BeginRead());
            byte keyType = base.Process();
            switch (keyType) {
            case 1:
            case 2:
            case 3:
                // RSAParameters and DSAParameters are structs, so the cast yields a copy; the copy
                // is filled and returned boxed, leaving keyParameters unchanged.
                RSAParameters rsa = (RSAParameters)keyParameters;
                rsa.D = IsMarked();
                rsa.P = base.BeginWrite();
                rsa.Q = this.GetPrimeQ();
                return rsa;
            case 16:
                KeyMaterial material = (KeyMaterial)keyParameters;
                material.Padding = GetMode();
                return material;
            case 17:
                DSAParameters dsa = (DSAParameters)keyParameters;
                dsa.X = GetMode();
                return dsa;
            default:
                ByteBuffer6 message = new ByteBuffer6();
                message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(5, 1116077100, 7));
                message.AppendText(CryptoHelpers2.LookupCharName(base.Process()));
                throw new AppException(109, message.GetText());
            }
        }

        /// <summary>
        /// The base class stores the public part first. Then each branch stores the secret fields
        /// and sets the key type that BuildRecord, OpenStream and ProcessData later switch on.
        /// </summary>
        public override void WriteKeyParameters(object a) {
            base.WriteKeyParameters(a);
            if (a is RSAParameters) {
                RSAParameters rsa = (RSAParameters)a;
                this.WriteBuffer(rsa.D, rsa.D.Length);
                AppendPrimeP(rsa.P, rsa.P.Length);
                AppendPrimeQ(rsa.Q, rsa.Q.Length);
                ByteBuffer6 derived = new ByteBuffer6();
                // The coefficient is P's inverse modulo Q, with both read as positive integers
                // (sign 1). Example: P=3, Q=7 gives 5, since 3·5=15≡1 mod 7.
                derived.AppendBytes(CryptoHelpers2.ExportAsymmetricKey(new BigNumber(1, base.BeginWrite()).ModInverse(new BigNumber(1, this.GetPrimeQ()))));
                AppendBytes2(derived.GetBytes(), derived.GetLength());
                // RSA keys are always stored as type 1, even though BuildRecord and the other
                // switches also accept 2 and 3.
                this.SetFlags(1);
            } else if (a is DSAParameters) {
                DSAParameters dsa = (DSAParameters)a;
                this.AppendModulus(dsa.X, dsa.X.Length);
                this.SetFlags(17);
            } else if (a is KeyMaterial) {
                KeyMaterial material = (KeyMaterial)a;
                this.AppendModulus(material.Padding, material.Padding.Length);
                this.SetFlags(16);
            } else {
                ByteBuffer6 message = new ByteBuffer6();
                message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(0, 1116077096, 3));
                message.AppendText(CryptoHelpers2.LookupCharName(base.Process()));
                throw new AppException(109, message.GetText());
            }
        }

        /// <summary>
        /// Encrypts the in-memory secret fields under passphrase a into encryptedData. Version 3
        /// keys go to EncryptLegacy; the rest build a plain body, add a check value, and encrypt it
        /// when the protection byte is nonzero.
        /// </summary>
        public void OpenStream(string a) {
            ValidateVersion(base.BeginRead());
            if (!this.BeginWrite()) {
                throw new AppException(508, MelmeTro.core.ConnectionOption.DecodeString(2, 1116077168, 7));
            }
            // Throws error 122 when CryptoHelpers2.IsNonEmptyString(a) holds and the protection
            // byte is nonzero.
            if (CryptoHelpers2.IsNonEmptyString(a) && this.GetOsMajorVersion() != 0) {
                throw new AppException(122, CryptoHelpers2.LookupTypeName(122));
            }
            if (base.BeginRead() == 3) {
                this.EncryptLegacy(a);
                return;
            }
            ByteBuffer6 plain = new ByteBuffer6();
            try {
                switch (base.Process()) {
                case 1:
                case 2:
                case 3:
                    // Field order here (exponent, P, Q, coefficient) must match the WriteTo order
                    // in ProcessData.
                    Envelope2.WritePaddedBits(plain, IsMarked(), this.GetQuoteString());
                    Envelope2.WritePaddedBits(plain, base.BeginWrite(), this.GetPrimePLength());
                    Envelope2.WritePaddedBits(plain, this.GetPrimeQ(), this.GetPrimeQLength());
                    Envelope2.WritePaddedBits(plain, Process(), Reset());
                    break;
                case 16:
                case 17:
                    Envelope2.WritePaddedBits(plain, GetMode(), this.GetHeaderSeparator());
                    break;
                default:
                    ByteBuffer6 message = new ByteBuffer6();
                    message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(3, 1116077098, 1));
                    message.AppendText(CryptoHelpers2.LookupCharName(base.Process()));
                    throw new AppException(109, message.GetText());
                }
                // Protection byte 254 appends a hash of the body (hash id 2), which ProcessData
                // expects to be 20 bytes. Every other value appends a 2-byte rolling checksum.
                if (this.GetOsMajorVersion() == 254) {
                    HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(2) as HashAlgorithm;
                    CryptoHelpers2.HashBytesInto(hash, plain.GetBytes(), plain.GetLength());
                    CryptoHelpers2.WriteHashResult(hash, plain);
                } else {
                    CryptoHelpers2.WriteRollingChecksum(plain.GetBytes(), plain.GetLength(), plain);
                }
                // Byte 0 leaves the body plus check value unencrypted.
                if (this.GetOsMajorVersion() != 0) {
                    SymmetricAlgorithm cipher = CryptoHelpers2.CreateSymmetricAlgorithm(BeginRead()) as SymmetricAlgorithm;
                    ByteBuffer6 key = new ByteBuffer6();
                    // For 254/255 the key comes from hashWriter with a key length from the cipher
                    // id. For other nonzero bytes it is the hash (id 1) of the passphrase bytes.
                    if (this.GetOsMajorVersion() == 254 || this.GetOsMajorVersion() == 255) {
                        this.GetCrLf().ComputeDigest(key, a, CryptoHelpers2.GetUtf8ByteCount(BeginRead()));
                    } else {
                        ByteBuffer6 passphrase = new ByteBuffer6();
                        CryptoHelpers2.WriteStringBytes(passphrase, a);
                        HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(1) as HashAlgorithm;
                        CryptoHelpers2.HashBytesInto(hash, passphrase.GetBytes(), passphrase.GetLength());
                        CryptoHelpers2.WriteHashResult(hash, key);
                    }
                    // CFB with no padding keeps the ciphertext the same length as the body, which
                    // ProcessData relies on when it strips the check value.
                    CryptoHelpers2.SetCipherMode(cipher, CipherMode.CFB);
                    CryptoHelpers2.SetPaddingMode(cipher, PaddingMode.None);
                    ByteBuffer6 iv = new ByteBuffer6();
                    // The IV buffer is filled by WriteInt32Value with the cipher's block size in
                    // bytes, for example 16 for a 128-bit block.
                    CryptoHelpers2.WriteInt32Value(iv, CryptoHelpers2.GetBlockSize(cipher) / 8);
                    object transform = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(cipher, key.GetBytes(), iv.GetBytes(), 723, 'ˍ');
                    ByteBuffer6 encrypted = new ByteBuffer6();
                    encrypted.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(plain.GetBytes(), 0, plain.GetLength()));
                    plain.Clear();
                    // Final layout is IV followed by ciphertext, so ProcessData reads the first
                    // block-size bytes back as the IV.
                    plain.Append(iv.GetBytes(), iv.GetLength());
                    plain.Append(encrypted.GetBytes(), encrypted.GetLength());
                }
                encryptedData.SetBytes(plain.GetBytes(), plain.GetLength());
                ((Envelope2)this).BeginRead();
            } catch (System.Exception ex) {
                // Every failure in the try block, including the 109 thrown for an unknown key
                // type, is rethrown wrapped as error 123.
                throw new AppException(ex, 123, CryptoHelpers2.LookupTypeName(123));
            }
        }

        /// <summary>
        /// Reverses OpenStream: it checks and decrypts encryptedData with passphrase a and refills
        /// the secret fields. Version 3 keys go to DecryptLegacy.
        /// </summary>
        public void ProcessData(string a) {
            ValidateVersion(base.BeginRead());
            if (encryptedData.GetLength() <= 0) {
                throw new AppException(508, ResponseParser.DecodeStringAlternate(0, 333564039, '\u0095'));
            }
            if (CryptoHelpers2.IsNonEmptyString(a) && this.GetOsMajorVersion() != 0) {
                throw new AppException(122, CryptoHelpers2.LookupTypeName(122));
            }
            if (base.BeginRead() == 3) {
                DecryptLegacy(a);
                return;
            }
            ByteBuffer6 checksum = new ByteBuffer6();
            ByteBuffer6 plain = new ByteBuffer6();
            try {
                if (this.GetOsMajorVersion() == 0) {
                    // Unprotected layout: everything except the last 2 bytes is the body, and
                    // those 2 bytes are the checksum.
                    plain.SetBytes(encryptedData.GetBytes(), encryptedData.GetLength() - 2);
                    checksum.SetBytes(encryptedData.GetBytesFrom(encryptedData.GetLength() - 2), 2);
                } else {
                    SymmetricAlgorithm cipher = CryptoHelpers2.CreateSymmetricAlgorithm(BeginRead()) as SymmetricAlgorithm;
                    ByteBuffer6 key = new ByteBuffer6();
                    if (this.GetOsMajorVersion() == 254 || this.GetOsMajorVersion() == 255) {
                        this.GetCrLf().ComputeDigest(key, a, CryptoHelpers2.GetUtf8ByteCount(BeginRead()));
                    } else {
                        ByteBuffer6 passphrase = new ByteBuffer6();
                        CryptoHelpers2.WriteStringBytes(passphrase, a);
                        HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(1) as HashAlgorithm;
                        CryptoHelpers2.HashBytesInto(hash, passphrase.GetBytes(), passphrase.GetLength());
                        CryptoHelpers2.WriteHashResult(hash, key);
                    }
                    CryptoHelpers2.SetCipherMode(cipher, CipherMode.CFB);
                    CryptoHelpers2.SetPaddingMode(cipher, PaddingMode.None);
                    // The IV is the first block-size bytes of encryptedData, for example 16 bytes
                    // for a 128-bit block.
                    object transform = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(cipher, key.GetBytes(), StringDecoder.SliceBytes(encryptedData.GetBytes(), 0, CryptoHelpers2.GetBlockSize(cipher) / 8), 428, 389);
                    // The bytes after the IV are decrypted, e.g. 100 stored bytes with a 16-byte
                    // IV give 84 plain bytes.
                    plain.AppendBytes(((ICryptoTransform)transform).TransformFinalBlock(encryptedData.GetBytes(), CryptoHelpers2.GetBlockSize(cipher) / 8, encryptedData.GetLength() - CryptoHelpers2.GetBlockSize(cipher) / 8));
                    // The check value is the trailing 20 bytes for byte 254 or 2 bytes otherwise.
                    // In the example above, byte 254 leaves 64 body bytes after the strip on the
                    // next line.
                    checksum.SetBytes(plain.GetBytesFrom(plain.GetLength() - (this.GetOsMajorVersion() == 254 ? 20 : 2)), this.GetOsMajorVersion() == 254 ? 20 : 2);
                    plain.SetLength(plain.GetLength() - checksum.GetLength());
                }
                // The check value's length picks the check: 2 bytes means the rolling checksum,
                // anything else means the hash with id 2.
                if (checksum.GetLength() == 2) {
                    ByteBuffer6 expected = new ByteBuffer6();
                    CryptoHelpers2.WriteRollingChecksum(plain.GetBytes(), plain.GetLength(), expected);
                    if (!checksum.ContentEquals(expected.GetBytes(), expected.GetLength())) {
                        throw new AppException(122, CryptoHelpers2.LookupTypeName(122));
                    }
                } else {
                    HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(2) as HashAlgorithm;
                    CryptoHelpers2.HashBytesInto(hash, plain.GetBytes(), plain.GetLength());
                    ByteBuffer6 expected = new ByteBuffer6();
                    CryptoHelpers2.WriteHashResult(hash, expected);
                    if (!expected.ContentEquals(checksum.GetBytes(), checksum.GetLength())) {
                        throw new AppException(122, CryptoHelpers2.LookupTypeName(122));
                    }
                }
                // The body is parsed in the same field order OpenStream wrote it. Buffers are
                // cleared first so earlier values don't remain.
                Envelope2 reader = new Envelope2();
                reader.AppendBytes2(plain.GetBytes(), plain.GetLength());
                switch (base.Process()) {
                case 1:
                case 2:
                case 3:
                    this.state.Owner.Clear();
                    PrimePBuffer.Clear();
                    PrimeQBuffer.Clear();
                    coefficient.Clear();
                    reader.WriteTo(this.state.Owner);
                    reader.WriteTo(PrimePBuffer);
                    reader.WriteTo(PrimeQBuffer);
                    reader.WriteTo(coefficient);
                    break;
                case 16:
                case 17:
                    Scratch2.Clear();
                    reader.WriteTo(Scratch2);
                    break;
                default:
                    ByteBuffer6 message = new ByteBuffer6();
                    message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(5, 1116077100, 7));
                    message.AppendText(CryptoHelpers2.LookupCharName(base.Process()));
                    throw new AppException(109, message.GetText());
                }
            } catch (System.Exception ex) {
                // Any failure, including a wrong passphrase, a bad check value or an unknown key
                // type, comes out as error 122 wrapping the cause.
                throw new AppException(ex, 122, CryptoHelpers2.LookupTypeName(122));
            }
        }

        /// <summary>
        /// Decrypts the version-3 layout, which holds only key type 1: an IV, four separately
        /// encrypted fields, and a 2-byte checksum over the plain fields.
        /// </summary>
        private void DecryptLegacy(string a) {
            if (base.Process() != 1) {
                throw new AppException(109, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 3, 675239411));
            }
            try {
                SymmetricAlgorithm cipher = CryptoHelpers2.CreateSymmetricAlgorithm(BeginRead()) as SymmetricAlgorithm;
                ByteBuffer6 iv = new ByteBuffer6();
                ByteBuffer6 body = new ByteBuffer6();
                ByteBuffer6 checksum = new ByteBuffer6();
                // The IV length equals the cipher block size in bytes, and the last 2 bytes of
                // encryptedData are the checksum; the body is everything between.
                iv.SetBytes(encryptedData.GetBytes(), CryptoHelpers2.GetBlockSize(cipher) / 8);
                body.SetBytes(encryptedData.GetBytesFrom(iv.GetLength()), encryptedData.GetLength() - iv.GetLength() - 2);
                checksum.SetBytes(encryptedData.GetBytesFrom(iv.GetLength() + body.GetLength()), 2);
                Envelope2 reader = new Envelope2();
                reader.AppendBytes2(body.GetBytes(), body.GetLength());
                ByteBuffer6 privateExponent = new ByteBuffer6();
                ByteBuffer6 primeP = new ByteBuffer6();
                ByteBuffer6 primeQ = new ByteBuffer6();
                ByteBuffer6 coefficientPart = new ByteBuffer6();
                ByteBuffer6 output = new ByteBuffer6();
                // The four fields are read in the order EncryptLegacy wrote them: exponent, P, Q,
                // coefficient.
                reader.WriteValue(privateExponent, false);
                reader.WriteValue(primeP, false);
                reader.WriteValue(primeQ, false);
                reader.WriteValue(coefficientPart, false);
                // Key is the hash (id 1) of the passphrase bytes, with no stored derivation
                // settings.
                ByteBuffer6 key = new ByteBuffer6();
                ByteBuffer6 passphrase = new ByteBuffer6();
                CryptoHelpers2.WriteStringBytes(passphrase, a);
                HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(1) as HashAlgorithm;
                CryptoHelpers2.HashBytesInto(hash, passphrase.GetBytes(), passphrase.GetLength());
                CryptoHelpers2.WriteHashResult(hash, key);
                CryptoHelpers2.SetCipherMode(cipher, CipherMode.CFB);
                CryptoHelpers2.SetPaddingMode(cipher, PaddingMode.None);
                CryptoHelpers2.SetSymmetricKey(cipher, key.GetBytes(), key.GetLength());
                CryptoHelpers2.SetSymmetricIV(cipher, iv.GetBytes(), iv.GetLength());
                object transform = MelmeTro.core.ServiceForm.CreateDecryptor<SymmetricAlgorithm>(cipher, 'Ǝ', 465);
                output.Clear();
                output.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(privateExponent.GetBytes(), 0, privateExponent.GetLength()));
                // The IV for the next field is the last block of this field's ciphertext. It must
                // be taken before the next line replaces the ciphertext with plaintext.
                CryptoHelpers2.SetSymmetricIV(cipher, privateExponent.GetBytesFrom(privateExponent.GetLength() - iv.GetLength()), iv.GetLength());
                privateExponent.Assign(output);
                transform = MelmeTro.core.ServiceForm.CreateDecryptor<SymmetricAlgorithm>(cipher, '͘', 775);
                output.Clear();
                output.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(primeP.GetBytes(), 0, primeP.GetLength()));
                CryptoHelpers2.SetSymmetricIV(cipher, primeP.GetBytesFrom(primeP.GetLength() - iv.GetLength()), iv.GetLength());
                primeP.Assign(output);
                transform = MelmeTro.core.ServiceForm.CreateDecryptor<SymmetricAlgorithm>(cipher, 'ƪ', 501);
                output.Clear();
                output.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(primeQ.GetBytes(), 0, primeQ.GetLength()));
                CryptoHelpers2.SetSymmetricIV(cipher, primeQ.GetBytesFrom(primeQ.GetLength() - iv.GetLength()), iv.GetLength());
                primeQ.Assign(output);
                transform = MelmeTro.core.ServiceForm.CreateDecryptor<SymmetricAlgorithm>(cipher, 'ʦ', 761);
                output.Clear();
                output.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(coefficientPart.GetBytes(), 0, coefficientPart.GetLength()));
                coefficientPart.Assign(output);
                body.Clear();
                Envelope2.WritePaddedBits(body, privateExponent.GetBytes(), privateExponent.GetLength());
                Envelope2.WritePaddedBits(body, primeP.GetBytes(), primeP.GetLength());
                Envelope2.WritePaddedBits(body, primeQ.GetBytes(), primeQ.GetLength());
                Envelope2.WritePaddedBits(body, coefficientPart.GetBytes(), coefficientPart.GetLength());
                ByteBuffer6 expected = new ByteBuffer6();
                // Checksum covers the padded-bit form of the four plaintext fields, the same form
                // EncryptLegacy sums.
                CryptoHelpers2.WriteRollingChecksum(body.GetBytes(), body.GetLength(), expected);
                if (!checksum.ContentEquals(expected.GetBytes(), expected.GetLength())) {
                    // On a checksum mismatch the key is still accepted if the exponent length is a
                    // multiple of 8 and it passes an RSA round-trip test. Only the exponent is
                    // then kept, and P, Q and the coefficient are emptied.
                    if (privateExponent.GetLength() % 8 != 0 || !this.VerifyPrivateExponent(privateExponent.GetBytes())) {
                        throw new AppException(122, CryptoHelpers2.LookupTypeName(122));
                    }
                    primeP.Clear();
                    primeQ.Clear();
                    coefficientPart.Clear();
                }
                // Fields are committed only after the check succeeds, so a failure leaves the
                // earlier in-memory values unchanged.
                PrimePBuffer.Assign(primeP);
                PrimeQBuffer.Assign(primeQ);
                coefficient.Assign(coefficientPart);
                this.state.Owner.Assign(privateExponent);
            } catch (System.Exception ex) {
                throw new AppException(ex, 122, CryptoHelpers2.LookupTypeName(122));
            }
        }

        /// <summary>
        /// Tests a candidate private exponent by building an RSA key from it and the stored public
        /// exponent and modulus, encrypting a fixed sample, decrypting it, and comparing.
        /// </summary>
        private bool VerifyPrivateExponent(byte[] a) {
            bool result;
            try {
                RSA rsa = CryptoHelpers.CreateAsymmetric(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675227305)) as RSA;
                RSAParameters parameters = default(RSAParameters);
                parameters.D = a;
                // Public exponent and modulus come from the base class's public key fields.
                parameters.Exponent = base.GetHeaderSeparator();
                parameters.Modulus = base.IsMarked();
                EvdeFen.Functions.TAN.ImportKey<RSA>(rsa, parameters, 440, 474);
                ByteBuffer6 sample = new ByteBuffer6();
                sample.AppendText(ResponseParser.DecodeStringAlternate(7, 333564075, 'Y'));
                object encrypted;
                object decrypted;
                // Branches on whether rsa is an RSACryptoServiceProvider, using a different
                // encrypt and decrypt pair for each.
                if (rsa is RSACryptoServiceProvider) {
                    encrypted = MelmeTro.Formatters.quotename.RsaEncrypt<RSACryptoServiceProvider>((RSACryptoServiceProvider)rsa, sample.GetBytes(), false, 195, 199);
                    decrypted = StringResolver.DecryptRsa<RSACryptoServiceProvider>((RSACryptoServiceProvider)rsa, encrypted as byte[], false, 499, 'ǔ');
                } else {
                    encrypted = nsoftware.IPWorks.DefaultENetCodeEvents.EncryptData<RSA>(rsa, sample.GetBytes(), '8', 24);
                    decrypted = KeyDecryptor.DecryptKey<RSA>(rsa, encrypted as byte[], 400, 431);
                }
                result = sample.ContentEquals(decrypted as byte[]);
            } catch (CryptographicException) {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Writes the version-3 layout read by DecryptLegacy, and only for key type 1.
        /// </summary>
        private void EncryptLegacy(string a) {
            if (base.Process() != 1) {
                throw new AppException(109, nsoftware.IPWorks.ECertMgr.Ⴍ(4, 4, 675239412));
            }
            // Copies the cipher id into the protection byte, so on reparse OnStart takes the
            // branch where that byte is the cipher id.
            SetStatusByte(BeginRead());
            try {
                ByteBuffer6 key = new ByteBuffer6();
                ByteBuffer6 passphrase = new ByteBuffer6();
                CryptoHelpers2.WriteStringBytes(passphrase, a);
                HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(1) as HashAlgorithm;
                CryptoHelpers2.HashBytesInto(hash, passphrase.GetBytes(), passphrase.GetLength());
                CryptoHelpers2.WriteHashResult(hash, key);
                ByteBuffer6 iv = new ByteBuffer6();
                SymmetricAlgorithm cipher = CryptoHelpers2.CreateSymmetricAlgorithm(BeginRead()) as SymmetricAlgorithm;
                // As in OpenStream, the IV is filled by WriteInt32Value from the block size in
                // bytes.
                CryptoHelpers2.WriteInt32Value(iv, CryptoHelpers2.GetBlockSize(cipher) / 8);
                CryptoHelpers2.SetCipherMode(cipher, CipherMode.CFB);
                CryptoHelpers2.SetPaddingMode(cipher, PaddingMode.None);
                CryptoHelpers2.SetSymmetricKey(cipher, key.GetBytes(), key.GetLength());
                CryptoHelpers2.SetSymmetricIV(cipher, iv.GetBytes(), iv.GetLength());
                ByteBuffer6 encryptedExponent = new ByteBuffer6();
                object transform = EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(cipher, 'Ͼ', '\u0383');
                encryptedExponent.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(IsMarked(), 0, this.GetQuoteString()));
                // Each field's IV is the last block of the previous field's ciphertext, matching
                // DecryptLegacy.
                CryptoHelpers2.SetSymmetricIV(cipher, encryptedExponent.GetBytesFrom(encryptedExponent.GetLength() - iv.GetLength()), iv.GetLength());
                ByteBuffer6 encryptedP = new ByteBuffer6();
                transform = EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(cipher, 'ƫ', 'ǖ');
                encryptedP.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(base.BeginWrite(), 0, this.GetPrimePLength()));
                CryptoHelpers2.SetSymmetricIV(cipher, encryptedP.GetBytesFrom(encryptedP.GetLength() - iv.GetLength()), iv.GetLength());
                ByteBuffer6 encryptedQ = new ByteBuffer6();
                transform = EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(cipher, '\u001A', 'g');
                encryptedQ.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(this.GetPrimeQ(), 0, this.GetPrimeQLength()));
                CryptoHelpers2.SetSymmetricIV(cipher, encryptedQ.GetBytesFrom(encryptedQ.GetLength() - iv.GetLength()), iv.GetLength());
                ByteBuffer6 encryptedCoefficient = new ByteBuffer6();
                transform = EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(cipher, 'ɕ', 'Ȩ');
                encryptedCoefficient.AppendBytes((transform as ICryptoTransform).TransformFinalBlock(Process(), 0, Reset()));
                // Layout: IV, then for each field the WriteBitString output of its plaintext
                // followed by its ciphertext.
                encryptedData.Clear();
                encryptedData.Append(iv.GetBytes(), iv.GetLength());
                Envelope2.WriteBitString(encryptedData, IsMarked(), this.GetQuoteString());
                encryptedData.Append(encryptedExponent.GetBytes(), encryptedExponent.GetLength());
                Envelope2.WriteBitString(encryptedData, base.BeginWrite(), this.GetPrimePLength());
                encryptedData.Append(encryptedP.GetBytes(), encryptedP.GetLength());
                Envelope2.WriteBitString(encryptedData, this.GetPrimeQ(), this.GetPrimeQLength());
                encryptedData.Append(encryptedQ.GetBytes(), encryptedQ.GetLength());
                Envelope2.WriteBitString(encryptedData, Process(), Reset());
                encryptedData.Append(encryptedCoefficient.GetBytes(), encryptedCoefficient.GetLength());
                ByteBuffer6 plain = new ByteBuffer6();
                Envelope2.WritePaddedBits(plain, IsMarked(), this.GetQuoteString());
                Envelope2.WritePaddedBits(plain, base.BeginWrite(), this.GetPrimePLength());
                Envelope2.WritePaddedBits(plain, this.GetPrimeQ(), this.GetPrimeQLength());
                Envelope2.WritePaddedBits(plain, Process(), Reset());
                // The 2-byte rolling checksum over the plaintext fields is appended last, where
                // DecryptLegacy reads it.
                CryptoHelpers2.WriteRollingChecksum(plain.GetBytes(), plain.GetLength(), encryptedData);
                ((Envelope2)this).BeginRead();
            } catch (System.Exception ex) {
                throw new AppException(ex, 123, CryptoHelpers2.LookupTypeName(123));
            }
        }

        /// <summary>
        /// Accepts only 3 or 4; any other value throws error 108 with the value in the message.
        /// </summary>
        private void ValidateVersion(int a) {
            if (a != 3 && a != 4) {
                ByteBuffer6 message = new ByteBuffer6();
                message.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(a, 2, 675238960));
                message.AppendInt(a);
                message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(9, 1116077211, 7));
                throw new AppException(108, message.GetText());
            }
        }

        /// <summary>
        /// Serializes this part after the base class: protection byte, then for 254/255 the cipher
        /// id and hashWriter, then encryptedData.
        /// </summary>
        protected internal override void OnBufferReady(ByteBuffer6 a) {
            base.OnBufferReady(a);
            // Records where this class's bytes start, which GetHeaderLength later reports.
            this.state.Count = a.GetLength();
            if (this.state.Offset == 254 || this.state.Offset == 255) {
                Envelope2.WriteInt(a, this.state.Offset, 1);
                Envelope2.WriteInt(a, this.state.Length, 1);
                Envelope2.Serialize(a, hashWriter);
            } else {
                Envelope2.WriteInt(a, this.state.Offset, 1);
            }
            // Refuses to write a record with no secret bytes, so OpenStream or a parse must come
            // first.
            if (encryptedData.GetLength() <= 0) {
                throw new AppException(113, CryptoHelpers2.LookupTypeName(113));
            }
            a.Append(encryptedData.GetBytes(), encryptedData.GetLength());
        }

        /// <summary>
        /// Parses what OnBufferReady writes, in the same order. The secret fields stay as raw bytes
        /// until ProcessData or DecryptLegacy runs.
        /// </summary>
        protected internal override void OnStart() {
            base.OnStart();
            this.state.Count = this.GetPosition();
            this.state.Offset = ReadValue(1);
            // Protection byte 0 means no cipher, so the cipher id becomes 0.
            if (this.state.Offset == 0) {
                this.state.Length = 0;
            } else if (this.state.Offset == 254 || this.state.Offset == 255) {
                this.state.Length = ReadValue(1);
                ReadFrom(hashWriter);
            } else {
                // Any other byte serves as the cipher id itself; for example 9 sets both Offset
                // and Length to 9.
                this.state.Length = this.state.Offset;
            }
            // Clearing first keeps bytes from an earlier parse out of encryptedData.
            encryptedData.Clear();
            ((Envelope2)this).CopyTo(encryptedData, -1);
        }

        /// <summary>
        /// Builds a readable dump: the protection byte, cipher details, and either the secret
        /// fields or just the size of the stored bytes.
        /// </summary>
        public override string ToString() {
            base.ToString();
            Output.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675238957));
            Output.AppendInt(this.GetOsMajorVersion());
            Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313638, 7, 4, 12L));
            if (this.GetOsMajorVersion() == 0) {
                Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.contains2), 4, 1094148917));
            } else if (this.GetOsMajorVersion() == 254 || this.GetOsMajorVersion() == 255) {
                Output.AppendText(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '+', 279025871));
                Output.AppendText(CryptoHelpers2.LookupMnemonic(BeginRead()));
                Output.AppendText(ResponseParser.DecodeStringAlternate(6, 333564760, 'h'));
                Output.AppendText(ObjectHelper.ToText<object>(hashWriter, 793, '̮'));
            } else {
                Output.AppendText(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Ô', 279025866));
                Output.AppendText(CryptoHelpers2.LookupMnemonic(BeginRead()));
            }
            // Unlike BeginWrite, this does not require the coefficient, so a key with only an
            // exponent still shows its fields.
            if (this.GetQuoteString() > 0 || this.GetHeaderSeparator() > 0) {
                switch (base.Process()) {
                case 1:
                case 2:
                case 3:
                    Output.AppendText(ResponseParser.DecodeStringAlternate(2, 333564744, '6'));
                    CryptoHelpers2.WriteEncodedBlock(IsMarked(), this.GetQuoteString(), Output);
                    Output.AppendText(StringResolver.DecodeString(12L, null, 994114235, 3));
                    CryptoHelpers2.WriteEncodedBlock(base.BeginWrite(), this.GetPrimePLength(), Output);
                    Output.AppendText(MelmeTro.Formatters.toitalic.Ⴃ(991506811, 'v', 3));
                    CryptoHelpers2.WriteEncodedBlock(this.GetPrimeQ(), this.GetPrimeQLength(), Output);
                    Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnWriter), 0, 1094148899));
                    CryptoHelpers2.WriteEncodedBlock(Process(), Reset(), Output);
                    break;
                case 16:
                case 17:
                    Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(4, 1116077230, 8));
                    CryptoHelpers2.WriteEncodedBlock(GetMode(), this.GetHeaderSeparator(), Output);
                    break;
                default:
                    Output.AppendText(ResponseParser.DecodeStringFromTable(0, 851906179, '['));
                    break;
                }
            } else {
                // When secrets are still encrypted, only the stored byte count is shown.
                Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(5, 1116077229, 2));
                Output.AppendInt(encryptedData.GetLength());
            }
            return Output.GetText() as string;
        }

        /// <summary>
        /// Runs once before first use of the type, registering a resource resolver through
        /// QueryNormalizer2.
        /// </summary>
        static SecureChannel3() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
