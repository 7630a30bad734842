/*
 * Rewrites parameter columns as calls to max over the parameter's name, so they can be treated as
 * formula columns. IsMappable is the guard: it accepts only constant columns whose expression is a
 * parameter. Callers are expected to check IsMappable before calling MapColumn, because MapColumn
 * casts the column's expression without checking it.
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

	
    sealed class ColumnUtilities : IColumnExpressionMapper
    {
		#region Public Methods
		public EvdeFen.Sql.SqlExpression MapColumn(EvdeFen.Sql.SqlColumn column)
		{
			EvdeFen.Sql.SqlFormulaColumn inner;
			EvdeFen.Sql.SqlValueExpression valueExpr;
			EvdeFen.Sql.SqlCollection<SqlExpression> parameters;

			// An expression that is not a SqlValueExpression makes this cast throw
			// InvalidCastException, which is why IsMappable should approve the column first.
			valueExpr = (EvdeFen.Sql.SqlValueExpression)column.GetExpr();

			// The single argument is a STRING literal holding the parameter name, not the
			// parameter's bound value.
			parameters = new EvdeFen.Sql.SqlCollection<SqlExpression>(){
				new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.STRING , valueExpr.GetParameterName())
			};

			// The column's alias is kept when it has one, so the result reads back under the same
			// name.
			if ( column.HasAlias() )
			{
				inner = new EvdeFen.Sql.SqlFormulaColumn(
						"max", // column name
						column.GetAlias(), // alsiase;
						parameters
					);
			}
			else
			{
				inner = new EvdeFen.Sql.SqlFormulaColumn(
					"max", // column name,
					parameters
				);
			}

			return (inner as EvdeFen.Sql.SqlExpression);
		}

		public bool IsMappable(EvdeFen.Sql.SqlColumn column)
		{
			EvdeFen.Sql.SqlConstantColumn constColumn;
			EvdeFen.Sql.SqlExpression fp;
			string secretName;
			bool res;

			res = false;

			// Columns of any other type are rejected at once.
			if ( ! (column is EvdeFen.Sql.SqlConstantColumn) )
				return res;

			constColumn = (EvdeFen.Sql.SqlConstantColumn) column;

			if ( ! ParserCore.IsParameterExpression(constColumn.GetExpr()) )
				return res;

			fp = ((EvdeFen.Sql.SqlValueExpression)constColumn.GetExpr());

			secretName = ((EvdeFen.Sql.SqlValueExpression)fp).GetParameterName();

			// A null name or any name other than "@Secret" is accepted; only that exact name,
			// compared case-sensitively, is excluded.
			if( secretName == null || !secretName.Equals("@Secret") )
				res = true;

			return res;
		}
		#endregion
	}
}
