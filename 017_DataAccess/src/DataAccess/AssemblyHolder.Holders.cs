using System.Net;

namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder: the request and reply of one call HttpFileService's request handler makes.
	/// </summary>
	internal sealed partial class AssemblyHolder
	{
		internal sealed class WebExchange
		{
			internal HttpWebRequest Request;
			internal HttpWebResponse Response;
		}
	}
}
