/*
 * Maps a formula column to a new formula column with a different resolved name, keeping the
 * original parameter list and the alias when one is set. IsMappable is meant to gate MapColumn:
 * only formula columns whose name matches a resolved string pass, which the unchecked cast in
 * MapColumn relies on.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class FormulaAliasRewriter : IColumnExpressionMapper
	{
		/// <summary>
		/// Runs the resolver registration once, before the first instance is created, so it has run
		/// before either method is called.
		/// </summary>
		static FormulaAliasRewriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public SqlExpression MapColumn(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;

			// The aliased constructor carries the old alias over, and the other overload builds
			// the column without one.
			return formula.HasAlias() ? (SqlExpression)new SqlFormulaColumn(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 3, 675251158), formula.GetAlias(), formula.GetParameters()) : new SqlFormulaColumn(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 2, 675251159), formula.GetParameters());
		}

		public bool IsMappable(SqlColumn column)
		{
			if (!(column is SqlFormulaColumn))
			{
				return false;
			}

			return Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079446678, 11, 2, 12L), column.GetColumnName());
		}

		internal static int IndexOfFrom<T0, T1>(T0 text, T1 value, int startIndex, int key, short salt) where T0 : class where T1 : class
		{
			// Both type arguments are cast to string, so passing any other class throws
			// InvalidCastException.
			return ((string)(object)text).IndexOf((string)(object)value, startIndex);
		}

		internal sealed class SubstringContext
		{
			internal ReaderState State;
			internal string CutText;
		}
	}
}
