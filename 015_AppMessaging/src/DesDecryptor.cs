using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging
{
	internal sealed class DesDecryptor : BlockTransformBase
	{
		private uint[] keySchedule = new uint[32];
		internal DesDecryptor(byte[] i, byte[] k, ReportKind l, ResultState n) : base(k, 8, 8, l, n)
		{
			DesAlgorithm.ExpandKey(i, 0, keySchedule);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}
		/// <summary>
		/// For the two modes matched here the decryptor runs the forward cipher function, as
		/// stream-like modes do. All other modes use the inverse function DecryptBlock.
		/// </summary>
		protected override void ProcessBlockCipher()
		{
			if (Mode == ReportKind.Errors || Mode == ReportKind.Totals)
			{
				DesAlgorithm.EncryptBlock(WorkBlock, keySchedule);
				return;
			}
			DesAlgorithm.DecryptBlock(WorkBlock, keySchedule);
		}
	}
}
