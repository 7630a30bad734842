/*
 * Mutable holder for a header block's total and header lengths, header type, raw bytes,
 * transaction descriptor and outstanding request count.
 */
#region

using System.Security;
using MelmeTro.core;
using MelmeTro.core.j2cs;

#endregion

namespace TDS.Core
{
	public class TDS_ALL_HEADERS
	{
		public long totalLength;
		public long headerLength;
		public int headerType;
		public byte[] headerData;
		public long TransactionDescriptor;
		public int OutstandingRequestCount;
	}
}
