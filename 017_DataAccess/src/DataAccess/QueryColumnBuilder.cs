/*
 * Copies a column expression into a new one, with an optional override for its alias and for the
 * table it belongs to. Callers set overrides through the chainable With methods, then call Build.
 * Build can be called repeatedly; the overrides stay in the fields until they are set again.
 */
namespace DataAccess
{
	using System;
	using System.ServiceProcess;
	using System.Management;
	using System.Configuration.Install;
	using System.Windows.Forms;
	using System.Data.SqlClient;
	using System.Security.Principal;
	using System.Security.Permissions;
	using MelmeTro;
	using MelmeTro.core;
	using EvdeFen.Sql;
    using Microsoft.VisualBasic.ApplicationServices;

	
	sealed class QueryColumnBuilder
	{
		#region Private Variables
		/// <summary>
		/// Passed as-is to the aliased formula and general column constructors; it is used only
		/// when an alias is set.
		/// </summary>
		bool aliasFlag;
		string columnAlias=null;
		EvdeFen.Sql.SqlExpression sourceExpression=null;
		EvdeFen.Sql.SqlTable sourceTable=null;
		#endregion

		#region Public Methods
		public QueryColumnBuilder WithName( String name)
		{
			// Naming through this method always sets the flag to true; use WithNameAndFlag to pass
			// false.
			columnAlias = name;
			aliasFlag = true;
			return this;
		}

		public QueryColumnBuilder WithNameAndFlag(string name, bool flag)
		{
			columnAlias = name;
			aliasFlag = flag;
			return this;
		}

		public QueryColumnBuilder WithExpression( EvdeFen.Sql.SqlExpression expression)
		{
			sourceExpression = expression;
			return  this;
		}

		public QueryColumnBuilder WithTable(EvdeFen.Sql.SqlTable table)
		{
			sourceTable = table;
			return this;
		}

		public EvdeFen.Sql.SqlExpression Build()
		{
			EvdeFen.Sql.SqlExpression result;

			// Formula columns ignore the table override.
			if ( sourceExpression is EvdeFen.Sql.SqlFormulaColumn )
			{
				// Example: a source formula "sum" built after WithName("total") becomes "sum"
				// aliased "total" with the flag true, and its parameters and over clause are
				// reused.
				if ( columnAlias != null )
				{
					result = new EvdeFen.Sql.SqlFormulaColumn(
						((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).GetColumnName(),
						columnAlias,
						((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).GetParameters(),
						aliasFlag,
						((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).GetOverClause()
						);
				}
				else if( ((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).HasAlias())
				{
					result = new EvdeFen.Sql.SqlFormulaColumn(
						((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).GetColumnName(),
						((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).GetParameters(),
						((EvdeFen.Sql.SqlFormulaColumn)sourceExpression).GetOverClause()
					);
				}
				else
					result = sourceExpression;
			}
			else if ( sourceExpression is EvdeFen.Sql.SqlWildcardColumn )
				result = new EvdeFen.Sql.SqlWildcardColumn(
					(sourceTable != null ? sourceTable : ((EvdeFen.Sql.SqlWildcardColumn)sourceExpression).GetTable())
				);
			else if (sourceExpression is EvdeFen.Sql.SqlGeneralColumn)
			{
				if ( columnAlias != null )
					result = new EvdeFen.Sql.SqlGeneralColumn(
						(sourceTable != null ? sourceTable : ((EvdeFen.Sql.SqlGeneralColumn)sourceExpression).GetTable()),
						((EvdeFen.Sql.SqlGeneralColumn)sourceExpression).GetColumnName(),
						columnAlias,
						null,
						aliasFlag
					);
				else
					result = new EvdeFen.Sql.SqlGeneralColumn(
						(sourceTable != null ? sourceTable : ((EvdeFen.Sql.SqlGeneralColumn)sourceExpression).GetTable()),
						((EvdeFen.Sql.SqlGeneralColumn)sourceExpression).GetColumnName()
					);
			}
			else
				result = sourceExpression;

			return result as EvdeFen.Sql.SqlExpression;
		}

		public QueryColumnBuilder()
		{
			columnAlias = null;
			aliasFlag = false;
			sourceExpression = null;
			sourceTable = null;
		}
		#endregion
	}
}
