/*
 * Base for provider option extensions that hold a data connection and a per-extension table of
 * option builders. SetConnection must run first, because it creates the table that SetOptions
 * fills and GetOptions reads. GetConfig resolves a setting through the builder chosen by the
 * subclass's option key.
 */
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	public abstract class ProviderOptionsExtension : IProviderOptionsExtension, ISupportConnection
	{
		private IDataConnection conn;

		private JavaHashtable<string, DbOptionBuilder> entryList;

		public abstract void Initialize();

		protected internal abstract string GetOptionKey();

		public void SetConnection(IDataConnection conn)
		{
			this.conn = conn;
			// Each call replaces the table, so builders registered earlier are dropped.
			this.entryList = new JavaHashtable<string, DbOptionBuilder>();
		}

		public IDataConnection GetConnection()
		{
			return conn as IDataConnection;
		}

		public IDataConnection GetDataConnection()
		{
			return conn as IDataConnection;
		}

		public object GetConfig(DbOptions dboption)
		{
			return GetOptions().GetConfigAsObject(dboption);
		}

		protected internal DbOptionBuilder GetOptions()
		{
			// A null key, or one never registered, falls back to the shared
			// ProviderOptions.Configurations.
			string key = GetOptionKey();
			if (key != null && entryList.ContainsKey(key))
			{
				return entryList.Get(key);
			}
			else
			{
				return ProviderOptions.Configurations;
			}
		}

		protected internal void SetOptions(string optionKey, DbOptionBuilder builder)
		{
			entryList.Put(optionKey, builder);
		}

		internal static void GenerateKeyMaterial<T0>(T0 algorithm, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.GenerateKey();
		}

		internal static short ParseShort<T0>(T0 text, char key1, int key2) where T0 : class
		{
			// short.Parse throws when the text is not numeric or lies outside -32768 to 32767.
			return short.Parse((string)(object)text);
		}
	}
}
