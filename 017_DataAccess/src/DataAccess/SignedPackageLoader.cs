using System;

namespace DataAccess
{
	internal sealed class SignedPackageLoader : DbSessionWrapper
	{
		public SignedPackageLoader(byte[] a, string b)
		{
			ByteBuffer4 reader = new ByteBuffer4(a);
			try
			{
				reader.ReadHeader();
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517213, 'Ø', 8));
			}
			ByteBuffer4 algorithm = reader.ReadSequence() as ByteBuffer4;
			if (!SmpSessionTable.KeysEqual<string, string>(ReturnValueCommand.DecodeTableEntry(1079439697, 11, 2, 8L), algorithm.ReadString(), 'Ϩ', 'Ά'))
			{
				throw new AppException(280, StringResolver.DecodeString(5L, null, 994093510, 8));
			}
			string curveName;
			if ((algorithm.PeekTag() & 16) == 16)
			{
				ReaderState state = PackageLoader.Unpack(algorithm.ReadBytes());
				curveName = NCryptKeyStore.IdToAlgorithmName(DbSessionWrapper.MeasureRecord(state));
			}
			else
			{
				curveName = algorithm.ReadString();
			}
			this.BindKeys(reader.ReadOctets(), curveName);
			EntryIndex = NCryptKeyStore.AlgorithmNameToId(curveName);
			this.Open(b);
		}
	}
}
