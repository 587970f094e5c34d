/*
 * UI test of Form1's printer settings. It adds a printer through the form and saves, then checks
 * the stored settings through Program.Init. It reopens the form, edits the suffixes and removes
 * the printer. Membership in the ObviMex collection shares the registry fixture and keeps it from
 * running beside the program tests, which change the same static Program state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObviMex;
using Xunit;

namespace ObviMexTests
{
    [Collection("ObviMex")]
    public class Form1Tests
    {
        /// <summary>
        /// The search covers all descendants. Single fails on zero or several matches, so each name
        /// must be unique under the given parent.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void SavedSettingsLoadBackAndARemovedPrinterDropsItsRows()
        {
            ProgramTests.StartTrial();
            string dir = ProgramTests.WorkingDir();
            using (Form1 form = new Form1())
            {
                form.Show();
                Find<TabControl>(form, "tabControl1").SelectedIndex = 1;
                form.btnAdd.PerformClick();
                ucPrinter uc = form.pnlPrinters.Controls.OfType<ucPrinter>().Single();
                Find<TextBox>(uc, "txtPrinter").Text = "Office";
                Find<CheckBox>(uc, "chkA4").Checked = true;
                Find<TextBox>(uc, "txtSuffixList").Text = "pdf";
                // Focus moves into the field and then to Save, as a user would, before the click.
                form.ActiveControl = Find<TextBox>(uc, "txtSuffixList");
                form.txtWorkingDir.Text = dir;
                form.ActiveControl = form.btnSave;
                form.btnSave.PerformClick();
                // Rows read format|printer|file. With only A4 and pdf selected, just fmtA4.pdf
                // from the working folder matches.
                Assert.Equal(new[] { "A4|Office|fmtA4.pdf" }, ProgramTests.Rows(form));
            }

            // Init reloads the settings from disk, so these asserts check what Save wrote, not
            // what the form holds.
            Program.Init();
            Assert.Equal(dir, Program.mSetting.WorkingDir);
            cPrinter printer = Program.mSetting.Printers.Single();
            Assert.Equal("Office", printer.Name);
            Assert.True(printer.Enabled);
            Assert.Equal(new List<enmFormat> { enmFormat.A4 }, printer.Formats);
            Assert.Equal(new[] { "pdf" }, printer.Suffixes);

            using (Form1 form = new Form1())
            {
                form.Show();
                Assert.Equal(new[] { "A4|Office|fmtA4.pdf" }, ProgramTests.Rows(form));
                Find<TabControl>(form, "tabControl1").SelectedIndex = 1;
                // suffixes typed with spaces and a trailing comma
                Find<TextBox>(form.pnlPrinters, "txtSuffixList").Text = "PDF, doc,";
                form.ActiveControl = Find<TextBox>(form.pnlPrinters, "txtSuffixList");
                form.ActiveControl = form.btnSave;
                form.btnSave.PerformClick();
                // "PDF, doc," yields the pdf and doc suffixes with the empty entry after the comma
                // ignored, so letter.doc now joins fmtA4.pdf.
                Assert.Equal(new[] { "A4|Office|fmtA4.pdf", "A4|Office|letter.doc" }, ProgramTests.Rows(form));
                form.ActiveControl = Find<CheckBox>(form.pnlPrinters, "chkA4");
                form.ActiveControl = form.btnRemove;
                form.btnRemove.PerformClick();
                Assert.Empty(form.pnlPrinters.Controls);
                form.btnSave.PerformClick();
                Assert.Empty(ProgramTests.Rows(form));
            }

            // After saving with no printers, the reloaded settings hold an empty list.
            Program.Init();
            Assert.Empty(Program.mSetting.Printers);
        }
    }
}
