/*
 * Accepts any tag, then copies the received tag into Length so writing keeps it.
 */
namespace DataAccess
{
	internal sealed class StreamMessage : MessageBase
	{
		static StreamMessage()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public StreamMessage()
		{
			IsReady = false;
		}

		protected internal override void OnBeforeWrite()
		{
			SyncLength();
		}
	}
}
