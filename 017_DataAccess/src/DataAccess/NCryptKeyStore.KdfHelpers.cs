/*
 * Verifies signatures against a public key held in AssociatedData, and provides byte-level helpers
 * for key derivation and for converting between a concatenated pair of halves and an ASN-encoded
 * pair. TryDecrypt selects a verification routine from BlockSize, the key length, IsOpen and
 * initVector. DeriveKeyBlocks and ComputePbkdfBlock drive a caller-supplied hash through a fixed
 * sequence of inputs. BuildHmacInput and SplitAndHash move data in opposite directions between the
 * ASN-encoded and concatenated forms.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace DataAccess
{
    internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
    {
        /// <summary>
        /// Returns false rather than throwing for any mismatch in mode, key length or signature
        /// length; only a locked options object raises an exception.
        /// </summary>
        public bool TryDecrypt(byte[] data, byte[] signature)
        {
            if (options.Locked)
                throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(IPacketHandler), 3, 1094143321));

            // BlockSize fixes the required key length: 3 requires 32 bytes, 4 requires 57, and
            // every other value is rejected, so later branches can dispatch on the key length
            // alone.
            if (BlockSize == 3)
            {
                if (AssociatedData == null || AssociatedData.Length != 32)
                    return false;
            }
            else if (BlockSize == 4)
            {
                if (AssociatedData == null || AssociatedData.Length != 57)
                    return false;
            }
            else
            {
                return false;
            }

            if (AssociatedData.Length == 32)
            {
                // A 32-byte key pairs with a 64-byte signature, matching Ed25519 sizes; when
                // IsOpen is set, initVector is passed as context together with the flag true.
                if (signature.Length != 64)
                    return false;
                if (IsOpen)
                    return Ed25519Signer.VerifyWithContext(data, 0, data.Length, true, initVector, AssociatedData, signature);
                if (initVector != null && initVector.Length != 0)
                    return Ed25519Signer.VerifyDetached(data, 0, data.Length, initVector, AssociatedData, signature);
                return Ed25519Signer.VerifySignature(data, 0, data.Length, AssociatedData, signature);
            }

            // A 57-byte key pairs with a 114-byte signature, matching Ed448 sizes; unlike the
            // 32-byte path, there is no separate branch for an empty initVector.
            if (AssociatedData.Length != 57 || signature.Length != 114)
                return false;
            if (IsOpen)
                return Ed25519Signer.VerifyContext(data, 0, data.Length, true, initVector, AssociatedData, signature);
            return Ed25519Signer.VerifyPoint(data, 0, data.Length, initVector, AssociatedData, signature);
        }

        /// <summary>
        /// Accepts the same two BlockSize values that TryDecrypt accepts.
        /// </summary>
        private bool IsStrongMode()
        {
            return BlockSize == 4 || BlockSize == 3;
        }

        /// <summary>
        /// Feeds data into the keyed hash, then optionally its length in bits, and finishes with an
        /// empty final block before reading the hash value.
        /// </summary>
        private static byte[] ComputePbkdfBlock(SecureKeyedHashBase hmac, byte[] data, bool appendLength)
        {
            if (data != null)
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(hmac, data, 0, data.Length, data, 0, '\u0334', 778);

            if (appendLength)
            {
                byte[] lengthBytes;
                // The bit length is written as 8 bytes; for example, 20 bytes of data give the
                // value 160. Null data contributes eight zero bytes instead.
                if (data != null)
                    lengthBytes = StringDecoder.Int64ToBytesN(data.Length * 8L, 8);
                else
                    lengthBytes = new byte[8];
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(hmac, lengthBytes, 0, lengthBytes.Length, lengthBytes, 0, '\u03A4', 922);
            }

            execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hmac, EmptyBuffer, 0, 0, 874, 885);
            return CryptoHelpers.ComputeHashBytes((HashAlgorithm)hmac) as byte[];
        }

        /// <summary>
        /// Each block hashes secret, then a 4-byte counter, then otherInfo, and the blocks are
        /// concatenated until length bytes are filled.
        /// </summary>
        private static byte[] DeriveKeyBlocks(byte[] secret, byte[] otherInfo, HashAlgorithm hash, int length, int counterStart)
        {
            int hashSize = CryptoHelpers.GetHashSize(hash) / 8;
            // Number of blocks, rounded up. For a 32-byte hash and a length of 70, this is 69/32+1
            // = 3.
            int lastCounter = (length - 1) / hashSize + 1;
            int counter;
            // A counterStart of 0 shifts the range to 0..2 instead of 1..3 but keeps the same
            // block count. A length of 0 still hashes one block and copies nothing.
            if (counterStart == 0)
            {
                counter = 0;
                lastCounter--;
            }
            else
            {
                counter = 1;
            }

            if (otherInfo == null)
                otherInfo = EmptyBuffer;

            byte[] result = new byte[length];
            int offset = 0;
            while (counter <= lastCounter)
            {
                byte[] counterBytes = StringDecoder.IntPairToBytes(counter, 4) as byte[];
                MelmeTro.Formatters.toupper.Initialize<HashAlgorithm>(hash, 1009, '\u03F5');
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, secret, 0, secret.Length, secret, 0, '\u0097', 169);
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, counterBytes, 0, counterBytes.Length, counterBytes, 0, 'B', 124);
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, otherInfo, 0, otherInfo.Length, 111, 112);
                byte[] block = CryptoHelpers.ComputeHashBytes(hash) as byte[];
                // Only the last block is truncated; in the example above it supplies 70-64 = 6
                // bytes.
                if (counter == lastCounter)
                    ByteArrayBridge.CopyBytes<Array, Array>(block, 0, result, offset, length - offset, 737, 678);
                else
                    ByteArrayBridge.CopyBytes<Array, Array>(block, 0, result, offset, hashSize, 402, 469);
                offset += hashSize;
                counter++;
            }
            return result;
        }

        /// <summary>
        /// Produces Key followed by Iv, each resized to the size that GetSeparatorCode returns for
        /// algorithmId.
        /// </summary>
        protected static byte[] BuildHmacInput(byte[] encoded, int algorithmId)
        {
            KeyIvPair pair = new KeyIvPair();
            // Input that does not parse is returned unchanged rather than rejected.
            if (!CryptoHelpers.ParseAsnKey(encoded, pair))
                return encoded;

            int size = GetSeparatorCode(algorithmId);
            pair.Key = CipherTransform2.ResizeBuffer(pair.Key, size);
            pair.Iv = CipherTransform2.ResizeBuffer(pair.Iv, size);

            byte[] result = new byte[pair.Key.Length + pair.Iv.Length];
            ByteArrayBridge.CopyBytes<Array, Array>(pair.Key, 0, result, 0, pair.Key.Length, 492, 427);
            ByteArrayBridge.CopyBytes<Array, Array>(pair.Iv, 0, result, pair.Key.Length, pair.Iv.Length, 29, 90);
            return result;
        }

        /// <summary>
        /// Reverses the concatenated form: the first and second halves become the two values of the
        /// ASN encoding.
        /// </summary>
        protected static byte[] SplitAndHash(byte[] data)
        {
            // Integer division means that an odd-length input drops its final byte.
            byte[] first = new byte[data.Length / 2];
            byte[] second = new byte[first.Length];
            ByteArrayBridge.CopyBytes<Array, Array>(data, 0, first, 0, first.Length, 289, 358);
            ByteArrayBridge.CopyBytes<Array, Array>(data, first.Length, second, 0, second.Length, 545, 614);
            return CryptoHelpers.EncodeAsnInteger(first, second) as byte[];
        }
    }
}
