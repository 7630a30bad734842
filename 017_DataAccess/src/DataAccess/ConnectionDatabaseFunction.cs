/*
 * Provides a SQL function that reports the database of a named connection. The constructor stores
 * the daemon, and Evaluate asks that daemon for the connection info of its first argument, then
 * returns the database from that info. CachedTable pairs a table with a string-keyed column index.
 */
namespace DataAccess {
  internal sealed class ConnectionDatabaseFunction : FunctionBase
  {
    
    private TelnetOption.OptionPayload daemonHolder = new TelnetOption.OptionPayload();
    
    public ConnectionDatabaseFunction(AbstractDaemon daemon) : 
        base(MelmeTro.core.ConnectionOption.DecodeString(7, 1116064330, 8), TDS.Core.TDS_TYPE_INFO.Get_NVARCHARTYPE(((short)(512)), TDS.Core.TDSCollations.GetCollaction(38735446068L)), ((int)(16)), 1, 1)
    {
        daemonHolder.Token = daemon;
    }
    
    public override object Evaluate(object[] args)
    {
        // A call with no arguments returns a fixed decoded string and skips the daemon lookup.
        if (args == null || args.Length == 0)
        {
            return ResponseParser.DecodeStringAlternate(8, 333513050, '(');
        }
        // args[0] is cast, not converted, so a non-string argument throws InvalidCastException.
        // Any other kind of info returned yields null.
        object connectionInfo = daemonHolder.Token.GetConnectionInfo(((string)(args[0])));
        if (connectionInfo as MelmeTro.core.DaemonConnectionInfo == null)
        {
            return null;
        }
        return ((MelmeTro.core.DaemonConnectionInfo)connectionInfo).GetDatabase();
    }
    
    static ConnectionDatabaseFunction() { QueryNormalizer2.RegisterResourceResolver(); }
    
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct CachedTable
        {
            internal MelmeTro.core.j2cs.JavaHashtable<string, EvdeFen.Sql.SqlGeneralColumn> columnIndex;
            internal EvdeFen.Sql.SqlTable table;
        }
}
}
