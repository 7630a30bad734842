/*
 * Reads a string value from a subkey of the current user's registry hive. Missing keys, read
 * errors and non-string values all end as an empty string or null rather than an exception.
 */
using System;
using Microsoft.Win32;

namespace DataAccess
{
    sealed class RegistryValueReader2
    {
        public static string GetRegistryString(string subKeyName, string valueName)
        {
            object obj = ReadValue(Microsoft.Win32.Registry.CurrentUser, subKeyName, valueName);
            return obj as string;
        }
        static string ReadValue(RegistryKey root, string subKeyName, string valueName)
        {
            string result;
            // Opened read-only; OpenSubKey returns null when the subkey does not exist.
            RegistryKey key = root.OpenSubKey(subKeyName, false);
            if (key != null)
            {
                try
                {
                    // GetValue supplies String.Empty when the value name is absent, and any
                    // exception while reading also yields String.Empty.
                    result = ValueConverter.GetValueOr<object>(key.GetValue(valueName, String.Empty), 17, '&');
                }
                catch (Exception)
                {
                    result = String.Empty;
                }
            }
            else
            {
                result = String.Empty;
            }
            return result;
        }
    }
}
