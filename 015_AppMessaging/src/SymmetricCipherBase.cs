/*
 * Adds get and set methods over the inherited KeySize, BlockSize, FeedbackSize, IV and Key
 * properties, and narrows what the Mode setter passes on to the base class.
 */
namespace App.Messaging
{
	internal abstract class SymmetricCipherBase : SymmetricCipher2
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
			// Stores a clone, so later changes to the caller's array do not reach the cipher; a
			// null value throws at the Clone call.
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

		public override ReportKind Mode
		{
			get
			{
				return base.Mode;
			}
			set
			{
				// Warnings and the values 1 to 4 are written straight to cipherMode, skipping the
				// base setter; every other value goes through base.Mode.
				if (value == ReportKind.Warnings || ((int)value >= 1 && 4 >= (int)value))
				{
					cipherMode = value;
				}
				else
				{
					base.Mode = value;
				}
			}
		}
	}
}
