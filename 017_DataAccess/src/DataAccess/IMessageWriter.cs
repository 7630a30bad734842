namespace DataAccess {
  /// <summary>
  /// A writer for protocol messages; with auto-flush off, output stays buffered until Flush.
  /// </summary>
  internal interface IMessageWriter {
     void WriteHeader(string name, string value);
     void WriteField(string name, string value);
     void Flush();
     /// <summary>
     /// Drops what was written so far (a failed script's partial output).
     /// </summary>
     void Reset();
     void WriteStatus(int code, string description);
     bool IsOpen();
     /// <summary>
     /// GetCode reads back the value that WriteCode set.
     /// </summary>
     void WriteCode(int code);
     int GetCode();
     void WriteText(string text);
     void WriteLine(string line);
     void WriteToken(string token);
     void WriteBytes(byte[] buffer, int offset, int count);
     void SetAutoFlush(bool autoFlush);
     string ReadText();
     void SetValue(string name, string value);
  }
}
