/*
 * Declares read access to configuration: mostly string or string-array getters, some keyed by a
 * name, plus an int timeout and a stream. SetTimeoutValue is its only setter.
 */
namespace DataAccess {
  internal interface IConfigReader {
     bool IsEnabled();
     bool HasKey(string key);
     string GetHost();
     string[] GetHostList();
     string GetPath(string name);
     string GetUser();
     string[] GetPorts();
     string GetSetting(string name);
     string GetDatabase();
     string GetSchema();
     string GetCatalog();
     string GetAlias(string name);
     string[] GetAliases();
     int GetTimeout();
     string GetPassword();
     string GetDriver();
     string GetCharset();
     string[] GetFilters(string name);
     string GetLocale();
     MelmeTro.core.j2cs.CoreStream GetStream();
     string GetFolder(string name);
     string[] GetProfiles();
     string[] GetTags(string name);
     string GetMapping(string name);
     string GetFlag(string name);
     string[] GetRoles();
     string[] GetGroups();
     string GetSource();
     string GetTarget();
     /// <summary>
     /// Takes the timeout as text, so any conversion to the int that GetTimeout returns falls to
     /// the implementation.
     /// </summary>
     void SetTimeoutValue(string value);
     string GetOption(string name);
     string GetValue(string name);
     string[] GetNames();
     string GetKind();
     string GetProperty(string name);
  }
}
