/*
 * Base for statement classes that hold a SqlStatement set through SetStatement and produce their
 * SQL through GetSqlText.
 */
using EvdeFen.Sql;
using TDS.Core;
namespace DataAccess;

internal abstract class StatementBase
{
	public static string[] Keywords;

	protected SqlStatement statement;

	static StatementBase()
	{
		QueryNormalizer2.RegisterResourceResolver();
		// Keywords is filled once, at type initialisation, with three decoded strings shared by
		// every subclass.
		string[] keywords = new string[3];
		keywords[0] = TDS_Token.DecodeCachedString(typeof(QueryRewriter), 3, 1094167507);
		keywords[1] = MelmeTro.Formatters.toitalic.Ⴃ(991557180, 's', 5);
		keywords[2] = TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.EXMLp), 5, 1094136537);
		Keywords = keywords;
	}

	public abstract string GetSqlText();

	public void SetStatement(SqlStatement value)
	{
		statement = value;
	}

	protected StatementBase()
	{
	}
}
