/*
 * Matcher accepting a candidate that is its own object or passes RequestHelpers.vF on both H()
 * values.
 */
using System.Data.Odbc;

namespace App.Errors
{
	internal class EquivalenceMatcher : MatcherBase
	{
		public EquivalenceMatcher(Candidate a, OracleStatement b, Options c) : base(a, b, c)
		{
		}
		protected internal override bool Matches(Candidate a)
		{
			// Identity short-circuits, so vF runs only for distinct objects.
			bool b = ReferenceEquals(this.L(), a) || RequestHelpers.vF(this.L().H(), a.H());
			return b;
		}
	}

}
