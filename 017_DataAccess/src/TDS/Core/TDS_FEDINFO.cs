/*
 * Carries two strings, spn and stsurl, in a token with code 0xEE.
 */
namespace TDS.Core
{
	public partial class TDS_FEDINFO : TDS_Token
	{
		public string spn;
		public string stsurl;
		public TDS_FEDINFO(string spn, string stsurl) : base(0xEE)
		{
			this.spn = spn;
			this.stsurl = stsurl;
		}
	}
}
