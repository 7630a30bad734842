/*
 * Keeps a tokenizer, stored inside a nested state object, and a caller-supplied string list; the
 * ParserState struct holds a single output stream.
 */
using System.Runtime.InteropServices;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
namespace DataAccess;

internal sealed class JoinClauseParser
{
	[StructLayout(LayoutKind.Auto)]
	internal struct ParserState
	{
		internal OutputStream cursor;
	}

	private readonly JavaArrayList<string> names;

	private SqlCriteria.Ⴅ state = new SqlCriteria.Ⴅ();

	public JoinClauseParser(SqlTokenizer tokenizer, JavaArrayList<string> list)
	{
		state.apg = tokenizer;
		names = list;
	}

	static JoinClauseParser()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
