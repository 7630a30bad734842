/*
 * Passes a key through ConvertValue and returns the result as a string.
 */
namespace DataAccess {
	internal partial class ChunkedStreamWriter : SocketTransfer {
		public virtual string SetCompareKey(string key)
		{
			// The as cast yields null, not an exception, for non-string results.
			return this.ConvertValue(key, true) as string;
		}
	}
}
