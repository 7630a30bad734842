/*
 * Provider context that exposes name, version, readiness and options by name, together with
 * config, store and settings objects.
 */
namespace DataAccess {
  internal interface IProviderContext {
     string GetName();
     IConfigReader GetConfig();
     IMessageWriter GetStore();
     IKeyValueStore GetSettings();
     string GetVersion();
     bool IsReady();
     bool HasOption(string name);
     string GetOption(string name);
  }
}
