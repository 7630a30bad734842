namespace DataAccess {
  /// <summary>
  /// Built-in query function that returns the value of one of a connection's session settings
  /// (TDSSettings), the connection being looked up through the daemon by the id that
  /// TdsQryNormalizer appends; an unknown setting or connection yields null.
  /// </summary>
  internal sealed class CheckedStateFunction : FunctionBase
  {
    
    private readonly AbstractDaemon daemon;
    
    public CheckedStateFunction(AbstractDaemon daemon) : 
        base(ResponseParser.DecodeStringAlternate(3, 333554421, 'Ó'), TDS.Core.TDS_TYPE_INFO.BITNTYPE, EvdeFen.Sql.ColumnInfo.DATA_TYPE_BOOLEAN, 2, 2)
    {
        this.daemon = daemon;
    }
    
    public override object Evaluate(object[] args)
    {
        TdsSession2 session = daemon.GetSession(((string)(args[1]))) as TdsSession2;
        if (session == null || session.GetServerContext() == null)
        {
            return null;
        }
        MelmeTro.core.TDSVariable setting = session.GetServerContext().Settings.Get(((string)(args[0])));
        return setting == null ? null : setting.GetValue();
    }
    
    static CheckedStateFunction() { QueryNormalizer2.RegisterResourceResolver(); }
}
}
