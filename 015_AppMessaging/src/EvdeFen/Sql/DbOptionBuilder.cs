/*
 * Collects database options keyed by DbOptions in a dictionary through chained Config calls, then
 * Build hands the builder itself to a new DbOption. Typed getters read a stored value back and
 * fall back to a caller-given or default value when the key is absent or the stored object has
 * another type.
 */
using System.Collections.Generic;
using App.Messaging;

namespace EvdeFen.Sql
{
  public partial class DbOptionBuilder
  {
    private readonly IDictionary<DbOptions, object> _options = new Dictionary<DbOptions, object>();

    /// <summary>
    /// Chainable; because SetOption keeps the first value, calling Config(x, a) then Config(x, b)
    /// leaves a stored.
    /// </summary>
    public DbOptionBuilder Config(DbOptions option, object val)
    {
      SetOption(option, val);
      return this;
    }

    public string GetConfigAsString(DbOptions configName)
    {
      return GetConfigAsString(configName, "");
    }

    public string GetConfigAsString(DbOptions configName, string nullValue)
    {
      object configValue = GetOption(configName);

      // A string is returned as is, a string array is joined with commas, and any other type or a
      // missing key gives nullValue.
      if (configValue is string)
        return (string)configValue;
      else if (configValue is string[])
        return StringUtil.Join(",", (string[])configValue, true);
      else
        return nullValue;
    }

    public string[] GetConfigAsStringArray(DbOptions configName)
    {
      return GetConfigAsStringArray(configName, new string[0]);
    }

    public string[] GetConfigAsStringArray(DbOptions configName, string[] nullValue)
    {
      object configValue = GetOption(configName);

      // A single stored string is not wrapped into an array; it yields nullValue.
      if (configValue is string[])
        return (string[])configValue;
      else
        return nullValue;
    }

    public bool GetConfigAsBoolean(DbOptions configName)
    {
      return GetConfigAsBoolean(configName, false);
    }

    public bool GetConfigAsBoolean(DbOptions configName, bool nullValue)
    {
      object configValue = GetOption(configName);

      if (configValue is bool)
        return (bool)configValue;
      else
        return nullValue;
    }

    public int GetConfigAsInteger(DbOptions configName)
    {
      return GetConfigAsInteger(configName, -1);
    }

    public int GetConfigAsInteger(DbOptions configName, int nullValue)
    {
      object configValue = GetOption(configName);

      // Only a boxed int matches, so a stored long such as 5L returns nullValue, which is -1 from
      // the one-argument overload.
      if (configValue is int)
        return (int)configValue;
      else
        return nullValue;
    }

    public object GetConfigAsObject(DbOptions configName)
    {
      return GetOption(configName);
    }

    public object GetConfigAsObject(DbOptions configName, object nullValue)
    {
      object configValue = GetOption(configName);

      // A key stored with a null value also returns nullValue.
      if (configValue == null)
        return nullValue;
      else
        return configValue;
    }

    public DbOption Build()
    {
      return new DbOption(this);
    }

    public void Clear()
    {
      _options.Clear();
    }

    /// <summary>
    /// Unlike Config, this overwrites existing keys with the other builder's values; keys present
    /// only here are kept.
    /// </summary>
    public void Copy(DbOptionBuilder obj)
    {
      foreach (DbOptions option in obj._options.Keys)
      {
        _options[option] = obj._options[option];
      }
    }

    private void SetOption(DbOptions configName, object configValue)
    {
      // First write wins: an existing key is never replaced here, so only Clear or Copy can change
      // it.
      if (!_options.ContainsKey(configName))
      {
        _options[configName] = configValue;
      }
    }

    private object GetOption(DbOptions configName)
    {
      if (_options.ContainsKey(configName))
        return _options[configName];
      else
        return null;
    }
  }
}
