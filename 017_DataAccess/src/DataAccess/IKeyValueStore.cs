/*
 * String key-value store with key listing, lookup and assignment.
 */
namespace DataAccess {
  internal interface IKeyValueStore {
     string[] GetKeys();
     string GetValue(string key);
     void SetValue(string key, string value);
  }
}
