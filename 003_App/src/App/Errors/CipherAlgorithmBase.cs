/*
 * Abstract SymmetricAlgorithm base that adds virtual getter and setter methods over the inherited
 * properties, plus a Mode override that accepts the five standard modes without the base setter's
 * validation.
 */
using System.Security.Cryptography;

namespace App.Errors
{
	internal abstract class CipherAlgorithmBase : SymmetricAlgorithm
    {
		public virtual int GetKeySize()
        {
			int ret = KeySize;
			return ret;
        }

		public virtual void SetKeySize(int value)
        {
			KeySize = value;
        }

		public virtual int GetBlockSize()
        {
			int ret = BlockSize;
			return ret;
        }

		public virtual void SetBlockSize(int value)
        {
			BlockSize = value;
        }
		
		public virtual int GetFeedbackSize()
        {
			int ret = FeedbackSize;
			return ret;
        }

		public virtual void SetFeedbackSize(int value)
        {
			FeedbackSize = value;
        }

		public virtual byte[] GetIV()
        {
			byte[] ret = IV;
			return ret;
        }

		public virtual void SetIV(byte[] value)
        {
			// Cloning keeps later changes to the caller's array out of the stored IV; a null value
			// throws at Clone.
			IV = (byte[])value.Clone();
        }

		public virtual byte[] GetKey()
        {
			byte[] ret = Key;
			return ret;
        }

		public virtual void SetKey(byte[] value)
        {
			Key = (byte[])value.Clone();
        }

		public override CipherMode Mode
		{
			get
			{
				CipherMode ret = base.Mode;
				return ret;
			}
			set
			{
				// For CTS, CBC, ECB, OFB and CFB only ModeValue is written; any other value first
				// goes through base.Mode, so the base checks apply to it.
				bool works = value == CipherMode.CTS || value == CipherMode.CBC || value == CipherMode.ECB || value == CipherMode.OFB || value == CipherMode.CFB;
				if(!works)
				{ 
					base.Mode = value;
				}
				ModeValue = value;
			}
		}

		protected CipherAlgorithmBase()
		{}
	}
}
