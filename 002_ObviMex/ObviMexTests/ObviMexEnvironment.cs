/*
 * xUnit collection fixture. It is built once before the first ObviMex test and disposed after the
 * last one. The constructor turns off the version check and snapshots the registry key. Dispose
 * puts the key back to that snapshot. The collection definition binds the fixture to the "ObviMex"
 * name that the test classes use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace ObviMexTests
{
    /// <summary>
    /// What the tests share with the user: Program.Init does not ask the update server, and
    /// HKEY_CURRENT_USER\Software\ObviMex is left as the run found it (absent, or with its values).
    /// </summary>
    public sealed class ObviMexEnvironment : IDisposable
    {
        private const string SUBKEY = "Software\\ObviMex";
        /// <summary>
        /// Each value name maps to its data and kind, so the restore writes every value with its
        /// original registry type. Null means the key did not exist at start.
        /// </summary>
        private readonly Dictionary<string, Tuple<object, RegistryValueKind>> mValues;

        public ObviMexEnvironment()
        {
            ObviMex.Properties.Settings.Default.CheckingWwwVersion = false;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SUBKEY))
            {
                if (key != null)
                    mValues = key.GetValueNames().ToDictionary(n => n, n => Tuple.Create(key.GetValue(n), key.GetValueKind(n)));
            }
        }

        public void Dispose()
        {
            // The key was absent at start, so whatever the tests created is deleted, even if it is
            // already gone.
            if (mValues == null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(SUBKEY, false);
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SUBKEY))
            {
                // Values the tests added are removed first, then every original value is written
                // back.
                foreach (string name in key.GetValueNames().Where(n => !mValues.ContainsKey(n)))
                    key.DeleteValue(name);
                foreach (KeyValuePair<string, Tuple<object, RegistryValueKind>> value in mValues)
                    key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
            }
        }
    }

    [CollectionDefinition("ObviMex")]
    public class ObviMexCollection : ICollectionFixture<ObviMexEnvironment>
    {
    }
}
