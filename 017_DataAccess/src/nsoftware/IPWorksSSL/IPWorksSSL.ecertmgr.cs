namespace nsoftware.IPWorksSSL {
  /// <summary>
  /// Adds no members; all behaviour comes from the base certificate manager.
  /// </summary>
  public class ECertMgr : nsoftware.IPWorks.ECertMgr {
    /// <summary>
    /// Create a new ECertMgr object.
    /// </summary>
    public ECertMgr() : this((nsoftware.IPWorks.IECertMgrEvents) null) {}

    /// <summary>
    /// Create a new ECertMgr object.
    /// </summary>
    public ECertMgr(nsoftware.IPWorks.IECertMgrEvents sink) : base(sink) {}

    /// <summary>
    /// Runs once, before the first instance or static member use, so resource resolution is
    /// registered before any certificate work.
    /// </summary>
    static ECertMgr() {
      global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
    }

  }
}
