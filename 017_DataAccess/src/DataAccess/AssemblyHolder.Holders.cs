using System.Net;

namespace DataAccess
{
	partial class AssemblyHolder
	{
		/// <summary>
		/// The 52-word IDEA key schedule of the encrypting transform CipherTransform3 (a struct:
		/// its user fills it unconstructed).
		/// </summary>
		internal struct BufferHolder
		{
			internal ushort[] Words;
		}

		/// <summary>
		/// The request and reply of one call HttpFileService's request handler makes.
		/// </summary>
		internal sealed class WebExchange
		{
			internal HttpWebRequest Request;
			internal HttpWebResponse Response;
		}
	}
}
