/*
 * Routes each MySQL command packet to a handler picked by its command code from a 255-slot table.
 * The prepared-statement handlers share one PreparedStatementStore owned by this dispatcher, so
 * statement ids stay valid only while it lives. Codes without a dedicated handler share one
 * CommandDispatchHandler.
 */
using EvdeFen.Sql;
using MySQL.Core;
using MelmeTro.Formatters;
using MelmeTro.core;
using System;

namespace DataAccess
{
	internal sealed class CommandDispatcher : IPacketHandler
	{
		private readonly PreparedStatementStore store;

		private IPacketHandler[] handlers;

		private SessionConnectorBase session;

		private MelmeTro.core.IDaemonLogger logger;

		public CommandDispatcher(SessionConnectorBase paramSessionConnector, MelmeTro.core.IDaemonLogger paramIDaemonLogger)
		{
			store = new PreparedStatementStore();
			// Indexes run from 0 to 254. Slots 29 to 253 are never filled and stay null.
			handlers = new IPacketHandler[255];
			session = paramSessionConnector;
			logger = paramIDaemonLogger;
			this.InitializeHandlers();
		}

		private void InitializeHandlers()
		{
			// One instance serves every code mapped to the default, so any state it keeps is
			// shared among them.
			IPacketHandler defaultHandler = new CommandDispatchHandler(session, logger);
			
			handlers[0] = defaultHandler;
			handlers[1] = new UnsupportedCommandHandler(session, logger);
			handlers[2] = new UseDatabaseHandler2(session, logger);
			handlers[3] = new SqlPacketExecutor(session, logger);
			handlers[4] = new ConnectionInitHandler(session, logger);
			handlers[5] = defaultHandler;
			handlers[6] = defaultHandler;
			handlers[7] = defaultHandler;
			handlers[8] = defaultHandler;
			handlers[9] = defaultHandler;
			handlers[10] = defaultHandler;
			handlers[11] = defaultHandler;
			handlers[12] = defaultHandler;
			handlers[13] = defaultHandler;
			handlers[14] = defaultHandler;
			handlers[15] = defaultHandler;
			handlers[16] = defaultHandler;
			handlers[17] = defaultHandler;
			handlers[18] = defaultHandler;
			handlers[19] = defaultHandler;
			handlers[20] = defaultHandler;
			handlers[21] = defaultHandler;
			handlers[22] = new SqlQueryHandler(session, logger, store);
			handlers[23] = new StatementExecuteHandler(session, logger, store);
			handlers[24] = new LongDataHandler(session, logger, store);
			handlers[25] = new StatementCloseHandler(session, logger, store);
			handlers[26] = new StatementPrepareHandler(session, logger, store);
			handlers[27] = defaultHandler;
			handlers[28] = defaultHandler;
			// HandlePacket uses slot 254 as the fallback, so it must not be null.
			handlers[254] = defaultHandler;
		}

		public IAckReader HandlePacket(MySqlCommandPacket paramMySqlCommandPacket)
		{
			IPacketHandler handler;
			// For example, command 23 goes to StatementExecuteHandler. Code 40 hits a null slot
			// and code 300 is out of range, so both end at handlers[254].
			if (paramMySqlCommandPacket.GetCommand() < handlers.Length)
			{
				handler = handlers[paramMySqlCommandPacket.GetCommand()];
			}
			else
			{
				handler = handlers[254];
			}
			if (null != handler)
			{
				return handler.HandlePacket(paramMySqlCommandPacket);
			}
			handler = handlers[254];
			return handler.HandlePacket(paramMySqlCommandPacket);
		}

		static CommandDispatcher()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns Convert.ToString(value, base) only when the two characters XOR to 30, otherwise
		/// null. For example, 'A' (65) and '_' (95) give 30, and value 255 with base 16 gives "ff".
		/// Convert accepts only bases 2, 8, 10 and 16.
		/// </summary>
		internal static string ToBaseString(long paramLong, int paramInt, char paramChar1, char paramChar2)
		{
			if ((paramChar1 ^ paramChar2) - 30 == 0)
			{
				return Convert.ToString(paramLong, paramInt);
			}
			return null;
		}
	}
}
