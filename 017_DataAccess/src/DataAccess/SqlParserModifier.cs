/*
 * Rewrites LIKE conditions in a parsed SQL query into equality conditions when their pattern has
 * no unescaped wildcard, then passes the query on. SqlParserModifier is one link in a chain of
 * transformers. It runs ConditionModifier over the parser in place, then hands the same parser to
 * its parent transformer, or returns it if there is none. ConditionModifier visits condition
 * nodes, leaves non-LIKE criteria as they are, and replaces each qualifying LIKE criteria with a
 * new EQUAL criteria built from the same parts.
 */
namespace DataAccess
{
	using System;
	internal sealed class SqlParserModifier : QueryTransformerBase
	{
		public SqlParserModifier(QueryTransformerBase a) : base(a)
		{
		}
		
		public override EvdeFen.Sql.SqlParser Transform(EvdeFen.Sql.SqlParser a)
		{
			// A failure while rewriting is only logged, so the query still reaches the parent
			// transformer.
			try
			{
				new SqlParserModifier.ConditionModifier().Modify(a);
			}
			catch (System.Exception ex)
			{
				if (daemonLogger != null)
				{
					daemonLogger.Log(2, targetName, MelmeTro.core.Utilities.GetExceptionMessage(ex));
				}
			}
			object t;
			if (parentTransformer != null)
			{
				t = parentTransformer.Transform(a);
			}
			else
			{
				t = a;
			}
			return t as EvdeFen.Sql.SqlParser;
		}
		static SqlParserModifier()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal sealed class ConditionModifier : EvdeFen.Sql.SqlModifier
		{
			protected override EvdeFen.Sql.SqlConditionNode Visit(EvdeFen.Sql.SqlConditionNode a)
			{
				object result;
				if (!(a is EvdeFen.Sql.SqlCriteria))
				{
					result = base.Visit(a);
					return result as EvdeFen.Sql.SqlConditionNode;
				}
				EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria)a;
				if (EvdeFen.Sql.ComparisonType.LIKE != criteria.GetOperator())
				{
					result = a;
					return result as EvdeFen.Sql.SqlConditionNode;
				}
				// With no ESCAPE clause the escape becomes '\0'.
				char escape = criteria.GetEscape() != null ? criteria.GetEscape().Evaluate().GetValueAsString((string)null)[0] : '\0';
				string wildcards = TDS.Core.TDS_Token.DecodeCachedString(typeof(WeekStartRange), 3, 1094136527);
				string pattern = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(4, 333513046, '\u0094'));
				bool escaped = false;
				bool noWildcards = true;
				// The escape character covers only the character right after it. For example,
				// "a!%" with escape '!' counts as having no wildcards.
				for (int i = 0; i < pattern.Length; i++)
				{
					char ch = pattern[i];
					if (wildcards.IndexOf(ch) == -1)
					{
						// An escape that follows another escape is itself escaped. So "!!%" with
						// escape '!' still counts as having a wildcard.
						escaped = !escaped && ch == escape;
					}
					else if (escaped)
					{
						escaped = false;
					}
					else
					{
						noWildcards = false;
						break;
					}
				}
				if (noWildcards)
				{
					// Only the operator changes. The left side, custom operator, pattern and
					// escape are carried over as they were.
					result = new EvdeFen.Sql.SqlCriteria(criteria.GetLeft(), EvdeFen.Sql.ComparisonType.EQUAL, criteria.GetCustomOp(), criteria.GetRight(), criteria.GetEscape());
				}
				else
				{
					result = a;
				}
				return result as EvdeFen.Sql.SqlConditionNode;
			}
			static ConditionModifier()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
