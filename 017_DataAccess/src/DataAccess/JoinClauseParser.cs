using System.Runtime.InteropServices;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
namespace DataAccess;

internal sealed partial class JoinClauseParser
{
	private readonly JavaArrayList<string> names;

	/// <summary>
	/// Holds the tokenizer for this parser.
	/// </summary>
	private SqlCriteria.Ⴅ state = new SqlCriteria.Ⴅ();

	public JoinClauseParser(SqlTokenizer tokenizer, JavaArrayList<string> list)
	{
		state.apg = tokenizer;
		names = list;
	}

	static JoinClauseParser()
	{
		// Runs before any instance exists, as in the other parsers here.
		QueryNormalizer2.RegisterResourceResolver();
	}
}
