namespace DataAccess
{
	/// <summary>
	/// The parts of a key, from which SqlExpression2 kinds build public and private keys.
	/// </summary>
	internal class SqlNode
	{
	}
}
