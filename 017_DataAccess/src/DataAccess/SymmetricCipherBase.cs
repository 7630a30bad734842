using System;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Each accessor pair forwards to a helper that takes this instance and two fixed numbers; the
    /// numbers must stay paired with their helper.
    /// </summary>
    abstract class SymmetricCipherBase : SymmetricAlgorithm
    {
        internal byte[] ScratchBuffer;
        internal int RoundCount;
        internal int SaltLength;
        internal int IterationCount;
        internal int BlockOffset;

        public virtual int GetRoundCount()
        {
return MelmeTro.Formatters.def.GetKeySize<SymmetricAlgorithm>(this, 355, 'Ŷ'); 
        }
        public virtual void SetRoundCount(int value)
        {
DataRowWriter.ConfigureCipher<SymmetricAlgorithm>(this, value, 856, 886); 
        }
        public override CipherMode Mode
        {
            get
            {
return base.Mode; 
            }

            set
            {
// base.Mode is set only for CTS or values outside CBC..CFB, so the standard validation rejects
// those; CBC, ECB, OFB and CFB skip it.
if (value == CipherMode.CTS || value < CipherMode.CBC || CipherMode.CFB < value)
{
                    base.Mode = value;
                }

                // ModeValue is written for every value, so a mode the base check rejected by
                // throwing is never stored.
                ModeValue = value;
            }
        }

        public virtual int GetSaltLength()
        {
return DaemonDataSourceFactory.GetBlockPadding<SymmetricAlgorithm>(this, 245, 181); 
        }

        public virtual void SetSaltLength(int value)
        {
DataRowWriter.ConfigureCipher<SymmetricAlgorithm>(this, value, 468, 507); 
        }

        public virtual int GetIterationCount()
        {
return MelmeTro.Formatters.toalphanum.GetFeedbackSize<SymmetricAlgorithm>(this, 649, 706); 
        }

        public virtual void SetIterationCount(int value)
        {
FeedbackPushOptimizer.SetFeedbackSize<SymmetricAlgorithm>(this, value, 'ſ', 365); 
        }

        public virtual byte[] GetIVBytes()
        {
return (byte[])(object)Sha512Trunc224Algorithm.GetInitializationVector<SymmetricAlgorithm>(this, 536, 582); 
        }

        public virtual void SetIVBytes(byte[] value)
        {
// The setters assign through the IV and Key properties, so the base class checks the length after
// the helper returns.
IV = (byte[])BlockEncoder.Combine<Array>(value, 199, 133); 
        }

        public virtual byte[] GetKeyBytes()
        {
return (byte[])MelmeTro.core.SQLBrokerPrivilegeInfo.GetKeyValue<SymmetricAlgorithm>(this, '˳', 702); 
        }

        public virtual void SetKeyBytes(byte[] value)
        {
Key = (byte[])BlockEncoder.Combine<Array>(value, 404, 470); 
        }
    }
}
