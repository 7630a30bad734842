/*
 * Derives lookup tables from the key once, then transforms one chain block per call for its base
 * class. It uses the inverse block routine in most modes and the forward routine in CFB and OFB.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class BlowfishDecryptor : BlockModeTransform
	{
		private uint[] sBox0;

		private CipherTables.BlowfishTables tables;

		internal BlowfishDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.tables = new CipherTables.BlowfishTables();
			this.tables.PArray = new uint[18];
			this.sBox0 = new uint[256];
			this.EncryptionKeys = new uint[256];
			this.tables.SBox2 = new uint[256];
			this.DecryptionKeys = new uint[256];
			// The five tables are passed in the same order as in the encryptor, so EncryptionKeys
			// and DecryptionKeys hold the second and fifth tables here.
			CipherHelper.ExpandKey(key, this.tables.PArray, this.sBox0, this.EncryptionKeys, this.tables.SBox2, this.DecryptionKeys);
			this.IsReusable = true;
			this.AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// In CFB and OFB the forward cipher produces the keystream in both directions, so
			// decrypting there calls EncryptBlock.
			bool useDecryption = this.Mode != CipherMode.CFB && this.Mode != CipherMode.OFB;
			if (useDecryption)
			{
				CipherHelper.DecryptBlock(base.ChainBlock, this.tables.PArray, this.sBox0, this.EncryptionKeys, this.tables.SBox2, this.DecryptionKeys);
			}
			else
			{
				CipherHelper.EncryptBlock(base.ChainBlock, this.tables.PArray, this.sBox0, this.EncryptionKeys, this.tables.SBox2, this.DecryptionKeys);
			}
		}
	}
}
