/*
 * Signs and verifies messages for two key sizes: 32-byte keys with 64-byte signatures, and 57-byte
 * keys with 114-byte signatures. It also creates, derives and checks key pairs for both sizes.
 * Each signing method hashes the private key and clamps bits of the digest into a secret scalar.
 * It then hashes the digest's upper half with the message to get a nonce, which FieldArithmetic
 * turns into the signature's first part, and hashes that part, the public key and the message into
 * a challenge that is combined with scalar and nonce into the rest. Verify methods rebuild the
 * same challenge and check it against the public key, so signer and verifier must feed identical
 * bytes in identical order. Context variants put a prefix array, the context length and the
 * context ahead of every hash, and one hash object is reused inside each method, with a reset
 * between passes.
 */
using System;
using System.Text;
namespace DataAccess
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// All members are static, and the only shared state is the set of static fields filled once by
    /// the static constructor and only read afterwards.
    /// </summary>
    internal sealed class Ed25519Signer
    {
        /// <summary>
        /// Text passed to every CryptographicException thrown here. Context-length failures use
        /// MessageErrorMessage, and a wrong prehash length uses ScalarErrorMessage.
        /// </summary>
        public static string LengthErrorMessage;
        public static string KeyErrorMessage;
        public static string ContextErrorMessage;
        public static string SignatureErrorMessage;
        public static string ScalarErrorMessage;
        public static string MessageErrorMessage;
        public static string InitErrorMessage;
        /// <summary>
        /// Domain prefixes hashed first in the context-bearing paths. Dom2Prefix serves
        /// SignDetachedCore/VerifyDetached and Dom4Prefix serves ComputeChallenge/VerifyPoint. The
        /// Prehash arrays are used by the prehash-capable methods whether or not prehashed is set.
        /// </summary>
        private static byte[] Dom2Prefix;
        private static byte[] Dom2PrehashPrefix;
        private static byte[] Dom4Prefix;
        private static byte[] Dom4PrehashPrefix;
        private static byte[] DerivePublicKeyLabel;
        private static byte[] SignNonceLabel;

        /// <summary>
        /// Signs data[offset..offset+count) with a 32-byte key pair and no context. It writes the
        /// encoded nonce point into signature[0..32) and the combined scalar into
        /// signature[32..64). A buffer longer than 64 bytes is accepted, and bytes past 64 are left
        /// as they were.
        /// </summary>
        public static void SignDetached(byte[] data, int offset, int count, byte[] publicKey, byte[] privateKey, byte[] signature)
        {
            EntryHolder point;
            byte[] scalar;
            byte[] nonce;
            byte[] challenge;
            HashAlgorithm hash;
            // Both length checks run before any hashing, so a rejected call leaves signature
            // unchanged.
            if ((privateKey.Length != 0x20) || (publicKey.Length != 0x20))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            if (signature.Length < 0x40)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            point = new EntryHolder();
            // This one hash object serves the key digest, the nonce pass and the challenge pass in
            // turn.
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511218, 'u', 8));
            // The private-key digest is split: its first 32 bytes become the clamped scalar, and
            // its next 32 bytes are only used as nonce input.
            scalar = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, privateKey, 0, privateKey.Length, 386, 'Ǳ');
            // Clamping clears the three low bits of byte 0, clears the top bit of byte 31 and sets
            // the bit below it. For example, 0xFF in both bytes becomes 0xF8 and 0x7F.
            scalar[0] = (byte) (scalar[0] & 0xf8);
            scalar[0x1f] = (byte) ((scalar[0x1f] & 0x3f) | 0x40);
            // The reset keeps the private-key digest from carrying into the nonce hash.
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 35, '\'');
            // The nonce depends only on the upper half of the key digest and the message, so the
            // same key and message always give the same nonce and the same signature.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, scalar, 0x20, 0x20, scalar, 0x20, 'ɀ', 638);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 878, 881);
            nonce = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            // The nonce is reduced before the base multiplication, and its encoded point must land
            // in signature[0..32) before the challenge pass, which reads those bytes back.
            FieldArithmetic.ReduceScalar(nonce);
            FieldArithmetic.ScalarMultiplyBase(ref point, nonce);
            FieldArithmetic.EncodePoint(signature, point);
            // The challenge pass hashes the signature's first 32 bytes, then the public key, then
            // the message. VerifySignature hashes the same three items in the same order.
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 657, 'ʕ');
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x20, signature, 0, '\a', 57);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x20, publicKey, 0, 'ϴ', 970);
            // TransformFinalBlock feeds the message and closes the hash in one call, so
            // ComputeHashBytes can read the finished digest.
            hash.TransformFinalBlock(data, offset, count);
            challenge = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(challenge);
            // The second half of the signature is written at offset 32 from the reduced challenge,
            // the clamped scalar and the nonce, which completes the 64 bytes.
            FieldArithmetic.MultiplyAddScalars(signature, 0x20, challenge, scalar, nonce);
        }

        /// <summary>
        /// Same flow as SignDetached, but every hash pass starts with Dom2Prefix, the encoded
        /// context length and the context bytes. The context must be 1 to 255 bytes, and
        /// VerifyDetached must be given the same context.
        /// </summary>
        public static void SignDetachedCore(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
        {
            EntryHolder point;
            byte[] scalar;
            byte[] contextLength;
            byte[] nonce;
            byte[] challenge;
            HashAlgorithm hash;
            if ((privateKey.Length != 0x20) || (publicKey.Length != 0x20))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            // An empty context is rejected here, unlike SignWithContext, which accepts length 0.
            // Lengths 1 and 255 pass, while 0 and 256 throw MessageErrorMessage.
            if ((context.Length == 0) || (context.Length > 0xff))
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            if (signature.Length < 0x40)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            point = new EntryHolder();
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511225, 'S', 3));
            // The private-key digest comes from HashBytes rather than ComputeDigest. Its upper 32
            // bytes still feed the nonce, and the lower 32 are clamped as in SignDetached.
            scalar = (byte[]) MelmeTro.Formatters.md5hash.HashBytes<HashAlgorithm>(hash, privateKey, 714, 666);
            scalar[0] = (byte) (scalar[0] & 0xf8);
            scalar[0x1f] = (byte) ((scalar[0x1f] & 0x3f) | 0x40);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 357, 'š');
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom2Prefix, 0, Dom2Prefix.Length, Dom2Prefix, 0, 'ý', 195);
            // contextLength is computed once and fed into both the nonce pass and the challenge
            // pass, so both passes carry identical prefix bytes.
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ʛ', 677);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, '\u0319', 807);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, scalar, 0x20, 0x20, scalar, 0x20, 'ƫ', 405);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 532, 523);
            nonce = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(nonce);
            FieldArithmetic.ScalarMultiplyBase(ref point, nonce);
            FieldArithmetic.EncodePoint(signature, point);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 521, 'ȍ');
            // The challenge pass repeats the full prefix, length and context before the first 32
            // signature bytes, the public key and the message, which is exactly the order
            // VerifyDetached uses.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom2Prefix, 0, Dom2Prefix.Length, Dom2Prefix, 0, 'ɮ', 592);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ˎ', 752);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'ɳ', 589);
            hash.TransformBlock(signature, 0, 0x20, signature, 0);
            hash.TransformBlock(publicKey, 0, 0x20, publicKey, 0);
            hash.TransformFinalBlock(data, offset, count);
            challenge = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(challenge);
            FieldArithmetic.MultiplyAddScalars(signature, 0x20, challenge, scalar, nonce);
        }

        /// <summary>
        /// Signs with a 0 to 255-byte context, hashing a 64-byte message digest instead of the raw
        /// data. With prehashed set, data must already be that digest; otherwise it is computed
        /// here. Dom2PrehashPrefix is used in both cases, so VerifyWithContext must be called with
        /// the same flag and context.
        /// </summary>
        public static void SignWithContext(byte[] data, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
        {
            EntryHolder point;
            byte[] message;
            byte[] scalar;
            byte[] contextLength;
            byte[] nonce;
            byte[] challenge;
            HashAlgorithm hash;
            if ((privateKey.Length != 0x20) || (publicKey.Length != 0x20))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            if (context.Length > 0xff)
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            if (signature.Length < 0x40)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            point = new EntryHolder();
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511226, 'Ñ', 0));
            if (prehashed)
            {
                // A prehashed input must be exactly 64 bytes. For example, count 32 throws
                // ScalarErrorMessage even though it would hash without error.
                if (count != 0x40)
                {
                    throw new CryptographicException(ScalarErrorMessage);
                }
                // The copy means every later pass reads message and never touches the caller's
                // data array again.
                message = new byte[count];
                ByteArrayBridge.CopyBytes<Array, Array>(data, offset, message, 0, count, 418, 485);
            }
            else
            {
                // The digest of the raw data becomes the message, and the reset is needed because
                // the same hash object then digests the private key.
                message = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, data, offset, count, 177, 'Â');
                MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 832, '\u0344');
            }
            // From here on only message enters the hashes, so both branches produce signatures
            // over the same kind of 64-byte input.
            scalar = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, privateKey, 0, privateKey.Length, 863, '\u032C');
            scalar[0] = (byte) (scalar[0] & 0xf8);
            scalar[0x1f] = (byte) ((scalar[0x1f] & 0x3f) | 0x40);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 270, 'Ċ');
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom2PrehashPrefix, 0, Dom2PrehashPrefix.Length, Dom2PrehashPrefix, 0, 'Ɛ', 430);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'Ȱ', 526);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'ŧ', 345);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, scalar, 0x20, 0x20, scalar, 0x20, '~', 64);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, message, 0, message.Length, 447, 416);
            nonce = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(nonce);
            FieldArithmetic.ScalarMultiplyBase(ref point, nonce);
            FieldArithmetic.EncodePoint(signature, point);
            // The challenge pass covers prefix, context length, context, the first 32 signature
            // bytes, the public key and the message, matching VerifyWithContext's order.
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 603, 'ɟ');
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom2PrehashPrefix, 0, Dom2PrehashPrefix.Length, Dom2PrehashPrefix, 0, 'î', 208);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'L', 114);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'Ø', 230);
            hash.TransformBlock(signature, 0, 0x20, signature, 0);
            hash.TransformBlock(publicKey, 0, 0x20, publicKey, 0);
            hash.TransformFinalBlock(message, 0, message.Length);
            challenge = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(challenge);
            FieldArithmetic.MultiplyAddScalars(signature, 0x20, challenge, scalar, nonce);
        }

        /// <summary>
        /// Checks a 64-byte signature over data with a 32-byte public key and no context. Wrong
        /// array lengths throw, while a signature or key that fails the encoding checks returns
        /// false. The challenge is rebuilt from the signature's first half and combined with the
        /// decoded key and the second half, and the result must re-encode to the signature's first
        /// 32 bytes.
        /// </summary>
        public static bool VerifySignature(byte[] data, int offset, int count, byte[] publicKey, byte[] signature)
        {
            EntryHolder publicPoint;
            IndexHolder result;
            byte[] s;
            byte[] challenge;
            byte[] encoded;
            HashAlgorithm hash;
            int index;
            if (publicKey.Length != 0x20)
            {
                throw new CryptographicException(KeyErrorMessage);
            }
            if (signature.Length != 0x40)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            publicPoint = new EntryHolder();
            result = new IndexHolder();
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511231, '\u0091', 5));
            // The top three bits of byte 63 must be clear. For example, 0x1F passes and 0x20 or
            // above returns false before the key is even decoded.
            if ((signature[0x3f] & 0xe0) != 0)
            {
                return false;
            }
            // A public key that does not decode to a point gives false rather than an exception.
            if (!FieldArithmetic.DecodePublicPoint(ref publicPoint, publicKey))
            {
                return false;
            }
            // s holds the signature's second half, bytes 32..63, and the first half stays in
            // signature for hashing and the final comparison.
            s = new byte[0x20];
            ByteArrayBridge.CopyBytes<Array, Array>(signature, 0x20, s, 0, 0x20, 704, 647);
            // The hash is fresh here, so no reset is needed before the challenge pass. Its input
            // order must stay identical to SignDetached's challenge pass.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x20, signature, 0, 'Ĉ', 310);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x20, publicKey, 0, 'φ', 1016);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 1009, 1006);
            challenge = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(challenge);
            // DoubleScalarMultiply combines the challenge, the public point and s, and the
            // projective result is encoded into 32 bytes for comparison.
            FieldArithmetic.DoubleScalarMultiply(ref result, challenge, publicPoint, s);
            encoded = new byte[0x20];
            FieldArithmetic.EncodeProjective(encoded, result);
            // Returns false at the first differing byte and true only when all 32 bytes equal the
            // signature's first half.
            for (index = 0; index < 0x20; index++)
            {
                if (encoded[index] != signature[index])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies signatures made by SignDetachedCore. The context must again be 1 to 255 bytes,
        /// and every challenge pass starts with Dom2Prefix, the encoded context length and the
        /// context.
        /// </summary>
        public static bool VerifyDetached(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] signature)
        {
            EntryHolder publicPoint;
            IndexHolder result;
            byte[] s;
            byte[] contextLength;
            byte[] challenge;
            byte[] encoded;
            HashAlgorithm hash;
            int index;
            if (publicKey.Length != 0x20)
            {
                throw new CryptographicException(KeyErrorMessage);
            }
            if (signature.Length != 0x40)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            // An empty or oversize context throws here instead of returning false, and this check
            // runs after the key and signature length checks.
            if ((context.Length == 0) || (context.Length > 0xff))
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            publicPoint = new EntryHolder();
            result = new IndexHolder();
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511225, '\u001F', 3));
            if ((signature[0x3f] & 0xe0) != 0)
            {
                return false;
            }
            if (!FieldArithmetic.DecodePublicPoint(ref publicPoint, publicKey))
            {
                return false;
            }
            s = new byte[0x20];
            ByteArrayBridge.CopyBytes<Array, Array>(signature, 0x20, s, 0, 0x20, 290, 357);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            // The prefix, context length and context go in before the first 32 signature bytes,
            // the public key and the message, which is the order SignDetachedCore uses.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom2Prefix, 0, Dom2Prefix.Length, Dom2Prefix, 0, '\u01C0', 510);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'Ǟ', 480);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'Ȥ', 538);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x20, signature, 0, 'ą', 315);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x20, publicKey, 0, 'ˣ', 733);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 377, 358);
            challenge = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(challenge);
            FieldArithmetic.DoubleScalarMultiply(ref result, challenge, publicPoint, s);
            encoded = new byte[0x20];
            FieldArithmetic.EncodeProjective(encoded, result);
            for (index = 0; index < 0x20; index++)
            {
                if (encoded[index] != signature[index])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies signatures made by SignWithContext, with the same prehashed rules and a context
        /// of 0 to 255 bytes. The hash is created only after the encoding checks pass, so a
        /// rejected signature or key returns without hashing.
        /// </summary>
        public static bool VerifyWithContext(byte[] data, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] signature)
        {
            EntryHolder publicPoint;
            IndexHolder result;
            byte[] message;
            byte[] s;
            byte[] contextLength;
            byte[] challenge;
            byte[] encoded;
            HashAlgorithm hash;
            int index;
            if (publicKey.Length != 0x20)
            {
                throw new CryptographicException(KeyErrorMessage);
            }
            if (signature.Length != 0x40)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            if (context.Length > 0xff)
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            publicPoint = new EntryHolder();
            result = new IndexHolder();
            if ((signature[0x3f] & 0xe0) != 0)
            {
                return false;
            }
            if (!FieldArithmetic.DecodePublicPoint(ref publicPoint, publicKey))
            {
                return false;
            }
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511224, 'R', 2));
            if (prehashed)
            {
                // A prehashed input other than exactly 64 bytes throws ScalarErrorMessage, as in
                // the signer.
                if (count != 0x40)
                {
                    throw new CryptographicException(ScalarErrorMessage);
                }
                message = new byte[count];
                ByteArrayBridge.CopyBytes<Array, Array>(data, offset, message, 0, count, 339, 276);
            }
            else
            {
                // Computing the digest here, then resetting, gives the same message the signer
                // hashed when prehashed was false.
                message = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, data, offset, count, 893, '\u030E');
                MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 139, '\u008F');
            }
            s = new byte[0x20];
            ByteArrayBridge.CopyBytes<Array, Array>(signature, 0x20, s, 0, 0x20, 611, 548);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            // Dom2PrehashPrefix is used for both branches, matching SignWithContext.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom2PrehashPrefix, 0, Dom2PrehashPrefix.Length, Dom2PrehashPrefix, 0, '\u02BC', 642);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'd', 90);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'ɺ', 580);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x20, signature, 0, 'ʯ', 657);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x20, publicKey, 0, 'Ά', 952);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, message, 0, message.Length, 789, 778);
            challenge = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            FieldArithmetic.ReduceScalar(challenge);
            FieldArithmetic.DoubleScalarMultiply(ref result, challenge, publicPoint, s);
            encoded = new byte[0x20];
            FieldArithmetic.EncodeProjective(encoded, result);
            for (index = 0; index < 0x20; index++)
            {
                if (encoded[index] != signature[index])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Derives the 32-byte public key from a 32-byte private key, overwriting publicKey and
        /// leaving privateKey unchanged. It uses the same digest and clamping as the signing
        /// methods, so the key it writes matches the scalar they sign with.
        /// </summary>
        public static void DeriveScalar(byte[] privateKey, byte[] publicKey)
        {
            EntryHolder point;
            byte[] scalar;
            HashAlgorithm hash;
            if ((privateKey.Length != 0x20) || (publicKey.Length != 0x20))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            point = new EntryHolder();
            hash = (HashAlgorithm) CryptoHelpers.CreateHash(MelmeTro.Formatters.toitalic.GetString(991511226, 'Ø', 0));
            scalar = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, privateKey, 0, privateKey.Length, 268, 'ſ');
            scalar[0] = (byte) (scalar[0] & 0xf8);
            scalar[0x1f] = (byte) ((scalar[0x1f] & 0x3f) | 0x40);
            // The clamped digest is passed to the base multiplication, and the encoded point
            // becomes the public key.
            FieldArithmetic.ScalarMultiplyBase(ref point, scalar);
            FieldArithmetic.EncodePoint(publicKey, point);
        }

        /// <summary>
        /// Fills privateKey with random bytes and then derives the matching publicKey. The public
        /// key is the first argument here but the second in DeriveScalar, and both arrays must be
        /// 32 bytes.
        /// </summary>
        public static void FillRandom(byte[] publicKey, byte[] privateKey)
        {
            if ((privateKey.Length != 0x20) || (publicKey.Length != 0x20))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            RandomNumberGenerator random = (RandomNumberGenerator) CryptoHelpers.CreateRng(ResponseParser.DecodeStringFromTable(2, 851925190, '\u001C'));
            NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(random, privateKey, 239, 159);
            // Deriving must come after the random fill, or the public key would belong to the old
            // private-key bytes.
            DeriveScalar(privateKey, publicKey);
        }

        /// <summary>
        /// Produces a complete 114-byte signature for 57-byte keys with a 0 to 255-byte context,
        /// using Dom4Prefix and the raw data. Bytes 0..56 hold the encoded nonce point, bytes
        /// 57..112 the 56-byte combined scalar, and byte 113 is zero. That is 57 + 56 + 1 = 114
        /// bytes, the layout VerifyPoint reads.
        /// </summary>
        public static void ComputeChallenge(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
        {
            uint[] scalarWords;
            uint[] nonce;
            uint[] challenge;
            DescriptorHolder point;
            byte[] scalar;
            byte[] contextLength;
            byte[] nonceHash;
            byte[] challengeHash;
            byte[] encoded;
            Sha512Variant hash;
            // Lengths are exact here: 57 for both keys and 114 for the signature. This differs
            // from the 32-byte path, which accepts a longer signature buffer.
            if ((privateKey.Length != 0x39) || (publicKey.Length != 0x39))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            if (context.Length > 0xff)
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            if (signature.Length != 0x72)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            point = new DescriptorHolder();
            hash = new Sha512Variant();
            // The same SetHashSize(912) call is repeated after every reset below, so each digest
            // in this method is taken with the same setting.
            hash.SetHashSize(912);
            scalar = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, privateKey, 0, 0x39, 546, 'ɑ');
            // Clamping clears the two low bits of byte 0 and sets the top bit of byte 55. For
            // example, 0x03 becomes 0x00 and 0x00 becomes 0x80.
            scalar[0] = (byte) (scalar[0] & 0xfc);
            scalar[0x37] = (byte) (scalar[0x37] | 0x80);
            // Fourteen 32-bit words hold 56 bytes, the same size as the encoded S written at the
            // end.
            scalarWords = new uint[14];
            FieldArithmetic.LoadWordChecked(ref scalarWords, scalar);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 789, '\u0311');
            hash.SetHashSize(912);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom4Prefix, 0, Dom4Prefix.Length, Dom4Prefix, 0, '¯', 145);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ľ', 256);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'Ī', 276);
            // The nonce pass hashes the digest's second 57 bytes, offsets 57..113, after the
            // prefix, context length and context, followed by the message.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, scalar, 0x39, 0x39, scalar, 0x39, 'Έ', 950);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 564, 555);
            nonceHash = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            nonce = new uint[14];
            // The whole nonce digest is packed and reduced into 14 words, then ExpandKeyBits and
            // EncodeScalarOutput write the point into the signature's first 57 bytes.
            FieldArithmetic.PackBytesAndReduce(ref nonce, nonceHash, nonceHash.Length);
            FieldArithmetic.ExpandKeyBits(point, nonce);
            FieldArithmetic.EncodeScalarOutput(signature, point);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 111, 'k');
            hash.SetHashSize(912);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom4Prefix, 0, Dom4Prefix.Length, Dom4Prefix, 0, 'v', 72);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, '°', 142);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, '\u01C3', 509);
            // The challenge pass reads back those 57 signature bytes, then the 57-byte public key
            // and the message, matching VerifyPoint's order.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x39, signature, 0, 'X', 102);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x39, publicKey, 0, '¢', 156);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 590, 593);
            challengeHash = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            challenge = new uint[14];
            FieldArithmetic.PackBytesAndReduce(ref challenge, challengeHash, challengeHash.Length);
            // ProcessWords combines nonce, challenge and scalar, each 14 words, and writes the
            // result back into nonce, which is why nonce is passed by ref.
            FieldArithmetic.ProcessWords(ref nonce, 14, challenge, 14, scalarWords, 14, -1);
            encoded = new byte[0x38];
            FieldArithmetic.UnpackWordsToBytes(ref encoded, nonce, 0x38);
            // The 56 result bytes go to offsets 57..112, and byte 113 is set to zero, since
            // VerifyPoint rejects any other value there.
            System.Array.Copy(encoded, 0, signature, 0x39, 0x38);
            signature[0x71] = 0;
        }

        /// <summary>
        /// Like ComputeChallenge but hashes a 64-byte message digest and uses Dom4PrehashPrefix in
        /// both branches. With prehashed set, data must already be 64 bytes; otherwise the digest
        /// is computed here with SetHashSize(512).
        /// </summary>
        public static void SignExtendedWithContext(byte[] data, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] privateKey, byte[] signature)
        {
            uint[] scalarWords;
            uint[] nonce;
            uint[] challenge;
            DescriptorHolder point;
            byte[] message;
            byte[] scalar;
            byte[] contextLength;
            byte[] nonceHash;
            byte[] challengeHash;
            byte[] encoded;
            Sha512Variant hash;
            if ((privateKey.Length != 0x39) || (publicKey.Length != 0x39))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            if (context.Length > 0xff)
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            if (signature.Length != 0x72)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            point = new DescriptorHolder();
            hash = new Sha512Variant();
            if (prehashed)
            {
                if (count != 0x40)
                {
                    // A prehashed count other than 64 throws ScalarErrorMessage before any
                    // hashing.
                    throw new CryptographicException(ScalarErrorMessage);
                }
                message = new byte[count];
                ByteArrayBridge.CopyBytes<Array, Array>(data, offset, message, 0, count, 535, 592);
            }
            else
            {
                // This size setting is used only for the message digest, and VerifyContext sets
                // the same value in its matching branch.
                hash.SetHashSize(512);
                message = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, data, offset, count, 332, 'Ŀ');
            }
            // The reset runs after both branches, and SetHashSize(912) is applied again before the
            // private-key digest.
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 269, 'ĉ');
            hash.SetHashSize(912);
            scalar = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, privateKey, 0, 0x39, 148, 'ç');
            scalar[0] = (byte) (scalar[0] & 0xfc);
            scalar[0x37] = (byte) (scalar[0x37] | 0x80);
            scalarWords = new uint[14];
            FieldArithmetic.LoadWordChecked(ref scalarWords, scalar);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 894, '\u037A');
            hash.SetHashSize(912);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom4PrehashPrefix, 0, Dom4PrehashPrefix.Length, Dom4PrehashPrefix, 0, 'ά', 914);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, '\\', 98);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'ǥ', 475);
            // The nonce pass hashes the upper 57 bytes of the key digest, followed by message
            // rather than the raw data.
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, scalar, 0x39, 0x39, scalar, 0x39, 'κ', 900);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, message, 0, message.Length, 531, 524);
            nonceHash = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            nonce = new uint[14];
            FieldArithmetic.PackBytesAndReduce(ref nonce, nonceHash, nonceHash.Length);
            FieldArithmetic.ExpandKeyBits(point, nonce);
            FieldArithmetic.EncodeScalarOutput(signature, point);
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 420, 'Ơ');
            hash.SetHashSize(912);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom4PrehashPrefix, 0, Dom4PrehashPrefix.Length, Dom4PrehashPrefix, 0, '\u0304', 826);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, '\u01C1', 511);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'ś', 357);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x39, signature, 0, 'Ϡ', 990);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x39, publicKey, 0, 'ȿ', 513);
            // TransformFinalBlock closes the challenge pass with message, after the prefix,
            // context length, context, the signature's first 57 bytes and the public key.
            hash.TransformFinalBlock(message, 0, message.Length);
            challengeHash = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            challenge = new uint[14];
            FieldArithmetic.PackBytesAndReduce(ref challenge, challengeHash, challengeHash.Length);
            FieldArithmetic.ProcessWords(ref nonce, 14, challenge, 14, scalarWords, 14, -1);
            encoded = new byte[0x38];
            FieldArithmetic.UnpackWordsToBytes(ref encoded, nonce, 0x38);
            System.Array.Copy(encoded, 0, signature, 0x39, 0x38);
            signature[0x71] = 0;
        }

        /// <summary>
        /// Verifies a 114-byte signature from ComputeChallenge against a 57-byte public key and a 0
        /// to 255-byte context. Length problems throw. A nonzero final byte, a point that fails to
        /// decode, or an s part rejected by LoadWordChecked returns false.
        /// </summary>
        public static bool VerifyPoint(byte[] data, int offset, int count, byte[] context, byte[] publicKey, byte[] signature)
        {
            MethodHolder left;
            MethodHolder right;
            MethodHolder expected;
            TransformPool pool;
            DescriptorHolder publicPoint;
            DescriptorHolder signaturePoint;
            byte[] sBytes;
            uint[] sWords;
            uint[] challenge;
            uint[] signatureWords;
            byte[] contextLength;
            byte[] challengeHash;
            Sha512Variant hash;
            if (publicKey.Length != 0x39)
            {
                throw new CryptographicException(KeyErrorMessage);
            }
            if (signature.Length != 0x72)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            if (context.Length > 0xff)
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            left = new MethodHolder();
            right = new MethodHolder();
            expected = new MethodHolder();
            pool = new TransformPool();
            publicPoint = new DescriptorHolder();
            signaturePoint = new DescriptorHolder();
            // The zero check on byte 113 runs before any decoding, so a signature with any other
            // value there is rejected cheaply.
            if (signature[0x71] != 0)
            {
                return false;
            }
            if (!FieldArithmetic.DecodePoint(ref publicPoint, publicKey))
            {
                return false;
            }
            // The signature point is decoded from the signature's leading bytes, the part the
            // signer produced with EncodeScalarOutput.
            if (!FieldArithmetic.DecodePoint(ref signaturePoint, signature))
            {
                return false;
            }
            // sBytes takes bytes 57..113, which include the final byte already checked to be zero.
            sBytes = new byte[0x39];
            sWords = new uint[14];
            ByteArrayBridge.CopyBytes<Array, Array>(signature, 0x39, sBytes, 0, 0x39, 198, 129);
            // A zero return from LoadWordChecked rejects the signature before any hashing.
            if (FieldArithmetic.LoadWordChecked(ref sWords, sBytes) == 0)
            {
                return false;
            }
            // The challenge pass uses Dom4Prefix, context length, context, the first 57 signature
            // bytes, the public key and the data, mirroring ComputeChallenge.
            hash = new Sha512Variant();
            hash.SetHashSize(912);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom4Prefix, 0, Dom4Prefix.Length, Dom4Prefix, 0, '\u01C2', 508);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ƴ', 394);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, 'h', 86);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x39, signature, 0, 'ƣ', 413);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x39, publicKey, 0, 'Ü', 226);
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, offset, count, 115, 108);
            challengeHash = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            challenge = new uint[14];
            FieldArithmetic.PackBytesAndReduce(ref challenge, challengeHash, challengeHash.Length);
            signatureWords = new uint[14];
            FieldArithmetic.LoadWordChecked(ref signatureWords, signature);
            // expected is built from s. left starts from the public point and is processed with
            // the challenge. right comes from the signature point and is folded through pool into
            // left by LadderFirstStep.
            FieldArithmetic.DecryptBlock(ref expected, sWords, 448);
            FieldArithmetic.ComputeProduct(ref left, publicPoint);
            FieldArithmetic.ProcessBlock(ref left, challenge);
            FieldArithmetic.ComputeProduct(ref right, signaturePoint);
            FieldArithmetic.ModularMultiply(ref pool, right);
            FieldArithmetic.LadderFirstStep(ref left, pool);
            // Both sides are reduced before HasCommonBits compares them, so the comparison sees
            // the reduced forms.
            FieldArithmetic.ReduceProjective(expected);
            FieldArithmetic.ReduceProjective(left);
            return FieldArithmetic.HasCommonBits(left, expected);
        }

        /// <summary>
        /// Verifies signatures from SignExtendedWithContext. It takes the same prehashed flag and
        /// context, uses Dom4PrehashPrefix, and applies the same zero-byte, decoding and s checks
        /// as VerifyPoint.
        /// </summary>
        public static bool VerifyContext(byte[] data, int offset, int count, bool prehashed, byte[] context, byte[] publicKey, byte[] signature)
        {
            MethodHolder left;
            MethodHolder right;
            MethodHolder expected;
            TransformPool pool;
            DescriptorHolder publicPoint;
            DescriptorHolder signaturePoint;
            byte[] sBytes;
            uint[] sWords;
            uint[] challenge;
            uint[] signatureWords;
            byte[] message;
            byte[] contextLength;
            byte[] challengeHash;
            Sha512Variant hash;
            if (publicKey.Length != 0x39)
            {
                throw new CryptographicException(KeyErrorMessage);
            }
            if (signature.Length != 0x72)
            {
                throw new CryptographicException(SignatureErrorMessage);
            }
            if (context.Length > 0xff)
            {
                throw new CryptographicException(MessageErrorMessage);
            }
            left = new MethodHolder();
            right = new MethodHolder();
            expected = new MethodHolder();
            pool = new TransformPool();
            publicPoint = new DescriptorHolder();
            signaturePoint = new DescriptorHolder();
            if (signature[0x71] != 0)
            {
                return false;
            }
            if (!FieldArithmetic.DecodePoint(ref publicPoint, publicKey))
            {
                return false;
            }
            if (!FieldArithmetic.DecodePoint(ref signaturePoint, signature))
            {
                return false;
            }
            sBytes = new byte[0x39];
            sWords = new uint[14];
            ByteArrayBridge.CopyBytes<Array, Array>(signature, 0x39, sBytes, 0, 0x39, 130, 197);
            if (FieldArithmetic.LoadWordChecked(ref sWords, sBytes) == 0)
            {
                return false;
            }
            hash = new Sha512Variant();
            // The prehashed branch needs exactly 64 bytes, the same as SignExtendedWithContext, or the
            // challenge will differ.
            if (prehashed)
            {
                if (count != 0x40)
                {
                    throw new CryptographicException(ScalarErrorMessage);
                }
                message = new byte[count];
                ByteArrayBridge.CopyBytes<Array, Array>(data, offset, message, 0, count, 179, 244);
            }
            else
            {
                // The 512 setting must match the one SignExtendedWithContext uses for the message
                // digest, or the non-prehashed challenge will differ.
                hash.SetHashSize(512);
                message = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, data, offset, count, 667, '\u02E8');
            }
            // The reset runs after both branches, then SetHashSize(912) restores the setting used
            // for the challenge pass.
            MelmeTro.Formatters.toupper.ResetHash<HashAlgorithm>(hash, 721, '\u02D5');
            hash.SetHashSize(912);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, Dom4PrehashPrefix, 0, Dom4PrehashPrefix.Length, Dom4PrehashPrefix, 0, 'ɴ', 586);
            contextLength = (byte[]) StringDecoder.IntToBytes(context.Length);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, contextLength, 0, contextLength.Length, contextLength, 0, 'ă', 317);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, context, 0, context.Length, context, 0, '£', 157);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, signature, 0, 0x39, signature, 0, 'ƹ', 391);
            PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, publicKey, 0, 0x39, publicKey, 0, '3', 13);
            // The challenge ends with message rather than data, as in the signer.
            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, message, 0, message.Length, 448, 479);
            challengeHash = (byte[]) CryptoHelpers.ComputeHashBytes(hash);
            challenge = new uint[14];
            signatureWords = new uint[14];
            FieldArithmetic.PackBytesAndReduce(ref challenge, challengeHash, challengeHash.Length);
            FieldArithmetic.LoadWordChecked(ref signatureWords, signature);
            FieldArithmetic.DecryptBlock(ref expected, sWords, 448);
            FieldArithmetic.ComputeProduct(ref left, publicPoint);
            FieldArithmetic.ProcessBlock(ref left, challenge);
            FieldArithmetic.ComputeProduct(ref right, signaturePoint);
            FieldArithmetic.ModularMultiply(ref pool, right);
            FieldArithmetic.LadderFirstStep(ref left, pool);
            FieldArithmetic.ReduceProjective(expected);
            FieldArithmetic.ReduceProjective(left);
            return FieldArithmetic.HasCommonBits(left, expected);
        }

        /// <summary>
        /// Derives the 57-byte public key from a 57-byte private key and overwrites publicKey. It
        /// uses the same digest setting and clamping as ComputeChallenge, so the key matches the
        /// scalar used for signing.
        /// </summary>
        public static void HashFirstHalf(byte[] privateKey, byte[] publicKey)
        {
            DescriptorHolder point;
            uint[] words;
            Sha512Variant hash;
            byte[] scalar;
            if ((privateKey.Length != 0x39) || (publicKey.Length != 0x39))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            point = new DescriptorHolder();
            words = new uint[14];
            hash = new Sha512Variant();
            hash.SetHashSize(912);
            scalar = (byte[]) BinaryPacket.ComputeDigest<HashAlgorithm>(hash, privateKey, 0, 0x39, 110, '\u001D');
            scalar[0] = (byte) (scalar[0] & 0xfc);
            scalar[0x37] = (byte) (scalar[0x37] | 0x80);
            // Only the clamped digest, loaded into 14 words, reaches ExpandKeyBits, and the
            // encoded result fills publicKey.
            FieldArithmetic.LoadWordChecked(ref words, scalar);
            FieldArithmetic.ExpandKeyBits(point, words);
            FieldArithmetic.EncodeScalarOutput(publicKey, point);
        }

        /// <summary>
        /// Fills a 57-byte privateKey with random bytes and then derives publicKey through
        /// HashFirstHalf. As in FillRandom, the public key is the first argument.
        /// </summary>
        public static void ExpandKey(byte[] publicKey, byte[] privateKey)
        {
            if ((privateKey.Length != 0x39) || (publicKey.Length != 0x39))
            {
                throw new CryptographicException(LengthErrorMessage);
            }
            RandomNumberGenerator random = (RandomNumberGenerator) CryptoHelpers.CreateRng(ResponseParser.DecodeStringFromTable(4, 851925184, '>'));
            NestedTableNameNormalizer.FillRandomBytes<RandomNumberGenerator>(random, privateKey, 572, 588);
            HashFirstHalf(privateKey, publicKey);
        }

        /// <summary>
        /// Returns false when neither key is supplied; null and an empty array both count as
        /// absent. Any supplied key must be 32 or 57 bytes, and two supplied keys must have equal
        /// length. With verifyPair and both keys present, the public key is rederived and compared.
        /// For example, a 32-byte public key with a 57-byte private key gives false, and a lone
        /// 57-byte public key gives true.
        /// </summary>
        public static bool ValidateKeys(byte[] publicKey, byte[] privateKey, bool verifyPair)
        {
            bool valid = true;
            bool hasPublic = (publicKey != null) && (publicKey.Length > 0);
            bool hasPrivate = (privateKey != null) && (privateKey.Length > 0);
            byte[] derived;
            if (!hasPublic && !hasPrivate)
            {
                return false;
            }
            if (hasPublic)
            {
                valid = (publicKey.Length == 0x20) || (publicKey.Length == 0x39);
            }
            if (hasPrivate)
            {
                valid = valid && ((privateKey.Length == 0x20) || (privateKey.Length == 0x39));
                if (hasPublic)
                {
                    valid = valid && (privateKey.Length == publicKey.Length);
                }
            }
            // Pair checking needs all four conditions, so with verifyPair false only the length
            // rules decide the result.
            if (valid && verifyPair && hasPublic && hasPrivate)
            {
                if (publicKey.Length == 0x20)
                {
                    derived = new byte[0x20];
                    // The public key is rederived from the private key into a new buffer, so
                    // neither input array is modified.
                    DeriveScalar(privateKey, derived);
                    valid = StringDecoder.BytesEqualLength(publicKey, derived);
                }
                else if (publicKey.Length == 0x39)
                {
                    derived = new byte[0x39];
                    HashFirstHalf(privateKey, derived);
                    valid = StringDecoder.BytesEqualLength(publicKey, derived);
                }
                else
                {
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// Returns a new public-key array for the given private key. A 32-byte key goes through
        /// DeriveScalar, and any other length takes the 57-byte path, where HashFirstHalf throws
        /// LengthErrorMessage unless the length is 57. For example, a 48-byte key throws after the
        /// 57-byte buffer is allocated.
        /// </summary>
        public static byte[] GenerateKey(byte[] privateKey)
        {
            byte[] publicKey;
            if (privateKey.Length == 0x20)
            {
                publicKey = new byte[0x20];
                DeriveScalar(privateKey, publicKey);
            }
            else
            {
                publicKey = new byte[0x39];
                HashFirstHalf(privateKey, publicKey);
            }
            return publicKey;
        }

        /// <summary>
        /// Runs once before the class is first used and fills every static field.
        /// RegisterResourceResolver is called ahead of the ECertMgr.GetString lookups.
        /// </summary>
        static Ed25519Signer()
        {
            QueryNormalizer2.RegisterResourceResolver();
            LengthErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(11, 3, 675249781);
            KeyErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(8, 5, 675249768);
            ContextErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(0, 8, 675249795);
            SignatureErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(9, 1, 675249832);
            ScalarErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(5, 2, 675249908);
            MessageErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(2, 4, 675249896);
            InitErrorMessage = nsoftware.IPWorks.ECertMgr.GetString(15, 3, 675248396);
            // Each pair of prefix arrays is identical except for the last byte: 0 in the plain
            // form and 1 in the prehash form. The Dom2 arrays are 33 bytes long and the Dom4
            // arrays 9 bytes.
            Dom2Prefix = new byte[] { 83, 105, 103, 69, 100, 50, 53, 53, 49, 57, 32, 110, 111, 32, 69, 100, 50, 53, 53, 49, 57, 32, 99, 111, 108, 108, 105, 115, 105, 111, 110, 115, 0 };
            Dom2PrehashPrefix = new byte[] { 83, 105, 103, 69, 100, 50, 53, 53, 49, 57, 32, 110, 111, 32, 69, 100, 50, 53, 53, 49, 57, 32, 99, 111, 108, 108, 105, 115, 105, 111, 110, 115, 1 };
            Dom4Prefix = new byte[] { 83, 105, 103, 69, 100, 52, 52, 56, 0 };
            Dom4PrehashPrefix = new byte[] { 83, 105, 103, 69, 100, 52, 52, 56, 1 };
            DerivePublicKeyLabel = new byte[] { 100, 101, 114, 105, 118, 101, 112, 107 };
            SignNonceLabel = new byte[] { 115, 105, 103, 110, 111, 110, 99, 101 };
        }
    }
}
