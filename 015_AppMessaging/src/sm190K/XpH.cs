using sm190K;


namespace sm190K
{
  internal abstract class XpH: XNK, fe, Ku
  {    
    /// <summary>
    /// Collects information on databases from a request.
    /// </summary>
    protected sealed class iP
    {
      public string L()
      {
        return name;
      }
      public string m()
      {
        return description;
      }
      public string N()
      {
        return schema;
      }
      public frN t()
      {
        return extra;
      }
      
      private string name;
      private string description;
      private string schema;
      private frN extra;  // additional query information
    }

    /// <summary>
    /// Tables gathered during the request and written by X after it completes.
    /// </summary>
    protected fCL<XpH.iP> v = new fCL<XpH.iP>();
    
    /// <summary>
    /// Adds connection properties that are specifically required for this stored procedure to the cmdlet passed into this method.
    /// </summary>
    public abstract void t();

    public abstract void xP(fNv p0);

    public string D() { return null; }

    /// <summary>
    /// Performs the stored procedure.
    /// </summary>
    /// <param name="cmdlet">The Cmdlet implementing this stored procedure.</param>
    public virtual void b(fqf cmdlet)
    {
      // Update the HTTP connection properties that are specific to this stored procedure.
      this.i(cmdlet);

      // Start the call with the XNL client.
      this.r();

      // Iterate through the processed result
      this.X();
    }

    /// <summary>
    /// Adds connection properties that are consistent to all derived stored procedures,
    /// to the cmdlet passed into the method.
    /// </summary>
    /// <param name="cmdlet">The Cmdlet implementing this stored procedure.</param>
    public virtual void i(fqf cmdlet)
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
    public virtual void r()
    {
      // t must set the URL and element path before they are copied into the request.
      this.t();

      this.S.Vx("url", I);
      this.S.Vx("repeatelementxpath", ((XNA)this).C);
      this.S.Vx("requesttype", ((XNA)this).v);

      // Start the call with the XNL client.
      this.K.cD(this.T, this.S, this);
    }

    /// <summary>
    /// Outputs detected tables and their definitions.
    /// </summary>
    public virtual void X()
    {
      // One row is written for each table collected, in the order they were added.
      using (frr<XpH.iP> tables = this.v.j())
      {
        while (tables.MoveNext())
        {
          XpH.iP descript = tables.Current;
          this.K.xs("SchemaName", descript.N());
          this.K.xs("TableName", descript.L());
          this.K.xs("Description", descript.m());
          // Extra properties are written as extra columns named by their keys.
          if (descript.t() != null)
          {
            frO itr = descript.t().m();
            while (itr.nD())
            {
              string s = (string)itr.Jz();
              this.K.xs(s, (string)descript.t().E(s));
            }
          }

          this.K.JK();
        }
      }
    }
  }
}
