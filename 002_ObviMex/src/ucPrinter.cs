/*
 * Edits one cPrinter in place. The constructor copies its enabled flag, name, paper formats and
 * file suffixes into the controls, and the Leave handler writes them back when focus moves out of
 * the control. The printer name is read-only text filled only from the print dialog, and unticking
 * the enabled box disables the whole settings panel. The cPrinter holds the old values until Leave
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CaltaTro;

namespace ObviMex
{
    public partial class ucPrinter : UserControl
    {
        private cPrinter _printer;
        public ucPrinter(cPrinter Printer)
        {
            InitializeComponent();
            chkEnabled.Text = Program.LocString("tActiveConfiguration");
            toolTip1.SetToolTip(txtSuffixList, Program.LocString("tSuffixesComma"));
            label3.Text = Program.LocString("tFileTypes");
            label2.Text = Program.LocString("tFormats");
            btnFindPrinter.Text = Program.LocString("tSelect");
            label1.Text = Program.LocString("tPrinter");
            this.Printer = Printer;
            // When Enabled is false this fires chkEnabled_CheckedChanged and disables the panel;
            // when true the box is already checked from the designer, so no event fires and the
            // panel stays enabled.
            chkEnabled.Checked = Printer.Enabled;
            txtPrinter.Text = Printer.Name;
            foreach (enmFormat format in Printer.Formats)
            {
                switch (format)
                {
                    case enmFormat.A0:
                        chkA0.Checked = true;
                        break;
                    case enmFormat.A1:
                        chkA1.Checked = true;
                        break;
                    case enmFormat.A2:
                        chkA2.Checked = true;
                        break;
                    case enmFormat.A3:
                        chkA3.Checked = true;
                        break;
                    case enmFormat.A4:
                        chkA4.Checked = true;
                        break;
                    case enmFormat.A5:
                        chkA5.Checked = true;
                        break;
                    // Formats other than A0 to A5 tick no box, and Leave rebuilds the list from
                    // the boxes alone, so such values are not kept.
                    default:
                        break;
                }
            }

            string suffixText = String.Empty;
            foreach (string suffix in Printer.Suffixes)
            {
                suffixText += suffix + ",";
            }
            // Joins with commas and strips the trailing one: ["pdf","doc"] builds "pdf,doc," and
            // shows "pdf,doc". An empty list leaves the designer's default text in place.
            if (suffixText.Length > 0) txtSuffixList.Text = suffixText.Remove(suffixText.Length - 1);
        }
        public cPrinter Printer { get { return _printer; } set { _printer = value; } }

        private void ucPrinter_Leave(object sender, EventArgs e)
        {
            Printer.Enabled = this.chkEnabled.Checked;
            Printer.Name = this.txtPrinter.Text;
            // A new list is assigned rather than the old one cleared, and formats are added in
            // fixed A0 to A5 order whatever their earlier order.
            Printer.Formats = new List<enmFormat>();
            if (chkA0.Checked) Printer.Formats.Add(enmFormat.A0);
            if (chkA1.Checked) Printer.Formats.Add(enmFormat.A1);
            if (chkA2.Checked) Printer.Formats.Add(enmFormat.A2);
            if (chkA3.Checked) Printer.Formats.Add(enmFormat.A3);
            if (chkA4.Checked) Printer.Formats.Add(enmFormat.A4);
            if (chkA5.Checked) Printer.Formats.Add(enmFormat.A5);

            // Entries are trimmed and empty ones dropped: "PDF, Doc," gives "pdf" and "doc", and
            // empty text gives no suffix.
            string[] suffixes = txtSuffixList.Text.ToLower().Split(',');
            Printer.Suffixes = new List<string>();
            foreach (string suffix in suffixes)
            {
                if (suffix.Trim().Length > 0) Printer.Suffixes.Add(suffix.Trim());
            }
        }

        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            pnlPrinter.Enabled = ((CheckBox)sender).Checked;
        }

        private void btnFindPrinter_Click(object sender, EventArgs e)
        {
            // On cancel the current name stays; the text box is read-only, so this dialog is the
            // only way to change it.
            if (printDialog1.ShowDialog() == DialogResult.OK)
            {
                txtPrinter.Text = printDialog1.PrinterSettings.PrinterName;
            }

        }
    }
}
