/*
 * Mutable record of one feature option (its id, data length and raw bytes), which start as zero,
 * zero and null.
 */
namespace TDS.Core
{
	public class TDS_FeatureOpt
	{
		public short featureId = 0;
		public long featureDataLen = 0;
		public byte[] data = null;
	}
}
