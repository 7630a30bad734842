/*
 * Turns a parsed SQL expression tree into a tree of formula objects by recursing over its node
 * kinds. Constants become value formulas, and operations and comparisons build their left and
 * right operands first. Plain columns become lookups by name. Function columns become conditional,
 * metadata or general function formulas, chosen by a case-insensitive match on their name. Any
 * unrecognised node, including null, ends in an exception.
 */
using System;
using MelmeTro.core.j2cs;
using MelmeTro.core;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	public class Formulas
	{
		internal static IFormulaEx Build(SqlExpression expr)
		{
			if (expr is SqlValueExpression)
			{
				return new DataAccess.ValueFormula(expr.Evaluate());
			}
			if (expr is SqlOperationExpression)
			{
				var operationExpr = (SqlOperationExpression)expr;
				// Operands are cast with as, so an operand that is not an SqlExpression reaches
				// Build as null and ends in the final exception.
				IFormulaEx left = Build((((SqlOperationExpression)operationExpr).GetLeft() as SqlExpression));
				SqlOperationType op = operationExpr.GetOperator();
				IFormulaEx right = Build((((SqlOperationExpression)operationExpr).GetRight() as SqlExpression));
				return new DataAccess.ArithmeticFormula(left, op, right);
			}
			if (expr is SqlCriteria)
			{
				var criteria = (SqlCriteria)expr;
				IFormulaEx left = Build((((SqlCriteria)criteria).GetLeft() as SqlExpression));
				ComparisonType @operator = ((SqlCriteria)criteria).GetOperator();
				IFormulaEx right = Build((((SqlCriteria)criteria).GetRight() as SqlExpression));
				return new DataAccess.ComparisonFormula(left, @operator, right);
			}
			if (expr is SqlFormulaColumn)
			{
				return BuildFunctionFormula((SqlFormulaColumn)expr);
			}
			if (expr is SqlGeneralColumn)
			{
				var column = (SqlGeneralColumn)expr;
				// The alias, when present, is used as the lookup key in preference to the column
				// name.
				string alias = (((SqlGeneralColumn)column).HasAlias() ? (((SqlGeneralColumn)column).GetAlias()) : (((SqlGeneralColumn)column).GetColumnName()));
				return new DataAccess.ColumnFormula(alias);
			}
			if (expr is SqlConstantColumn)
			{
				return new DataAccess.ValueFormula(expr.Evaluate());
			}
			if (expr is SqlOperationColumn)
			{
				// Operation columns only wrap an expression, so the inner expression is built
				// directly.
				return Build(((SqlOperationColumn)expr).GetExpr());
			}
			throw new System.Exception("Expecting an SqlExpression object");
		}

		/// <summary>
		/// Parameter 0 is the subject value, then come when/then pairs, then an optional single
		/// else result.
		/// </summary>
		private static IFormulaEx BuildConditionalFormula(SqlFormulaColumn a)
		{
			SqlCollection<SqlExpression> parameters = a.GetParameters();
			IFormulaEx value = null;
			if (((SqlCollection<SqlExpression>)parameters).Size() == 0)
			{
				throw new System.Exception(MIMEPart.DecodeString(null, 5, '(', 278974576));
			}
			// Capacity is the pair count, for example 6 parameters give (6-1)/2 = 2.
			var conditions = new JavaArrayList<DataAccess.ConditionalFormula>((((SqlCollection<SqlExpression>)parameters).Size() - 1) / 2);
			SqlExpression o = ((SqlCollection<SqlExpression>)parameters).Get(0);
			// A null first parameter leaves the subject null when it is passed to
			// MembershipFormula.
			if (o != null)
			{
				value = Build(o);
			}
			IFormulaEx elseResult = null;
			var i = 1;
			// Each pass consumes two parameters. With 6 parameters, the pairs are (1,2) and (3,4),
			// and i ends at 5. With 5 parameters, i ends at 5 with nothing left over.
			while (i + 1 < ((SqlCollection<SqlExpression>)parameters).Size())
			{
				o = ((SqlCollection<SqlExpression>)parameters).Get(i++);
				IFormulaEx when = Build(o);
				IFormulaEx then = Build(((SqlCollection<SqlExpression>)parameters).Get(i++));
				((JavaArrayList<DataAccess.ConditionalFormula>)conditions).Add(new DataAccess.ConditionalFormula(when, then));
			}
			// A single leftover parameter becomes the else branch, guarded by TrueInstance. With 6
			// parameters, index 5 is the else result. With 5, there is no else.
			if (i < parameters.Size())
			{
				elseResult = new DataAccess.ConditionalFormula(DataAccess.ValueFormula.TrueInstance, Build(((SqlCollection<SqlExpression>)parameters).Get(i)));
			}
			IFormulaEx result = new DataAccess.MembershipFormula(value, (JavaArrayList<DataAccess.ConditionalFormula>)conditions, elseResult);
			return (IFormulaEx)result;
		}

		private static IFormulaEx BuildFunctionFormula(SqlFormulaColumn a)
		{
			// The name is checked before any parameter is built, because the conditional form
			// builds its parameters in its own layout.
			if (Utilities.EqualIgnoreCase(DataAccess.StringResolver.DecodeString(12L, null, 994154705, 4), (a.GetColumnName())))
			{
				return BuildConditionalFormula(a);
			}
			var parameters = a.GetParameters();
			var parms = new JavaArrayList<IFormulaEx>(((SqlCollection<SqlExpression>)parameters).Size());
			// Every other function has all parameters built in order, so positions are kept.
			for (var i = 0; i < ((SqlCollection<SqlExpression>)parameters).Size(); i++)
			{
				((JavaArrayList<IFormulaEx>)parms).Add((IFormulaEx)Build((((SqlCollection<SqlExpression>)parameters).Get(i))));
			}
			// A second decoded name selects a metadata formula, and any other name gives a
			// function formula carrying its original name.
			if (Utilities.EqualIgnoreCase(DataAccess.StringResolver.DecodeString(12L, null, 994155429, 6), (string)((object)a.GetColumnName())))
			{
				return new DataAccess.MetadataFormula((JavaArrayList<IFormulaEx>)parms);
			}
			else
			{
				return new DataAccess.FunctionFormula((string)((object)a.GetColumnName()), (JavaArrayList<IFormulaEx>)parms);
			}
		}

		/// <summary>
		/// Registers the resource resolver once, before Build or any other static member of this
		/// class is first used.
		/// </summary>
		static Formulas()
		{
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
