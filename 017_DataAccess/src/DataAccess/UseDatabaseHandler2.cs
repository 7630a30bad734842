/*
 * Switches the session's selected database to the name in the packet. TrySetSelectDatabase
 * validates the name first. Only on success is the source-side DbInfo replaced from the rename
 * target's data model and a LabelValue reply sent; on failure, an error with code 1049 is logged
 * and returned.
 */
using MySQL.Core;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class UseDatabaseHandler2 : CommandHandlerBase
	{
		public UseDatabaseHandler2(SessionConnectorBase session, IDaemonLogger logger) : base(session, logger)
		{
		}

		public override IAckReader HandlePacket(MySqlCommandPacket packet)
		{
			this.logger.Log(2, this.session.ReadStateText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MySqlCommandPacket.GetCommandName(packet.GetCommand()), ReturnValueCommand.DecodeTableEntry(1079453762, 23, 5, 8L), packet.GetStrArg1(), '\u0088', 226));
			object result;
			// A false result means the name was rejected, and DbInfo is then left as it was.
			bool failed = !this.session.TrySetSelectDatabase(packet.GetStrArg1());
			if (failed)
			{
				string format = ResponseParser.DecodeStringFromTable(7, 851934747, '\t');
				string message = MySqlExceptions.LocalizedMessage(format, new object[1]
				{
					packet.GetStrArg1()
				});
				this.logger.Log(0, this.session.ReadStateText(), message);
				// 1049 is MySQL's unknown-database error code, and the message quotes the
				// requested name.
				result = new ErrorResponseTask(this.session, new MySqlError(1049, ReturnValueCommand.DecodeTableEntry(1079432541, 12, 5, 6L), message));
			}
			else
			{
				// Switched only after validation succeeded; later handlers read DbInfo to
				// resolve unqualified names.
				this.session.GetRenameSource().DbInfo = this.session.GetRenameTarget().DataModel.GetDatabase(packet.GetStrArg1());
				result = new StreamWriteTask(this.session, new LabelValue(0, 0, 0, MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(11L, null, 994095124, 5), new object[0])), false);
			}
			return (IAckReader)result;
		}

		static UseDatabaseHandler2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
