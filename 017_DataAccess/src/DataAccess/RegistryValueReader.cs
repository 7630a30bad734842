/*
 * Reads a named value under the current user's registry hive, returning an empty string if the
 * subkey can't be opened or the read throws.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace DataAccess
{
  internal sealed class RegistryValueReader
  {
    public static string ReadStringValue(string subKeyPath, string valueName)
    {
      return ReadValue(Registry.CurrentUser, subKeyPath, valueName);
    }

    private static string ReadValue(RegistryKey root, string subKeyPath, string valueName)
    {
      RegistryKey key = XteaCore.OpenSubKey<string, RegistryKey>(root, subKeyPath, 470, 452) as RegistryKey;
      if (key == null)
        return string.Empty;

      IEnumerable<char> value;
      try
      {
        value = ValueConverter.GetValueOr<object>(TDS.Core.ColumnData.GetRegistryValue<string, RegistryKey, object>(key, valueName, string.Empty, 'Ş', 303), 849, 'ͦ');
      }
      catch (System.Exception)
      {
        value = string.Empty;
      }
      // The cast yields null, not an empty string, when the value read isn't a string.
      return value as string;
    }
  }
}
