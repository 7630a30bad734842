/*
 * Connects a MySQL-protocol session to a daemon channel: traffic to the client is reported through
 * the channel's OnReceived and traffic to the server through OnSent. Each command packet goes to a
 * CommandDispatcher created on first use. Around every dispatch the session is marked Busy, then
 * Idle with a fresh idle time, and any exception becomes an error response.
 */
using System;
using System.Net.Sockets;
using MySQL.Core;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ClientSession : MySqlSession
	{
		private CommandDispatcher dispatcher;

		private readonly DaemonProviderBase provider;

		public ClientSession(DaemonSession paramDaemonSession, Socket paramSocket, string paramString, MelmeTro.core.IDaemonLogger paramIDaemonLogger, DaemonProviderBase paramDaemonProvider) : base(paramDaemonSession, paramSocket, paramString, paramIDaemonLogger)
		{
			base.Channel = paramDaemonSession;
			provider = paramDaemonProvider;
		}

		protected override void SendToClient(string paramString, byte[] paramArrayOfByte)
		{
			base.Channel.OnReceived(paramString, paramArrayOfByte);
		}

		protected override void SendToServer(string paramString, byte[] paramArrayOfByte)
		{
			base.Channel.OnSent(paramString, paramArrayOfByte);
		}

		protected override IAckReader ProcessCommand(MySqlCommandPacket paramMySqlCommandPacket)
		{
			object obj = null;
			// The dispatcher is created once and then reused, so its prepared statement store
			// lasts for the whole session.
			if (null == dispatcher)
			{
				dispatcher = new CommandDispatcher(DbSession, logger);
			}
			// The packet's sequence id is written before dispatch, while the status is not yet
			// Busy.
			DbSession.WriteStatusCode(paramMySqlCommandPacket.GetSequenceId());
			DbSession.SetSessionStatus(MelmeTro.core.SessionStatus.Busy);
			try
			{
				obj = dispatcher.HandlePacket(paramMySqlCommandPacket);
			}
			catch (SystemException systemException)
			{
				// Both catch blocks report ER_OUTOFMEMORY whatever the exception type; this one
				// logs the stack trace, the next one only the message.
				object obj2 = MySqlError.ER_OUTOFMEMORY.Create(ProtocolException.FormatException(systemException));
				logger.Log(LogLevel.Error, UpdateTimeout(), DaemonLogger.GetStackTrace(systemException));
				obj = new ErrorResponseTask(DbSession, (MySqlError) obj2);
			}
			catch (Exception exception)
			{
				object obj3 = MySqlError.ER_OUTOFMEMORY.Create(ProtocolException.FormatException(exception));
				logger.Log(LogLevel.Error, UpdateTimeout(), ((MySqlError) obj3).GetMessage());
				obj = new ErrorResponseTask(DbSession, (MySqlError) obj3);
			}
			finally
			{
				// This runs after success and after a caught failure, so a handled command never
				// leaves the session Busy.
				DbSession.SetLastIdleTime(TimeHelper.GetUnixTimeMilliseconds());
				DbSession.SetSessionStatus(MelmeTro.core.SessionStatus.Idle);
			}
			return (IAckReader)obj;
		}

		static ClientSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
