/*
 * Reads two length-prefixed byte arrays from a ByteBuffer3, the first into Salt and the second
 * into Key, then calls Connect with the key name. A read failure becomes AppException 280.
 */
namespace DataAccess
{

	using System;
	using System.Windows.Forms;

	internal sealed class PoolEntryLoader : ConnectionSession2
	{
		internal sealed class ConnectionPoolState
		{
			internal string ConnectionString;

			internal string ProviderName;

			internal System.Threading.Semaphore ConnectionGate;

			internal int MaxSize;

			internal int MinSize;

			internal bool IsPooled;

			internal MelmeTro.core.IConnectionPoolEvents PoolEvents;
		}

		static PoolEntryLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public PoolEntryLoader(ByteBuffer3 reader, string keyName)
		{
			try
			{
				this.Salt = new BigNumber(1, reader.ReadPrefixedBytes());
				this.Key = new BigNumber(1, reader.ReadPrefixedBytes());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517201, 'ç', 4));
			}
			this.Connect(keyName);
		}
	}
}
