namespace DataAccess {
  /// <summary>
  /// The events of the archive reader TelnetConnection: its listener gets them when it is handed
  /// in as this type.
  /// </summary>
  internal interface ArchiveHandler : IProgressSink {
  }
}
