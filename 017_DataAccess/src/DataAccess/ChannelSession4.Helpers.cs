/*
 * Supports a channel session's handshake with five jobs. It derives a token digest from the
 * current cache entry's keys, and it hashes handshake data together with the context transform's
 * nonce and MAC key, either to sign it or to check a peer's signature. It stores and looks up
 * tokens through context.Header, doing nothing when that is null. It picks or clamps a protocol
 * version number from the enabled flags, and it turns delimited name/value text into pairs of code
 * bytes. VerifySignature and ComputeHmacSignature hash the same nonce, MAC key and data
 * concatenation, differing only in verifying versus signing the digest.
 */
#region Imports
using System;
using System.Net;
using System.Security.Cryptography;
#endregion
namespace DataAccess
{
    internal sealed partial class ChannelSession4
    {
        /// <summary>
        /// Hashes twice with the algorithm named by the entry's cipher name: first over the keys,
        /// e, f and d bytes of b starting at offset c, then over the hash key, the default IV and
        /// that first digest.
        /// </summary>
        private byte[] EncryptToken(PageHandle a, byte[] b, int c, int d, long e, byte f)
        {
            BinaryBuffer g;
            CacheEntry h;

            h = a.Current;
            byte[] i = h.GetHashKey();
            byte[] j = h.GetDefaultKey();
            // Capacity is the exact sum of what follows; for example a 20-byte hash key, 16-byte
            // default key and d = 10 give 20 + 8 + 1 + 2 + 10 + 16 = 57.
            g = new BinaryBuffer(i.Length + 8 + 1 + 2 + d + j.Length);
            g.WriteAll(i);
            g.WriteAll(j);
            g.WriteInt64(e);
            g.WriteByte(f);
            // The length d goes in as a 16-bit prefix ahead of the data it counts.
            g.WriteInt16(d);
            g.WriteRange(b, c, d);
            string k;
            k = h.GetCipherName();
            byte[] l;
            l = ComputeKeyHash(k, g.ToArray());
            byte[] m;

            m = ResourceTables.ConcatBytes(i, h.GetDefaultIv(), l);
            return ComputeKeyHash(k, m);
        }

        /// <summary>
        /// HashAlgorithm.Create resolves the algorithm by name; an unrecognised name yields null
        /// and the following call then throws.
        /// </summary>
        private static byte[] ComputeKeyHash(string a, byte[] b)
        {
            HashAlgorithm c;

            c = HashAlgorithm.Create(a);
            return c.ComputeHash(b);
        }

        /// <summary>
        /// Reads a 16-bit length and then that many signature bytes from b, which advances b past
        /// the signature. The signature is checked against the digest of nonce, MAC key and a.
        /// </summary>
        private void VerifySignature(byte[] a, BinaryBuffer b, string c)
        {
            byte[] d;

            d = ResourceTables.ConcatBytes(this.context.Transform.Nonce, this.context.Transform.MacKey, a);
            d = this.CreateHandshakeHash(c).ComputeHash(d);
            byte[] e;

            e = b.ReadBytes(b.ReadInt16());
            bool f;

            f = context.Transform.VerifySignature(d, e, c);
            if (!f)
            {
                // The pair (1, 40) is sent before throwing, so the failure is reported on the
                // channel as well as to the caller.
                this.SendIntPair(1, 40);
                throw new ProtocolException(276, MelmeTro.core.MIMEPart.DecodeText(null, 4, '\u001F', 278936843));
            }
        }

        /// <summary>
        /// Produces the signed counterpart of what VerifySignature checks: the same digest input,
        /// passed to Transform.SignData instead.
        /// </summary>
        private byte[] ComputeHmacSignature(byte[] a, string b)
        {
            HashAlgorithm c;
            byte[] d;

            d = ResourceTables.ConcatBytes(context.Transform.Nonce, context.Transform.MacKey, a);
            c = this.CreateHandshakeHash(b);
            d = c.ComputeHash(d);
            return context.Transform.SignData(d);
        }

        private byte[] GenerateRandomKey()
        {
            byte[] a;
            byte[] b;

            // Only this array's length is used; the result of CreateRandomBytes replaces it,
            // giving 32 random bytes.
            b = new byte[32];
            b = CryptoHelper.CreateRandomBytes(b.Length);
            a = b;
            return a;
        }

        /// <summary>
        /// Clears the array in place; a zero-length array is left as is.
        /// </summary>
        private void ZeroFill(byte[] a)
        {
            for (int b = 0; b < a.Length; b++)
            {
                a[b] = 0;
            }
        }

        private void SaveToken(CacheEntry2 a)
        {
            if (context.Header != null)
                context.Header.Store(a);
        }

        /// <summary>
        /// The found object is cast, so anything stored that is not a CacheEntry2 raises an invalid
        /// cast; a null Header gives null.
        /// </summary>
        private CacheEntry2 LoadToken(byte[] a)
        {
            object b;

            if (context.Header != null)
            {
                b = context.Header.Find(a);
                return (CacheEntry2)b;
            }
            else
                return null;

        }
        /// <summary>
        /// Returns the highest number the flags allow. D or E gives 771, otherwise C gives 770, B
        /// gives 769 and A gives 768. With no flag set it throws.
        /// </summary>
        private short GetProtocolVersion()
        {
            short a;
            if (HasFlagD() || HasFlagE())
            {
                a = 771;
            }
            else if (HasFlagC())
            {
                a = 770;
            }
            else if (HasFlagB())
            {
                a = 769;
            }
            else if (HasFlagA())
            {
                a = 768;
            }
            else
            {
                throw new ProtocolException(278, ReturnValueCommand.DecodeTableEntry(1079434295, 18, 5, 14L));
            }
            return a;
        }

        private short ResolveVersion(short a)
        {
            // Below 768 is rejected, and above 771 is first clamped to 771.
            if (a < 768)
            {
                throw new ProtocolException(278, nsoftware.IPWorks.ECertMgr.DecodeText(8, 6, 675224404));
            }
            if (a > 771)
            {
                a = 771;
            }
            // Each step lowers the value while the flags needed for it are all off. For example, a
            // proposed 771 with only B set drops to 770 and then to 769, and stays there.
            if (a > 770 && !HasFlagD() && !HasFlagE())
            {
                a = 770;
            }
            if (a > 769 && !HasFlagC() && !HasFlagD() && !HasFlagE())
            {
                a = 769;
            }
            if (a > 768 && !HasFlagB() && !HasFlagC() && !HasFlagD() && !HasFlagE())
            {
                a = 768;
            }
            // Reaching 768 without flag A means no enabled version remains, so (2, 40) is sent and
            // the call fails.
            if (a == 768 && !HasFlagA())
            {
                this.SendIntPair(2, 40);
                throw new ProtocolException(276, ResponseParser.DecodeStringFromTable(7, 851933113, ','));
            }
            return a;
        }

        /// <summary>
        /// Returns true only for a non-empty string that IPAddress.Parse rejects. Null, empty text
        /// and any parsable address return false.
        /// </summary>
        internal static bool IsMalformed(string a)
        {
            if (a == null)
            {
                return false;
            }
            if (a.Length == 0)
            {
                return false;
            }
            try
            {
                IPAddress.Parse(a);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Splits the text into entries, and each entry into a name and a value. Both are
        /// uppercased and trimmed, then mapped by lookup: the name to 0–6 or 255, the value to 0–3
        /// or 255. The two codes go into the buffer as a byte pair.
        /// </summary>
        internal static byte[] ParseTokenBytes(string a)
        {
            string[] b;

            b = ByteConverter.SplitTextFull(a, nsoftware.IPWorks.ECertMgr.DecodeText(0, 0, 675265674), true, true);
            ByteBuffer2 c;

            c = new ByteBuffer2();
            for (int d = 0; d < b.Length; d++)
            {
                string[] e;

                e = ByteConverter.SplitTextFull(b[d], MelmeTro.core.ConnectionOption.DecodeString(7, 1116017346, 1), true, true);
                // Entries that do not split into exactly two parts are skipped rather than failing
                // the whole parse.
                if (e.Length != 2)
                {
                    continue;
                }
                int f;
                int g;

                // -1 marks "not matched" so the check below can drop entries whose name or value
                // is unknown.
                f = -1;
                g = -1;
                string h;

                h = e[0].ToUpper().Trim();

                string i;

                i = e[1].ToUpper().Trim();
                if (h == ResponseParser.DecodeStringFromTable(4, 851951740, '×'))
                {
                    f = 0;
                }
                else if (h == StringResolver.DecodeString(8L, null, 994177132, 2))
                {
                    f = 1;
                }
                else if (h == TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlCallSPStatement), 1, 1094184771))
                {
                    f = 2;
                }
                else if (h == StringResolver.DecodeString(14L, null, 994140037, 6))
                {
                    f = 3;
                }
                else if (h == MelmeTro.core.ConnectionOption.DecodeString(12, 1116046157, 8))
                {
                    f = 4;
                }
                else if (h == TDS.Core.TDS_Token.DecodeCachedString(typeof(XmlRowCursor), 4, 1094128602))
                {
                    f = 5;
                }
                else if (h == MelmeTro.core.MIMEPart.DecodeText(null, 7, 'A', 278921298))
                {
                    f = 6;
                }
                else if (h == StringResolver.DecodeString(11L, null, 994155794, 4))
                {
                    f = 255;
                }
                if (i == ResponseParser.DecodeStringFromTable(0, 851950545, '¹'))
                {
                    g = 0;
                }
                else if (i == ResponseParser.DecodeStringFromTable(1, 851927032, 'V'))
                {
                    g = 1;
                }
                else if (i == ResponseParser.DecodeStringFromTable(6, 851927025, '\u0082'))
                {
                    g = 2;
                }
                else if (i == MelmeTro.core.MIMEPart.DecodeText(null, 0, 'ö', 278923524))
                {
                    g = 3;
                }
                else if (i == StringResolver.DecodeString(15L, null, 994155797, 3))
                {
                    g = 255;
                }
                // For example, three entries with one unknown name leave two accepted pairs, four
                // bytes in all.
                if (f < 0 || g < 0)
                {
                    continue;
                }
                ByteBuffer2 j = c;
                byte[] k = new byte[]
                    {
                            (byte)(f), (byte)(g)
                    };
                j.SetBytes(k);
            }
            return c.ToArray();
        }
    }
}
