/*
 * Treats a candidate as equivalent to this matcher's own when it is the same object or has an
 * equal handle.
 */
using System.Data.Common;

namespace App.Errors
{
    internal class ItemMatcher : MatcherBase
    {
        public ItemMatcher(Candidate candidate, OracleStatement statement, Options options) : base(candidate, statement, options)
        {
        }

        protected internal override bool IsEquivalentTo(Candidate candidate)
        {
            // The handle comparison runs only when the two objects differ.
            return (object.ReferenceEquals(GetCandidate(), candidate) || RequestHelpers.HandlesEqual(GetCandidate().GetHandle(), candidate.GetHandle()));
        }
    }
}
