/*
 * Logging contract with fixed-level methods plus LogEvent, which takes a numeric level.
 */
namespace DataAccess {
  internal interface ILogSink {
     void LogInfo(string message);
     void LogWarning(string message);
     void LogEvent(int level, string message);
     void LogDebug(string message);
     void LogError(string message);
  }
}
