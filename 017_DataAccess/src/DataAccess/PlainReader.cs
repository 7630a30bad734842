namespace DataAccess
{
	/// <summary>
	/// Uses the base behaviour unchanged: tag checked against Level, raw payload kept.
	/// </summary>
	internal class PlainReader : BufferReader
	{
	}
}
