/*
 * Feature acknowledgement token that passes 174 as its type code and keeps a mutable table of raw
 * feature bytes keyed by integer id.
 */
namespace TDS.Core
{
	public class TDS_FEATUREEXTACK : TDS_Token
	{
		public MelmeTro.core.j2cs.JavaHashtable<int, byte[]> features;
		public TDS_FEATUREEXTACK(MelmeTro.core.j2cs.JavaHashtable<int, byte[]> features) : base(174) => this.features = features;
	}
}
