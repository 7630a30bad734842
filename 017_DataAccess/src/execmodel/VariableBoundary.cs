/*
 * Represents a comparison bound (less than, at most, equal, at least, greater than) against a
 * value held in a Variable, and merges two bounds into the shortest set that still expresses both.
 * GetRank maps each comparison type to an index from 0 to 5. ConjunctBoundaries uses the two ranks
 * as row and column into conjunctionTable, whose cells are singleton strategy objects. Each
 * strategy compares the two variables and returns one surviving bound, both bounds, a new equality
 * bound, or an empty array when the bounds contradict. Mirror cases reuse the opposite strategy
 * with the arguments swapped.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using EvdeFen.Sql;
using static MelmeTro.Formatters.mathsub;

namespace execmodel
{
	public partial class VariableBoundary: ScopeOperator<Variable>, IComparable<VariableBoundary>
	{
		/// <summary>
		/// Kind of comparison; GetRank turns it into the conjunctionTable index, and CompareTo
		/// sorts by its integer value.
		/// </summary>
		private ComparisonType comparisonType;
		/// <summary>
		/// Holds the status given to the constructor; IsComputational tests it against a minimum.
		/// </summary>
		private BoundaryState state;

		public VariableBoundary(Variable variable, ComparisonType comparisionType, BoundaryStatus status)
			: base(variable)
		{
			this.comparisonType = comparisionType;
			state.Boundary = status;
		}

		/// <summary>
		/// Returns the type of this Boundary. 
		/// </summary>
		public ComparisonType GetComparisionType()
		{
			return this.comparisonType;
		}

		/// <summary>
		/// Returns true if this boundary can be calculated as the smallest possible range.
		/// </summary>
		public bool IsComputational(BoundaryStatus minStatus)
		{
			// True when the stored status orders at or above minStatus, so an equal status also
			// qualifies.
			return state.Boundary.CompareTo(minStatus) >= 0;
		}


		// used to sort boundaries
		public int CompareTo(VariableBoundary bndr)
		{
			int diff;
			// Sorting is descending on both keys: the result is the other's type minus this one's.
			// For example, this type 1 against another's 3 gives 2, so this sorts after it.
			if ((diff = (int) bndr.comparisonType - (int) this.comparisonType) != 0)
				return diff;
			// A tie on comparison type falls back to the operators, again compared other-to-this.
			return bndr.GetOperator().CompareTo(GetOperator());
		}

		#region Publics
		public Variable GetVariable()
		{
			// Null when the operator is not a Variable, because of the as cast.
			return GetOperator() as Variable;
		}

		public VariableBoundary[] ConjunctStaticRange(VariableBoundary boundary, int evdefenType)
		{
			// The result may hold zero, one or two boundaries, or a newly built equality boundary.
			return (VariableBoundary[]) ConjunctionMethod.ConjunctBoundaries(this, boundary, evdefenType);
		}

		/// <summary>
		/// Returns the corresponding expression of this boundary. 
		/// Only valid for static ranges and static values.
		/// </summary>
		public SqlExpression BuildStaticExpression()
		{
			// The bound's value is the Variable's own operator, read through IPlugOperand below.
			IProjectedSqlCollection baseVariable = GetVariable().GetOperator();
			ISqlCloneable re = null;
			// Only static operands produce an expression; otherwise re stays null and null is
			// returned.
			if ((baseVariable as IPlugOperand).IsStaticValue())
			{
				SqlExpression primitive;
				// A ready-made SQL primitive takes priority over building a literal from type and
				// value.
				if ((primitive = (baseVariable as IPlugOperand).GetSqlPrimitive()) != null)
				{
					re = primitive as SqlExpression;
				}
				else
				{
					// A null static value uses the SqlValue null instance instead of its type and
					// value.
					if ((baseVariable as IPlugOperand).GetIsNull())
					{
						re = new SqlValueExpression(SqlValue.GetNullValueInstance());
					}
					else
					{
						re = new SqlValueExpression(new SqlValue((baseVariable as IPlugOperand).EvdefenType(), (baseVariable as IPlugOperand).GetValue(), null));
					}
				}
			}

			return (SqlExpression) re;
		}

		public int GetRank()
		{
			int hops;
			// Ranks run from smallest to biggest comparison. They serve as the conjunctionTable
			// indices and as the tie-breaker in StaticBoundaryComparator; for example,
			// BIGGER_EQUAL is 3.
			switch (this.comparisonType)
			{
				case ComparisonType.SMALLER:
					hops = 0;
					break;
				case ComparisonType.SMALLER_EQUAL:
					hops = 1;
					break;
				case ComparisonType.EQUAL:
					hops = 2;
					break;
				case ComparisonType.BIGGER_EQUAL:
					hops = 3;
					break;
				case ComparisonType.BIGGER:
					hops = 4;
					break;
				default:
					// Any other type gets 5, whose table row and column hold only Conj.Default, so
					// such boundaries come back unmerged.
					hops = 5;
					break;
			}

			return hops;
		}

		#endregion


		#region Comparators
		/// <summary>
		/// Sorts by static value first, then by rank. For equal values, x &lt; v sorts before x
		/// &lt;= v, x = v, x &gt;= v and x &gt; v.
		/// </summary>
		public class StaticBoundaryComparator : IComparer<VariableBoundary>
		{
			public int Compare(VariableBoundary vb1, VariableBoundary vb2)
			{
				// When vb1 != vb2 is false, the result is 0 without reading either value.
				if (vb1 != vb2)
				{
					IOperator baseOp1 = vb1.GetVariable().GetOperator();
					IOperator baseOp2 = vb2.GetVariable().GetOperator();
					int re = (baseOp1 as IPlugOperand).CompareTo(baseOp2 as IPlugOperand);

					if (re != 0)
						return re;

					// Rank difference; for example, EQUAL (2) against BIGGER (4) gives -2.
					return vb1.GetRank() - vb2.GetRank();
				}

				return 0;
			}
		}
		public static StaticBoundaryComparator BoundaryComparator = new StaticBoundaryComparator();
		
		#endregion


		#region Conjunction Implementation
		/// <summary>
		/// The row is the first boundary's rank and the column is the second's. For example, x
		/// &gt;= a with x &lt; b reads row 3, column 0, which is BgEq_Ls. The last row and column
		/// serve rank 5.
		/// </summary>
		private static ConjunctionMethod[][] conjunctionTable = new ConjunctionMethod[][]
		{
			new ConjunctionMethod[] { Ls_Ls.calc, Ls_LsEq.calc, Ls_Eq.calc, Ls_BgEq.calc, Ls_Bg.calc, Conj.Default },
			new ConjunctionMethod[] { LsEq_Ls.calc, LsEq_LsEq.calc, LsEq_Eq.calc, LsEq_BgEq.calc, LsEq_Bg.calc, Conj.Default },
			new ConjunctionMethod[] { Eq_Ls.calc, Eq_LsEq.calc, Eq_Eq.calc, Eq_BgEq.calc, Eq_Bg.calc, Conj.Default },
			new ConjunctionMethod[] { BgEq_Ls.calc, BgEq_LsEq.calc, BgEq_Eq.calc, BgEq_BgEq.calc, BgEq_Bg.calc, Conj.Default },
			new ConjunctionMethod[] { Bg_Ls.calc, Bg_LsEq.calc, Bg_Eq.calc, Bg_BgEq.calc, Bg_Bg.calc, Conj.Default },
			new ConjunctionMethod[] { Conj.Default, Conj.Default, Conj.Default, Conj.Default, Conj.Default, Conj.Default }
		};

		/// <summary>
		/// Base of the conjunction strategies; each subclass exposes a singleton in a static field
		/// that conjunctionTable refers to.
		/// </summary>
		protected internal abstract class ConjunctionMethod
		{
			/// <summary>
			/// Returns empty when the inputs contradict, one boundary when it implies the other, or
			/// two when both are still needed.
			/// </summary>
			protected abstract VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2);

			public static VariableBoundary[] ConjunctBoundaries(VariableBoundary boundary1, VariableBoundary boundary2, int evdefenType)
			{
				// Int32.MinValue skips both normalization and the table lookup.
				if (evdefenType != Int32.MinValue)
				{
					// Normalization happens before the lookup, so the strategy compares both
					// values under the same type.
					boundary1.GetVariable().NormalizeDataType(evdefenType);
					boundary2.GetVariable().NormalizeDataType(evdefenType);

					VariableBoundary[] re = conjunctionTable[boundary1.GetRank()][boundary2.GetRank()].Conjunct(boundary1, boundary2);

					return re;
				}

				//no static value
				return new VariableBoundary[] { boundary1, boundary2 };
			}
		}
		protected internal class Conj : ConjunctionMethod
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Keeps both boundaries in their given order.
				return new VariableBoundary[]{boundary1, boundary2};
			}
			public static readonly ConjunctionMethod Default = new Conj();
		}
		protected class Eq_Eq : ConjunctionMethod
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Two equalities survive as one only when their values match; different values
				// cannot both hold, so the result is empty.
				if (boundary1.GetVariable().CompareTo(boundary2.GetVariable()) == 0)
					return new VariableBoundary[] { boundary1 };

				return new VariableBoundary[0];
			}
			public static readonly ConjunctionMethod calc = new Eq_Eq();
		}
		protected class BgEq_BgEq : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Keeps the larger lower bound, and boundary1 on ties; for example, x >= 3 and x
				// >= 5 gives comp < 0 and returns x >= 5.
				int comp = boundary1.GetVariable().CompareTo(boundary2.GetVariable());
				return new VariableBoundary[] { comp >= 0 ? boundary1 : boundary2 };
			}

			public new static readonly ConjunctionMethod calc = new BgEq_BgEq();
		}
		protected class LsEq_LsEq : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Keeps the smaller upper bound, and boundary1 on ties; for example, x <= 3 and x
				// <= 5 returns x <= 3.
				int comp = boundary1.GetVariable().CompareTo(boundary2.GetVariable());
				return new VariableBoundary[] { comp <= 0 ? boundary1 : boundary2 };
			}
			public new static readonly ConjunctionMethod calc = new LsEq_LsEq();
		}
		/// <summary>
		/// Inherits the BgEq_BgEq rule unchanged: the larger strict lower bound wins.
		/// </summary>
		protected class Bg_Bg : BgEq_BgEq
		{
			public new static readonly ConjunctionMethod calc = new Bg_Bg();
		}
		/// <summary>
		/// Inherits the LsEq_LsEq rule unchanged: the smaller strict upper bound wins.
		/// </summary>
		protected class Ls_Ls : LsEq_LsEq
		{
			public new static readonly ConjunctionMethod calc = new Ls_Ls();
		}

		protected class Eq_BgEq : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{

				// x = a with x >= b is empty when a < b, otherwise the equality alone; for
				// example, x = 5 and x >= 3 keeps x = 5.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) < 0 ? new VariableBoundary[] { } : new VariableBoundary[] { boundary1 };
			}
			public new static readonly ConjunctionMethod calc = new Eq_BgEq();
		}
		protected class Eq_LsEq : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// x = a with x <= b contradicts when a > b; otherwise only the equality is kept.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) > 0 ? new VariableBoundary[] { } : new VariableBoundary[] { boundary1 };
			}
			public new static readonly ConjunctionMethod calc = new Eq_LsEq();
		}
		protected class Eq_Bg : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Against a strict bound, equal values also contradict: x = 3 and x > 3 returns
				// empty.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) <= 0 ? new VariableBoundary[] { } : new VariableBoundary[] { boundary1 };
			}
			public new static readonly ConjunctionMethod calc = new Eq_Bg();
		}
		protected class Eq_Ls : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// x = a with x < b is empty when a >= b, as with x = 3 and x < 3.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) >= 0 ? new VariableBoundary[] { } : new VariableBoundary[] { boundary1 };
			}
			public new static readonly ConjunctionMethod calc = new Eq_Ls();
		}
		protected class BgEq_Eq : Eq_BgEq
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the equality first so Eq_BgEq decides; the kept boundary is the equality
				// either way.
				return base.Conjunct(boundary2, boundary1);
			}

			public new static readonly ConjunctionMethod calc = new BgEq_Eq();
		}
		protected class BgEq_LsEq : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				int comp = boundary1.GetVariable().CompareTo(boundary2.GetVariable());
				// Matching bounds x >= a and x <= a collapse into a new EQUAL boundary on
				// boundary1's variable, with ValuePropagation status.
				if (comp == 0)
					return new VariableBoundary[] { new VariableBoundary(boundary1.GetVariable(), ComparisonType.EQUAL, BoundaryStatus.ValuePropagation) };
				// When a < b, both are kept as a range; when a > b, the result is empty. For
				// example, x >= 2 and x <= 7 returns both.
				return comp < 0 ? new VariableBoundary[] { boundary1, boundary2 } : new VariableBoundary[0];
			}
			public new static readonly ConjunctionMethod calc = new BgEq_LsEq();
		}
		protected class BgEq_Bg : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Keeps the tighter lower bound, and the strict one on equal values. For example,
				// x >= 3 and x > 3 returns x > 3, while x >= 5 and x > 3 returns x >= 5.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) > 0 ? new VariableBoundary[] { boundary1 } : new VariableBoundary[] { boundary2 };
			}
			public new static readonly ConjunctionMethod calc = new BgEq_Bg();
		}
		protected class BgEq_Ls : Conj
		{

			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// A lower bound at or above a strict upper bound leaves no value, as with x >= 3
				// and x < 3; otherwise both form a range.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) >= 0 ? new VariableBoundary[] { } : new VariableBoundary[] { boundary1, boundary2 };
			}
			public new static readonly ConjunctionMethod calc = new BgEq_Ls();
		}
		protected class LsEq_Eq : Eq_LsEq
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the equality first so Eq_LsEq decides.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new LsEq_Eq();
		}
		protected class LsEq_BgEq : BgEq_LsEq
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the lower bound first, so a kept range comes back as {lower, upper} and a
				// new EQUAL boundary takes the lower bound's variable.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new LsEq_BgEq();
		}
		protected class LsEq_Bg : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// x <= a with x > b needs a > b, so x <= 3 and x > 3 is empty; a valid pair keeps
				// the given order.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) > 0 ? new VariableBoundary[] { boundary1, boundary2 } : new VariableBoundary[0];
			}
			public new static readonly ConjunctionMethod calc = new LsEq_Bg();
		}
		protected class LsEq_Ls : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Keeps the tighter upper bound, and the strict one on equal values; for example,
				// x <= 3 and x < 3 returns x < 3.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) < 0 ? new VariableBoundary[] { boundary1 } : new VariableBoundary[] { boundary2 };
			}
			public new static readonly ConjunctionMethod calc = new LsEq_Ls();
		}
		protected class Bg_Eq : Eq_Bg
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the equality first so Eq_Bg decides.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Bg_Eq();
		}
		protected class Bg_BgEq : BgEq_Bg
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the non-strict bound first, so the strict bound still wins ties.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Bg_BgEq();
		}
		protected class Bg_LsEq : LsEq_Bg
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the upper bound first, so a kept pair comes back as {upper, lower}.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Bg_LsEq();
		}
		protected class Bg_Ls : Conj
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// x > a with x < b needs a < b; equal values leave nothing, as with x > 3 and x <
				// 3.
				return boundary1.GetVariable().CompareTo(boundary2.GetVariable()) >= 0 ? new VariableBoundary[] { } : new VariableBoundary[] { boundary1, boundary2 };
			}
			public new static readonly ConjunctionMethod calc = new Bg_Ls();
		}
		protected class Ls_Eq : Eq_Ls
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the equality first so Eq_Ls decides.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Ls_Eq();
		}
		protected class Ls_BgEq : BgEq_Ls
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the lower bound first, so a kept pair comes back as {lower, upper}.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Ls_BgEq();
		}
		protected class Ls_LsEq : LsEq_Ls
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the non-strict bound first, so the strict bound wins ties.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Ls_LsEq();
		}
		protected class Ls_Bg : Bg_Ls
		{
			protected override VariableBoundary[] Conjunct(VariableBoundary boundary1, VariableBoundary boundary2)
			{
				// Puts the lower bound first; for example, x < 5 and x > 2 returns {x > 2, x < 5}.
				return base.Conjunct(boundary2, boundary1);
			}
			public new static readonly ConjunctionMethod calc = new Ls_Bg();
		}


		#endregion
		// Type keys of the string decoders (typeof only), declared empty.
		internal class EqualEqual { }
		internal class EqualGreaterOrEqual { }
		internal class EqualGreaterThan { }
		internal class EqualLessOrEqual { }
		internal class GreaterOrEqualEqual { }
		internal class GreaterThanGreaterThan { }
		internal class GreaterThanLessThan { }
		internal class LessOrEqualEqual { }
		internal class LessOrEqualGreaterThan { }
		internal class LessOrEqualLessOrEqual { }
		internal class LessThanGreaterOrEqual { }
		internal class LessThanGreaterThan { }
		internal class LessThanLessOrEqual { }
	}
}
