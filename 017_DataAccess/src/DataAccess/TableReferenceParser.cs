/*
 * Builds a table reference from a period-separated name read off the tokenizer; GetQueryInfo
 * returns null until ParseTableReference has run.
 */
using EvdeFen.Sql;
using MelmeTro.core;
namespace DataAccess;

internal sealed class TableReferenceParser
{
	private readonly SqlTokenizer tokenizer;

	private SqlTableReference info;

	public TableReferenceParser(SqlTokenizer tokenizer)
	{
		this.tokenizer = tokenizer;
	}

	public void ParseTableReference()
	{
		string[] parts = (string[])(object)ParserCore.ParsePeriodTableName(this.tokenizer);
		// Element 2 is always the first argument; when element 1 is null, a fixed value from
		// DecodeStringFromTable is passed instead.
		if (parts[1] != null)
		{
			info = new SqlTableReference(parts[2], parts[1]);
		}
		else
		{
			info = new SqlTableReference(parts[2], ResponseParser.DecodeStringFromTable(8, 851956672, '2'));
		}
	}

	public SqlTableReference GetQueryInfo()
	{
		return info;
	}

	static TableReferenceParser()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
