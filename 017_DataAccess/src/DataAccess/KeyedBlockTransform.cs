/*
 * Runs a keyed block transform: the constructor expands the key once into a 32-word schedule, and
 * ProcessBlock applies that schedule to each ChainBlock in the configured cipher mode.
 */
namespace DataAccess
{
	using System.Security.Cryptography;

	internal sealed class KeyedBlockTransform : BlockModeTransform
	{
		private ConnectionDataSource.ValueBuffer keySchedule;

		static KeyedBlockTransform()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal KeyedBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.keySchedule = new ConnectionDataSource.ValueBuffer();
			this.keySchedule.values = new uint[32];
			XteaKeyLoader.ExpandKey(key, 0, this.keySchedule.values);
			this.IsReusable = true;
			this.AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB only ever run the cipher forward, so both directions use EncryptBlock in
			// those modes.
			bool flag = this.Mode != CipherMode.CFB && this.Mode != CipherMode.OFB;
			if (flag)
			{
				XteaKeyLoader.TransformBlock(this.ChainBlock, this.keySchedule.values);
			}
			else
			{
				XteaKeyLoader.EncryptBlock(this.ChainBlock, this.keySchedule.values);
			}
		}
	}
}
