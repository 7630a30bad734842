namespace Aggregates
{
	/// <summary>
	/// Base of ValueKind, which declares its three values itself.
	/// </summary>
	internal abstract class EnumBase
	{
	}
}
