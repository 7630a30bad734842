/*
 * Answers a command whose string argument names a table. It takes the schema from the session's
 * current source database, or a fallback name when none is set. It then checks that the session
 * user may run a Select on that schema. If allowed, it exports the table's columns through
 * ItemExportTask and SerializeTask; otherwise it returns an access-denied error.
 */
using MySQL.Core;
using nsoftware.IPWorks;
using Remote.Common;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ConnectionInitHandler : CommandHandlerBase
	{
		public ConnectionInitHandler(SessionConnectorBase session, IDaemonLogger logger) : base(session, logger)
		{
		}

		public override IAckReader HandlePacket(MySqlCommandPacket packet)
		{
			// Logs at level 2 the command name combined with the table argument; every handler
			// here opens with a level-2 trace of its command.
			this.logger.Log(2, this.session.ReadStateText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MySqlCommandPacket.GetCommandName(packet.GetCommand()), ReturnValueCommand.DecodeTableEntry(1079453764, 12, 3, 4L), packet.GetStrArg1(), 'Ư', 453));
			string schema;
			// DbInfo can be null on the source side, and the fallback keeps GetName from being
			// called on null.
			if (this.session.GetRenameSource().DbInfo != null)
			{
				schema = this.session.GetRenameSource().DbInfo.GetName();
			}
			else
			{
				schema = TDS_Token.DecodeCachedString(typeof(InMemoryMetaCacheContext.CacheState), 0, 1094169705);
			}
			string tableName = packet.GetStrArg1();
			// This statement info is not executed here; it only supplies the Select kind for the
			// check and a key for the denial message.
			SqlStatementInfo statementInfo = new SqlStatementInfo(QueryPreparationStatement.ConcatenateValues<string, string>(ECertMgr.GetString(1, 5, 675245809), packet.GetStrArg1(), 699, 685), StatementKind.Select);
			// Authorization uses the rename target's data model, while the export below takes its
			// data source from session.GetDbInfo().
			AccessController accessController = AccessController.Create(this.session.GetRenameTarget().DataModel, this.session.GetRenameTarget().DataModel.GetDatabase(schema));
			bool authorized = accessController.IsAuthorized(this.session.GetRenameSource().Cache.GetName(), statementInfo.GetKind());
			object result;
			if (authorized)
			{
				ItemExportTask task = new ItemExportTask(this.session);
				task.SetSchema(schema);
				task.SetTableName(tableName);
				task.SetDataSource(this.session.GetDbInfo().GetDatabase(schema).GetDataSource());
				// The export result is cast to ColumnList2, so any other return type throws
				// InvalidCastException here.
				result = new SerializeTask(this.session, (ColumnList2)task.Execute());
			}
			else
			{
				string format = ResponseParser.DecodeStringAlternate(1, 333552873, 'Æ');
				string message = RemoteExceptions.LocalizedMessage(format, new object[3]
				{
					this.session.GetRenameSource().Cache.GetName(),
					this.session.GetRenameSource().Cache.GetHost(),
					RemoteExceptions.LocalizedMessage(MIMEPart.GetString(null, 2, 'h', 278944810), new object[2]
					{
						this.session.GetRenameSource().Cache.GetName(),
						statementInfo.GetKey()
					})
				});
				this.logger.Log(0, this.session.ReadStateText(), message);
				// The same text that was logged at level 0 goes to the client as
				// ER_ACCESS_DENIED_ERROR.
				result = new ErrorResponseTask(this.session, MySqlError.ER_ACCESS_DENIED_ERROR.Create(message));
			}
			// Using as yields null instead of throwing when the task is not an IAckReader.
			return result as IAckReader;
		}

		/// <summary>
		/// Runs once, before the type is first used, so the resolver is registered before
		/// HandlePacket does any resource lookups.
		/// </summary>
		static ConnectionInitHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
