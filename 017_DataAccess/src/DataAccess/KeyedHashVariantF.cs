/*
 * Keyed-hash variant with a fixed algorithm name. It also declares an error record that groups a
 * message, detail, exception and tree node.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class KeyedHashVariantF : KeyedHashAlgorithmBase
	{
		public KeyedHashVariantF()
			: this(null)
		{
		}

		public KeyedHashVariantF(byte[] A_0)
			: base(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675225981), A_0)
		{
		}
		static KeyedHashVariantF(){
			QueryNormalizer2.RegisterResourceResolver();
		}
		/// <summary>
		/// LayoutKind.Auto lets the runtime order these fields as it chooses.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal  struct ErrorInfo
		{
			internal string Message;
			internal PathTokenizer Detail;
			internal MelmeTro.MIRORELException Exception;
			internal TreeNode Context;
		}
	}
}
