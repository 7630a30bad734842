/*
 * Derives key material from a secret agreement through the Windows CNG function NCryptDeriveKey.
 * BuildSignature checks its inputs, opens an agreement handle from the key, and copies the hash
 * name, optional prefix, label and seed into unmanaged memory listed in ExportKeyInfo entries. The
 * entries are pinned and described by a KeyDerivationParams value, and NCryptDeriveKey is called
 * twice: once for the output size, then to fill a buffer of that size. A finally block releases
 * the unmanaged memory, the pin and the agreement handle.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace DataAccess
{
    internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
    {
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint NCryptSignHash(IntPtr hKey, IntPtr pPaddingInfo, byte[] pbHashValue, int cbHashValue, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 5)]  byte[] pbSignature, int cbSignature, out int pcbResult, int dwFlags);

        /// <summary>
        /// The prefix is read only when secretAgreementAlgorithm equals ExportPolicyName, and the
        /// name from ResolveName is added only when the algorithm differs from AlgorithmName.
        /// </summary>
        private byte[] BuildSignature(CipherTransform2 key, string secretAgreementAlgorithm, int hashAlgorithm, byte[] label, byte[] seed, byte[] prefix)
        {
            ValidateEnvelope(key);

            // For AlgorithmName, label and seed must be non-empty and the seed exactly 64 bytes;
            // these checks run before any allocation, so a throw leaves nothing to free.
            if (secretAgreementAlgorithm == AlgorithmName && (label == null || seed == null || seed.Length == 0 || label.Length == 0))
            {
                throw new CryptographicException("invalid usage of DeriveSecretAgreement.");
            }

            if (secretAgreementAlgorithm == AlgorithmName && seed.Length != 64)
            {
                throw new CryptographicException("cannot set seed to an array with 0 length.");
            }

            if (secretAgreementAlgorithm == AlgorithmName && (label == null || label.Length == 0))
            {
                throw new CryptographicException("cannot set label to an array with 0 lenth.");
            }

            string hashAlgorithmName = ResolveName(hashAlgorithm);
            byte[] rgbBuff = null;
            uint status = 0;
            IntPtr agreedSecretPtr = IntPtr.Zero;
            IntPtr labelIntPtr = IntPtr.Zero;
            IntPtr seedIntPtr = IntPtr.Zero;
            IntPtr prefixIntPtr = IntPtr.Zero;
            IntPtr hashNameIntPtr = IntPtr.Zero;
            GCHandle pinningHandle = new GCHandle();
            int cbResult;

            try
            {
                agreedSecretPtr = CreateSecretAgreementHandle(key);

                // Place all parameters in an array that we can pass to native layer.
                ExportKeyInfo[] buffersArray;
                // The entries filled below are the label and seed for AlgorithmName, plus the hash
                // name for KeyNamePrefix, plus the hash name and prefix for ExportPolicyName: two,
                // three and four.
                if (secretAgreementAlgorithm == KeyNamePrefix)
                {
                    buffersArray = new ExportKeyInfo[3];
                }
                else if (secretAgreementAlgorithm == ExportPolicyName)
                {
                    buffersArray = new ExportKeyInfo[4];
                }
                else
                {
                    buffersArray = new ExportKeyInfo[2];
                }

                // count is the next free entry, so the order is hash name, prefix, label, seed.
                int count = 0;

                // store hash algorithm in the buffer
                if (secretAgreementAlgorithm != AlgorithmName)
                {
                    buffersArray[count].Size = BoundNone;
                    // Byte length of the UTF-16 name with its terminating null, e.g. six
                    // characters give (6+1)*2 = 14.
                    buffersArray[count].Version = (hashAlgorithmName.Length + 1) * 2;
                    // Allocated with StringToCoTaskMemUni, so the finally block must free it with
                    // FreeCoTaskMem.
                    hashNameIntPtr = Marshal.StringToCoTaskMemUni(hashAlgorithmName);
                    buffersArray[count].Handle = hashNameIntPtr;
                    count++;
                }

                if (secretAgreementAlgorithm == ExportPolicyName)
                {
                    buffersArray[count].Size = BoundThree;
                    // A null or empty prefix is recorded as length 0 with a zero pointer and no
                    // allocation.
                    buffersArray[count].Version = prefix == null ? 0 : prefix.Length;

                    if (prefix != null && prefix.Length > 0)
                    {
                        prefixIntPtr = Marshal.AllocHGlobal(prefix.Length);
                        Marshal.Copy(prefix, 0, prefixIntPtr, prefix.Length);
                    }

                    buffersArray[count].Handle = prefixIntPtr;
                    count++;
                }

                // store label in the buffer
                buffersArray[count].Size = secretAgreementAlgorithm == AlgorithmName ? AlternateBlobType : BoundOne;
                buffersArray[count].Version = label == null ? 0 : label.Length;

                if (label != null && label.Length > 0)
                {
                    labelIntPtr = Marshal.AllocHGlobal(label.Length);
                    Marshal.Copy(label, 0, labelIntPtr, label.Length);
                }

                buffersArray[count].Handle = labelIntPtr;
                count++;

                // store seed in the buffer
                buffersArray[count].Size = secretAgreementAlgorithm == AlgorithmName ? BoundFive : BoundTwo;
                buffersArray[count].Version = seed == null ? 0 : seed.Length;

                if (seed != null && seed.Length > 0)
                {
                    seedIntPtr = Marshal.AllocHGlobal(seed.Length);
                    Marshal.Copy(seed, 0, seedIntPtr, seed.Length);
                }

                buffersArray[count].Handle = seedIntPtr;
                count++;

                object derivCBuffer = buffersArray;
                // Pinning holds the entries at a fixed address while native code reads them
                // through ContextHandle, until the finally block.
                pinningHandle = GCHandle.Alloc(derivCBuffer, GCHandleType.Pinned);

                // Build Buffer Descriptor that will get passed down to the native layer.
                KeyDerivationParams derivParaBufferDesc = default(KeyDerivationParams);
                derivParaBufferDesc.KeyLength = buffersArray.Length;
                derivParaBufferDesc.ContextHandle = pinningHandle.AddrOfPinnedObject();
                derivParaBufferDesc.Kind = 0;

                // Find Size of Derived Key
                status = NCryptDeriveKey(agreedSecretPtr, secretAgreementAlgorithm, ref derivParaBufferDesc, null, 0, out cbResult, 0);
                // The call above passes a null output buffer, so it only reports the required size
                // in cbResult.
                if (status != 0)
                {
                    CheckStatus(status);
                }
                // Build Derived Key
                rgbBuff = new byte[cbResult];
                // Fills a buffer of the reported size, reusing the same descriptor and pinned
                // entries.
                status = NCryptDeriveKey(agreedSecretPtr, secretAgreementAlgorithm, ref derivParaBufferDesc, rgbBuff, rgbBuff.Length, out cbResult, 0);

                if (status != 0)
                {
                    CheckStatus(status);
                }
            }
            finally
            {
                // Each block is freed only if it was allocated, so a failure part-way through the
                // try block releases just what exists.
                if (seedIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(seedIntPtr);
                }

                if (labelIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(labelIntPtr);
                }

                if (prefixIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(prefixIntPtr);
                }

                if (hashNameIntPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(hashNameIntPtr);
                }

                // A default GCHandle is not allocated, which covers failures before pinning.
                if (pinningHandle.IsAllocated)
                {
                    pinningHandle.Free();
                }

                // The agreement handle is passed to FreeHandle on both success and failure.
                FreeHandle(ref agreedSecretPtr);
            }

            // The array length is the size reported by the first NCryptDeriveKey call.
            return rgbBuff;
        }
    }
}
