using System.Text;

namespace TDS.Core
{
	/// <summary>
	/// Text encodings of the TDS wire: names, SQL and N-types are UCS-2 little-endian.
	/// </summary>
	public static class TDSCharsets
	{
		public static readonly Encoding Unicode = Encoding.Unicode;
	}
}
