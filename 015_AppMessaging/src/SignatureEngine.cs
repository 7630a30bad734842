/*
 * Signs and verifies messages with two families of Edwards-curve signatures, and derives public
 * keys for them. One family uses 32-byte keys hashed with SHA-512 and the other uses 57-byte keys
 * hashed with SHAKE256; each family has plain, context and prehash forms. Every signer follows the
 * same path. It hashes the secret key and clamps part of the digest into a scalar, then hashes the
 * rest of the digest with the message to get a nonce. The nonce times the base point is encoded
 * into the front of the signature, and that encoding is hashed with the public key and message
 * into a challenge. FieldMath then combines challenge, scalar and nonce into the back half. A
 * third group (ExpandSecretKey, GetPublicHalf, ComputeSignatureScalar, DeriveSharedSecret) works
 * on a 144-byte expanded key with the same hash-then-combine pattern.
 */
using System;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// Every member is static and each call works only on its arguments plus the shared read-only
    /// prefix tables, so no call depends on an earlier one.
    /// </summary>
    internal sealed class SignatureEngine
    {
        /// <summary>
        /// Texts passed to each CryptoException below; each length check picks the one that names
        /// the argument it rejected.
        /// </summary>
        public static string BadKeyLengthMessage = "Bad key parameter length";
        public static string BadPublicKeyLengthMessage = "Bad public key parameter length";
        public static string BadSecretKeyLengthMessage = "Bad secret key parameter length";
        public static string BadSignatureLengthMessage = "Bad signature parameter length";
        public static string BadHashLengthMessage = "Bad message hash length";
        public static string BadContextLengthMessage = "Bad context parameter length";
        public static string InvalidSecretKeyMessage = "Invalid secret key";
        /// <summary>
        /// KeyLength is both the narrow key size and half of SignatureLength. Narrow signatures
        /// hold the encoded point in sig[0..31] and the scalar in sig[32..63]. SignatureLength (64)
        /// is also the required length of a caller-supplied prehashed digest.
        /// </summary>
        public const int KeyLength = 32;
        public const int SignatureLength = 64;
        /// <summary>
        /// Wide signatures are 114 = 2 × 57 bytes: the encoded point in sig[0..56] and the scalar
        /// in sig[57..113], whose last byte signing forces to zero. The wide methods test the
        /// literal 57 rather than WideKeyLength.
        /// </summary>
        public const int WideKeyLength = 57;
        public const int WideSignatureLength = 114;
        /// <summary>
        /// These tables are fed first into every wide nonce and challenge hash. The two tables
        /// differ only in their final byte. SignWideMessage and VerifyWide use the first; the two
        /// methods taking a prehashed flag use the second whatever the flag's value.
        /// </summary>
        private static byte[] Ed448Prefix = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x34, 0x34, 0x38, 0x00 };
        private static byte[] Ed448PrehashPrefix = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x34, 0x34, 0x38, 0x01 };
        /// <summary>
        /// Fed first into both hashes of SignWithContext and VerifyWithContext; SignMessage and
        /// VerifyMessage hash no prefix at all.
        /// </summary>
        private static byte[] Ed25519ContextPrefix = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x6e, 0x6f, 0x20, 0x45, 0x64,
    0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x63, 0x6f, 0x6c, 0x6c, 0x69, 0x73, 0x69, 0x6f, 0x6e, 0x73,
    0x00 };
        /// <summary>
        /// Fed first by SignPrehashed and VerifyPrehashed, whether or not the caller's input was
        /// already hashed.
        /// </summary>
        private static byte[] Ed25519PrehashPrefix = new byte[] { 0x53, 0x69, 0x67, 0x45, 0x64, 0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x6e, 0x6f, 0x20, 0x45, 0x64,
    0x32, 0x35, 0x35, 0x31, 0x39, 0x20, 0x63, 0x6f, 0x6c, 0x6c, 0x69, 0x73, 0x69, 0x6f, 0x6e, 0x73,
    0x01 };
        /// <summary>
        /// Hashed ahead of the data in ComputeSignatureScalar's nonce hash, so that hash's input
        /// never begins like the key-expansion hash in ExpandSecretKey.
        /// </summary>
        private static byte[] SignNonceLabel = new byte[] { 0x73, 0x69, 0x67, 0x6e, 0x6f, 0x6e, 0x63, 0x65 };
        /// <summary>
        /// Hashed ahead of the seed in ExpandSecretKey before the seed is reduced to a scalar.
        /// </summary>
        private static byte[] DerivePkLabel = new byte[] { 0x64, 0x65, 0x72, 0x69, 0x76, 0x65, 0x70, 0x6b };
        /// <summary>
        /// Both 56-byte constants describe the expanded-key scheme. ExpandSecretKey's 144-byte
        /// output holds the scalar written by EncodeScalar, an encoded element at bytes 56..111 and
        /// a copy of the 32-byte seed at bytes 112..143. SecondHalfOffset (112 = 2 × 56) is also
        /// the minimum signature length there.
        /// </summary>
        public const int WideCoordinateLength = 56;
        public const int HalfWideKeyLength = 56;
        public const int SecretKeyLength = 144;
        public const int SecondHalfOffset = 112;
        /// <summary>
        /// Requires 32-byte sk and pk and a sig of at least 64 bytes, of which only the first 64
        /// are written. The public key is not recomputed, so pk must be the one derived from sk or
        /// the signature will not verify.
        /// </summary>
        public static void SignMessage(byte[] msg, int msgOff, int msgLen, byte[] pk, byte[] sk, byte[] sig)
        {
            IntSetQuadA A = new IntSetQuadA();

            if (sk.Length != KeyLength || pk.Length != KeyLength)
                throw new CryptoException(BadKeyLengthMessage);

            if (sig.Length < SignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            // One hash object serves all three hashes; each Initialize resets it so no bytes from
            // the previous hash leak into the next.
            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            byte[] h = d.ComputeHashSegment(sk, 0, sk.Length);
            // Clamping touches only the first 32 digest bytes: the low three bits of byte 0 are
            // cleared, and byte 31 loses its top two bits and gains bit 6. For example, 0xFF in
            // byte 0 becomes 0xF8 and 0xFF in byte 31 becomes 0x7F. Bytes 32..63 stay unclamped
            // for the nonce.
            h[0] &= 0xF8;
            h[KeyLength - 1] &= 0x3F;
            h[KeyLength - 1] |= 0x40;

            d.Initialize();
            // The nonce hash reads digest bytes 32..63 followed by the message; the digest is read
            // afterwards with GetHashDigestBytes.
            d.Transform(h, KeyLength, KeyLength, h, KeyLength);
            d.Process(msg, msgOff, msgLen);

            byte[] r = CryptographyHelper.GetHashDigestBytes(d);
            // r is reduced in place and this same reduced r is used again by the final
            // MultiplyAddScalar, so nothing may change it between these steps.
            FieldMath.ReduceScalar(r);
            FieldMath.ScalarMultiplyBase(ref A, r);
            // Writes the encoded nonce point into sig[0..31]. The challenge hash below reads those
            // exact bytes, so this must come first.
            FieldMath.EncodePoint(sig, A);

            d.Initialize();
            // The challenge hash takes the encoded point, then the public key, then the message;
            // VerifyMessage hashes the same three in the same order, so reordering breaks
            // verification.
            d.Transform(sig, 0, KeyLength, sig, 0);
            d.Transform(pk, 0, KeyLength, pk, 0);
            d.Process(msg, msgOff, msgLen);


            byte[] k = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(k);
            // Writes the scalar from k, the clamped key half of h and r into sig starting at
            // offset 32, completing the 64-byte signature.
            FieldMath.MultiplyAddScalar(sig, KeyLength, k, h, r);
        }
        /// <summary>
        /// Same steps as SignMessage, except that both hashes begin with the context prefix, the
        /// encoded context length and the context. The context must be 1..255 bytes: an empty one
        /// is rejected here, while SignPrehashed accepts it.
        /// </summary>
        public static void SignWithContext(byte[] msg, int msgOff, int msgLen, byte[] ctx, byte[] pk, byte[] sk, byte[] sig)
        {
            IntSetQuadA A = new IntSetQuadA();

            if (sk.Length != KeyLength || pk.Length != KeyLength)
                throw new CryptoException(BadKeyLengthMessage);

            if (ctx.Length == 0 || ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            if (sig.Length < SignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            byte[] h = d.ComputeHash(sk);
            h[0] &= 0xF8;
            h[KeyLength - 1] &= 0x3F;
            h[KeyLength - 1] |= 0x40;

            d.Initialize();
            d.Transform(Ed25519ContextPrefix, 0, Ed25519ContextPrefix.Length, Ed25519ContextPrefix, 0);
            // The length bytes from StringUtil2.ToBigEndian are hashed exactly as returned, and
            // the same array is reused in the challenge hash so both hashes agree.
            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(h, KeyLength, KeyLength, h, KeyLength);
            d.Process(msg, msgOff, msgLen);

            byte[] r = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(r);
            FieldMath.ScalarMultiplyBase(ref A, r);
            FieldMath.EncodePoint(sig, A);

            d.Initialize();
            d.Transform(Ed25519ContextPrefix, 0, Ed25519ContextPrefix.Length, Ed25519ContextPrefix, 0);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, KeyLength, sig, 0);
            d.Transform(pk, 0, KeyLength, pk, 0);
            d.Process(msg, msgOff, msgLen);

            byte[] k = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(k);
            FieldMath.MultiplyAddScalar(sig, KeyLength, k, h, r);
        }
        /// <summary>
        /// Accepts a context of 0..255 bytes. With prehashed set, the 64 bytes at msgOff are taken
        /// as the digest. Otherwise the message is hashed with SHA-512 first. Both inner hashes
        /// then read m, never msg.
        /// </summary>
        public static void SignPrehashed(byte[] msg, int msgOff, int msgLen, bool prehashed, byte[] ctx, byte[] pk, byte[] sk, byte[] sig)
        {
            IntSetQuadA A = new IntSetQuadA();

            if (sk.Length != KeyLength || pk.Length != KeyLength)
                throw new CryptoException(BadKeyLengthMessage);

            if (ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            if (sig.Length < SignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            byte[] m;
            if (prehashed)
            {
                // A caller's digest must be exactly 64 bytes; for example a 32-byte digest throws
                // BadHashLengthMessage before any key material is hashed.
                if (msgLen != SignatureLength)
                {
                    throw new CryptoException(BadHashLengthMessage);
                }
                m = new byte[msgLen];
                System.Array.Copy(msg, msgOff, m, 0, msgLen);
            }
            else
            {   
                m = d.ComputeHashSegment(msg, msgOff, msgLen);
                // Resets d after the message digest so the following key hash starts from a clean
                // state.
                d.Initialize();
            }

            byte[] h = d.ComputeHashSegment(sk, 0, sk.Length);
            h[0] &= 0xF8;
            h[KeyLength - 1] &= 0x3F;
            h[KeyLength - 1] |= 0x40;

            d.Initialize();
            d.Transform(Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0);
            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(h, KeyLength, KeyLength, h, KeyLength);
            d.Process(m, 0, m.Length);

            byte[] r = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(r);
            FieldMath.ScalarMultiplyBase(ref A, r);
            FieldMath.EncodePoint(sig, A);

            d.Initialize();
            d.Transform(Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, KeyLength, sig, 0);
            d.Transform(pk, 0, KeyLength, pk, 0);
            d.Process(m, 0, m.Length);

            byte[] k = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(k);
            FieldMath.MultiplyAddScalar(sig, KeyLength, k, h, r);
        }
        /// <summary>
        /// Throws only for a public key that is not 32 bytes or a signature that is not exactly 64
        /// bytes; every other rejection returns false. Signing allows a longer sig buffer, so a
        /// caller must pass exactly the 64 signature bytes here.
        /// </summary>
        public static bool VerifyMessage(byte[] msg, int msgOff, int msgLen, byte[] pk, byte[] sig)
        {
            IntSetQuadA A = new IntSetQuadA();
            IntSetTriple point = new IntSetTriple();

            if (pk.Length != KeyLength)
                throw new CryptoException(BadPublicKeyLengthMessage);

            if (sig.Length != SignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            // d is fresh, so no Initialize is needed before the challenge hash.
            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            // Any of the top 3 bits set in the last signature byte fails at once. For example,
            // 0x20 or 0x80 there is rejected before any hashing. A public key that FieldMath.DecodeNegatedPoint
            // cannot decode also fails.
            if ((sig[SignatureLength - 1] & 0xE0) != 0 || !FieldMath.DecodeNegatedPoint(ref A, pk))
            {
                return false;
            }
            byte[] offs = new byte[KeyLength];
            // The second half of the signature is copied out so FieldMath.DoubleScalarMultiply receives it as its own
            // 32-byte array.
            System.Array.Copy(sig, KeyLength, offs, 0, KeyLength);
            // Rebuilds the signer's challenge by hashing the encoded point sig[0..31], then pk,
            // then the message, matching SignMessage's order.
            d.Transform(sig, 0, KeyLength, sig, 0);
            d.Transform(pk, 0, KeyLength, pk, 0);
            d.Process(msg, msgOff, msgLen);
            byte[] k = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(k);
            // Combines the reduced challenge, the decoded negated public key and the copied scalar
            // half into one point. The signature is accepted only if that point encodes to the
            // same 32 bytes as sig[0..31].
            FieldMath.DoubleScalarMultiply(ref point, k, A, offs);

            byte[] s = new byte[KeyLength];
            FieldMath.EncodePoint(s, point);

            // Returns false at the first differing byte; true only when all 32 bytes match.
            for (int j = 0; j < KeyLength; ++j)
            {
                if (s[j] != sig[j])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same checks as VerifyMessage plus SignWithContext's 1..255-byte context rule, and the
        /// challenge hash begins with the same prefix, length and context bytes.
        /// </summary>
        public static bool VerifyWithContext(byte[] msg, int msgOff, int msgLen, byte[] ctx, byte[] pk, byte[] sig)
        {
            IntSetQuadA A = new IntSetQuadA();
            IntSetTriple point = new IntSetTriple();

            if (pk.Length != KeyLength)
                throw new CryptoException(BadPublicKeyLengthMessage);

            if (sig.Length != SignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            if (ctx.Length == 0 || ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            if ((sig[SignatureLength - 1] & 0xE0) != 0 || !FieldMath.DecodeNegatedPoint(ref A, pk))
            {
                return false;
            }
            byte[] offs = new byte[KeyLength];
            System.Array.Copy(sig, KeyLength, offs, 0, KeyLength);

            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(Ed25519ContextPrefix, 0, Ed25519ContextPrefix.Length, Ed25519ContextPrefix, 0);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, KeyLength, sig, 0);
            d.Transform(pk, 0, KeyLength, pk, 0);
            d.Process(msg, msgOff, msgLen);
            byte[] k = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(k);
            FieldMath.DoubleScalarMultiply(ref point, k, A, offs);

            byte[] m = new byte[KeyLength];
            FieldMath.EncodePoint(m, point);

            for (int j = 0; j < KeyLength; ++j)
            {
                if (m[j] != sig[j])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The public key is decoded before the prehashed digest length is checked. For example, an
        /// undecodable pk with msgLen 10 returns false instead of throwing. Here h holds the
        /// decoded point, not a digest.
        /// </summary>
        public static bool VerifyPrehashed(byte[] msg, int msgOff, int msgLen, bool prehashed, byte[] ctx, byte[] pk, byte[] sig)
        {
            IntSetQuadA h = new IntSetQuadA();
            IntSetTriple point = new IntSetTriple();

            if (pk.Length != KeyLength)
                throw new CryptoException(BadPublicKeyLengthMessage);

            if (sig.Length != SignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            if (ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            if ((sig[SignatureLength - 1] & 0xE0) != 0 || !FieldMath.DecodeNegatedPoint(ref h, pk))
            {
                return false;
            }

            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            byte[] m;
            if (prehashed)
            {
                if (msgLen != SignatureLength)
                {
                    throw new CryptoException(BadHashLengthMessage);
                }
                m = new byte[msgLen];
                System.Array.Copy(msg, msgOff, m, 0, msgLen);
            }
            else
            {
                // The message is hashed with SHA-512 exactly as SignPrehashed does, so both sides
                // feed the same 64 bytes into the challenge.
                m = d.ComputeHashSegment(msg, msgOff, msgLen);
                d.Initialize();
            }
            byte[] offs = new byte[KeyLength];
            System.Array.Copy(sig, KeyLength, offs, 0, KeyLength);

            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(Ed25519PrehashPrefix, 0, Ed25519PrehashPrefix.Length, Ed25519PrehashPrefix, 0);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, KeyLength, sig, 0);
            d.Transform(pk, 0, KeyLength, pk, 0);
            d.Process(m, 0, m.Length);
            byte[] k = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(k);
            FieldMath.DoubleScalarMultiply(ref point, k, h, offs);

            byte[] s = new byte[KeyLength];
            FieldMath.EncodePoint(s, point);

            for (int j = 0; j < KeyLength; ++j)
            {
                if (s[j] != sig[j])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same SHA-512 digest and clamping as the signers. The key produced here is
        /// therefore the pk that SignMessage and the verifiers expect for this sk.
        /// </summary>
        public static void DerivePublicKey(byte[] sk, byte[] pk)
        {
            if (sk.Length != KeyLength || pk.Length != KeyLength)
                throw new CryptoException(BadKeyLengthMessage);
            
            IntSetQuadA s = new IntSetQuadA();
            byte[] h = CryptographyHelper.CreateHashAlgorithm("SHA512").ComputeHashSegment(sk, 0, sk.Length);
            h[0] &= 0xF8;
            h[KeyLength - 1] &= 0x3F;
            h[KeyLength - 1] |= 0x40;

            FieldMath.ScalarMultiplyBase(ref s, h);
            FieldMath.EncodePoint(pk, s);
        }
        public static void GenerateKeyPair(byte[] pk, byte[] sk)
        {
            if (sk.Length != KeyLength || pk.Length != KeyLength)
                throw new CryptoException(BadKeyLengthMessage);
            
            // Overwrites all 32 bytes of sk with random bytes, then derives pk from them.
            CryptographyHelper.CreateRandomNumberGenerator("RNG").GetBytes(sk);
            DerivePublicKey(sk, pk);
        }
        /// <summary>
        /// Needs 57-byte sk and pk, a context of 0..255 bytes and a sig of exactly 114 bytes. Every
        /// byte of sig is written.
        /// </summary>
        public static void SignWideMessage(byte[] msg, int msgOff, int msgLen, byte[] ctx, byte[] pk, byte[] sk, byte[] sig)
        {
            if (sk.Length != 57 || pk.Length != 57)
                throw new CryptoException(BadKeyLengthMessage);

            if (ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            if (sig.Length != WideSignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            WordQuintet A = new WordQuintet();

            Shake256Digest d = new Shake256Digest();
            d.SetOutputLength(912);
            // Clamping clears the low two bits of byte 0 and sets the top bit of byte 55. For
            // example, 0xFF in byte 0 becomes 0xFC and 0x00 in byte 55 becomes 0x80.
            byte[] secret = d.ComputeHashSegment(sk, 0, 57);
            secret[0] &= 0xFC;
            secret[56 - 1] |= 0x80;

            uint[] s1 = new uint[14];
            // Decodes the clamped digest into 14 32-bit words, the scalar width used by all wide
            // scalar arithmetic here.
            FieldMath.DecodeScalar(ref s1, secret);

            // The output length is set again after each Initialize, so keep each
            // Initialize/SetOutputLength pair together.
            d.Initialize();
            d.SetOutputLength(912);
            d.Transform(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            // The nonce hash reads digest bytes 57..113, the part not decoded into the secret
            // scalar, after the prefix and context.
            d.Transform(secret, 57, 57, secret, 57);
            d.Process(msg, msgOff, msgLen);

            byte[] AD = CryptographyHelper.GetHashDigestBytes(d);
            uint[] AD2 = new uint[14];
            FieldMath.ReduceScalar(ref AD2, AD, AD.Length);
            FieldMath.ScalarMultiplyBase(A, AD2);
            // EncodePoint fills sig[0..56], which the challenge hash at line 383 reads. It has to run
            // first.
            FieldMath.EncodePoint(sig, A);

            d.Initialize();
            d.SetOutputLength(912);
            d.Transform(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            // The challenge hash reads the encoded nonce point sig[0..56], then pk, then the
            // message; VerifyWide hashes the same sequence.
            d.Transform(sig, 0, 57, sig, 0);
            d.Transform(pk, 0, 57, pk, 0);
            d.Process(msg, msgOff, msgLen);

            byte[] ADp = CryptographyHelper.GetHashDigestBytes(d);
            uint[] ADp2 = new uint[14];
            FieldMath.ReduceScalar(ref ADp2, ADp, ADp.Length);

            // AD2 is passed by ref and its content afterwards is the scalar that gets encoded, so
            // the nonce value is not available past this call.
            FieldMath.MultiplyAddScalar(ref AD2, 14, ADp2, 14, s1, 14, -1);

            byte[] x = new byte[56];
            // The 56 encoded scalar bytes go to sig[57..112]. sig[113] is then zeroed, because
            // VerifyWide rejects any signature whose last byte is nonzero.
            FieldMath.EncodeScalar(ref x, AD2, 56);
            System.Array.Copy(x, 0, sig, 57, 56);
            sig[113] = (byte)0x00;
        }
        /// <summary>
        /// Follows SignWideMessage, but always hashes with Ed448PrehashPrefix and feeds AA instead
        /// of msg. AA is either the caller's 64-byte digest or a SHAKE256 digest of the message.
        /// </summary>
        public static void SignWideWithContext(byte[] msg, int msgOff, int msgLen, bool prehashed, byte[] ctx, byte[] pk, byte[] sk, byte[] sig)
        {
            if (sk.Length != 57 || pk.Length != 57)
                throw new CryptoException(BadKeyLengthMessage);

            if (ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            if (sig.Length != WideSignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            WordQuintet A = new WordQuintet();

            byte[] AA;

            if (prehashed)
            {
                if (msgLen != SignatureLength)
                {
                    throw new CryptoException(BadHashLengthMessage);
                }
                AA = new byte[msgLen];
                System.Array.Copy(msg, msgOff, AA, 0, msgLen);
            }
            else
            {
                // A separate digest object hashes the message so d's state and output length are
                // untouched.
                Shake256Digest b = new Shake256Digest();
                b.SetOutputLength(512);
                AA = b.ComputeHashSegment(msg, msgOff, msgLen);
                b.Initialize();
            }

            Shake256Digest d = new Shake256Digest();
            d.SetOutputLength(912);
            byte[] secret = d.ComputeHashSegment(sk, 0, 57);
            secret[0] &= 0xFC;
            secret[56 - 1] |= 0x80;

            uint[] s1 = new uint[14];
            FieldMath.DecodeScalar(ref s1, secret);

            d.Initialize();
            d.SetOutputLength(912);
            d.Transform(Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0);
            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(secret, 57, 57, secret, 57);
            d.Process(AA, 0, AA.Length);
            byte[] AD = CryptographyHelper.GetHashDigestBytes(d);
            uint[] AD2 = new uint[14];
            FieldMath.ReduceScalar(ref AD2, AD, AD.Length);
            FieldMath.ScalarMultiplyBase(A, AD2);
            FieldMath.EncodePoint(sig, A);

            d.Initialize();
            d.SetOutputLength(912);
            d.Transform(Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, 57, sig, 0);
            d.Transform(pk, 0, 57, pk, 0);
            d.Process(AA, 0, AA.Length);

            byte[] ADp = CryptographyHelper.GetHashDigestBytes(d);
            uint[] ADp2 = new uint[14];
            FieldMath.ReduceScalar(ref ADp2, ADp, ADp.Length);
            FieldMath.MultiplyAddScalar(ref AD2, 14, ADp2, 14, s1, 14, -1);

            byte[] x = new byte[56];
            FieldMath.EncodeScalar(ref x, AD2, 56);
            System.Array.Copy(x, 0, sig, 57, 56);
            sig[113] = (byte)0x00;
        }
        /// <summary>
        /// Throws only on wrong lengths. A nonzero last byte, an undecodable public key or nonce
        /// point, or a refused scalar all return false. The checks short-circuit in that order.
        /// </summary>
        public static bool VerifyWide(byte[] msg, int msgOff, int msgLen, byte[] ctx, byte[] pk, byte[] sig)
        {
            if (pk.Length != 57)
                throw new CryptoException(BadPublicKeyLengthMessage);

            if (sig.Length != WideSignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            if (ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            WordQuintetB C = new WordQuintetB();
            WordQuintetB Cp = new WordQuintetB();
            WordQuintetB AG = new WordQuintetB();
            WordTripleHolder Z = new WordTripleHolder();
            WordQuintet s1 = new WordQuintet();
            WordQuintet s2 = new WordQuintet();
            if (sig[113] != 0 || !FieldMath.DecodePoint(ref s1, pk) || !FieldMath.DecodePoint(ref s2, sig))
            {
                return false;
            }

            // The scalar buffer is 57 bytes and includes sig[113], which the earlier check has
            // already required to be zero.
            byte[] offs = new byte[57];
            uint[] ADp2 = new uint[14];
            System.Array.Copy(sig, 57, offs, 0, 57);
            // The scalar half is taken from bytes 57..113. DecodeScalar returning 0 means it was refused, so
            // the signature fails.
            if (FieldMath.DecodeScalar(ref ADp2, offs) == 0)
            {
                return false;
            }

            Shake256Digest d = new Shake256Digest();
            d.SetOutputLength(912);
            // The challenge is rebuilt with the same prefix, context, nonce point, public key and
            // message as SignWideMessage.
            d.Transform(Ed448Prefix, 0, Ed448Prefix.Length, Ed448Prefix, 0);
            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, 57, sig, 0);
            d.Transform(pk, 0, 57, pk, 0);
            d.Process(msg, msgOff, msgLen);
            byte[] AD = CryptographyHelper.GetHashDigestBytes(d);
            uint[] AD2 = new uint[14];
            FieldMath.ReduceScalar(ref AD2, AD, AD.Length);
            uint[] sig2 = new uint[14];
            FieldMath.DecodeScalar(ref sig2, sig);

            // The final result is a comparison of two points after FieldMath.DoublePoint has run on both.
            // The bool from PointsEqual is returned directly.
            FieldMath.ScalarMultiplyBase(ref AG, ADp2, 448);
            // One side is built from the signature scalar alone via ScalarMultiplyBase. The other
            // is the decoded public key scaled by the challenge, with the decoded nonce point
            // added.
            FieldMath.ToQuintetB(ref C, s1);
            FieldMath.ScalarMultiply(ref C, AD2);
            FieldMath.ToQuintetB(ref Cp, s2);
            FieldMath.ToHolder(ref Z, Cp);
            FieldMath.AddPoint(ref C, Z);

            FieldMath.DoublePoint(AG);
            FieldMath.DoublePoint(C);
            return FieldMath.PointsEqual(C, AG);
        }
        /// <summary>
        /// Matches SignWideWithContext. A prehashed digest must be 64 bytes, but that length is
        /// only checked after the point and scalar decoding has succeeded.
        /// </summary>
        public static bool VerifyWideWithContext(byte[] msg, int msgOff, int msgLen, bool prehashed, byte[] ctx, byte[] pk, byte[] sig)
        {
            if (pk.Length != 57)
                throw new CryptoException(BadPublicKeyLengthMessage);

            if (sig.Length != WideSignatureLength)
                throw new CryptoException(BadSignatureLengthMessage);

            if (ctx.Length > 255)
                throw new CryptoException(BadContextLengthMessage);

            WordQuintetB C = new WordQuintetB();
            WordQuintetB Cp = new WordQuintetB();
            WordQuintetB AG = new WordQuintetB();
            WordTripleHolder Z = new WordTripleHolder();
            WordQuintet s1 = new WordQuintet();
            WordQuintet s2 = new WordQuintet();
            if (sig[113] != 0 || !FieldMath.DecodePoint(ref s1, pk) || !FieldMath.DecodePoint(ref s2, sig))
            {
                return false;
            }

            byte[] offs = new byte[57];
            uint[] ADp2 = new uint[14];
            System.Array.Copy(sig, 57, offs, 0, 57);
            if (FieldMath.DecodeScalar(ref ADp2, offs) == 0)
            {
                return false;
            }

            byte[] AA;

            if (prehashed)
            {
                if (msgLen != SignatureLength)
                {
                    throw new CryptoException(BadHashLengthMessage);
                }
                AA = new byte[msgLen];
                System.Array.Copy(msg, msgOff, AA, 0, msgLen);
            }
            else
            {
                // Produces the same SHAKE256 message digest as SignWideWithContext, with output
                // length 512, so both sides hash identical AA bytes.
                Shake256Digest b = new Shake256Digest();
                b.SetOutputLength(512);
                AA = b.ComputeHashSegment(msg, msgOff, msgLen);
                b.Initialize();

            }

            Shake256Digest d = new Shake256Digest();
            d.SetOutputLength(912);
            d.Transform(Ed448PrehashPrefix, 0, Ed448PrehashPrefix.Length, Ed448PrehashPrefix, 0);
            byte[] ctxLength = StringUtil2.ToBigEndian(ctx.Length);
            d.Transform(ctxLength, 0, ctxLength.Length, ctxLength, 0);
            d.Transform(ctx, 0, ctx.Length, ctx, 0);
            d.Transform(sig, 0, 57, sig, 0);
            d.Transform(pk, 0, 57, pk, 0);
            d.Process(AA, 0, AA.Length);
            byte[] AD = CryptographyHelper.GetHashDigestBytes(d);
            uint[] AD2 = new uint[14];
            FieldMath.ReduceScalar(ref AD2, AD, AD.Length);
            uint[] sig2 = new uint[14];
            FieldMath.DecodeScalar(ref sig2, sig);

            FieldMath.ScalarMultiplyBase(ref AG, ADp2, 448);
            FieldMath.ToQuintetB(ref C, s1);
            FieldMath.ScalarMultiply(ref C, AD2);
            FieldMath.ToQuintetB(ref Cp, s2);
            FieldMath.ToHolder(ref Z, Cp);
            FieldMath.AddPoint(ref C, Z);

            FieldMath.DoublePoint(AG);
            FieldMath.DoublePoint(C);
            return FieldMath.PointsEqual(C, AG);
        }
        /// <summary>
        /// Uses the same SHAKE256 digest and clamping as the wide signers, so the key written to pk
        /// matches the one they hash.
        /// </summary>
        public static void DeriveWidePublicKey(byte[] sk, byte[] pk)
        {
            if (sk.Length != 57 || pk.Length != 57)
                throw new CryptoException(BadKeyLengthMessage);

            WordQuintet point = new WordQuintet();
            uint[] s1=new uint[14];

            Shake256Digest d = new Shake256Digest();
            d.SetOutputLength(912);

            byte[] secret = d.ComputeHashSegment(sk, 0, 57);
            secret[0] &= 0xFC;
            secret[56 - 1] |= 0x80;
            FieldMath.DecodeScalar(ref s1, secret);
            FieldMath.ScalarMultiplyBase(point, s1);
            FieldMath.EncodePoint(pk, point);
        }
        /// <summary>
        /// Overwrites all 57 bytes of sk with random bytes, then derives pk.
        /// </summary>
        public static void GenerateWideKeyPair(byte[] pk, byte[] sk)
        {
            if (sk.Length != 57 || pk.Length != 57)
                throw new CryptoException(BadKeyLengthMessage);

            CryptographyHelper.CreateRandomNumberGenerator("RNG").GetBytes(sk);
            DeriveWidePublicKey(sk, pk);
        }
        /// <summary>
        /// The pk parameter receives the 144-byte expanded key, not a public key. The seed is
        /// copied to bytes 112..143 first. The hash of DerivePkLabel and the seed is reduced to a
        /// scalar and encoded at the front, and the XOverY ratio of the scalar times the base point
        /// is encoded into bytes 56..111.
        /// </summary>
        public static void ExpandSecretKey(byte[] sk, byte[] pk)
        {
            if (sk.Length != KeyLength || pk.Length != SecretKeyLength)
                throw new CryptoException(BadKeyLengthMessage);

            System.Array.Copy(sk, 0, pk, SecondHalfOffset, KeyLength);
            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");

            d.Transform(DerivePkLabel, 0, DerivePkLabel.Length, DerivePkLabel, 0);
            d.Process(sk, 0, sk.Length);
            byte[] dec = CryptographyHelper.GetHashDigestBytes(d);

            uint[] dec2 = new uint[14];
            FieldMath.ReduceScalar(ref dec2, dec, dec.Length);
            FieldMath.EncodeScalar(ref pk, dec2, 56);

            WordQuintetB T0 = new WordQuintetB();
            FieldMath.ScalarMultiplyBase(ref T0, dec2, 448);
            WordBlock T = new WordBlock();
            FieldMath.XOverY(ref T, T0);
            byte[] Tb = new byte[HalfWideKeyLength];
            FieldMath.EncodeElement(Tb, T);
            System.Array.Copy(Tb, 0, pk, WideCoordinateLength, HalfWideKeyLength);
        }
        /// <summary>
        /// Copies bytes 56..111 of the expanded key, the encoded element, into the 56-byte pk2.
        /// DeriveSharedSecret requires a 56-byte key of that form.
        /// </summary>
        public static void GetPublicHalf(byte[] pk, byte[] pk2)
        {
            if (pk.Length != SecretKeyLength)
                throw new CryptoException(BadSecretKeyLengthMessage);

            if (pk2.Length != WideCoordinateLength)
                throw new CryptoException(BadPublicKeyLengthMessage);

            System.Array.Copy(pk, HalfWideKeyLength, pk2, 0, WideCoordinateLength);
        }
        /// <summary>
        /// Writes a 112-byte signature from the 144-byte expanded key: sig[0..55] holds the encoded
        /// nonce element and sig[56..111] the scalar. Bytes beyond 112 are left untouched.
        /// </summary>
        public static void ComputeSignatureScalar(byte[] msg, int msgOff, int msgLen, byte[] sk, byte[] sig)
        {
            if (sk.Length != SecretKeyLength)
                throw new CryptoException(BadSecretKeyLengthMessage);

            if (sig.Length < SecondHalfOffset)
                throw new CryptoException(BadSignatureLengthMessage);

            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");
            byte[] bytes;
            uint[] Text = new uint[14];
            WordQuintetB TW = new WordQuintetB();
            WordBlock T = new WordBlock();
            uint[] T1 = new uint[14];
            uint[] h_ = new uint[14];

            // The expanded key's leading bytes must be accepted by DecodeScalar. Otherwise it throws instead
            // of producing a signature.
            if (FieldMath.DecodeScalar(ref T1, sk) == 0)
            {
                throw new CryptoException(InvalidSecretKeyMessage);
            }

            // The nonce hash reads the label, the seed at bytes 112..143, the message, and the
            // seed a second time.
            d.Transform(SignNonceLabel, 0, SignNonceLabel.Length, SignNonceLabel, 0);
            d.Transform(sk, SecondHalfOffset, KeyLength, sk, SecondHalfOffset);
            d.Transform(msg, msgOff, msgLen, msg, msgOff);
            d.Process(sk, SecondHalfOffset, KeyLength);
            bytes = CryptographyHelper.GetHashDigestBytes(d);

            FieldMath.ReduceScalar(ref Text, bytes, bytes.Length);
            FieldMath.ScalarMultiplyBase(ref TW, Text, 448);
            // The nonce point is doubled before its ratio is taken and encoded into Tb.
            FieldMath.DoublePoint(TW);
            FieldMath.XOverY(ref T, TW);
            byte[] Tb = new byte[WideCoordinateLength];
            FieldMath.EncodeElement(Tb, T);

            // The challenge hash reads the expanded key's element bytes 56..111, then Tb, then the
            // message. DeriveSharedSecret hashes the GetPublicHalf key, sig[0..55] and the
            // message, which are the same bytes when sig comes from here.
            d.Initialize();
            d.Transform(sk, WideCoordinateLength, WideCoordinateLength, sk, WideCoordinateLength);
            d.Transform(Tb, 0, Tb.Length, Tb, 0);
            d.Process(msg, msgOff, msgLen);
            bytes = CryptographyHelper.GetHashDigestBytes(d);

            FieldMath.ReduceScalar(ref h_, bytes, bytes.Length);
            // The challenge scalar is negated before being combined with the nonce and the scalar
            // T1 decoded from the expanded key.
            FieldMath.NegateScalar(ref h_, 14);
            FieldMath.MultiplyAddScalar(ref Text, 14, h_, 14, T1, 14, -1);

            // The value returned by AddMasked is passed as the final argument of ReduceScalar,
            // which finishes the 14-word scalar before encoding.
            uint AVV = (uint)FieldMath.AddMasked(ref Text, Text, 14, Text, 0, 14, -1);
            FieldMath.ReduceScalar(ref Text, 14, AVV);

            System.Array.Copy(Tb, 0, sig, 0, WideCoordinateLength);
            byte[] x = new byte[WideCoordinateLength];
            FieldMath.EncodeScalar(ref x, Text, WideCoordinateLength);

            System.Array.Copy(x, 0, sig, WideCoordinateLength, WideCoordinateLength);
        }

        /// <summary>
        /// Throws only on lengths. It returns false for an undecodable key element, scalar or
        /// signature element, or when DoubleFromXOverY returns 0. It returns true only when the
        /// recomputed element equals sig[0..55].
        /// </summary>
        public static bool DeriveSharedSecret(byte[] msg, int msgOff, int msgLen, byte[] pk, byte[] sig)
        {
            if (pk.Length != WideCoordinateLength)
                throw new CryptoException(BadPublicKeyLengthMessage);

            if (sig.Length < SecondHalfOffset)
                throw new CryptoException(BadSignatureLengthMessage);

            WordBlock T = new WordBlock();
            WordBlock Tr = new WordBlock();
            WordQuintetB x = new WordQuintetB();

            HashAlgorithmBase d = CryptographyHelper.CreateHashAlgorithm("SHA512");

            if (!FieldMath.DecodeElement(ref T, pk))
            {
                return false;
            }
            uint[] hR = new uint[14];
            uint[] TT = new uint[14];
            byte[] sig2 = new byte[56];
            // The scalar half is sig[56..111], copied out on its own so DecodeScalar sees exactly 56 bytes.
            System.Array.Copy(sig, WideCoordinateLength, sig2, 0, WideCoordinateLength);

            if (FieldMath.DecodeScalar(ref hR, sig2) == 0)
            {
                return false;
            }
            // Rebuilds the challenge from the key element, sig[0..55] and the message, the same
            // order ComputeSignatureScalar hashes.
            d.Transform(pk, 0, pk.Length, pk, 0);
            d.Transform(sig, 0, WideCoordinateLength, sig, 0);
            d.Process(msg, msgOff, msgLen);
            byte[] bytes = CryptographyHelper.GetHashDigestBytes(d);
            FieldMath.ReduceScalar(ref TT, bytes, bytes.Length);

            // DecodeElement reads from the start of sig, the encoded nonce element that the
            // recomputed value must match.
            if (!FieldMath.DecodeElement(ref Tr, sig))
            {
                return false;
            }

            if (FieldMath.DoubleFromXOverY(ref x, T) == 0)
            {
                return false;
            }
            // Combines the point from the public element with the challenge and the signature
            // scalar. T is then overwritten with the result's ratio for comparison.
            FieldMath.DoubleScalarMultiply(x, TT, 446, hR, 446);
            FieldMath.XOverY(ref T, x);
            // AreEqual reports a match as nonzero.
            return FieldMath.AreEqual(Tr, T) != 0 ? true : false;
        }
        /// <summary>
        /// With check false, only lengths are validated. Each present key must be 32 or 57 bytes,
        /// both must have the same length, and at least one must be non-empty. For example, a null
        /// pk with a 32-byte sk returns true, while a 32-byte pk with a 57-byte sk returns false.
        /// With check true and both keys present, pk must also equal the key derived from sk.
        /// </summary>
        public static bool ValidateKeyPair(byte[] pk, byte[] sk, bool check)
        {
            bool valid = true;
            bool hasPublic = (pk != null && pk.Length != 0);
            bool hasSecret = (sk != null && sk.Length != 0);
            if (!hasPublic && !hasSecret)
            {
                valid = false;
            }
            if (hasPublic)
            {
                valid = valid && (pk.Length == KeyLength || pk.Length == 57);
            }
            if (hasSecret)
            {
                valid = valid && (sk.Length == KeyLength || sk.Length == 57);
                if (hasPublic)
                {
                    valid = valid && sk.Length == pk.Length;
                }
            }
            if (valid && check && hasPublic && hasSecret)
            {
                if (pk.Length == KeyLength)
                {
                    byte[] derived = new byte[KeyLength];
                    DerivePublicKey(sk, derived);
                    valid = StringUtil2.BytesEqual(pk, derived);
                }
                else if (pk.Length == 57)
                {
                    byte[] derivedWide = new byte[57];
                    DeriveWidePublicKey(sk, derivedWide);
                    valid = StringUtil2.BytesEqual(pk, derivedWide);
                }
                else
                {
                    valid = false;
                }
            }

            return valid;
        }
        /// <summary>
        /// A 32-byte sk takes the narrow path and any other length takes the wide path, where
        /// DeriveWidePublicKey throws unless sk is 57 bytes; a 40-byte sk therefore throws
        /// BadKeyLengthMessage.
        /// </summary>
        public static byte[] DerivePublicKeyBytes(byte[] sk)
        {
            byte[] pk;
            if (sk.Length == KeyLength)
            {
                pk = new byte[KeyLength];
                DerivePublicKey(sk, pk);
            }
            else
            {
                pk = new byte[57];
                DeriveWidePublicKey(sk, pk);
            }
            return pk;
        }
    }

}
