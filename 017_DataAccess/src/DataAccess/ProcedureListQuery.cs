/*
 * Builds a result set that lists stored procedures, one row per procedure, across the schema's
 * data source entries, or only the entry named by TableName. For each entry it asks the data
 * source for its procedures, then asks for each procedure's parameters. A failed lookup is logged
 * at Info level and treated as an empty array. Each procedure becomes a row in MakeProcedureRow,
 * which reuses the one ParameterDescriptionBuilder held in _status to produce the parameter
 * summary. The rows are wrapped in a DaemonSysResultSet using the column infos and type converter.
 */
using System;

using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

#pragma warning disable 1591

namespace DataAccess
{
	internal sealed class ProcedureListQuery : QueryResultBuilder
	{
		/// <summary>
		/// Holds the single parameter-description context created in the constructor and shared by
		/// every row built by this query.
		/// </summary>
		private SqlModifierStatus.ModifierState _status;
		
		public ProcedureListQuery(SqlQueryStatement ss, DataSourceRegistry registry, MetaInfo[] results) : base(ss, registry, results)
		{
			this._status = new SqlModifierStatus.ModifierState();
			ParameterDescriptionBuilder context = new ParameterDescriptionBuilder();
			_status.Context = context;
		}
		
		public override IResultSet BuildResultSet()
		{
			JavaArrayList<MIRORELItem> driver = new JavaArrayList<MIRORELItem>();
			JavaArrayList<DataSourceEntry> loop = Schema.Entries;
			// With TableName set, only the matching entry is searched; if FindByName returns null,
			// the loop is empty and the result has no rows.
			if (TableName != null)
			{
				loop = new JavaArrayList<DataSourceEntry>();
				DataSourceEntry gettpvar = Schema.FindByName(TableName);
				if (gettpvar != null)
				{
					loop.Add(gettpvar);
				}
			}
			foreach (DataSourceEntry item in loop)
			{
				SpInfo[] procedures = new SpInfo[0];
				try
				{
					// If this call throws, procedures stays empty, so the failing entry adds no
					// rows and the remaining entries are still listed.
					procedures = item.DataSource.GetProcedures(null, null);
				}
				catch (System.Exception e)
				{
					if (Logger != null)
					{
						Logger.Log(LogLevel.Info, LogCategory, Utilities.GetExceptionMessage(e));
					}
				}
				foreach (SpInfo procedure in procedures)
				{
					SpParameterInfo[] parameters = new SpParameterInfo[0];
					try
					{
						// If this call throws, parameters stays empty and the procedure is still
						// listed, with a summary built from no parameters.
						parameters = item.DataSource.GetProcedureParameters(null, null, procedure.GetProcedureName());
					}
					catch (System.Exception e)
					{
						if (Logger != null)
						{
							Logger.Log(LogLevel.Info, LogCategory, Utilities.GetExceptionMessage(e));
						}
					}
					driver.Add(MakeProcedureRow(item, procedure, parameters));
				}
			}
			return (new DaemonSysResultSet(ColumnInfos, driver, TypeConverter));
		}
		
		private MIRORELItem MakeProcedureRow(DataSourceEntry com, SpInfo procedure, SpParameterInfo[] parameters)
		{
			MIRORELItem row = MelmeTroUtil.GetEmptyItem();
			row.SetAttr("ProcedureName", procedure.GetProcedureName());
			row.SetAttr("SchemaName", "");
			row.SetAttr("CatalogName", com.Name);
			row.SetAttr("Name", procedure.GetProcedureName());
			row.SetAttr("ObjectType", "");
			row.SetAttr("ProcedureType", procedure.GetProcedureType());
			row.SetAttr("Owner", "");
			// The shared context still holds the previous procedure's values, so the name and
			// parameters must both be set before BuildSummary is called.
			_status.Context.SetProcedureName(procedure.GetProcedureName());
			_status.Context.SetParameters(parameters);
			row.SetAttr("ParameterList", _status.Context.BuildSummary());
			row.SetAttr("HasResult", true);
			row.SetAttr("IsAggregate", false);
			row.SetAttr("IsDeterministic", false);
			row.SetAttr("IsFunction", false);
			row.SetAttr("IsProcedure", true);
			row.SetAttr("Description", procedure.GetDescription());
			row.SetAttr("CreateDate", "");
			row.SetAttr("LastModifiedDate", "");
			row.SetAttr("Version", "");
			return row;
		}
		
		internal sealed class CrossApplyHolder
		{
			internal SqlCrossApply CrossApply;
			
			internal CrossApplyHolder()
			{
			}
		}
	}
}
