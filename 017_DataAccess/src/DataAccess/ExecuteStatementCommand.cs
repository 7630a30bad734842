/*
 * Runs each parsed statement of the BatchRequest stored in the session under the int id in the
 * first parameter, and writes results into the writer given at construction. Each statement goes
 * to the data source the session names for it. Its parameters are matched by name from the
 * remaining request parameters. Queries send a result set through the writer, and other statements
 * send their affected-row count. The first failure is reported to the writer and ends the loop, so
 * later statements are not run, while output already written stays in the writer.
 */
using System;
using EvdeFen.Sql;
using Remote.Common;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ExecuteStatementCommand : TdsCommandHandler
	{
		private TdsPacketWriter writer;

		private bool enabled;

		public ExecuteStatementCommand(IDaemonHost host, TdsPacketWriter writer, bool enabled, IDaemonLogger logger)
			: base(host, 12, logger)
		{
			this.enabled = enabled;
			this.writer = writer;
		}

		static ExecuteStatementCommand()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			int statementId = (int)parameters[0].Value;
			BatchRequest batch = Session.GetSessionA(statementId) as BatchRequest;
			if (batch == null)
			{
				ExecuteAndReport(MelmeTro.core.Utilities.FormatString(TDSErrors.ERR_NO_PREPARED_STATEMENT, new string[1] { SubExpressionWrapper.ToText<object>(statementId, '̢', 865) }), Session, writer);
				return writer;
			}
			SqlParser[] statements = batch.Statements as SqlParser[];
			for (int i = 0; i < statements.Length; i++)
			{
				SqlParser statement = statements[i];
				string name = Session.Describe(statement, false) as string;
				DaemonDataSource dataSource = Session.GetDataSource(name) as DaemonDataSource;
				if (dataSource == null)
				{
					ExecuteAndReport(RemoteExceptions.LocalizedMessage(ConnectionOption.DecodeString(9, 1116058508, 5), new object[1] { name }), Session, writer);
					return writer;
				}
				QueryParameterCollection queryParameters = BuildParameters(statement.GetStatement().GetParameterList(), parameters);
				if (statement.GetSelect() != null)
				{
					object resultSet = null;
					try
					{
						resultSet = dataSource.ExecuteQuery(statement, queryParameters, 0);
					}
					catch (Exception ex)
					{
						ReportError(ex, Session, writer);
						return writer;
					}
					try
					{
						// Only TDSProtocolException is caught while the result is written; any
						// other exception from this block leaves the method.
						TDSGeneralResult result = new TDSGeneralResult(statement.GetStatement().GetTable(), (IResultSet)resultSet, Session.GetUptime());
						writer.HandleResult(result);
					}
					catch (TDSProtocolException ex)
					{
						ReportError(ex, Session, writer);
						return writer;
					}
				}
				else
				{
					int affected = 0;
					try
					{
						affected = dataSource.ExecuteNonQuery(statement, queryParameters);
					}
					catch (Exception ex)
					{
						ReportError(ex, Session, writer);
						return writer;
					}
					writer.BeginPacket(16, 0, affected);
				}
			}
			return writer;
		}

		private QueryParameterCollection BuildParameters(SqlCollection<SqlValueExpression> expressions, TDS_ParameterData[] parameters)
		{
			QueryParameterCollection result = null;
			for (int i = 0; i < expressions.Size(); i++)
			{
				if (result == null)
				{
					result = new QueryParameterCollection();
				}
				SqlValueExpression expression = expressions.Get(i);
				TDS_ParameterData match = null;
				// Index 0 holds the statement id, so matching starts at 1, and the first
				// case-insensitive name match wins.
				for (int j = 1; j < parameters.Length; j++)
				{
					if (MelmeTro.core.Utilities.EqualIgnoreCase(expression.GetParameterName() as string, parameters[j].ParamName as string))
					{
						match = parameters[j];
						break;
					}
				}
				// Expressions with no matching parameter are skipped, and the result stays null
				// when the statement has no parameter expressions. For example, expressions @a and
				// @b with request parameters [id, @A=5] give a single parameter @A=5.
				if (match != null)
				{
					result.Add(new QueryParameter(match.ParamName, match.Value));
				}
			}
			return result;
		}
	}
}
