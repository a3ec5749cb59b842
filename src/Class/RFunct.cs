using System;
using Microsoft.Win32;

namespace IxvoVia.Class
{
    /// <summary>
    /// Registry reads and writes relative to a root key, answering null where a key or value is
    /// missing.
    /// </summary>
    public static class RFunct
    {
        /// <summary>
        /// Returns the value name of root\key as a string, or null when the key or the value is
        /// missing.
        /// </summary>
        public static String ReadValue(RegistryKey root, String key, String name)
        {
            using (RegistryKey rk = root.OpenSubKey(key))
            {
                if (rk == null) return null;
                Object value = rk.GetValue(name);
                return value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Returns the subkey names of root\key, or null when the key is missing.
        /// </summary>
        public static String[] ReadSubKeys(RegistryKey root, String key)
        {
            using (RegistryKey rk = root.OpenSubKey(key))
            {
                if (rk == null) return null;
                return rk.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Writes a string value to root\key, creating the key when it is missing.
        /// </summary>
        public static void WriteValue(RegistryKey root, String key, String name, String value)
        {
            using (RegistryKey rk = root.CreateSubKey(key))
            {
                rk.SetValue(name, value);
            }
        }
    }
}
