/*
 * Base for the cipher objects here: it exposes the inherited KeySize, BlockSize, FeedbackSize, IV
 * and Key properties through virtual get and set methods, and controls how Mode reaches the base
 * class.
 */
namespace App.Messaging
{
    internal abstract class CipherAlgorithmBase : SymmetricAlgorithm
    {
        public virtual int GetKeySize()
        {
            return KeySize;
        }

        public virtual void SetKeySize(int value)
        {
            KeySize = value;
        }

        public virtual int GetBlockSize()
        {
            return BlockSize;
        }

        public virtual void SetBlockSize(int value)
        {
            BlockSize = value;
        }

        public virtual int GetFeedbackSize()
        {
            return FeedbackSize;
        }

        public virtual void SetFeedbackSize(int value)
        {
            FeedbackSize = value;
        }

        public virtual byte[] GetIV()
        {
            return IV;
        }

        public virtual void SetIV(byte[] value)
        {
            // Stores a clone, so later writes to the caller's array do not change the IV. A null
            // value throws from Clone.
            IV = (byte[])value.Clone();
        }

        public virtual byte[] GetKey()
        {
            return Key;
        }

        public virtual void SetKey(byte[] value)
        {
            Key = (byte[])value.Clone();
        }

        public override CipherMode2 Mode
        {
            get
            {
                return base.Mode;
            }

            set
            {
                // base.Mode is assigned only when value is not f and its integer value lies
                // outside 1 to 4. The mode field takes value in every case.
                if (value != CipherMode2.f)
                    if ((int)value < 1 || 4 < (int)value)
                        base.Mode = value;

                mode = value;
                return;
            }
        }
    }
}
