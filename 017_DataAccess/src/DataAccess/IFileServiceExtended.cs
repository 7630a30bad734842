/*
 * Adds copy, move, execute, existence checks, pattern-based listing, and text read and write with
 * a named encoding to the inherited file service contract.
 */
namespace DataAccess {
  /// <summary>
  /// File operations added on top of MIRORELFileService.
  /// </summary>
  internal interface IFileServiceExtended : MelmeTro.MIRORELFileService {
     void ExecuteFile(string path, string arguments, string options);
     void CopyFile(string source, string destination);
     void MoveFile(string source, string destination);
     ObjectMetadata[] ListFiles(string path, string pattern, string options);
     /// <summary>
     /// Takes the path and the name as two separate strings.
     /// </summary>
     bool FileExists(string path, string name);
     /// <summary>
     /// The encoding is passed by name as a string, and the same form is used by WriteFileText.
     /// </summary>
     string ReadFileText(string path, string encoding);
     string GetFileName2(string path);
     void WriteFileText(string path, string text, string encoding);
  }
}
