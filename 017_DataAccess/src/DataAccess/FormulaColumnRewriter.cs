/*
 * Rewrites a formula column that has two or three parameters: a first column whose name serves as
 * the type name, a value, and an optional style. If an evaluatable third parameter equals 112 or
 * 12, the result is a parse-style formula of the value and a resolved format string. Otherwise the
 * result carries four arguments: the value, the type name, a length and a precision. IsMappable
 * must accept the column first, because MapColumn casts without checking and reads indexes 0 and
 * 1.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class FormulaColumnRewriter : IColumnExpressionMapper
	{
		static FormulaColumnRewriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public SqlExpression MapColumn(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> parameters = formula.GetParameters();
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();

			// Throws InvalidCastException if the first parameter is not an SqlColumn, since
			// IsMappable only checks the parameter count.
			string typeName = ((SqlColumn)parameters.Get(0)).GetColumnName();
			SqlExpression value = parameters.Get(1);

			arguments.Add(value);
			arguments.Add(new SqlValueExpression(SqlValueType.STRING, typeName));

			// Holds -1 for unknown length; it is replaced only when the first parameter is itself
			// a formula whose first argument evaluates to a non-NULL value, e.g. 10 gives length
			// 10.
			int length = -1;

			if (parameters.Get(0) is SqlFormulaColumn)
			{
				SqlCollection<SqlExpression> typeParameters = ((SqlFormulaColumn)parameters.Get(0)).GetParameters();

				if (typeParameters.Size() > 0)
				{
					object evaluated = typeParameters.Get(0).Evaluate();

					if (evaluated is SqlValue && ((SqlValue)evaluated).GetValueType() != SqlValueType.NULL)
					{
						length = ((SqlValue)evaluated).GetValueAsInt(0);
					}
				}
			}

			// Stays -1 unless typeName matches one of two resolved names; then length 1–24 gives 7
			// and 25 or more gives 15 (e.g. 10 → 7, 53 → 15), while length -1 or 0 leaves -1.
			int precision = -1;

			if (Utilities.EqualIgnoreCase(MIMEPart.Ⴃ(null, 8, 'X', 278969852), typeName) ||
				Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('\u009D', 6, 1485129235, typeof(Remote.Common.ICoreReader)), typeName))
			{
				if (length >= 1 && length <= 24)
				{
					precision = 7;
				}
				else if (length >= 25)
				{
					precision = 15;
				}
			}

			// The style is read only with exactly three parameters that can be evaluated up front;
			// -1 is the default passed to GetValueAsInt, and it matches neither style.
			if (parameters.Size() == 3 && parameters.Get(2).IsEvaluatable())
			{
				int style = parameters.Get(2).Evaluate().GetValueAsInt(-1);
				string format = null;

				if (style == 112)
				{
					format = StringResolver.DecodeString(11L, null, 994086314, 0);
				}
				else if (style == 12)
				{
					format = TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherModeTransform), 5, 1094137819);
				}

				// Any other style falls through to the four-argument form below and is not passed
				// on.
				if (format != null)
				{
					// The parse form takes only the value and format; type name, length and
					// precision are dropped.
					SqlCollection<SqlExpression> parseArguments = new SqlCollection<SqlExpression>();
					parseArguments.Add(value);
					parseArguments.Add(new SqlValueExpression(SqlValueType.STRING, format));

					if (column.HasAlias())
					{
						return new SqlFormulaColumn(MIMEPart.Ⴃ(null, 0, '[', 278974300), column.GetAlias(), parseArguments);
					}

					return new SqlFormulaColumn(MIMEPart.Ⴃ(null, 5, 'Â', 278974297), parseArguments);
				}
			}

			// Length and precision are converted by ToText and sent as NUMBER values, so an
			// unknown -1 reaches the output unchanged.
			arguments.Add(new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, SubExpressionWrapper.ToText<object>(length, 'Ɯ', 479))));
			arguments.Add(new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, SubExpressionWrapper.ToText<object>(precision, 'ŵ', 310))));

			// Unlike the parse branch, this passes GetAlias() whether or not an alias is set.
			return new SqlFormulaColumn(StringResolver.DecodeString(8L, null, 994155425, 2), column.GetAlias(), arguments);
		}

		public bool IsMappable(SqlColumn column)
		{
			if (!(column is SqlFormulaColumn))
			{
				return false;
			}

			if (!Utilities.EqualIgnoreCase(column.GetColumnName(), nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675282079)))
			{
				return false;
			}

			// Requires at least two parameters because MapColumn reads indexes 0 and 1; a third is
			// optional.
			return ((SqlFormulaColumn)column).GetParameters().Size() >= 2;
		}

		internal sealed class ConversionContext
		{
			internal EvdeFenConnection Connection;
			internal MelmeTro.core.j2cs.JavaArrayList<QueryParameterCollection> ParameterLists;
			internal int[] Indexes;
			internal int Position;
			internal int Count;
			internal ColumnCollection Columns;
		}
	}
}
