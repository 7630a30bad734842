using System;

namespace DataAccess
{
	internal sealed class ChecksumPackageLoader : PackageLoader
	{
		public ChecksumPackageLoader(byte[] a, string b)
		{
			ByteBuffer4 reader = new ByteBuffer4(a);
			try
			{
				reader.ReadHeader();
				reader.ReadInteger();
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517207, '*', 2));
			}
			byte[] data = reader.ReadBytes();
			if ((reader.GetTag() & 16) == 16)
			{
				ByteBuffer4 algorithm = new ByteBuffer4(data);
				algorithm.ReadString();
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
				data = reader.ReadBytes();
				this.Initialize(data, b, curveName);
			}
		}
	}
}
