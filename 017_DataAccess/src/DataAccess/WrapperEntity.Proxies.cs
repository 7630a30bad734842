namespace DataAccess
{
	/// <summary>
	/// The array node WrapperEntity stands in the left-out FlattenEntities.cs (a repeat of 015's
	/// ArrayNode); its proxy, which the time conversions call, stays here.
	/// </summary>
	internal class WrapperEntity
	{
		internal static long ComputeTickKey(ref System.TimeSpan span, char key1, int key2)
		{
			return span.Ticks;
		}
	}
}
