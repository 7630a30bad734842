using System;

namespace DataAccess
{
	internal sealed partial class KeyedPackageLoader : DbSessionWrapper
	{
		public KeyedPackageLoader(byte[] a, string b)
		{
			string curveName = null;
			ByteBuffer3 reader = null;
			try
			{
				reader = new ByteBuffer3(a);
				reader.ReadInt32();
				reader.ReadInt32();
				curveName = DbSessionWrapper.ResolveAlias(reader.ReadText());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517206, '\u0006', 3));
			}
			EntryIndex = NCryptKeyStore.AlgorithmNameToId(curveName);
			try
			{
				MetaKey = new BigNumber(1, reader.ReadBitField());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517204, 'Â', 1));
			}
			this.Open(b);
		}
	}
}
