/*
 * Host contract that exposes uptime, collation, named data sources, settings, metrics and a
 * replaceable socket writer. Two kinds of per-session slot are keyed by int id, one holding a
 * BatchRequest and one a RecordEntry, each with get and set, alongside close and reset by id.
 */
namespace DataAccess {
  internal interface IDaemonHost {
     long GetUptime();
     TDS.Core.TDS_COLLATION GetCollation();
     MelmeTro.core.DaemonDataSource GetDataSource(string name);
     string Describe(EvdeFen.Sql.SqlParser parser, bool verbose);
     ConnectionInfo GetSettings();
     MelmeTro.core.ISocketWriter GetWriter();
     void SetWriter(MelmeTro.core.ISocketWriter writer);
     MelmeTro.core.IDaemonMetrics GetMetrics();
     BatchRequest GetSessionA(int id);
     void SetSessionA(int id, BatchRequest request);
     void CloseSession(int id);
     RecordEntry GetSessionB(int id);
     void SetSessionB(int id, RecordEntry entry);
     void ResetSession(int id);
  }
}
