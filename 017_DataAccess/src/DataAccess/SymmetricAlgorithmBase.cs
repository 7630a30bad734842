/*
 * Routes the standard SymmetricAlgorithm factory methods to two abstract hooks,
 * CreateEncryptorCore and CreateDecryptorCore, and keeps the state they share. Buffer holds the
 * associated data, passed to both hooks as the third argument. KeyBytes is given to decryptors as
 * the expected tag. tagSize records the last size that ValidateKeySize accepted, and GetStateSize
 * returns it. Calling SetKeyAndValidate therefore sets the expected tag and the tag length
 * together.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
namespace DataAccess
{
    internal abstract class SymmetricAlgorithmBase : CipherAlgorithmBase
    {
        protected byte[] KeyBytes;
        /// <summary>
        /// This field hides the base class's table. It stays null until a subclass fills it, and
        /// IsValidSize reads this table, not LegalKeySizesValue.
        /// </summary>
        protected new KeySizes[] LegalKeySizes;
        private NetworkUtilities.ParseState tagSize;
        public abstract ICryptoBlockTransform CreateEncryptorCore(byte[] p0, byte[] p1, byte[] p2);
        public abstract ICryptoBlockTransform CreateDecryptorCore(byte[] p0, byte[] p1, byte[] p2, byte[] p3);
        protected SymmetricAlgorithmBase()
        {
            this.KeyBytes = new byte[0];
            this.Buffer = new byte[0];
            this.LegalKeySizes = null;
        }
        public virtual void SetKeyMaterial(byte[] a)
        {
            this.Buffer = (byte[])BlockEncoder.Combine<Array>(a, 452, 390);
        }
        public virtual byte[] GetKeyMaterial()
        {
            return this.Buffer;
        }
        public virtual void SetKeyAndValidate(byte[] a)
        {
            // The bytes are stored before their length in bits is checked, so a 12-byte array is
            // checked as 96. If the check fails, KeyBytes keeps the rejected value.
            this.KeyBytes = a;
            this.ValidateKeySize(this.KeyBytes.Length * 8);
        }
        public virtual byte[] GetKeyBytes()
        {
            return this.KeyBytes;
        }
        public virtual int GetStateSize()
        {
            int size = this.tagSize.Value;
            return size;
        }
        public virtual void ValidateKeySize(int a)
        {
            if (!this.IsValidSize(a))
            {
                throw new CryptographicException(DaemonDataSourceFactory.ResolveName('*', 5, 1485170796, typeof(KeyIvPair)));
            }
            // This is reached only after the size passes, so tagSize always holds a size that was
            // accepted.
            this.tagSize.Value = a;
        }
        public override void ApplyIvBytes(byte[] a)
        {
            this.IVValue = (byte[])BlockEncoder.Combine<Array>(a, 243, 177);
        }
        public override ICryptoTransform CreateEncryptor()
        {
            // Only this parameterless encryptor fills in missing key material first;
            // CreateDecryptor does not.
            if (this.KeyValue == null)
            {
                MelmeTro.core.ProviderOptionsExtension.GenerateKeyMaterial<SymmetricAlgorithm>(this, 480, 414);
            }
            object obj = this.CreateEncryptorTransform(this.KeyValue, this.IVValue, this.Buffer);
            return obj as ICryptoTransform;
        }
        public override ICryptoTransform CreateDecryptor()
        {
            object obj = this.CreateDecryptorTransform(this.KeyValue, this.IVValue, this.Buffer);
            return (ICryptoTransform)obj;
        }
        public override ICryptoTransform CreateEncryptor(byte[] a, byte[] b)
        {
            // The overloads that take an explicit key still take the associated data from Buffer,
            // and the decryptor overload also takes the expected tag from KeyBytes.
            object obj = this.CreateEncryptorCore(a, b, this.Buffer);
            return (ICryptoTransform)obj;
        }
        public override ICryptoTransform CreateDecryptor(byte[] a, byte[] b)
        {
            object obj = this.CreateDecryptorCore(a, b, this.Buffer, this.KeyBytes);
            return obj as ICryptoTransform;
        }
        public ICryptoBlockTransform CreateEncryptorTransform(byte[] a, byte[] b, byte[] c)
        {
            object obj = this.CreateEncryptorCore(a, b, c);
            return (ICryptoBlockTransform)obj;
        }
        public ICryptoBlockTransform CreateDecryptorTransform(byte[] a, byte[] b, byte[] c)
        {
            object obj = this.CreateDecryptorCore(a, b, c, this.KeyBytes);
            return (ICryptoBlockTransform)obj;
        }
        private bool IsValidSize(int a)
        {
            // Each KeySizes entry is walked from a start value up to a limit in steps, all three
            // obtained through helpers. The method returns true on an exact match and false when
            // no entry contains the size.
            for (int i = 0; i < this.LegalKeySizes.Length; i++)
            {
                KeySizes sizes = this.LegalKeySizes[i];
                int size = WeekStartRange2.GetSkipOrMinSize<KeySizes>(sizes, 644, 705);
                while (size <= SecureStreamReader.GetMaxSize<KeySizes>(sizes, 369, 'Ū'))
                {
                    if (size == a)
                    {
                        return true;
                    }
                    size += WeekStartRange2.GetSkipOrMinSize<KeySizes>(sizes, 206, 136);
                }
            }
            return false;
        }
        internal static void WriteMessage<T0, T1>(T1 a, T0 b, int c, int d) where T0 : class where T1 : TraceListener
        {
            // Writes b to the listener only when d XOR c equals 89, for example c = 0 and d = 89;
            // any other pair does nothing.
            if ((d ^ c) - 89 == 0)
            {
                a.Write((string)(object)b);
            }
        }
    }
}
