using Microsoft.Win32;

namespace Global
{
    /// <summary>
    /// Per-program settings kept as values of HKCU\Software\&lt;app&gt;, read back as string arrays.
    /// </summary>
    public static class RegistryTools
    {
        public static object GetSetting(string app, string name, string[] dflt)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + app))
            {
                object value = key?.GetValue(name);
                if (value is string[]) return value;
                if (value != null) return new string[] { value.ToString() };
                return dflt;
            }
        }

        public static void SaveSetting(string app, string name, string[] vals)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + app))
                key.SetValue(name, vals, RegistryValueKind.MultiString);
        }

        public static void DeleteSetting(string app, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + app, true))
                key?.DeleteValue(name, false);
        }
    }
}
