namespace DataAccess
{
    /// <summary>
    /// How the gateway answers a SELECT, as SqlTextVisitor finds it and StatementRouter reads it:
    /// passed on to the service's data source (Remote), or answered by the gateway itself because
    /// it names a metadata table or one of the gateway's functions (Local). The router names the
    /// same two modes Complex (its general query executor) and Simple (a prepared data source).
    /// </summary>
    internal enum ConnectionMode
    {
        Remote,
        Local,
        Complex = Remote,
        Simple = Local
    }
}
