/*
 * Two replacement collections: PlugReplacements maps plug operands to replacement operands in a
 * tree ordered by ColumnsComparator, and RangeReplacements is a set of operators.
 */
using System.Collections.Generic;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
namespace  execmodel
{
	  public class PlugReplacements : JavaTreeMap<IPlugOperand, IPlugOperand>
    {
      private static ColumnsComparator comparator;
      /// <summary>
      /// The static constructor runs before the first instance is built, so comparator is already
      /// set when it is handed to the base map.
      /// </summary>
      public PlugReplacements(): base(comparator) {
      }
      static PlugReplacements() {
        comparator = new ColumnsComparator();
      }
      public class ColumnsComparator : IComparer<IPlugOperand>
      {
        /// <summary>
        /// Non-static operands are ordered by source column, then by source table alias, both
        /// ignoring case, so "ID" on alias "T" matches "id" on "t"; if either operand is a static
        /// value the result is -1.
        /// </summary>
        public int Compare(IPlugOperand p1, IPlugOperand p2)
        {
          int r;
          if (!p1.IsStaticValue() && !p2.IsStaticValue())
          {
            r = MelmeTro.core.Utilities.CompareToIgnoreCase__(p1.SourcColumn(), p2.SourcColumn());
            if (r == 0)
            {
              r = MelmeTro.core.Utilities.CompareToIgnoreCase__(p1.SourceTable().GetAlias(), p2.SourceTable().GetAlias());
            }
          }
          else
          {
            r = -1;
          }
          return r;
        }
      }
    }
    /// <summary>
    /// Membership uses the operators' own equality and hash code.
    /// </summary>
    public class RangeReplacements : HashSet<IOperator>
    {
      public RangeReplacements(): base(){}
    }
}
