/*
 * Runs a stored procedure named by the command text on the session's current database and writes
 * its result set through the writer kept in responseHolder. Request parameters are copied by name
 * and value into a QueryParameterCollection. A missing data source and any exception from
 * execution or from writing the result are reported through the inherited helpers, and the same
 * writer is returned in every case.
 */
using System;
using TDS.Core;
using EvdeFen.Sql;
using MelmeTro.core;
using Remote.Common;

namespace DataAccess
{
	internal sealed class ExecuteProcedureCommand : TdsCommandHandler
	{
		private XorMaskHelper.MaskState responseHolder = new XorMaskHelper.MaskState();

		public ExecuteProcedureCommand(IDaemonHost host, string commandText, TdsPacketWriter writer, global::MelmeTro.core.IDaemonLogger logger) : base(host, commandText, logger)
		{
			responseHolder.state = writer;
		}

		public override TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters)
		{
			string catalog = Session.GetSettings().DatabaseName;
			object dataSource = Session.GetDataSource(catalog);
			if (dataSource == null)
			{
				ExecuteAndReport(RemoteExceptions.LocalizedMessage(ConnectionOption.DecodeString(11, 1116058508, 5), new object[] { catalog }), Session, responseHolder.state);
				return responseHolder.state;
			}
			QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
			for (int index = 0; index < parameters.Length; index++)
			{
				TDS_ParameterData tds_ParameterData = parameters[index];
				queryParameterCollection.Add(new QueryParameter(tds_ParameterData.ParamName, tds_ParameterData.Value));
			}
			IResultSet resultSet = null;
			try
			{
				// The cast assumes a DaemonDataSource; an InvalidCastException here is caught and
				// reported like any other execution error.
				resultSet = (IResultSet)((DaemonDataSource)dataSource).ExecuteSP(Query, queryParameterCollection);
			}
			catch (Exception ex)
			{
				ReportError(ex, Session, responseHolder.state);
				return responseHolder.state;
			}
			TDSGeneralResult tdsgeneralResult = new TDSGeneralResult(new SqlTable(Query), resultSet, Session.GetUptime());
			try
			{
				responseHolder.state.HandleResult(tdsgeneralResult);
			}
			catch (Exception ex2)
			{
				ReportError(ex2, Session, responseHolder.state);
			}
			return responseHolder.state;
		}
	}
}
