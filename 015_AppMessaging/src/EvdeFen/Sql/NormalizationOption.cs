using System;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// The set of rewrites (NormalizationOptions) a normalizer applies to a statement, read
	/// through one Normalize... method per rewrite.
	/// </summary>
	public sealed class NormalizationOption
	{
		/// <summary>
		/// The rewrites a connection applies unless configured otherwise.
		/// </summary>
		public static readonly string[] DEFAULT_NORMALIZATIONS = new string[]
		{
			"ResolveTableAlias", "FixUniqueAlias", "FormulaAlias",
		};

		private readonly HashSet<NormalizationOptions> enabled;

		internal NormalizationOption(IEnumerable<NormalizationOptions> options)
		{
			enabled = new HashSet<NormalizationOptions>(options);
		}

		/// <summary>
		/// The option set of the named rewrites (names ignore case; unknown names are skipped).
		/// </summary>
		public static NormalizationOption BuildNormalizationOption(string[] names)
		{
			List<NormalizationOptions> options = new List<NormalizationOptions>();
			if (names != null)
			{
				foreach (string name in names)
				{
					NormalizationOptions option;
					if (name != null && Enum.TryParse(name.Trim(), true, out option))
					{
						options.Add(option);
					}
				}
			}
			return new NormalizationOption(options);
		}

		public bool IsEnabled(NormalizationOptions option)
		{
			return enabled.Contains(option);
		}

		public NormalizationOptions[] GetOptions()
		{
			NormalizationOptions[] options = new NormalizationOptions[enabled.Count];
			enabled.CopyTo(options);
			return options;
		}

		public bool NormalizeImplicitCommaJoin() { return IsEnabled(NormalizationOptions.ImplicitCommaJoin); }
		public bool NormalizeImplicitNaturalJoin() { return IsEnabled(NormalizationOptions.ImplicitNaturalJoin); }
		public bool NormalizeImplicitCrossJoin() { return IsEnabled(NormalizationOptions.ImplicitCrossJoin); }
		public bool NormalizeImplicitInnerJoin() { return IsEnabled(NormalizationOptions.ImplicitInnerJoin); }
		public bool NormalizeTableExprWithQuery() { return IsEnabled(NormalizationOptions.TableExprWithQuery); }
		public bool NormalizeCriteriaWithSubQuery() { return IsEnabled(NormalizationOptions.CriteriaWithSubQuery); }
		public bool NormalizeCriteriaWithNot() { return IsEnabled(NormalizationOptions.CriteriaWithNot); }
		public bool NormalizeCriteria() { return IsEnabled(NormalizationOptions.Criteria); }
		public bool NormalizeResolveTableAlias() { return IsEnabled(NormalizationOptions.ResolveTableAlias); }
		public bool NormalizeFixUniqueAlias() { return IsEnabled(NormalizationOptions.FixUniqueAlias); }
		public bool NormalizeUniqueAlias() { return IsEnabled(NormalizationOptions.UniqueAlias); }
		public bool NormalizeCriteriaInJoin() { return IsEnabled(NormalizationOptions.CriteriaInJoin); }
		public bool NormalizeOperationExpression() { return IsEnabled(NormalizationOptions.OperationExpression); }
		public bool NormalizeNestedQueryTableName() { return IsEnabled(NormalizationOptions.AppendNestedQueryTableName); }
		public bool NormalizeRightJoin() { return IsEnabled(NormalizationOptions.RightJoin); }
		public bool NormalizeMinimizeCriteria() { return IsEnabled(NormalizationOptions.MinimizeCriteria); }
		public bool NormalizeConstantColumn() { return IsEnabled(NormalizationOptions.ConstantColumn); }
		public bool NormalizeFormulaAlias() { return IsEnabled(NormalizationOptions.FormulaAlias); }
		public bool NormalizeNestedJoin() { return IsEnabled(NormalizationOptions.NestedJoin); }
		public bool NormalizeDistinct() { return IsEnabled(NormalizationOptions.Distinct); }
		public bool NormalizeCountDistinct() { return IsEnabled(NormalizationOptions.Count_Distinct); }
		public bool NormalizePredictTrue() { return IsEnabled(NormalizationOptions.PredictTrue); }
		public bool NormalizeEquiInnerJoin() { return IsEnabled(NormalizationOptions.EquiInnerJoin); }
		public bool NormalizedSemiAntiJoinEXISTS() { return IsEnabled(NormalizationOptions.SemiAntiJoin) || IsEnabled(NormalizationOptions.SemiAntiJoinEXISTS); }
		public bool NormalizedSemiAntiJoinIN() { return IsEnabled(NormalizationOptions.SemiAntiJoin) || IsEnabled(NormalizationOptions.SemiAntiJoinIN); }
		public bool NormalizedFunctionSubstitute() { return IsEnabled(NormalizationOptions.FunctionSubstitute); }
		public bool NormalizeRemoveDistinctIfColumnUnique() { return IsEnabled(NormalizationOptions.RemoveDistinctIfColumnUnique); }
		public bool NormalizeStrExprOrderBy() { return IsEnabled(NormalizationOptions.StrExprOrderBy); }
		public bool NormalizeWrapSubExpr() { return IsEnabled(NormalizationOptions.WrapSubExpr); }
		public bool NormalizeConcatFlatten() { return IsEnabled(NormalizationOptions.ConcatFlatten); }
	}
}
