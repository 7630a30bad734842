namespace Aggregates
{
	/// <summary>
	/// Base of RowState, which declares its three values itself.
	/// </summary>
	internal abstract class StatusBase
	{
	}
}
