using Microsoft.Win32;

namespace CaldaRex
{
    /// <summary>
    /// Reads the values of a subkey of HKEY_CURRENT_USER\Software.
    /// </summary>
    public class cRegistry
    {
        /// <summary>
        /// Value name to value, or null when the subkey is missing.
        /// </summary>
        public object GetSubkey(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\" + name))
            {
                if (key == null)
                    return null;
                cHashTable values = new cHashTable();
                foreach (string valueName in key.GetValueNames())
                {
                    values.Set(valueName, key.GetValue(valueName));
                }
                return values;
            }
        }
    }
}
