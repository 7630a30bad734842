/*
 * Fallback handler that logs the command name and replies with the base class's default label
 * through a StreamWriteTask, ignoring the packet's arguments.
 */
using MySQL.Core;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class UnsupportedCommandHandler : CommandHandlerBase
	{

		public UnsupportedCommandHandler(SessionConnectorBase session, IDaemonLogger logger) : base(session, logger)
		{
		}

		public override IAckReader HandlePacket(MySqlCommandPacket packet)
		{
			this.logger.Log(2, this.session.ReadStateText(), MySqlCommandPacket.GetCommandName(packet.GetCommand()));
			object result = new StreamWriteTask(this.session, CommandHandlerBase.defaultLabel, false);
			return (IAckReader)result;
		}

		static UnsupportedCommandHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
