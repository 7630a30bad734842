/*
 * Encrypts with DES through its stream-transform base: ProcessKeystream always applies the forward
 * DES function to WorkBlock, using a 32-entry key schedule expanded once at construction.
 */
using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging
{
	internal sealed class DesEncryptor : StreamTransformBase
	{
		private uint[] keySchedule = new uint[32];
		internal DesEncryptor(byte[] i, byte[] k, ReportKind l, ResultState n) : base(k, 8, 8, l, n)
		{
			DesAlgorithm.ExpandKey(i, 0, keySchedule);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}
		protected override void ProcessKeystream()
		{
			DesAlgorithm.EncryptBlock(WorkBlock, keySchedule);
		}
	}
}
