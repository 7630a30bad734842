namespace EvdeFen.Functions
{
	internal partial class DAYOFYEAR
	{
		/// <summary>
		/// JsonWriter3's state: the text written so far and whether the next value needs a comma
		/// before it.
		/// </summary>
		internal sealed class WriterState
		{
			internal bool NeedsComma;

			internal global::DataAccess.ByteBuffer6 Buffer;
		}
	}
}
