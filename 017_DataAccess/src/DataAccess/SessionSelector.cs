/*
 * Chooses between two session settings by table name. A name matching a fixed decoded string,
 * ignoring case, selects PrimarySession, and any other name, including null, selects
 * FallbackSession.
 */
using System;
using MelmeTro.core;
using MelmeTro.Formatters;

namespace DataAccess
{
	sealed class SessionSelector
	{
		public bool IsPrimary = false, IsFallback = false;
		public ConnectionSettings7 PrimarySession;
		public ConnectionSettings7 FallbackSession;
		public ICloudDaemonEvent EventSink;
		public DataModelBase DataModel;
		public static byte[] CachedBuffer = null;

		static SessionSelector()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ConnectionSettings7 SelectSession(string _tableName)
		{
			ConnectionSettings7 _table = null;
			// The null check keeps the comparison from running on a null name.
			if (_tableName != null && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(_tableName, MelmeTro.core.ConnectionOption.DecodeString(2, 1116058007, 4)))
				_table = PrimarySession;
			else
				_table = FallbackSession;
			return _table;
		}
	}
}
