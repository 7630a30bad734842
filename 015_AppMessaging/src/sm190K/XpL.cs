using sm190K;


namespace sm190K
{
  internal abstract class XpL: XNK, fe, Ku, XpO
  {
    /// <summary>
    /// Collects name and values of metadata and modifies additional connection properties.
    /// </summary>
    protected sealed class im
    {
      public bool u()
      {
        return r;
      }
      public string a()
      {
        return N;
      }
      public string S()
      {
        return J;
      }
      public string C()
      {
        return cok;
      }
      public bool X()
      {
        return i;
      }
      public string k()
      {
        return h;
      }
      public string y()
      {
        return com;
      }
      public string H()
      {
        return b;
      }
      public string f()
      {
        return con;
      }
      public frN j()
      {
        return e;
      }
      
      public bool r;                 // isKey
      public string N;               // name
      public string J;               // typename
      public string cok;         // internalname
      public bool i;                 // supported as filter
      public string h;                 // filter name
      public string com;              // aggregate type
      public string b;           // description
      public string con;                // value
      private frN e;   // extra information for this column
    }

    /// <summary>
    /// Columns gathered from the response in the order xP adds them; p writes them in that order.
    /// </summary>
    protected fCL<XpL.im> K = new fCL<XpL.im>();

    /// <summary>
    /// Adds connection properties that are specifically required for this stored procedure to the cmdlet passed into this method.
    /// </summary>
    public abstract void Tl();

    public abstract void xP(fNv p0);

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
      // Tl must set the URL and element path before they are copied into the request.
      this.Tl();

      this.S.Vx("url", I);
      this.S.Vx("repeatelementxpath", ((XNA)this).C);
      this.S.Vx("requesttype", ((XNA)this).v);
      // Hook run after the request properties are set and before the call; it does nothing by
      // default.
      this.W();

      // Start the call with the XNL client.
      base.K.e(this.T, this.S, this, null);

      // Output the collected columns.
      this.p();
    }

    public virtual void W()
    {

    }

    /// <summary>
    /// Outputs the collected columns and their definitions.
    /// </summary>
    public virtual void p()
    {          
       frO itr;
         
       using (frr<XpL.im> columns = this.K.j())
       {
         while (columns.MoveNext())
         {
           XpL.im con = columns.Current;
           // Every row carries the same table name, taken from cnq.
           base.K.xs("TableName", cnq);
           base.K.xs("IsKey", con.u().ToString());
           base.K.xs("ColumnName", con.a());
           base.K.xs("DataTypeName", con.S());
           base.K.xs("other:internalname", con.C());
           base.K.xs("other:filterable", con.X().ToString());
           base.K.xs("other:filtername", con.k());
           base.K.xs("other:aggregate", con.y());
           base.K.xs("Description", con.H());
           base.K.xs("Value", con.f());
           
           // Extra column properties become extra output columns named by their keys.
           itr = con.j() != null ? con.j().m() : null;
           while (itr != null && itr.nD())
           {
             string s = (string)itr.Jz();
             base.K.xs(s, (string)con.j().E(s));
           }
           
           // One output row is written for each column.
           base.K.JK();
         }
       }
    }
  }
}
