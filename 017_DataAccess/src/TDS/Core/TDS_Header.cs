/*
 * Declares the length, type and raw bytes that derived headers share.
 */
namespace TDS.Core
{
	public abstract partial class TDS_Header
	{
		public long HeaderLength;
		public int HeaderType;
		public byte[] HeaderData;
	}
}
