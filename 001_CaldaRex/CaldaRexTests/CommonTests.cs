/*
 * Unit tests for the shared CaldaRex helpers: the 202 frame codec, ISO week numbers, the AES text
 * cipher, reading a registry subkey, setting serialization, the log file and the web version
 * check. Each test calls one helper directly and checks its result. The version test runs a
 * one-request HttpListener on loopback that serves an info XML. It also moves the current
 * directory for the duration of the call and restores it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CaldaRex;
using Microsoft.Win32;
using Xunit;

namespace CaldaRexTests
{
    public class CommonTests
    {
        public CommonTests()
        {
            // xUnit builds a new instance for each test, so every test runs with this service name
            // set. The log test looks for a file named after it.
            Log.ServiceName = "CaldaRexTests";
        }

        [Fact]
        public void P202FrameRoundTripAndCorruptedFrameRefused()
        {
            byte[] data = { 1, 2, 3, 250 };
            // With a 5-byte header, 4 data bytes and a 2-byte checksum the frame is 11 bytes, so
            // frame[6] is the second data byte.
            byte[] frame = MEgA_Comm.P202Encode(0, (Int16)MEgA_Comm.MEgCmd.rEXT, data);
            Assert.Equal(data, MEgA_Comm.P202Decode(frame));

            // Flipping one bit of a data byte changes the byte sum, so the stored checksum no
            // longer matches and Decode returns null.
            frame[6] ^= 0x01;
            Assert.Null(MEgA_Comm.P202Decode(frame));
            // Dropping the last byte leaves 10 bytes against the 5 + 4 + 2 the header declares, so
            // the length check refuses the frame.
            Assert.Null(MEgA_Comm.P202Decode(frame.Take(frame.Length - 1).ToArray()));
        }

        [Fact]
        public void IsoWeeksAcrossYearEnds()
        {
            // Tuesday 31 December 2024 lies in the week whose Thursday is 2 January 2025, so it
            // counts as ISO week 1.
            Assert.Equal(1, Common.IsoWeek(new DateTime(2024, 12, 31)));
            // Sunday 3 January 2021 belongs to the week whose Thursday is 31 December 2020, the
            // last week of 2020.
            Assert.Equal(53, Common.IsoWeek(new DateTime(2021, 1, 3)));
            // 2020 has 53 ISO weeks because it is a leap year that starts on a Wednesday. 2024
            // starts on a Monday and has 52.
            Assert.Equal(52, Common.WeeksInYear(2024));
            Assert.Equal(53, Common.WeeksInYear(2020));
        }

        [Fact]
        public void InstallDateDecrypts()
        {
            cCryptoEngine ce = new cCryptoEngine();
            // The ticks as text match how an install date is stored. A second engine decrypts
            // them, which works because the key and IV are static.
            string ticks = new DateTime(2026, 3, 1, 8, 30, 0).Ticks.ToString();
            string crypto = ce.Encrypt(ticks);
            Assert.NotEqual(ticks, crypto);
            Assert.Equal(ticks, new cCryptoEngine().Decrypt(crypto));
        }

        [Fact]
        public void RegistrySubkeyPresentAndMissing()
        {
            // a subkey of this run's own, removed again: the user's registry stays as it was
            string name = "CaldaRexTests_" + Guid.NewGuid().ToString("N");
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + name))
                {
                    key.SetValue("InstallDate", "abc");
                }
                // GetSubkey adds the Software\ prefix itself, so only the bare name is passed. Its
                // object result is cast back to the table.
                cHashTable values = (cHashTable)new cRegistry().GetSubkey(name);
                Assert.Equal("abc", values.Get("InstallDate"));
            }
            finally
            {
                // With false, the call does not throw when the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\" + name, false);
            }
            // Once the key is deleted, GetSubkey returns null rather than an empty table.
            Assert.Null(new cRegistry().GetSubkey(name));
        }

        [Fact]
        public void SerializerSavesAndLoadsRight()
        {
            string file = Path.Combine(Path.GetTempPath(), "CaldaRexTests_right.dat");
            // The file name is fixed, so it is removed first to make the load below read only what
            // this run saves.
            File.Delete(file);
            cRight right = new cRight();
            right.Filename = "a.xml";
            right.Pristroje.Add(new cRight.cPristroj { VyrCislo = 1234, Value = 7, TypPristroje = enmTypMeg.MEg40 });
            Serializer.SaveSetting(file, right);

            // LoadSetting returns object, so the result is cast back. Only the members set above
            // are compared.
            cRight loaded = (cRight)Serializer.LoadSetting(file);
            Assert.Equal("a.xml", loaded.Filename);
            Assert.Equal(1234, loaded.Pristroje[0].VyrCislo);
            Assert.Equal(enmTypMeg.MEg40, loaded.Pristroje[0].TypPristroje);
        }

        [Fact]
        public void LogWritesItsFile()
        {
            string message = "log test " + Guid.NewGuid();
            Log.Write(Log.enmMessageType.Warning, message);
            // The log file is expected beside the library assembly, named from the service name
            // plus Log.txt.
            string file = Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "CaldaRexTestsLog.txt");
            // The GUID makes the message unique across runs, so Single finds exactly one line. "W
            // " is checked as the Warning marker.
            Assert.Contains("W ", File.ReadAllLines(file).Single(l => l.EndsWith(message)));
        }

        [Fact]
        public void ExistNewVersionAgainstLocalServer()
        {
            // A server reporting the running version must not count as newer, while 99.0 must.
            string current = Common.Verze();
            Assert.True(CheckVersion("127.0.0.1", "CaldaRex", "99.0"));
            Assert.False(CheckVersion("127.0.0.1", "CaldaRex", current));
            // Another product name in the info XML never counts as a new version, whatever its
            // number.
            Assert.False(CheckVersion("127.0.0.1", "Other", "99.0"));
            // a host that the raw IPv4 ping can't be sent to still gets its file asked for
            Assert.True(CheckVersion("::1", "CaldaRex", "99.0"));
        }

        /// <summary>
        /// Serves one request with an info XML naming the given product and version, then asks
        /// ExistNewVersion. The host is passed separately, while the URL always points at the
        /// loopback listener.
        /// </summary>
        private static bool CheckVersion(string host, string name, string version)
        {
            using (HttpListener listener = new HttpListener())
            {
                // Next(1000) gives 0 to 999, so the port falls between 18000 and 18999.
                int port = 18000 + new Random().Next(1000);
                string prefix = string.Format("http://127.0.0.1:{0}/", port);
                listener.Prefixes.Add(prefix);
                listener.Start();
                // Answers exactly one request, then the thread ends.
                Thread server = new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(string.Format("<info><name>{0}</name><ver>{1}</ver></info>", name, version));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                server.Start();
                // started from another folder, as from a shortcut
                string folder = Environment.CurrentDirectory;
                Environment.CurrentDirectory = Path.GetTempPath();
                try
                {
                    return cWwwVersion.ExistNewVersion(host, prefix + "DL/CaldaRex/info.xml", "CaldaRex");
                }
                finally
                {
                    // The directory is restored even when ExistNewVersion throws. Join then waits
                    // at most 5 s for the server thread.
                    Environment.CurrentDirectory = folder;
                    server.Join(5000);
                }
            }
        }
    }
}
