using System;
using EvdeFen.Sql;
using MySQL.Core;
using Remote.Common;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Runs a query a client sends as text (command 3): parse, resolve its database, check rights as
	/// a prepare does (SqlQueryHandler), then run it on the database's data source as a prepared
	/// statement's execute does (StatementExecuteHandler), without parameters: a select answers
	/// with its rows as text, any other statement with its affected row count.
	/// </summary>
	internal sealed class SqlPacketExecutor : CommandHandlerBase
	{
		public SqlPacketExecutor(SessionConnectorBase session, IDaemonLogger logger) : base(session, logger)
		{
		}

		public override IAckReader HandlePacket(MySqlCommandPacket packet)
		{
			string statement = packet.GetStrArg1();
			this.logger.Log(LogLevel.INFO, this.session.ReadStateText(), MySqlCommandPacket.GetCommandName(packet.GetCommand()) + MySql.Constants.MsgQueryStr + NormalizeName(statement));
			SqlParser parsed;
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
				return new ErrorResponseTask(this.session, error);
			}
			SqlStatementInfo statementInfo = SqlStatementInfo.Create(statement, parsed.GetStatement());
			string databaseName = this.resultWriter.WithSource(statementInfo).ResolveTableName();
			this.RequireDatabase(databaseName);
			AccessController accessController = AccessController.Create(this.session.GetRenameTarget().DataModel, this.session.GetRenameTarget().DataModel.GetDatabase(databaseName));
			if (!accessController.IsAuthorized(this.session.GetRenameSource().Cache.GetName(), statementInfo.GetKind()))
			{
				string message = RemoteExceptions.LocalizedMessage(ResponseParser.DecodeStringAlternate(1, 333552873, 'ë'), new object[3]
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
				return new ErrorResponseTask(this.session, MySqlError.ER_ACCESS_DENIED_ERROR.Create(message));
			}
			DaemonDataSource dataSource = GetDataSource3(databaseName);
			QueryParameterCollection parameters = new QueryParameterCollection();
			new RemoveQualifier(null, true).Normalize(parsed.GetStatement(), null);
			SqlParser nativeQuery = dataSource.NativeSQL(parsed, parameters);
			if (statementInfo.GetKind() != StatementKind.Select)
			{
				int affected = dataSource.ExecuteNonQuery(nativeQuery, parameters);
				return new StreamWriteTask(this.session, new LabelValue(affected, 0, 0, MySql.Constants.ShortConvert(0)), false);
			}
			IResultSet resultSet = dataSource.ExecuteQuery(nativeQuery, parameters, 0);
			try
			{
				ColumnDefinition[] columns = ColumnCatalog2.ReadResultSetColumns(resultSet, this.session.GetServerCharsetId());
				return new ExecuteTask(this.logger, this.session, new ResultSetCursor(databaseName, columns, resultSet), false);
			}
			catch (Exception)
			{
				resultSet.Close();
				throw;
			}
		}

		/// <summary>
		/// A statement's text as the gateway logs it (the data sources log their statements
		/// through it too): the form the TDS SQL batch handler logs.
		/// </summary>
		public static string NormalizeName(string statement)
		{
			return SqlBatchPacketHandler.NormalizeSqlText(statement);
		}

		static SqlPacketExecutor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
