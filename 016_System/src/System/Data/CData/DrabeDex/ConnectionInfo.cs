/*
 * Holds a connection's display name and connection string as a mutable pair;
 * DesignUtil.GetConnections creates one for each stored connection whose provider matches.
 */
namespace System.Data.CData.DrabeDex
{
  public class ConnectionInfo
  {
    private string _connectionName;
    private string _connectionString;

    public ConnectionInfo(string cname, string cstring)
    {
      this._connectionName = cname;
      this._connectionString = cstring;
    }

    public string ConnectionName
    {
      get { return _connectionName; }
      set { _connectionName = value; }
    }

    public string ConnectionString
    {
      get { return _connectionString; }
      set { _connectionString = value; }
    }
  }

}
