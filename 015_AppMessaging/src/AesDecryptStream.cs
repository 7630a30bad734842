/*
 * Reads an AES-encrypted entry laid out as salt, a 2-byte password verifier, ciphertext and a
 * 10-byte MAC footer. The constructor consumes salt and verifier, derives keys through AesState
 * and rejects a wrong password by comparing verifiers. Fill pulls ciphertext into a 16000-byte
 * buffer, feeds each chunk to the HMAC and then decrypts it in place with AesCtrCipher. On the
 * last chunk it also reads the footer and compares it with the digest. ReadByte and Read then
 * serve plaintext from the buffer.
 */
using System;

namespace App.Messaging {
    internal sealed class AesDecryptStream : ByteStream {
        internal const int MacLength = 10;
        internal byte[] salt;
        internal byte[] encryptionKey;
        internal byte[] macKey;
        internal ByteStream input;
        internal AesCtrCipher cipher;
        internal AesKeyStrength keyStrength;
        internal int readPos;
        internal int bufferEnd;
        internal bool finished;
        /// <summary>
        /// Length of the whole entry including salt, verifier and footer; position counts the bytes
        /// of it consumed so far.
        /// </summary>
        internal long totalLength;
        internal long position;
        internal byte[] storedMac;
        internal HmacSha1 hmac;
        internal byte[] verifier = new byte[2];
        /// <summary>
        /// Holds plaintext between readPos and bufferEnd; 16000 is a multiple of 16, so reads of
        /// 1024 bytes or of rounded-up sizes keep chunk starts on block boundaries.
        /// </summary>
        internal byte[] buffer = new byte[16000];

        public AesDecryptStream(ByteStream source,byte[] password,int strengthLevel,long length,AesState state) {
            try {
                input = source;
                storedMac = new byte[MacLength];
                keyStrength = new AesKeyStrength(strengthLevel);
                this.salt = new byte[keyStrength.GetSaltLength()];
                source.Read(this.salt, 0, keyStrength.GetSaltLength());
                source.Read(verifier, 0, 2);
                state.DeriveKeys(password, this.salt, keyStrength);
                encryptionKey = state.GetEncryptionKey();
                macKey = state.GetMacKey();
                // A wrong password is reported as code 105 before any cipher or HMAC is built.
                if (!StringUtil2.BytesEqual(state.GetPasswordVerifier(), verifier)) {
                    throw new CodedException(105, "The password is missing or incorrect.");
                }
                cipher = new AesCtrCipher(encryptionKey);
                this.hmac = new HmacSha1(macKey);
                this.hmac.Initialize();
            } catch (CryptoException) {
                throw new CodedException(199, "Error creating keys.");
            }
            totalLength = length;
            // Salt and verifier have already been read from the entry, so counting starts after
            // them.
            position = this.salt.Length + 2;
        }
        private int RoundUp(int value,int multiple) {
            // Rounds up to a multiple: RoundUp(100, 16) is 112.
            return (value + (multiple - 1)) / multiple * multiple;
        }

        private int Fill(int count) {
            // Once every buffered byte has been handed out, refill from index 0.
            if (this.readPos == buffer.Length) {
                this.readPos = 0;
                this.bufferEnd = 0;
            }
            int start = this.bufferEnd;
            int available = this.bufferEnd - this.readPos;
            // Enough plaintext is already buffered.
            if (available >= count) {
                return count;
            }
            // After the footer has been read no more input is fetched: leftovers come back first,
            // then -1.
            if (finished) {
                if (available > 0) {
                    return available;
                }
                return -1;
            }
            int toRead = 0;
            bool last = false;
            if (this.bufferEnd < buffer.Length) {
                toRead = 1024;
                // Read at least 1024 bytes, or more in whole blocks when the caller asks for more
                // than that plus what is buffered.
                if (count > toRead + available) {
                    toRead = this.RoundUp(count - available, cipher.GetBlockSize());
                }
                if (toRead > buffer.Length - this.bufferEnd) {
                    toRead = buffer.Length - this.bufferEnd;
                }
                // Trims the read so it stops just before the footer. With strength 3 the salt is
                // 16 bytes, so position starts at 18; with totalLength 128 and nothing buffered,
                // 18 + 10 + 1024 >= 128 and toRead becomes 128 - 10 - 18 = 100.
                if (position + available + 10L + toRead >= totalLength) {
                    toRead = (int)(totalLength - available - 10L - position);
                    last = true;
                }
            }
            // Loops because Read may return fewer bytes than asked; -1 means the input ended
            // before the footer.
            while (toRead > 0) {
                int read = input.Read(buffer, this.bufferEnd, toRead);
                if (read == -1) {
                    throw new System.IO.IOException("Unexpected EOF; AES footer not found.");
                }
                toRead -= read;
                this.bufferEnd += read;
            }
            int decryptLength = this.bufferEnd - start;
            if (last) {
                finished = true;
                // The cipher takes only whole blocks, so a final 100 bytes are decrypted as 112;
                // bytes past bufferEnd are never handed out.
                decryptLength = this.RoundUp(decryptLength, cipher.GetBlockSize());
                for(int index=0;index<MacLength;index++) {
                    int value = input.ReadByte();
                    if (value == -1) {
                        throw new System.IO.IOException("Unexpected end of AES data: could not read footer.");
                    }
                    storedMac[index] = (byte)value;
                }
            }
            try {
                // The MAC covers the ciphertext, so this must run before cipher.Process overwrites
                // the chunk in place.
                this.hmac.Transform(buffer, start, this.bufferEnd - start, buffer, start);
                if (last) {
                    this.hmac.Process(AuthenticatorSettings.EmptyBytes, 0, 0);
                    byte[] computedMac = CryptographyHelper.GetHashDigestBytes(this.hmac);
                    // Only the first 10 digest bytes are compared, the length of the stored
                    // footer.
                    for(int index=0;index<storedMac.Length;index++) {
                        if (storedMac[index] != computedMac[index]) {
                            throw new System.IO.IOException("Authentication code mismatch in AES block.");
                        }
                    }
                }
            } catch (System.Exception ex) {
                throw new System.IO.IOException(CodedException.GetMessage(ex));
            }
            cipher.Process(buffer, start, decryptLength);
            available = this.bufferEnd - this.readPos;
            if (available >= count) {
                return count;
            }
            return available;
        }

        public override int ReadByte() {
            if (Fill(1) == -1) {
                return -1;
            }
            // Returns -1 once position reaches the footer, so the MAC bytes are never returned as
            // data.
            if (position + 10L == totalLength) {
                return -1;
            }
            position++;
            return buffer[this.readPos++];
        }

        public override int Read(byte[] target,int offset,int count) {
            if (count == 0) {
                return 0;
            }
            // May return fewer than count bytes, so callers must loop until they have what they
            // need.
            int available = Fill(count);
            if (available == -1) {
                return -1;
            }
            ArrayUtil.Copy(buffer, this.readPos, target, offset, available);
            this.readPos += available;
            position += available;
            return available;
        }
    }
}
