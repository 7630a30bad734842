/*
 * Decrypts an AES-CBC stream read from another CoreStream. The constructor parses a header of
 * little-endian length fields and byte blocks, derives a key from the caller's key with the hash
 * expansion in RBFutil, and uses it to decrypt the block buf. It then derives a second key from
 * the IV and that plaintext and keeps the resulting decryptor for the body. Read serves plaintext
 * one byte at a time from outbuf, which AESRead refills in chunks of up to 65536 bytes, finishing
 * with TransformFinalBlock once exactly mlen ciphertext bytes have been consumed.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace DataAccess
{
    /// <summary>
    /// EncryptedReadStream2 class.
    /// </summary>
    internal sealed class EncryptedReadStream2 : MelmeTro.core.j2cs.CoreStream
    {
        /// <summary>
        /// Count of ciphertext bytes left after the header. AESRead compares mtot against it to
        /// detect the final chunk.
        /// </summary>
        private long mlen;
        /// <summary>
        /// Read position in outbuf. The field available holds the count of valid bytes there.
        /// </summary>
        private int cnt = 0;
        private int mtot;
        private int available;

        private byte[] outbuf;
        private MelmeTro.core.j2cs.CoreStream src;
        
        /// <summary>
        /// Constructor for the EncryptedReadStream2 class.
        /// </summary>
        public EncryptedReadStream2(MelmeTro.core.j2cs.CoreStream s, byte[] key, long length)
        {
            try
            {
                src = s;
                mlen = length;

                byte[] mbuf = new byte[RBFInt16()];
                s.Read(mbuf, 0, mbuf.Length);
                int xlen = RBFInt32();
                // The 6 covers the 2-byte IV length and the 4-byte xlen field itself. For a length
                // of 1000, a 16-byte mbuf and an xlen of 40, mlen becomes 1000 - 62 = 938.
                mlen -= 6 + mbuf.Length + xlen;
                RBFInt16();
                RBFInt16();
                int keyBits = RBFInt16();
                int clm = RBFInt16();
                // Only the low bit of clm is checked, and an even value throws. The catch below
                // rethrows it as code 199, so callers never see 702.
                if ((clm & 1) != 1)
                    throw new ProtocolException(702, "Invalid cipher mode");
                int len = RBFInt16();
                byte[] buf = new byte[len];
                s.Read(buf, 0, buf.Length);
                byte[] salt = new byte[4];
                s.Read(salt, 0, salt.Length);

                int elen = RBFInt16();
                byte[] ebuf = new byte[elen];
                s.Read(ebuf, 0, ebuf.Length);


                CryptoTransform = new AesManaged();
                CryptoTransform.Mode = System.Security.Cryptography.CipherMode.CBC;


                HashAlgorithm md = new Sha1Hasher2();
                md.Initialize();
                md.TransformFinalBlock(key, 0, key.Length);
                byte[] data = md.Hash;
                data = RBFutil(data);

                // keyBits / 8 gives the key size in bytes, so 256 bits takes the first 32 bytes of
                // the expanded hash. mbuf serves as the IV for both decryptors.
                byte[] dade = ByteConverter.SliceBytes(data, 0, keyBits / 8);
                decryptor = CryptoTransform.CreateDecryptor(dade, mbuf);

                byte[] plain = decryptor.TransformFinalBlock(buf, 0, buf.Length);


                md.Initialize();
                md.TransformBlock(mbuf, 0, mbuf.Length, mbuf, 0);

                // The last 16 bytes of the decrypted block are left out of this second hash, which
                // covers mbuf followed by the rest of plain.
                md.TransformFinalBlock(plain, 0, plain.Length - 16);

                data = md.Hash;
                data = RBFutil(data);


                dade = ByteConverter.SliceBytes(data, 0, keyBits / 8);
                decryptor = CryptoTransform.CreateDecryptor(dade, mbuf);
                // Decrypting ebuf in place advances the stored decryptor, so the body that AESRead
                // decrypts continues from this state.
                decryptor.TransformBlock(ebuf, 0, ebuf.Length, ebuf, 0);

            }
            catch (Exception)
            {
                throw new ProtocolException(199, "Failed stream");
            }
        }

        #region implementation (decryption helper methods)
        /// <summary>
        /// Builds a buffer twice the digest length. It holds the hash of a 64-byte block of 0x36
        /// XORed with orig, followed by the hash of a 64-byte block of 0x5c XORed with orig. Any
        /// bytes of orig beyond the 64th are ignored.
        /// </summary>
        private byte[] RBFutil(byte[] orig)
        {
            byte[] combo = new byte[orig.Length * 2];
            try
            {
                byte[] o_pad = new byte[64];
                for (int i = 0; i < o_pad.Length; i++)
                {
                    o_pad[i] = 0x36;
                    if (i < orig.Length)
                        o_pad[i] = (byte)(o_pad[i] ^ orig[i]);	// ^ operator
                }

                HashAlgorithm md = new Sha1Hasher2();
                byte[] o_out = md.ComputeHash(o_pad);
                Array.Copy(o_out, 0, combo, 0, o_out.Length);

                o_pad = new byte[64];
                for (int i = 0; i < o_pad.Length; i++)
                {
                    o_pad[i] = 0x5c;
                    if (i < orig.Length)
                        o_pad[i] = (byte)(o_pad[i] ^ orig[i]);	// ^ operator
                }

                byte[] o_in = md.ComputeHash(o_pad);
                Array.Copy(o_in, 0, combo, o_out.Length, o_in.Length);

            }
            catch (Exception)
            {
                throw new ProtocolException(199, "Failed rbfutil");
            }
            return combo;
        }

        private int RBFInt16()
        {
            int len = ReadRBF(2);
            return len;
        }

        private int RBFInt32()
        {
            int len = ReadRBF(4);
            return len;
        }

        /// <summary>
        /// Reads exactly len bytes one at a time and throws IOException if the source ends first.
        /// </summary>
        private int ReadRBF(int len)
        {
            byte[] outv = new byte[len];
            int cnt = 0;
            int c;
            while (cnt < len)
            {
                c = src.Read();
                if (c == -1)
                {
                    throw new IOException("harted");
                }
                outv[cnt] = (byte)c;
                cnt++;
            }

            return RBFInt(outv, 0, len);
        }

        /// <summary>
        /// The bytes are read little-endian, so 0x34, 0x12 give 0x1234 (4660). With four bytes and
        /// a last byte of 0x80 or more, the shift overflows and the result is negative.
        /// </summary>
        private int RBFInt(byte[] b, int os, int len)
        {
            int outv = 0;
            for (int x = len - 1; x >= 0; x--)
            {
                outv = (outv << 8) + (b[os + x] & 0xFF);
            }
            return outv;
        }
        #endregion


        /// <summary>
        /// Fills up to l bytes through the single-byte Read. A short count, possibly 0, means the
        /// decrypted data ended.
        /// </summary>
        public override int Read(byte[] b, int o, int l)
        {
            int cnt = 0;
            while (cnt < l)
            {
                int q = Read();
                if (q != -1)
                {
                    b[o + cnt] = (byte)q;
                    cnt++;
                }
                else
                    break;
            }
            return cnt;
        }

        public override int Read()
        {
            int ret;
            // When the current buffer is used up, the position is reset and AESRead refills
            // outbuf. A return of -1 means the source has ended.
            if (cnt >= available)
            {
                cnt = 0;
                if (!AESRead())
                    return -1;
            }
            ret = outbuf[cnt++] & 0xFF;
            return ret;
        }


        private bool AESRead()
        {
            byte[] inbuf = new byte[65536];
            int b;
            b = src.Read(inbuf, 0, inbuf.Length);

            // A negative count from the source ends the stream.
            if (b < 0)
                return false;

            mtot += b;
            // Only an exact match with mlen triggers TransformFinalBlock, which strips the
            // padding. Every earlier chunk goes through TransformBlock.
            if (mtot == this.mlen)
            {

                try
                {
                    outbuf = decryptor.TransformFinalBlock(inbuf, 0, b);
                }
                catch (Exception)
                {
                    throw new ProtocolException(199, "Failed decryptFinal");
                }

                available = outbuf.Length;
            }
            else
            {
                // The 16 extra bytes give room beyond a full input chunk, since TransformBlock may
                // also emit a block held back from the previous call.
                outbuf = new byte[65536 + 16];
                try
                {
                    available = decryptor.TransformBlock(inbuf, 0, b, outbuf, 0);
                }
                catch (Exception)
                {
                    throw new ProtocolException(199, "Failed decryptUpdate");
                }
            }
            return true;
        }

        private SymmetricAlgorithm CryptoTransform;
        private ICryptoTransform decryptor;

    }
}
