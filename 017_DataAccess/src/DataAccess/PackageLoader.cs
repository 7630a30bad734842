using System;

namespace DataAccess
{
	internal class PackageLoader : DbSessionWrapper
	{
		protected internal PackageLoader()
		{
		}

		public PackageLoader(byte[] a, string b)
		{
			this.Initialize(a, b, null);
		}

		protected internal static ReaderState Unpack(byte[] a)
		{
			ByteBuffer4 reader = new ByteBuffer4(a);
			reader.ReadInteger();
			ByteBuffer4 fieldReader = new ByteBuffer4(reader.ReadBytes());
			fieldReader.SkipElement();
			BigNumber prime = new BigNumber(1, fieldReader.ReadBytes());
			KeyMaterial2 field = new KeyMaterial2(prime);
			ByteBuffer4 curveReader = new ByteBuffer4(reader.ReadBytes());
			BigNumber first = new BigNumber(1, curveReader.ReadBytes());
			BigNumber second = new BigNumber(1, curveReader.ReadBytes());
			byte[] seed = null;
			if (!curveReader.IsAtEnd())
			{
				seed = curveReader.ReadOctets();
			}
			PackageRecord record = new PackageRecord(field, first, second, seed);
			byte[] point = reader.ReadBytes();
			int half = (point.Length - 1) / 2;
			byte[] x = new byte[half];
			byte[] y = new byte[half];
			NCryptKeyStore.SplitBufferInHalves(point, ref x, ref y);
			KeyPair generator = new KeyPair(new BigNumber(1, x), new BigNumber(1, y));
			BigNumber order = new BigNumber(1, reader.ReadBytes());
			int cofactor = 1;
			if (!reader.IsAtEnd())
			{
				cofactor = reader.ReadInteger();
			}
			return new ReaderState(record, generator, order, cofactor);
		}

		protected internal void Initialize(byte[] a, string b, string c)
		{
			ByteBuffer4 reader = new ByteBuffer4(a);
			try
			{
				reader.ReadHeader();
				reader.ReadInteger();
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517202, 'º', 7));
			}
			try
			{
				MetaKey = new BigNumber(1, reader.ReadBytes());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.DecodeString(991517206, 'â', 3));
			}
			byte[] element = null;
			if (!reader.IsAtEnd())
			{
				element = reader.ReadBytes();
				if (element != null && (reader.GetTag() & 32) == 32 && (reader.GetTag() & 15) == 0)
				{
					ByteBuffer4 parameters = new ByteBuffer4(element);
					if ((parameters.PeekTag() & 16) == 16)
					{
						ReaderState state = Unpack(parameters.ReadBytes());
						c = NCryptKeyStore.IdToAlgorithmName(DbSessionWrapper.MeasureRecord(state));
					}
					else
					{
						c = parameters.ReadString();
					}
					element = reader.IsAtEnd() ? null : reader.ReadBytes();
				}
				if (element != null && (reader.GetTag() & 32) == 32 && (reader.GetTag() & 15) == 1)
				{
					ByteBuffer4 publicKey = new ByteBuffer4(element);
					this.BindKeys(publicKey.ReadOctets(), c);
				}
			}
			EntryIndex = NCryptKeyStore.AlgorithmNameToId(c);
			this.Open(b);
		}
	}
}
