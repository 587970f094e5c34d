/*
 * Tests ObviMex start-up and printing: Program.Init's install-date checks, the folder scan that
 * assigns files to printers, the print worker going on past files it cannot print, and the list's
 * status texts and colours. Helpers write an encrypted install date, build a temp folder of PDFs
 * with set page sizes, and read the list rows as sorted format|printer|file strings. The tests
 * share static Program state, so parallel runs are off for the whole assembly and the class joins
 * the ObviMex collection, whose fixture restores the registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows.Forms;
using CaldaRex;
using Microsoft.Win32;
using ObviMex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObviMexTests
{
    [Collection("ObviMex")]
    public class ProgramTests
    {
        /// <summary>
        /// Stores the date as Init reads it: the local ticks as text, encrypted with cCryptoEngine
        /// into the InstallDate value.
        /// </summary>
        internal static void SetInstallDate(DateTime local)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\ObviMex"))
                key.SetValue("InstallDate", new cCryptoEngine().Encrypt(local.Ticks.ToString()));
        }

        /// <summary>
        /// Program.Init as at a start within the trial, with no saved settings.
        /// </summary>
        internal static void StartTrial()
        {
            // With no settings file, Init leaves mSetting null. An install date 10 days back keeps
            // the trial running.
            File.Delete(Program.SETTING_FILE);
            SetInstallDate(DateTime.Now.AddDays(-10));
            Program.mLicenseType = cLicensingRhino.enmLicenseType.TRIAL;
            Program.Init();
        }

        private static void Pdf(string file, float widthMm, float heightMm)
        {
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                // 2.83464567 is 72 / 25.4, which turns millimetres into PDF points.
                iTextSharp.text.Document doc = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(widthMm * 2.83464567f, heightMm * 2.83464567f));
                iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new iTextSharp.text.Paragraph("ObviMex"));
                doc.Close();
            }
        }

        /// <summary>
        /// A working folder with PDFs of A0 to A5, a landscape A4 and an odd size, a .doc and a .txt.
        /// </summary>
        internal static string WorkingDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ObviMexTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // Portrait A0 to A5 in millimetres, so fmtA{i}.pdf gets row i.
            float[,] sizes = { { 841, 1189 }, { 594, 841 }, { 420, 594 }, { 297, 420 }, { 210, 297 }, { 148, 210 } };
            for (int i = 0; i < 6; i++)
                Pdf(Path.Combine(dir, "fmtA" + i + ".pdf"), sizes[i, 0], sizes[i, 1]);
            // A landscape A4 in a subfolder and a 100 x 100 mm page. The scan test expects both
            // under XY.
            Pdf(Path.Combine(dir, "sub", "landscape.pdf"), 297, 210);
            Pdf(Path.Combine(dir, "odd.pdf"), 100, 100);
            // Plain text files whose suffix alone matters. letter.doc is listed for a printer
            // taking doc, while notes.txt is listed for none.
            File.WriteAllText(Path.Combine(dir, "letter.doc"), "doc");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "txt");
            return dir;
        }

        internal static cPrinter Printer(string name, bool enabled, enmFormat[] formats, params string[] suffixes)
        {
            cPrinter printer = new cPrinter();
            printer.Name = name;
            printer.Enabled = enabled;
            printer.Formats = formats.ToList();
            printer.Suffixes = suffixes.ToList();
            return printer;
        }

        internal static List<string> Rows(Form1 form)
        {
            // Joins the first three columns and sorts them, so comparisons do not depend on the
            // order in which the list fills.
            return form.mPrintingTask.myListView.Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems[0].Text, i.SubItems[1].Text, i.SubItems[2].Text)).OrderBy(r => r).ToList();
        }

        [Fact]
        public void InitChecksInstallDate()
        {
            // With no ObviMex key, Init throws the localized tSubkey message.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\ObviMex", false);
            Assert.Equal(Program.LocString("tSubkey"), Assert.ThrowsAny<Exception>(() => Program.Init()).Message);

            // An install date two days ahead means the clock was set back, so Init refuses to
            // start.
            SetInstallDate(DateTime.Now.AddDays(2));
            Assert.Equal(Program.LocString("tDateTimeSetToHistory"), Assert.ThrowsAny<Exception>(() => Program.Init()).Message);

            StartTrial();
            Assert.False(Program.mTrialExpired);
            Assert.Equal(cLicensingRhino.enmLicenseType.TRIAL, Program.mLicenseType);
            // Installed 10 days ago, the expiry lands about 20 days from now, which fits an expiry
            // 30 days after installation.
            Assert.InRange(Program.mLicenseTrialExpiration, DateTime.UtcNow.AddDays(19), DateTime.UtcNow.AddDays(21));
            Assert.Equal("on", Program.mLicenseAttributes["printers"]);
            Assert.Null(Program.mSetting);
        }

        [Fact]
        public void ScanAssignsFilesToPrintersBySizeSuffixAndEnabled()
        {
            StartTrial();
            string dir = WorkingDir();
            // Plotter takes every format including XY, Office only A4 for pdf and doc, Off is
            // disabled, and Empty wants A3 .doc files.
            enmFormat[] all = { enmFormat.A0, enmFormat.A1, enmFormat.A2, enmFormat.A3, enmFormat.A4, enmFormat.A5, enmFormat.XY };
            cSetting setting = new cSetting();
            setting.WorkingDir = dir;
            setting.Printers.Add(Printer("Plotter", true, all, "pdf"));
            setting.Printers.Add(Printer("Office", true, new[] { enmFormat.A4 }, "pdf", "doc"));
            setting.Printers.Add(Printer("Off", false, new[] { enmFormat.A4 }, "pdf"));
            setting.Printers.Add(Printer("Empty", true, new[] { enmFormat.A3 }, "doc"));
            // as after a restart: the scan's files are not part of the settings
            string file = Path.Combine(dir, "setting.dat");
            Serializer.SaveSetting(file, setting);
            Program.mSetting = (cSetting)Serializer.LoadSetting(file);

            using (Form1 form = new Form1())
            {
                form.Show();
                // Plotter gets every PDF. Office shares the A4 PDF and alone takes letter.doc,
                // which is counted as A4. Off and Empty get nothing, and notes.txt is not listed.
                List<string> expected = new List<string> {
                    "A0|Plotter|fmtA0.pdf", "A1|Plotter|fmtA1.pdf", "A2|Plotter|fmtA2.pdf", "A3|Plotter|fmtA3.pdf",
                    "A4|Office|fmtA4.pdf", "A4|Office|letter.doc", "A4|Plotter|fmtA4.pdf", "A5|Plotter|fmtA5.pdf",
                    "XY|Plotter|odd.pdf", "XY|Plotter|sub/landscape.pdf" };
                Assert.Equal(expected, Rows(form));

                // a repeated scan, of the folder typed with its trailing separator
                Program.mSetting.WorkingDir = dir + Path.DirectorySeparatorChar;
                form.mPrintingTask.GetFiles();
                // The same rows as before: the second scan adds no duplicates and the trailing
                // separator leaves the relative names unchanged.
                Assert.Equal(expected, Rows(form));

                // Under the demo licence the plotter gets only 3 files, and the .doc still goes to
                // Office alone.
                Program.mLicenseType = cLicensingRhino.enmLicenseType.DemoLicense;
                form.mPrintingTask.GetFiles();
                Assert.Equal(3, Rows(form).Count(r => r.Contains("|Plotter|")));
                Assert.Equal(new[] { "A4|Office|letter.doc" }, Rows(form).Where(r => r.EndsWith(".doc")));
            }
        }

        [Fact]
        public void PrintWorkerGoesOnPastAFileThatNoApplicationTakes()
        {
            StartTrial();
            string dir = WorkingDir();
            // as CreatePrintQueue hands the selected files on; no application here takes "printto"
            cPrintQueue queue = new cPrintQueue();
            cPrintQueue.cPrintQueuePrinter printer = new cPrintQueue.cPrintQueuePrinter();
            printer.PrinterName = "Office";
            foreach (string name in new[] { "fmtA4.pdf", "letter.doc" })
                printer.Files.Enqueue(new cFile { Name = Path.Combine(dir, name), Format = enmFormat.A4, BoxStatus = enmBoxStatus.PrintReady });
            queue.Printers.Add(printer);
            // WorkIt returns while printing continues on the printer's own thread.
            new cPrintQueueWrapper().WorkIt(queue);

            DateTime start = DateTime.Now;
            // Waits up to 10 s for the queue to empty, then 500 ms more so that a worker that died
            // after the last file shows as a dead thread.
            while (printer.Files.Count > 0 && DateTime.Now.Subtract(start).TotalSeconds < 10)
                Thread.Sleep(50);
            Thread.Sleep(500);
            Assert.Empty(printer.Files);
            // The thread is still alive, so a file that no application prints does not end the
            // worker.
            Assert.True(printer.PrinterThread.Thread.IsAlive);
        }

        [Fact]
        public void ListShowsFileStates()
        {
            StartTrial();
            Program.mSetting = new cSetting();
            Program.mSetting.WorkingDir = WorkingDir();
            Program.mSetting.Printers.Add(Printer("Office", true, new[] { enmFormat.A3, enmFormat.A4, enmFormat.A5 }, "pdf"));
            // a file whose path holds another file's path
            File.Copy(Path.Combine(Program.mSetting.WorkingDir, "fmtA4.pdf"), Path.Combine(Program.mSetting.WorkingDir, "sub", "fmtA4.pdf"));

            using (Form1 form = new Form1())
            {
                form.Show();
                // Sorted by full path: fmtA3, fmtA4 and fmtA5 in the folder, then sub\fmtA4.pdf.
                // The landscape page is XY, which Office does not take.
                List<cFile> files = Program.mSetting.Printers[0].AvalaibleFiles.OrderBy(f => f.Name).ToList();
                files[0].BoxStatus = enmBoxStatus.Done;
                files[1].BoxStatus = enmBoxStatus.PrintReady;
                // With both Spooling and Printing set, the row shows tSpooling in blue.
                files[1].PrintStatus = PrintJobStatus.Spooling | PrintJobStatus.Printing;
                files[2].BoxStatus = enmBoxStatus.NoPrintQueue;
                files[3].BoxStatus = enmBoxStatus.Done;
                // FireUpdateTable is static and refreshes the open form's list from the file
                // states.
                frmPrintingTask.FireUpdateTable();

                // Keyed by the file column. The two fmtA4.pdf files differ there because the
                // subfolder one shows its relative path.
                Dictionary<string, ListViewItem> rows = form.mPrintingTask.myListView.Items.Cast<ListViewItem>().ToDictionary(i => i.SubItems[2].Text);
                Assert.Equal(Program.LocString("tDone"), rows["fmtA3.pdf"].SubItems[3].Text);
                Assert.Equal(Color.Green, rows["fmtA3.pdf"].ForeColor);
                Assert.Equal(Program.LocString("tSpooling"), rows["fmtA4.pdf"].SubItems[3].Text);
                Assert.Equal(Color.Blue, rows["fmtA4.pdf"].ForeColor);
                Assert.Equal(Program.LocString("tNoPrintQueueFound"), rows["fmtA5.pdf"].SubItems[3].Text);
                Assert.Equal(Color.Red, rows["fmtA5.pdf"].ForeColor);
                // The subfolder file keeps its own Done state, not the PrintReady of fmtA4.pdf,
                // whose path its own contains.
                Assert.Equal(Program.LocString("tDone"), rows[Path.Combine("sub", "fmtA4.pdf")].SubItems[3].Text);
            }
        }
    }
}
