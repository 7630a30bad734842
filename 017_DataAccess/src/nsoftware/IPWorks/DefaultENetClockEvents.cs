namespace nsoftware.IPWorks {
  using global::System;
  using global::nsoftware.IPWorks;
  using global::nsoftware.IPWorksSSH;

  /* DefaultENetClockEvents is a default implementation of the IENetClockEvents interface.
   */
  public abstract class DefaultENetClockEvents : IENetClockEvents {
    /// <summary>
    /// Empty body; errors from the clock component are dropped unless a subclass overrides this.
    /// </summary>
    public virtual void FireError(int errorCode, string description) {
    }

    protected DefaultENetClockEvents() : base() {
    }
  }
}
