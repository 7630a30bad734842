/*
 * Subclasses the ESMTP client, forwarding an optional event sink to the base and registering a
 * resource resolver once on first use of the type.
 */
using nsoftware.IPWorks;
using nsoftware.IPWorksSSL;

namespace nsoftware.IPWorksSSL {
public class ESMTPS : nsoftware.IPWorks.ESMTP {
  public ESMTPS() : this((IESMTPSEvents)null) {
  }

  public ESMTPS(IESMTPSEvents sink) : base((nsoftware.IPWorks.IESMTPEvents)sink) {
  }

  static ESMTPS() {
    DataAccess.QueryNormalizer2.RegisterResourceResolver();
  }

  internal static void SetDataViewSort<TSort, TView>(TView view, TSort sort, short check1, short check2) where TSort : class where TView : System.Data.DataView
  {
    // Casting through object throws InvalidCastException at runtime unless sort is actually a
    // string or null.
    view.Sort = (string)(object)sort;
  }
}
}
