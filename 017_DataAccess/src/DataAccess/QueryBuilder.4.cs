namespace DataAccess
{
	internal sealed partial class QueryBuilder : CommandBase2
	{
	}
}
