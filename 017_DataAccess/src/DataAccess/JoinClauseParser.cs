/*
 * Appends a run of token values from the tokenizer held in the join clause source to a list the
 * caller owns, so the caller sees every name as soon as it is added.
 */
using System.Runtime.InteropServices;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
namespace DataAccess;

internal sealed partial class JoinClauseParser
{
	private readonly JavaArrayList<string> names;

	private SqlCriteria.JoinClauseSource state = new SqlCriteria.JoinClauseSource();

	public JoinClauseParser(SqlTokenizer tokenizer, JavaArrayList<string> list)
	{
		state.Tokenizer = tokenizer;
		names = list;
	}

	/// <summary>
	/// Reads the statement's names into the list: one at least, more while a separator follows.
	/// </summary>
	public void ParseJoinTokens()
	{
		while (true)
		{
			names.Add(state.Tokenizer.NextToken().Value);
			// Only a matching lookahead is consumed below, so a token that ends the run is left
			// for the next reader.
			object token = state.Tokenizer.LookaheadToken2();
			if (!MelmeTro.core.Utilities.StringEquals((SqlToken)token, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 2, 675265672)))
			{
				break;
			}
			// Skipping the separator here makes the next pass read a name.
			state.Tokenizer.NextToken();
		}
	}

	static JoinClauseParser()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
