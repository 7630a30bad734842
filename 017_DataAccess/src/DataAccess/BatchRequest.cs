/*
 * Holds the parsed SQL statements of one batch, and runs resolver registration before the type is
 * first used.
 */
using EvdeFen.Sql;

namespace DataAccess;

internal sealed class BatchRequest
{
	public SqlParser[] Statements;

	static BatchRequest()
	{
		QueryNormalizer2.RegisterResourceResolver();
	}
}
