/*
 * Holds an OpenPGP string-to-key specifier and turns a passphrase into key bytes with it.
 * ReadHeader parses the type, hash code, salt and count byte from packet data, and WriteHeader
 * writes them back in the same order. DeriveKey hashes the salt and the UTF-8 passphrase through
 * PgpHelper's hash helpers, running rounds with longer zero prefixes until the digests hold enough
 * bits. A new instance starts as the iterated and salted form with hash code 2, count byte 96 and
 * 8 random salt bytes, so it can be written or used without reading first.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// This is an internal class and should not be used directly.
    /// </summary>
    internal sealed class StringToKey : CloneableBase
    {
        const int SimpleType = 0;
        const int SaltedType = 1;
        const int IteratedType = 3;
        /// <summary>
        /// The specifier form, stored as read: 0 for simple, 1 for salted and 3 for iterated and
        /// salted. Other values are kept but handled only in part.
        /// </summary>
        int type;
        int hashAlgorithm;
        /// <summary>
        /// Holds the single encoded byte; the number of bytes to hash is (16 + low nibble) &lt;&lt;
        /// (high nibble + 6).
        /// </summary>
        int count;
        ByteBuffer2 salt = new ByteBuffer2();
        /// <summary>
        /// Scratch buffer reused by ToString, so each call overwrites the previous text.
        /// </summary>
        ByteBuffer2 text = new ByteBuffer2();

        public StringToKey() : base()
        {
            this.type = 3;
            this.hashAlgorithm = 2;
            // 96 encodes (16 + 0) << (6 + 6) = 65536 bytes to hash per round.
            this.count = 96;
            salt.Reset();
            // The salt is reset and filled with eight fresh random bytes, so each new instance
            // gets its own salt.
            PgpHelper.AppendRandomBytes(salt, 8);
        }

        public int ReadHeader(byte[] data, int offset)
        {
            // Only the presence of the type byte is checked here.
            if (data == null || data.Length <= offset)
            {
                throw new CodedException(105, PgpHelper.GetPgpPacketError(105));
            }

            int length = 1;
            this.type = data[offset++] & 0xFF;
            // The type byte is masked to 0 to 255, so this test holds for every type and the hash
            // byte is always read.
            if (this.type >= 0)
            {
                length++;
                this.hashAlgorithm = data[offset++] & 0xFF;
            }
            // Every type of 1 or more reads an 8-byte salt, including an unknown type such as 2.
            if (this.type >= 1)
            {
                length += 8;
                this.salt.SetFromStart(StringUtil2.CopyRange(data, offset, 8), 8);
                offset += 8;
            }
            if (this.type == 3)
            {
                length++;
                this.count = data[offset] & 0xFF;
            }
            // Returns the bytes consumed, so callers can step past the specifier: 2 for type 0, 10
            // for type 1 and 11 for type 3.
            return length;
        }

        public void WriteHeader(ByteBuffer2 output)
        {
            // Fields are written in the order ReadHeader reads them; the salt goes out with all
            // its bytes.
            output.AppendByte((byte)(this.type & 0xFF));
            if (this.type >= 0)
            {
                output.AppendByte((byte)(this.hashAlgorithm & 0xFF));
            }
            if (this.type >= 1)
            {
                output.SetFromStart(this.salt.GetBuffer(), this.salt.CountBytes());
            }
            if (this.type == 3)
            {
                output.AppendByte((byte)(this.count & 0xFF));
            }
        }

        public void DeriveKey(ByteBuffer2 output, string passphrase, int keyBits)
        {
            ByteBuffer2 input = new ByteBuffer2();
            // The salt is placed before the passphrase only in the salted forms.
            if (this.type >= 1)
            {
                input.AppendBuffer(this.salt);
            }
            PgpHelper.AppendParsedBytes(input, passphrase);
            ByteBuffer2 digest = new ByteBuffer2();
            int round = 0;
            // Each round adds one digest, and rounds continue until the digests hold at least
            // keyBits bits. With hash 2 (160 bits) and keyBits 256, round 0 gives 20 bytes and
            // round 1 gives another 20.
            while (digest.CountBytes() * 8 < keyBits)
            {
                // Round n first hashes n zero bytes, so each round's digest differs even though
                // the input is the same.
                byte[] prefix = new byte[round];
                {
                    HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(this.hashAlgorithm);
                    PgpHelper.HashBytes(hash, prefix, round);
                    PgpHelper.HashBytes(hash, input.GetBuffer(), input.CountBytes());
                    if (this.type == 3)
                    {
                        // Total bytes to hash, with the first pass of input counted and the zero
                        // prefix not counted; count 96 gives 65536. With an 18-byte input, 3639
                        // more full passes follow and then a final pass of 16 bytes, for 18 +
                        // 65502 + 16 = 65536.
                        int remaining = (16 + (this.count & 0xF)) << ((this.count >> 4) + 6);
                        remaining -= input.CountBytes();
                        while (remaining > 0)
                        {
                            PgpHelper.HashRange(hash, input.GetBuffer(), 0, (input.CountBytes() > remaining) ? remaining : input.CountBytes());
                            remaining -= input.CountBytes();
                        }
                    }
                    PgpHelper.FinishHash(hash, EmptyArrays.Bytes, 0);
                    PgpHelper.AppendDigest(hash, digest);
                }
                round++;
            }
            // Only the first (keyBits + 7) / 8 bytes are kept, so a 256-bit key takes 32 of the 40
            // bytes produced.
            output.SetFromStart(digest.GetBuffer(), (keyBits + 7) / 8);
        }

        public override String ToString()
        {
            this.text.Reset();
            this.text.SetText("Type: ");
            if (this.type == 0)
            {
                this.text.AppendString("Simple S2K");
            }
            else if (this.type == 1)
            {
                this.text.AppendString("Salted S2K");
            }
            else if (this.type == 3)
            {
                this.text.AppendString("Iterated and Salted S2K");
            }
            else
            {
                // An unknown type returns this text without any hash or salt details.
                return "Unknown S2K!!!";
            }

            if (this.type >= 0)
            {
                this.text.AppendString(", Hash: ");
                this.text.AppendString(PgpHelper.GetHashName(this.hashAlgorithm));
            }
            if (this.type >= 1)
            {
                this.text.AppendString(", Salt: ");
                PgpHelper.AppendSaltString(this.salt.GetBuffer(), this.salt.CountBytes(), this.text);
            }
            if (this.type == 3)
            {
                this.text.AppendString(", Count: ");
                this.text.AppendNumber(this.count);
                this.text.AppendString(", real is: ");
                // The decoded byte count is shown next to the stored byte; for example, 96 shows
                // as 65536.
                this.text.AppendNumber((16 + (this.count & 0xF)) << ((this.count >> 4) + 6));
            }
            return this.text.GetText();
        }
    }
}
