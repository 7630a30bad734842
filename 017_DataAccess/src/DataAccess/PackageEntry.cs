using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class PackageEntry : DbSessionWrapper
	{
		public PackageEntry(string a, KeyPair b, BigNumber c, string d)
		{
			EntryIndex = NCryptKeyStore.AlgorithmNameToId(a);
			HeaderKey = b.GetFirst();
			BodyKey = b.GetSecond();
			MetaKey = c;
			this.Open(d);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct EntryHeader
		{
			internal BigNumber4 Descriptor;

			internal int Length;
		}
	}
}
