/*
 * Starts the Windows Forms application after a startup license check. Init runs first: it sets up
 * logging, can check for a newer version online, reads an encrypted install date from the
 * registry, and looks for a single public key file and a single license file next to the
 * executable. If both are found they are validated and decide the license type. Otherwise the
 * trial path enforces a 30-day window and a clock-rollback check. Init fills the static license
 * fields and settings that Form1 reads later, and LocString supplies localized text throughout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Reflection;
using System.IO;
using CaldaRex;
using System.Globalization;
using System.Resources;

namespace ObviMex {
    internal static class Program {

        /// <summary>
        /// Settings file name passed to Serializer.LoadSetting at the end of Init.
        /// </summary>
        public const String SETTING_FILE = "AppSetting.dat";
        public const String APP_CLSID = "{A9AAF069-E7C4-494d-9010-7DEED97FD1ED}";

        /// <summary>
        /// Culture used by LocString. It is built on the first call and then kept, so Init resets
        /// it to pick up the saved language.
        /// </summary>
        public static CultureInfo mCi;
        private static ResourceManager mRm;

        /// <summary>
        /// Starts as TRIAL and is replaced only when a license file validates.
        /// </summary>
        public static cLicensingRhino.enmLicenseType mLicenseType;
        public static IDictionary<String, String> mLicenseAttributes;
        public static DateTime mLicenseTrialExpiration;

        public static cSetting mSetting;
        public static Form1 mForm1;

        /// <summary>
        /// Set when the trial has run out. Startup still continues, so other code must check this
        /// flag.
        /// </summary>
        public static Boolean mTrialExpired;

        /// <summary>
        /// Any exception from Init or the form is logged with its stack trace and shown to the
        /// user. The finally block always writes the closing log line.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Init();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                mForm1 = new Form1();
                Application.Run(mForm1);
            }
            catch (Exception e)
            {
                Log.Write(Log.enmMessageType.Error, String.Format("{0}\r\n{1}", e.StackTrace, e.Message));
                MessageBox.Show(e.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                Program.Dispose();
            }
        }

        public static void Dispose() {
            Log.Write(Log.enmMessageType.Info, String.Format("bye, bye"));
        }

        public static void Init() {
            // Forces LocString to rebuild its culture and resource manager from the current
            // Language setting.
            mCi = null;

            FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            Log.ServiceName = fi.Name;
            Log.Write(Log.enmMessageType.Info, String.Format("-- {0} v.{1} --", Program.LocString("tAppStart"), Common.Verze()));

            if (ObviMex.Properties.Settings.Default.CheckingWwwVersion) {
                if (cWwwVersion.ExistNewVersion("updates.example", "http://updates.example/DL/ObviMex/info.xml", "ObviMex"))
                    MessageBox.Show(Program.LocString("txtNewWwwVersion"), "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Throws, and so stops startup, if the registry subkey, the InstallDate value or its
            // decryption is missing or invalid.
            DateTime installDate = new DateTime();
            cCryptoEngine ce = new cCryptoEngine();
            cRegistry reg = new cRegistry();
            Object subkey = reg.GetSubkey("ObviMex");
            if (subkey == null)
                throw new Exception(Program.LocString("tSubkey"));

            cHashTable subCu = (cHashTable)Convert.ChangeType(subkey, typeof(cHashTable));
            Object crypto = subCu.Get("InstallDate");
            if (crypto == null)
                throw new Exception(Program.LocString("tInstallDate"));
            String decrypt;
            try
            {
                decrypt = ce.Decrypt(crypto.ToString());
                // The decrypted text must parse as a long tick count. The resulting DateTime has
                // unspecified kind, so ToUniversalTime treats it as local time.
                installDate = new DateTime((long)Convert.ChangeType(decrypt, typeof(long)));
                installDate = installDate.ToUniversalTime();
            }
            catch (Exception )
            {
                throw new Exception(Program.LocString("tDecrypt"));
            }

            mLicenseType = cLicensingRhino.enmLicenseType.TRIAL;
            mLicenseAttributes = new Dictionary<String, String>();
            mLicenseTrialExpiration = new DateTime();

            DirectoryInfo di = new DirectoryInfo(Application.StartupPath);
            // Finding no key file leaves publicKey empty. Finding more than one aborts startup.
            FileInfo[] files = di.GetFiles("public_only*.xml");
            String publicKey = String.Empty;
            if (files.Length == 0)
            {
            }
            else
            {
                if (files.Length > 1)
                {
                    throw new Exception(Program.LocString("tDuplicityPubklucKey"));
                }
                else
                {
                    publicKey = Common.ReadFile(files[0].Name);
                }
            }

            String licenseDoc = String.Empty;
            files = di.GetFiles("license*.xml");
            if (files.Length == 0)
            {
            }
            else
            {
                if (files.Length > 1)
                {
                    throw new Exception(Program.LocString("tDuplicityLicense"));
                }
                else
                {
                    licenseDoc = String.Format("{0}\\{1}", files[0].Directory, files[0].Name);
                }
            }
            cLicensingRhino.LicenseValidator lv = null;
            // Validation runs only when both a key and a license document were found. Otherwise
            // the defaults from above remain, which means TRIAL.
            if ((publicKey != String.Empty) && (licenseDoc != String.Empty))
            {
                lv = new cLicensingRhino.LicenseValidator(publicKey, licenseDoc);
                try
                {
                    lv.AssertValidLicense();
                    mLicenseType = lv.LicenseType;
                    mLicenseAttributes = lv.LicenseAttributes;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            if (mLicenseType == cLicensingRhino.enmLicenseType.TRIAL)
            {

                // Stops startup if the clock is earlier than the install date or the last recorded
                // run. This catches a clock that was set back.
                if ((DateTime.UtcNow < installDate) || (DateTime.UtcNow < ObviMex.Properties.Settings.Default.LastRun))
                {
                    throw new Exception(Program.LocString("tDateTimeSetToHistory"));
                }
                // Example: an install date at noon gives an expiry at noon thirty days later. A
                // run one second after that shows the warning and sets mTrialExpired.
                mLicenseTrialExpiration = installDate.AddDays(30);
                if (DateTime.UtcNow > mLicenseTrialExpiration)
                {
                    MessageBox.Show(Program.LocString("tTrialExpired"), "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    mTrialExpired = true;
                }
                else Log.Write(Log.enmMessageType.Info, String.Format("{0}:{1}", Program.LocString("tTrialExpires"), mLicenseTrialExpiration));
                // Records this run so the next start can compare against it.
                ObviMex.Properties.Settings.Default.LastRun = DateTime.UtcNow;
                ObviMex.Properties.Settings.Default.Save();
                // Trial users get the printers feature, so the lookup below finds the key.
                mLicenseAttributes.Add(new KeyValuePair<string, string>("printers", "on"));
            }
            else if (mLicenseType == cLicensingRhino.enmLicenseType.USER)
            {
                // A USER license is tied to one disk. Its "hdd" attribute must equal this
                // machine's serial, and a missing key throws.
                String hddSn = Common.GetHddSn();
                if (mLicenseAttributes["hdd"] != hddSn) {
                    throw new Exception(String.Format("{0}", Program.LocString("tIncorrectLicense")));
                }
                Log.Write(Log.enmMessageType.Info, String.Format("{0} {1}", Program.LocString("tStandardLicenseUser"), lv.Name));
            }
            // The dictionary must contain "printers" for every license type, or this indexer
            // throws.
            Log.Write(Log.enmMessageType.Info, String.Format("{0}:{1}", Program.LocString("tLicenseFeatureMorePrinters"), mLicenseAttributes["printers"]));

            mSetting =  (cSetting)Serializer.LoadSetting(SETTING_FILE);
        }

        /// <summary>
        /// Returns the resource string for key in the configured language. An empty Language
        /// setting is first saved as en-US.
        /// </summary>
        public static String LocString(String key) {

            if (ObviMex.Properties.Settings.Default.Language == String.Empty) {
                ObviMex.Properties.Settings.Default.Language = "en-US";
                ObviMex.Properties.Settings.Default.Save();
            }
            if (mCi == null) {
                mCi = new CultureInfo(ObviMex.Properties.Settings.Default.Language);
                mRm = new ResourceManager("ObviMex.Properties.Resources", Assembly.GetExecutingAssembly());
            }
            return mRm.GetString(key, mCi);
        }
    }
}
