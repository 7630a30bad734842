/*
 * Holds one entry that JsonWriter3 serializes: a name path, its text, and a kind that decides
 * whether the text is quoted; NextId atomically increments a shared counter.
 */
using System.Threading;

namespace DataAccess
{
	internal sealed class JsonMember : RecordBase
	{
		public string Name4;

		public string Text;

		public int Kind;

		static JsonMember()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public JsonMember(string name, string text, int kind)
		{
			this.Name4 = name;
			this.Text = text;
			this.Kind = kind;
		}

		internal static int NextId(ref int value, int key, short salt)
		{
			// Interlocked.Increment makes the read-add-write atomic across threads and returns the
			// new value.
			return Interlocked.Increment(ref value);
		}
	}
}
