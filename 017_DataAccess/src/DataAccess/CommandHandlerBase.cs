using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.core;
using MySQL.Core;

namespace DataAccess
{
	/// <summary>
	/// Base for command handlers: holds the session and logger and builds a table-name resolver for
	/// that session.
	/// </summary>
	internal abstract class CommandHandlerBase : IPacketHandler
	{
		protected readonly MelmeTro.core.IDaemonLogger logger;

		protected SessionConnectorBase session;

		protected readonly TableNameResolver resultWriter;

		protected static readonly LabelValue defaultLabel;

		public abstract IAckReader HandlePacket(MySqlCommandPacket paramMySqlCommandPacket);

		protected CommandHandlerBase(SessionConnectorBase paramSessionConnector, MelmeTro.core.IDaemonLogger paramIDaemonLogger)
		{
			session = paramSessionConnector;
			logger = paramIDaemonLogger;
			resultWriter = new TableNameResolver(session);
		}

		/// <summary>
		/// Throws MIRORELException when the name gives no DbInfoBase, including when the database is
		/// not found, so callers never receive null.
		/// </summary>
		protected MelmeTro.core.DaemonDataSource GetDataSource3(string paramString)
		{
			object obj;
			object database = session.GetDbInfo().GetDatabase(paramString);
			if (database is MelmeTro.core.DbInfoBase)
			{
				obj = ((MelmeTro.core.DbInfoBase)database).GetDataSource();
			}
			else
			{
				throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(10, 1116025225, 6), 
					MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(7, 851934747, '¢'), new object[] { paramString }));
			}
			return (MelmeTro.core.DaemonDataSource)obj;
		}

		/// <summary>
		/// Throws MIRORELException only when the database lookup returns null; any non-null entry
		/// passes, even one GetDataSource3 would reject.
		/// </summary>
		protected void RequireDatabase(string paramString)
		{
			if (null == session.GetDbInfo().GetDatabase(paramString))
			{
				throw new MelmeTro.MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(15, 1116025228, 3),
					MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(6, 851934746, 'É'), new object[] { paramString }));
			}
		}

		static CommandHandlerBase()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Created once per process and shared by every handler.
			defaultLabel = new LabelValue();
		}
	}
}
