using System;

namespace DataAccess
{
	internal sealed class OptionWriter : DbSessionWrapper
	{
		public OptionWriter(ByteBuffer3 a, string b)
		{
			string curveName = null;
			try
			{
				curveName = DbSessionWrapper.ResolveAlias(a.ReadText());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517206, '÷', 3));
			}
			EntryIndex = NCryptKeyStore.AlgorithmNameToId(curveName);
			try
			{
				this.BindKeys(a.ReadPrefixedBytes(), curveName);
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517202, '¢', 7));
			}
			this.Open(b);
		}

		public static void WriteConnectionOptions(IIndexedReader a, ByteBuffer3 b)
		{
			if (a != null && b != null)
			{
				int curveId = DbSessionWrapper.MeasureRecord(a.GetIndex());
				string label = DbSessionWrapper.ResolveLabel(NCryptKeyStore.IdToAlgorithmName(curveId));
				b.WriteString(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(4, 1116050943, 5), label, 850, 836));
				b.WriteString(label);
				b.WriteBlob(DbSessionWrapper.ModularExponentiate(DbSessionWrapper.ExportBytes(a.GetIndexedReader().GetFirst()), DbSessionWrapper.ExportBytes(a.GetIndexedReader().GetSecond()), curveId));
			}
		}

		public static void WriteCredentials(CipherTransform2 a, ByteBuffer3 b)
		{
			if (a != null && b != null)
			{
				string label = DbSessionWrapper.ResolveLabel(NCryptKeyStore.IdToAlgorithmName(a.Position));
				b.WriteString(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(5, 1116050941, 7), label, 509, 491));
				b.WriteString(label);
				b.WriteBlob(DbSessionWrapper.ModularExponentiate(a.Trailer, a.Digest, a.Position));
			}
		}
	}
}
