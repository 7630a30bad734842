/*
 * Prepares a SQL statement for the client. The statement text is parsed, its database is resolved
 * and required, and the session user's permission for the statement's kind is checked on that
 * database. On success, PreparedStatementStore creates a prepared statement using the server
 * character set, and a BufferTask returns its id, columns and parameters. A parse failure or a
 * denied check yields an error response instead.
 */
using System;
using EvdeFen.Sql;
using MySQL.Core;
using Remote.Common;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class SqlQueryHandler : CommandHandlerBase
	{
		/// <summary>
		/// Store in which each authorized statement is registered; supplied through the
		/// constructor.
		/// </summary>
		private readonly PreparedStatementStore statementStore;

		public SqlQueryHandler(SessionConnectorBase session, IDaemonLogger logger, PreparedStatementStore store) : base(session, logger)
		{
			this.statementStore = store;
		}

		public override IAckReader HandlePacket(MySqlCommandPacket packet)
		{
			this.logger.Log(2, this.session.ReadStateText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MySqlCommandPacket.GetCommandName(packet.GetCommand()), ReturnValueCommand.DecodeTableEntry(1079453767, 10, 0, 1L), packet.GetStrArg1(), 'Ű', 282));
			object result;
			string statement = packet.GetStrArg1();
			object parsed;
			// Any exception from the parser, not only syntax errors, becomes ER_PARSE_ERROR
			// quoting the server name and the raw statement, and the method returns before any
			// authorization.
			try
			{
				parsed = SqlParser.Parse(statement);
			}
			catch (Exception)
			{
				MySqlError error = MySqlError.ER_PARSE_ERROR.Create(MySqlExceptions.LocalizedMessage(MIMEPart.GetString(null, 3, '\n', 278937739), new object[2]
				{
					MySqlConfig.SERVER_NAME,
					statement
				}));
				result = new ErrorResponseTask(this.session, error);
				return (IAckReader)result;
			}
			// The cast relies on Parse returning a SqlParser, whose GetStatement feeds the
			// statement info.
			SqlStatementInfo statementInfo = SqlStatementInfo.Create(statement, ((SqlParser)parsed).GetStatement());
			// The database name is derived from the parsed statement through the inherited result
			// writer, not from the session's selected database.
			string databaseName = this.resultWriter.WithSource(statementInfo).ResolveTableName();
			this.RequireDatabase(databaseName);
			AccessController accessController = AccessController.Create(this.session.GetRenameTarget().DataModel, this.session.GetRenameTarget().DataModel.GetDatabase(databaseName));
			bool authorized = accessController.IsAuthorized(this.session.GetRenameSource().Cache.GetName(), statementInfo.GetKind());
			if (authorized)
			{
				int charsetId = this.session.GetServerCharsetId();
				// Only authorized statements reach the store, so a denied request leaves no
				// prepared statement behind.
				PreparedStatement prepared = this.statementStore.Create(statementInfo, charsetId);
				// The prepared id is converted to int for ItemCollection.
				result = new BufferTask(this.session, new ItemCollection((int)prepared.Id, prepared.Columns, prepared.Parameters));
			}
			else
			{
				string format = ResponseParser.DecodeStringAlternate(1, 333552873, 'ë');
				string message = RemoteExceptions.LocalizedMessage(format, new object[3]
				{
					this.session.GetRenameSource().Cache.GetName(),
					this.session.GetRenameSource().Cache.GetHost(),
					RemoteExceptions.LocalizedMessage(MIMEPart.GetString(null, 2, '\u0013', 278944810), new object[2]
					{
						this.session.GetRenameSource().Cache.GetName(),
						statement
					})
				});
				this.logger.Log(0, this.session.ReadStateText(), message);
				MySqlError error = MySqlError.ER_ACCESS_DENIED_ERROR.Create(message);
				// Unlike the table handler, the inner message quotes the raw statement text rather
				// than a statement key.
				result = new ErrorResponseTask(this.session, error);
			}
			return (IAckReader)result;
		}

		static SqlQueryHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
