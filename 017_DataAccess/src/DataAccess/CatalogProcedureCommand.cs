/*
 * Answers a catalog-procedure request by parsing the command text as a possibly qualified name,
 * filling in the session's database when no catalog is usable, and matching the name against a
 * fixed series of MetadataBuilder names. Some names are answered without a data source, and three
 * names produce no result at all. Every other name first needs its catalog to resolve to a
 * DaemonDataSource before a builder is picked. Any result is written through the constructor's
 * writer, followed by done-in-proc, return status 0 and done-proc tokens.
 */
using System;
using TDS.Core;
using EvdeFen.Sql;
using MelmeTro.core;
using Remote.Common;

namespace DataAccess
{
	internal sealed class CatalogProcedureCommand : TdsCommandHandler
	{
		/// <summary>
		/// CreateResponse casts this to ResultSetResponse, so it must be that type at run time or
		/// the cast throws InvalidCastException.
		/// </summary>
		private readonly TdsPacketWriter writer;

		public CatalogProcedureCommand(IDaemonHost host, string commandText, TdsPacketWriter writer, global::MelmeTro.core.IDaemonLogger logger) : base(host, commandText, logger)
		{
			this.writer = writer;
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			SqlTable table = null;
			// A parse failure is rethrown as TDSProtocolException with 16 as its first argument,
			// keeping the original exception as inner.
			try { table = TDSTableNameHelper.ParseTableName(Query); }
			catch (Exception ex) { throw new TDSProtocolException(16, ProtocolException.FormatException(ex), ex); }

			// A null catalog, or one for which this check returns zero or less, is replaced by the
			// session's current database while schema and name are kept.
			if (table.GetCatalog() == null || execmodel.ExistsExecutor.ParseOrLength<string>(table.GetCatalog(), 'Í', 'ù') <= 0)
			{
				table = new SqlTable(Session.GetSettings().DatabaseName, table.GetSchema(), table.GetName());
			}

			ITDSResult result = null;
			// Each match passes null for the two middle arguments and compares against one name;
			// these first branches need no data source, and the first two both list the databases
			// from the session settings.
			if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ColumnNameKeyA) || TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText32))
			{
				result = MetadataBuilder.BuildNameListResult(Session.GetSettings().GetDatabases());
			}
			else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText38))
			{
				result = MetadataBuilder.BuildEmptyTablesResult();
			}
			else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText39))
			{
				result = MetadataBuilder.BuildEmptyViewsResult();
			}
			else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText45))
			{
				result = MetadataBuilder.CreateEmptyResult2();
			}
			else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText46))
			{
				// Built from the request parameters alone.
				result = MetadataBuilder.BuildParameterResult(parameters);
			}
			else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ColumnNameKeyC))
			{
				result = MetadataBuilder.CreateEmptyResult();
			}
			else if (!TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ColumnNameSuffix)
				&& !TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText55)
				&& !TDSTableNameHelper.Match(table, null, null, MetadataBuilder.CatalogNameKey))
			{
				// Can be null here only if the session's database name was null when it was
				// substituted at the top.
				if (table.GetCatalog() == null)
				{
					throw new TDSProtocolException(16, TDSErrors.ERR_NO_DATABASE_SELECTED);
				}

				object dataSource = null;
				try { dataSource = Session.GetDataSource(table.GetCatalog()); }
				catch (Exception ex) { throw new TDSProtocolException(16, ProtocolException.FormatException(ex), ex); }

				// A null data source or one of any other type is reported as an error naming the
				// catalog.
				DaemonDataSource daemonDataSource = dataSource as DaemonDataSource;
				if (daemonDataSource == null)
				{
					throw new TDSProtocolException(16, RemoteExceptions.LocalizedMessage(ConnectionOption.DecodeString(12, 1116058508, 5), new object[] { table.GetCatalog() }));
				}

				// The first three builders also get the session login time; the two
				// BuildTableResult calls below differ only in their final flag.
				if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText03))
				{
					result = MetadataBuilder.BuildNamedResult(daemonDataSource, parameters, Session.GetSettings().LoginTime.GetDateTime(), table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.CatalogFilter))
				{
					result = MetadataBuilder.BuildCatalogResult(daemonDataSource, parameters, Session.GetSettings().LoginTime.GetDateTime(), table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.CatalogName))
				{
					result = MetadataBuilder.BuildParameterizedResult(daemonDataSource, parameters, Session.GetSettings().LoginTime.GetDateTime(), table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText12))
				{
					result = MetadataBuilder.ExecuteKeyQuery(daemonDataSource, parameters, table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText18))
				{
					result = MetadataBuilder.BuildMetadataResult(daemonDataSource, parameters, table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText25))
				{
					result = MetadataBuilder.BuildSchemaResult(daemonDataSource, parameters, table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText33))
				{
					result = MetadataBuilder.BuildTableResult(daemonDataSource, parameters, table, false);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText34))
				{
					result = MetadataBuilder.BuildTableResult(daemonDataSource, parameters, table, true);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ColumnParamErrorName))
				{
					result = MetadataBuilder.BuildColumnResult(daemonDataSource, Session.GetSettings().Collation, parameters, table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText44))
				{
					result = MetadataBuilder.BuildTableListResult(daemonDataSource, Session.GetSettings().Collation, parameters, table);
				}
				else if (TDSTableNameHelper.Match(table, null, null, MetadataBuilder.ConfigText59))
				{
					result = MetadataBuilder.ExecuteSqlQuery(daemonDataSource, parameters, Session.GetSettings().Uptime);
				}
				else
				{
					// Any name not listed is rejected, with 11 as the first argument instead of
					// 16.
					throw new TDSProtocolException(11, TDSErrors.GetErrNoProcedure(table.GetName()));
				}
			}

			ResultSetResponse response = (ResultSetResponse)writer;

			// Stays 0 when no result was produced.
			long messageLength = 0L;

			if (result != null)
			{
				response.HandleResult(result);

				messageLength = response.GetMessageLength();
			}

			// These three tokens are written in this order even when result is null.
			response.WriteDoneInProc(Session.GetSettings().Uptime, 17, 193, messageLength);
			response.WriteReturnStatus(0);
			response.WriteDoneProc(Session.GetSettings().Uptime, 0, 224, 0L);

			return response;
		}
	}
}
