using System.Text;

namespace DataAccess
{
	// The proxy of SessionWriter (SessionWriter.cs, left out of the build) that ByteBuffer2, ByteBuffer7 and
	// ByteAccumulator call.
	internal sealed partial class SessionWriter
	{
		/// <summary>
		/// Returns the encoding's web name only when key1 XOR key2 equals 56, for example 60 and 4;
		/// any other pair gives null.
		/// </summary>
		internal static string GetWebName<T0>(T0 encoding, int key1, int key2) where T0 : Encoding
		{
			if ((key1 ^ key2) - 56 != 0)
			{
				return null;
			}
			return encoding.WebName;
		}
	}
}
