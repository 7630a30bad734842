/*
 * A block transform over 8-byte blocks: the constructor expands A_0 into a 52-entry ushort
 * schedule, and every ProcessBlock call applies that schedule to ChainBlock.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class CipherTransform3 : CipherModeTransform
	{
		private AssemblyHolder.BufferHolder keyHolder;
		internal CipherTransform3(byte[] A_0, byte[] A_1, CipherMode A_2, PaddingMode A_3)
			: base(A_1, 8, 8, A_2, A_3)
		{

			keyHolder.Words = new ushort[52];
			IdeaPrimitives.ExpandEncryptionKey(A_0, keyHolder.Words);
			IsReusable = true;
			AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			IdeaPrimitives.CipherBlock(ChainBlock, keyHolder.Words);
		}
		static CipherTransform3(){
			QueryNormalizer2.RegisterResourceResolver();
		}
		/// <summary>
		/// Returns v as a string only when v2 XOR v3 equals 89, otherwise null.
		/// </summary>
		internal static string ConvertToString(long v, int v2, short v3)
		{
			if ((v2 ^ v3) - 89 == 0)
			{
				return Convert.ToString(v);
			}
			return null;
		}
	}
}
