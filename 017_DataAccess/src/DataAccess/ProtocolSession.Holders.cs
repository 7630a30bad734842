using System.Collections.Generic;

namespace DataAccess
{
	internal partial class ProtocolSession
	{
		/// <summary>
		/// The namespace declarations of the XML parser's open elements (NodeList): one list a
		/// level that declares any, and the count of levels entered since the last list.
		/// </summary>
		internal sealed class BatchHolder
		{
			internal List<List<CellReader>> batches;
			internal int batchCount;
		}
	}
}
