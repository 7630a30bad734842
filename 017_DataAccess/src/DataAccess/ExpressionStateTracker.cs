/*
 * Tracks a parse state over a shared SQL tokenizer. It starts at If. Each AdvanceStates call peeks
 * at the next token and, only when it equals one of three decoded keywords, switches to If, Else
 * or While and consumes that token.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;
namespace DataAccess;

internal sealed class ExpressionStateTracker
{
	private ConnectionFunctionBase.TokenizerState context;

	public ExpressionStateTracker(SqlTokenizer tokenizer)
	{
		context = new ConnectionFunctionBase.TokenizerState();
		ParseState initialState = ParseState.If;
		this.context.State = initialState;
		this.context.Tokenizer = tokenizer;
	}

	public void AdvanceStates()
	{
		// This peeks without consuming, so a token that matches nothing stays for the next reader
		// and the state is unchanged.
		object token = context.Tokenizer.LookaheadToken2();
		if (CbcCipher.ObjectsEqual<object, object>(token as SqlToken, ReturnValueCommand.DecodeTableEntry(1079459814, 21, 4, 11L), 341, 383))
		{
			context.State = ParseState.If;
			context.Tokenizer.NextToken();
		}
		else if (CbcCipher.ObjectsEqual<object, object>(token as SqlToken, TDS_Token.DecodeCachedString(typeof(TDSSettings), 6, 1094168768), 342, 380))
		{
			context.State = ParseState.Else;
			context.Tokenizer.NextToken();
		}
		else if (CbcCipher.ObjectsEqual<object, object>((SqlToken)token, TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Walker.uw), 1, 1094168779), 797, 823))
		{
			context.State = ParseState.While;
			context.Tokenizer.NextToken();
		}
	}

	public ParseState CurrentState()
	{
		ParseState state = context.State;
		return state;
	}

	static ExpressionStateTracker()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
