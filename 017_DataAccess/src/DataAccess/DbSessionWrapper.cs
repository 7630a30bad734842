using System;

namespace DataAccess
{
	/// <summary>
	/// An elliptic curve key (Version 3) of the curves NCryptKeyStore names (ids 0 to 4): the point
	/// HeaderKey, BodyKey (x, y), the private value MetaKey and the curve id EntryIndex. Readers fill
	/// them and call Open, which builds the public (Footer) and private (Header) key from them.
	/// </summary>
	internal class DbSessionWrapper : SessionBase2
	{
		public BigNumber HeaderKey = null;

		public BigNumber BodyKey = null;

		public BigNumber MetaKey = null;

		public int EntryIndex = -1;

		public DbSessionWrapper()
		{
			base.Version = 3;
		}

		static DbSessionWrapper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public void Open(string provider)
		{
			if (EntryIndex == -1)
			{
				throw new AppException(280, "EC key data contained no EC parameter.");
			}
			// A public point needs both coordinates. If either is missing, the private value has
			// to be present.
			if (HeaderKey == null || BodyKey == null)
			{
				if (MetaKey == null)
				{
					throw new AppException(280, "EC key data contained no public or private values.");
				}
			}
			try
			{
				string curveName = NCryptKeyStore.IdToAlgorithmName(EntryIndex);
				ReaderState domain = CreateRecord(EntryIndex);
				if (HeaderKey != null && BodyKey != null)
				{
					Footer = new ConnectionRecord(HeaderKey, BodyKey, domain, curveName);
				}
				if (MetaKey != null)
				{
					Header = new KeyExchange(MetaKey, HeaderKey, BodyKey, domain, curveName);
				}
			}
			catch (Exception)
			{
				throw new AppException(280, "Could not validate EC key data.");
			}
		}

		protected internal void BindKeys(byte[] data, string curveName)
		{
			KeyPair point = ParseKeyPair(data, curveName);
			HeaderKey = point.GetFirst();
			BodyKey = point.GetSecond();
		}

		public override int GetLevel()
		{
			if (MetaKey != null)
			{
				return MetaKey.BitLength();
			}
			if (HeaderKey != null)
			{
				return HeaderKey.BitLength();
			}
			return 0;
		}

		/// <summary>
		/// Uncompressed point: 0x04 followed by x and y, each at the coordinate size of the curve.
		/// </summary>
		public static byte[] ModularExponentiate(byte[] x, byte[] y, int curveId)
		{
			int size = NCryptKeyStore.GetSeparatorCode(curveId);
			x = CipherTransform2.ResizeBuffer(x, size);
			y = CipherTransform2.ResizeBuffer(y, size);
			byte[] point = new byte[1 + x.Length + y.Length];
			point[0] = 4;
			Array.Copy(x, 0, point, 1, x.Length);
			Array.Copy(y, 0, point, 1 + x.Length, y.Length);
			return point;
		}

		public static KeyPair ParseKeyPair(byte[] data, string curveName)
		{
			if (data == null)
			{
				return null;
			}
			// The leading zero is stripped before the length check, so an input with one extra
			// sign byte still validates.
			data = App.Messaging.CryptographyHelper.StripLeadingZero(data);
			int size = NCryptKeyStore.GetSeparatorCode(NCryptKeyStore.AlgorithmNameToId(curveName));
			if (size < 0)
			{
				throw new AppException(280, "Error decoding key: unknown curve information.");
			}
			// Compressed format is not supported.
			if (data[0] != 4 || data.Length != 2 * size + 1)
			{
				throw new AppException(280, "Error decoding key: invalid EC public key.");
			}
			byte[] x = new byte[size];
			byte[] y = new byte[size];
			Array.Copy(data, 1, x, 0, size);
			Array.Copy(data, 1 + size, y, 0, size);
			return new KeyPair(new BigNumber(1, x), new BigNumber(1, y));
		}

		/// <summary>
		/// The domain parameters of a curve id; throws code 280 for an id without stored
		/// parameters.
		/// </summary>
		public static ReaderState CreateRecord(int curveId)
		{
			App.Messaging.CurveParams2 curve = App.Messaging.CurveParams2.GetNamedCurve(curveId);
			if (curve == null)
			{
				throw new AppException(280, "Error decoding key: unsupported EC curve.");
			}
			return new ReaderState(new PackageRecord(new KeyMaterial2(new BigNumber(1, curve.Prime)), new BigNumber(1, curve.CurveA), new BigNumber(1, curve.CurveB), null),
				new KeyPair(new BigNumber(1, curve.BaseX), new BigNumber(1, curve.BaseY)),
				new BigNumber(1, curve.Order),
				curve.Cofactor);
		}

		/// <summary>
		/// The id of the named curve whose values the domain parameters hold, or -1.
		/// </summary>
		public static int MeasureRecord(ReaderState domain)
		{
			if (domain == null)
			{
				return -1;
			}
			PackageRecord record = domain.GetRecord();
			App.Messaging.CurveParams2 curve = new App.Messaging.CurveParams2(ExportBytes(record.GetField().GetPrime()), ExportBytes(record.GetA()), ExportBytes(record.GetB()), ExportBytes(domain.GetGenerator().GetFirst()), ExportBytes(domain.GetGenerator().GetSecond()), ExportBytes(domain.GetOrder()), record.GetFieldSize());
			return curve.GetCurveId();
		}

		/// <summary>
		/// The curve id name (NCryptKeyStore) of an SSH curve name (nistp256, nistp384, nistp521);
		/// any other name gives null.
		/// </summary>
		public static string ResolveAlias(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (StringDecoder.EqualsIgnoreCase(name, "nistp256"))
			{
				return NCryptKeyStore.IdToAlgorithmName(0);
			}
			if (StringDecoder.EqualsIgnoreCase(name, "nistp384"))
			{
				return NCryptKeyStore.IdToAlgorithmName(1);
			}
			if (StringDecoder.EqualsIgnoreCase(name, "nistp521"))
			{
				return NCryptKeyStore.IdToAlgorithmName(2);
			}
			return null;
		}

		/// <summary>
		/// The SSH curve name of a curve id name; the inverse of ResolveAlias.
		/// </summary>
		public static string ResolveLabel(string curveName)
		{
			if (curveName == null)
			{
				return null;
			}
			switch (NCryptKeyStore.AlgorithmNameToId(curveName))
			{
			case 0:
				return "nistp256";
			case 1:
				return "nistp384";
			case 2:
				return "nistp521";
			default:
				return null;
			}
		}

		/// <summary>
		/// A null value gives null rather than throwing.
		/// </summary>
		public static byte[] ExportBytes(BigNumber value)
		{
			if (value == null)
			{
				return null;
			}
			return value.ToByteArray();
		}
	}
}
