/*
 * Sets up an 8-byte-block cipher transform with three key schedules loaded from key offsets 0, 8
 * and 16. A 16-byte key reuses the first schedule as the third. ProcessBlock runs each chain block
 * through all three schedules.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class XteaBlockEncryptor : CipherModeTransform
	{
		private uint[] firstKeys;

		private uint[] secondKeys;

		internal XteaBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.firstKeys = new uint[32];
			this.secondKeys = new uint[32];
			this.Registers = new uint[32];
			XteaKeyLoader.ExpandKey(key, 0, this.firstKeys);
			XteaKeyLoader.ExpandKey(key, 8, this.secondKeys);
			// Only a 24-byte key gets an independent third schedule. Otherwise Registers points at
			// firstKeys.
			bool hasThirdKey = key.Length == 24;
			if (hasThirdKey)
			{
				this.Registers = new uint[32];
				XteaKeyLoader.ExpandKey(key, 16, this.Registers);
			}
			else
			{
				this.Registers = this.firstKeys;
			}
			this.IsReusable = true;
			this.AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			DesCore.DecryptBlock(this.ChainBlock, this.firstKeys, this.secondKeys, this.Registers);
		}
	}
}
