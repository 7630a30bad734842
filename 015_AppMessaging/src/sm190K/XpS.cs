using sm190K;


namespace sm190K
{
  internal abstract class XpS: XNK, fe, Ku, XpO
  {
    /// <summary>
    /// Adds connection properties that are specifically required for this stored procedure to the cmdlet passed into this method.
    /// </summary>
    public abstract void Tl();

    public abstract void xP(fNv p0);

    public abstract void t();

    public string D() { return null; }

    /// <summary>
    /// Performs the stored procedure.
    /// </summary>
    /// <param name="cmdlet">The Cmdlet implementing this stored procedure.</param>
    public virtual void b(fqf cmdlet)
    {
      // Update the HTTP connection properties that are specific to this stored procedure.
      this.TA(cmdlet);

      // Observe items and iterate.
      this.TF();

      // Using input rows, generate create rows.
      this.t();
    }

    /// <summary>
    /// Adds connection properties that are consistent to all derived stored procedures,
    /// to the cmdlet passed into the method.
    /// </summary>
    /// <param name="cmdlet">The Cmdlet implementing this stored procedure.</param>
    public virtual void TA(fqf cmdlet)
    {
      // Update properties using the base implementation.
      base.To(cmdlet);

      // Update basic properties defined here.
      ((XNA)this).v = "get";
      ((XNA)this).C = "/";
    }

    /// <summary>
    /// Executes the statement(s) implemented in this class
    /// </summary>
    public virtual void TF()
    {
      // The base only runs Tl; subclasses decide whether a request is made at all.
      this.Tl();
    }
  }
}
