/*
 * BytesValue whose s ends as 22, since this constructor runs after the base one sets 4.
 */
namespace Aggregates
{
	internal sealed class SizedBytesValue : BytesValue
	{
		public SizedBytesValue()
		{
			this.s = 22;
		}
	}
}
