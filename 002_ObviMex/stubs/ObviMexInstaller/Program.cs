// Stand-in for one step of the ObviMex installer: it records the install date in
// HKEY_CURRENT_USER\Software\ObviMex, value InstallDate, the local install time's ticks encrypted
// with cCryptoEngine. It writes the value only when it is absent and never changes it.
using System;
using CaldaRex;
using Microsoft.Win32;

namespace ObviMexInstaller
{
    static class Program
    {
        static void Main()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\ObviMex"))
            {
                if (key.GetValue("InstallDate") == null)
                {
                    key.SetValue("InstallDate", new cCryptoEngine().Encrypt(DateTime.Now.Ticks.ToString()));
                    Console.WriteLine("InstallDate recorded.");
                }
                else
                {
                    Console.WriteLine("InstallDate already recorded, left as it is.");
                }
            }
        }
    }
}
