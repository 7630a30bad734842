/*
 * An abstract SymmetricAlgorithm base whose accessor pairs for block bits, round count, pad size,
 * IV and key forward this instance and fixed constant arguments to static helpers. The IV and key
 * setters pass the incoming array through BlockEncoder.Combine before assigning the inherited IV
 * and Key properties. The Mode override stores the requested mode in ModeValue directly.
 */
namespace DataAccess
{
    using System;
    using System.Security.Cryptography;

    internal abstract class CipherAlgorithmBase : SymmetricAlgorithm
    {
        internal byte[] Buffer;
        internal int Position;

        public virtual int GetBlockBits()
        {
            int num2 = MelmeTro.Formatters.def.GetKeySize<SymmetricAlgorithm>(this, 0x11d, 'Ĉ');
            return num2;
        }

        public virtual void SetBlockBits(int value)
        {
            DataRowWriter.ConfigureCipher<SymmetricAlgorithm>(this, value, 0x1f3, 0x1dd);
        }

        public virtual int GetRoundCount()
        {
            int num2 = DaemonDataSourceFactory.GetBlockPadding<SymmetricAlgorithm>(this, 0x232, 0x272);
            return num2;
        }

        public virtual void SetRoundCount(int value)
        {
            DataRowWriter.ConfigureCipher<SymmetricAlgorithm>(this, value, 0xa8, 0x87);
        }

        public virtual int GetPadSize()
        {
            int num2 = MelmeTro.Formatters.toalphanum.GetFeedbackSize<SymmetricAlgorithm>(this, 0x27b, 0x230);
            return num2;
        }

        public virtual void SetPadSize(int value)
        {
            FeedbackPushOptimizer.SetFeedbackSize<SymmetricAlgorithm>(this, value, '\u02E3', 0x2f1);
        }

        /// <summary>
        /// The as-cast yields null instead of throwing when the helper returns an Array that is not
        /// a byte[].
        /// </summary>
        public virtual byte[] ReadIvBytes()
        {
            Array buffer2 = Sha512Trunc224Algorithm.GetInitializationVector<SymmetricAlgorithm>(this, 0x18c, 0x1d2);
            return (object) buffer2 as byte[];
        }

        public virtual void ApplyIvBytes(byte[] value)
        {
            // Unlike the readers, this uses a direct cast, so a non-byte[] result from Combine
            // throws InvalidCastException before IV is set.
            this.IV = (byte[]) BlockEncoder.Combine<Array>(value, 0x188, 0x1ca);
        }

        public virtual byte[] ReadKeyBytes()
        {
            Array buffer2 = MelmeTro.core.SQLBrokerPrivilegeInfo.GetKeyValue<SymmetricAlgorithm>(this, 'α', 0x3fc);
            return (object) buffer2 as byte[];
        }

        public virtual void ApplyKeyBytes(byte[] value)
        {
            this.Key = (byte[]) BlockEncoder.Combine<Array>(value, 0x90, 210);
        }

        public override System.Security.Cryptography.CipherMode Mode
        {
            get
            {
                return base.Mode;
            }
            set
            {
                // CipherMode defines CBC=1, ECB=2, OFB=3, CFB=4 and CTS=5, so this accepts every
                // defined mode; for example, CFB (4) passes the 1 to 4 range check.
                bool supported = (value == System.Security.Cryptography.CipherMode.CTS)
                    || ((value >= System.Security.Cryptography.CipherMode.CBC) && (value <= System.Security.Cryptography.CipherMode.CFB));
                // Only a value outside the defined modes reaches base.Mode, whose setter throws
                // CryptographicException for it, so ModeValue is never assigned for such a value.
                if (!supported)
                {
                    base.Mode = value;
                }
                this.ModeValue = value;
            }
        }
    }
}
