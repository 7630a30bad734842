/*
 * Provides a keyed hash that passes a table-decoded algorithm name and the caller's key to
 * KeyedHashAlgorithmBase, and resolves that name through CryptoHelper.
 */
using System.Security.Cryptography;
using System.Windows.Forms;

namespace DataAccess
{
	internal sealed class HmacKeyedHash : KeyedHashAlgorithmBase
	{
		public HmacKeyedHash(byte[] key) : base(ReturnValueCommand.DecodeTableEntry(1079458853, 2, 8, 5L), key)
		{
		}

		protected override HashAlgorithm CreateHashAlgorithm(string name)
		{
			object algorithm = CryptoHelper.CreateHashAlgorithmByName(name);
			// The `as` cast gives null when the created object is not a HashAlgorithm.
			return algorithm as HashAlgorithm;
		}

		internal static ListViewItem ExtractListViewItem<T0>(T0 args, char key, int salt) where T0 : DrawListViewSubItemEventArgs
		{
			ListViewItem result = null;
			// Only when key XOR salt equals 89 is the item returned; otherwise null.
			if ((key ^ salt) - 89 == 0)
			{
				result = args.Item;
			}
			return result;
		}
	}
}
