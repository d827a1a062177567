// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): values under the program's registry key.
using System;
using Microsoft.Win32;

namespace JalraLia.NET.Common.Utils
{
    public static class RegistryHelper
    {
        // Full path of the program's key; the program sets it, subkeys are named under it.
        public static string strRegKey = Registry.CurrentUser.Name + @"\Software\";

        public static int GetValue(string key, string name, int defaultValue)
        {
            return Convert.ToInt32(Registry.GetValue(strRegKey + key, name, defaultValue) ?? defaultValue);
        }

        // Stores bool, enum and integer values as a DWORD.
        public static void SetValue(string key, string name, object value)
        {
            Registry.SetValue(strRegKey + key, name, unchecked((int)Convert.ToInt64(value)));
        }

        public static string GetString(string key, string name, string defaultValue)
        {
            return (Registry.GetValue(strRegKey + key, name, defaultValue) ?? defaultValue).ToString();
        }

        public static void SetString(string key, string name, string value)
        {
            Registry.SetValue(strRegKey + key, name, value);
        }
    }
}
