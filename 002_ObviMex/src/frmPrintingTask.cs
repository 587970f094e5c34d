/*
 * Shows a list of files found under the working directory, grouped by column, and sends the user's
 * chosen rows to a print queue. On load, GetFiles empties each configured printer's file list,
 * scans the directory for every suffix any printer accepts, and works out a paper format for each
 * file. Each file is then attached to every enabled printer that takes both that suffix and that
 * format, and the list view is rebuilt with one row per printer and file pair. CreatePrintQueue
 * and DeleteStatus change the statuses of the cFile objects shared with Program.mSetting.Printers.
 * They then raise the static OnUpdateTable event, which recolours the rows and rewrites their
 * status text.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using CaldaRex;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.Printing;


namespace ObviMex
{
    public class frmPrintingTask : System.Windows.Forms.Form
    {

		#region OnUpdate

		/// <summary>
		/// Static, so one subscriber list is shared by every instance of the form; each constructor
		/// adds its own handler.
		/// </summary>
		public static event dlgUpdateTable OnUpdateTable;
        public delegate void dlgUpdateTable();
        /// <summary>
        /// Raises the shared event for every subscriber, and does nothing when there are none.
        /// </summary>
        public static void FireUpdateTable()
        {
            if (OnUpdateTable != null)
                OnUpdateTable();
        }

        /// <summary>
        /// Finds the cFile objects behind each row by printer name and relative path, then updates
        /// that row's colour and status column from the file's current state.
        /// </summary>
        void frmPrintingTask_OnUpdateTable()
        {
            // When called from a thread other than the list view's, this posts a new raise of the
            // whole static event onto the list view's thread, so every subscriber runs again there
            // instead of this handler alone.
            if (this.myListView.InvokeRequired) {
                this.myListView.BeginInvoke(new dlgUpdateTable(FireUpdateTable));
            } else {
                foreach (ListViewItem item in this.myListView.Items) {
                    foreach (cPrinter printer in Program.mSetting.Printers.Where(x => (x.Name == item.SubItems[1].Text))) {
                        // A row is matched to its file by the relative path shown in column 2.
                        foreach (cFile file in printer.AvalaibleFiles.Where(x => (Common.GetStringDiff(Program.mSetting.WorkingDir, x.Name) == item.SubItems[2].Text))) {
                            // PrintReady turns blue, Done green, and NoPrintQueue or MoreJobs red;
                            // any other status leaves the colour as it was, while the status text
                            // is still rewritten.
                            if ((file.BoxStatus == enmBoxStatus.PrintReady)) {
                                item.ForeColor = System.Drawing.Color.Blue;
                            } else if ((file.BoxStatus == enmBoxStatus.Done)) {
                                item.ForeColor = System.Drawing.Color.Green;
                            } else if (file.BoxStatus == enmBoxStatus.NoPrintQueue | file.BoxStatus == enmBoxStatus.MoreJobs) {
                                item.ForeColor = System.Drawing.Color.Red;
                            }
                            item.SubItems[3].Text = (Convert2HumanText(file));
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// True when visual themes are available; ListView groups are built and used only in that
        /// case.
        /// </summary>
        bool isRunningXPOrLater = System.Windows.Forms.OSFeature.Feature.IsPresent(System.Windows.Forms.OSFeature.Themes);
        /// <summary>
        /// One lookup per list view column, from a cell text to the ListViewGroup for that text; it
        /// stays null when themes are absent.
        /// </summary>
        private Hashtable[] groupTables;
        /// <summary>
        /// Orders groups by header text with a plain string comparison, negated for descending
        /// order.
        /// </summary>
        private class ListViewGroupSorter : System.Collections.IComparer
        {
            private System.Windows.Forms.SortOrder order;
            public ListViewGroupSorter(System.Windows.Forms.SortOrder theOrder)
            {
                order = theOrder;
            }
            public int Compare(object x, object y)
            {
                int result = string.Compare(((ListViewGroup)x).Header, ((ListViewGroup)y).Header);
                if (order == System.Windows.Forms.SortOrder.Ascending)
                {
                    return result;
                }
                else
                {
                    return -result;
                }
            }
        }

        /// <summary>
        /// Queue that builds up over calls to CreatePrintQueue until DeleteStatus sets it to null.
        /// </summary>
        private cPrintQueue m_pq;
        /// <summary>
        /// Created once and reused, so every later CreatePrintQueue call gives it the same growing
        /// m_pq.
        /// </summary>
        private cPrintQueueWrapper m_wrapper;

        internal System.Windows.Forms.ListView myListView;

        /// <summary>
        /// Index of the column the rows are currently grouped by; it also decides how a header
        /// click changes the sort order.
        /// </summary>
        int groupColumn = 0;
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.myListView = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // myListView
            // 
            this.myListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myListView.FullRowSelect = true;
            this.myListView.Location = new System.Drawing.Point(0, 0);
            this.myListView.Name = "myListView";
            this.myListView.Size = new System.Drawing.Size(290, 266);
            this.myListView.TabIndex = 0;
            this.myListView.UseCompatibleStateImageBehavior = false;
            // 
            // frmPrintingTask
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 266);
            this.ControlBox = false;
            this.Controls.Add(this.myListView);
            this.Name = "frmPrintingTask";
            this.Load += new System.EventHandler(this.frmPrintingTask_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Subscribes to the shared update event and turns on double buffering for the list view.
        /// </summary>
        public frmPrintingTask() {
            InitializeComponent();
			OnUpdateTable += frmPrintingTask_OnUpdateTable;
            Common.SetDoubleBuffered(myListView);
        }

        #region Inititialize Load
        /// <summary>
        /// Columns are added here rather than in InitializeComponent, so their order (format,
        /// printer, file, status) sets the SubItems indexes 0 to 3 that every other method reads.
        /// </summary>
        private void frmPrintingTask_Load(object sender, System.EventArgs e)
        {
            this.myListView.View = View.Details;
            this.myListView.Sorting = SortOrder.Ascending;

            ColumnHeader colHeader = new ColumnHeader();
            colHeader.Text = Program.LocString("tFormat");
            colHeader.Width = 50;

            ColumnHeader colHeader1 = new ColumnHeader();
            colHeader1.Text = Program.LocString("tPrinter");
            colHeader1.Width = 200;

            ColumnHeader colHeader2 = new ColumnHeader();
            colHeader2.Text = Program.LocString("tFile");
            colHeader2.Width = 250;

            ColumnHeader colHeader3 = new ColumnHeader();
            colHeader3.Text = Program.LocString("tStatus");
            colHeader3.Width = 150;


            this.myListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            colHeader,
            colHeader1,
            colHeader2,
            colHeader3});

            myListView.ColumnClick += myListView_ColumnClick;

            // Fills the list during load, after the columns exist, because the row and group code
            // indexes SubItems by column.
            GetFiles();

        }

        private void myListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // Clicking a new column always sorts ascending, and clicking the same column again
            // toggles the order; for example, with rows grouped by column 0, clicking column 2
            // gives Ascending, then clicking 2 again gives Descending. Without themes, each click
            // simply toggles.
            if ((this.myListView.Sorting == SortOrder.Descending | (isRunningXPOrLater & e.Column != groupColumn))) {
                myListView.Sorting = SortOrder.Ascending;
            } else {
                myListView.Sorting = SortOrder.Descending;
            }
            groupColumn = e.Column;
            if (isRunningXPOrLater)
            {
                // Regroups the rows on the clicked column with the sort order just chosen.
                this.SetGroups(e.Column);
            }
        }

        /// <summary>
        /// Swaps the view's groups for those stored for the column, sorted by header, then moves
        /// each row into the group whose key equals its cell text.
        /// </summary>
        private void SetGroups(int column)
        {
            // Returns when the tables were never built, which is the case when themes are absent.
            if (this.groupTables == null)
                return;
            myListView.Groups.Clear();

            Hashtable groups = this.groupTables[column];
            ListViewGroup[] groupsArr = new ListViewGroup[groups.Count];
            groups.Values.CopyTo(groupsArr, 0);
            Array.Sort(groupsArr, new ListViewGroupSorter(myListView.Sorting));
            myListView.Groups.AddRange(groupsArr);

            string text;
            // Layout waits until every item has its group (Mono's ListView fails on a half-moved item).
            myListView.BeginUpdate();
            foreach (ListViewItem item in this.myListView.Items)
            {
                text = item.SubItems[column].Text;
                // A cell text with no entry in the table gives a null group, and the row then
                // shows outside any group.
                item.Group = ((ListViewGroup)groups[text]);
            }
            myListView.EndUpdate();
        }

        // Create the lookup table used when a column header is clicked.
        private Hashtable CreateGroupsTable(int column)
        {
            Hashtable groups = new Hashtable();
            string text;
            foreach (ListViewItem item in this.myListView.Items)
            {
                // One group per distinct cell text, so rows with the same text in this column
                // share a group.
                text = item.SubItems[column].Text;
                if (!groups.Contains(text))
                {
                    groups.Add(text, new ListViewGroup(text, HorizontalAlignment.Left));
                }
            }
            return groups;
        }

        /// <summary>
        /// Rebuilds every row from the printers' current file lists, then rebuilds the group tables
        /// for all columns so they match the new rows.
        /// </summary>
        private void FillListViewWithEnquedFiles()
        {
            myListView.Items.Clear();
            string filename;
            ListViewItem lviFile;

            foreach (cPrinter printer in Program.mSetting.Printers)
            {
                if (printer.AvalaibleFiles.Count == 0)
                    continue;

                foreach (cFile file in printer.AvalaibleFiles)
                {
                    filename = Common.GetStringDiff(Program.mSetting.WorkingDir, file.Name);
                    // The file column shows the path relative to the working directory; the
                    // update, queue and delete code later uses that text to find the file again.
                    lviFile = new ListViewItem(new string[] { file.Format.ToString(), printer.Name, filename, Convert2HumanText(file) });

                    // Files whose format could not be matched (XY) are shown in red so they stand
                    // out.
                    if (file.Format == enmFormat.XY)
                    {
                        lviFile.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        lviFile.ForeColor = System.Drawing.Color.Black;
                    }

                    myListView.Items.Add(lviFile);
                }
            }
            int i;
            if (this.isRunningXPOrLater)
            {
                this.groupTables = new Hashtable[this.myListView.Columns.Count];
                for (i = 0; i < this.myListView.Columns.Count; i++)
                    this.groupTables[i] = CreateGroupsTable(i);
            }
            // Regroups on the column chosen last, so a refresh keeps the user's grouping.
            this.SetGroups(this.groupColumn);
        }

        /// <summary>
        /// BoxStatus values Done, MoreJobs and NoPrintQueue decide the text on their own. Otherwise
        /// the text starts as PrintReady, or stays empty, and each set PrintStatus flag overwrites
        /// it in the order written, so the last matching flag wins. For example, Printing together
        /// with Paused gives tPrinting, and UserIntervention beats all the others.
        /// </summary>
        private string Convert2HumanText(cFile src)
        {
            string e = string.Empty;

            if ((src.BoxStatus == enmBoxStatus.Done)) {
                e = Program.LocString("tDone");
            } else if ((src.BoxStatus == enmBoxStatus.MoreJobs)) {
                e = Program.LocString("tJobAlreadyInQueue");
            } else if ((src.BoxStatus == enmBoxStatus.NoPrintQueue)) {
                e = Program.LocString("tNoPrintQueueFound");
            } else {
                if ((src.BoxStatus == enmBoxStatus.PrintReady)) {
                    e = Program.LocString("tPrintReady");
                }
                if ((src.PrintStatus & PrintJobStatus.Blocked) == PrintJobStatus.Blocked) {
                    e = Program.LocString("tBlocked");
                }

                if (((src.PrintStatus & System.Printing.PrintJobStatus.Completed) == System.Printing.PrintJobStatus.Completed | 
					(src.PrintStatus & System.Printing.PrintJobStatus.Printed) == System.Printing.PrintJobStatus.Printed | 
					(src.PrintStatus & System.Printing.PrintJobStatus.Deleted) == System.Printing.PrintJobStatus.Deleted)) {
                    e = Program.LocString("tDone");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.Error) == System.Printing.PrintJobStatus.Error) {
                    e = Program.LocString("tError");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.Offline) == System.Printing.PrintJobStatus.Offline) {
                    e = Program.LocString("tOffline");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.PaperOut) == System.Printing.PrintJobStatus.PaperOut) {
                    e = Program.LocString("tPaperOut");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.Paused) == System.Printing.PrintJobStatus.Paused) {
                    e = Program.LocString("tPaused");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.Printing) == System.Printing.PrintJobStatus.Printing) {
                    e = Program.LocString("tPrinting");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.Spooling) == System.Printing.PrintJobStatus.Spooling) {
                    e = Program.LocString("tSpooling");
                }
                if ((src.PrintStatus & System.Printing.PrintJobStatus.UserIntervention) == System.Printing.PrintJobStatus.UserIntervention) {
                    e = Program.LocString("tUserIntervention");
                }
            }
			return e;
        }

        /// <summary>
        /// Any exception during the scan is written to the log with its stack trace rather than
        /// shown to the user, and the list may then stay as it was.
        /// </summary>
        public void GetFiles()
        {
            try {
                if (Program.mSetting.Printers == null)
                    return;

                // Každé skenování začíná s prázdnými seznamy souborů tiskáren.
                foreach (cPrinter printer in Program.mSetting.Printers)
                    printer.AvalaibleFiles = new List<cFile>();
                // Collects every distinct suffix so that each directory pattern is searched only
                // once, even when several printers share a suffix.
                List<string> suffixes = this.GetAllFileType();
                List<string> files = this.GetFiles(suffixes);
                this.AssignFileFormat2Printer(files);
                FillListViewWithEnquedFiles();
            } catch (Exception ex) {
                Log.Write(Log.enmMessageType.Error, string.Format("{0}\r\n{1}", ex.StackTrace, ex.Message));
            }
        }


        private List<string> GetAllFileType()
        {
            List<string> suffixes = new List<string>();
            int i;
            foreach (cPrinter printer in Program.mSetting.Printers)
            {
                for (i = 0; i < printer.Suffixes.Count; i++)
                {
                    if (!(suffixes.Contains(printer.Suffixes[i])))
                    {
                        suffixes.Add(printer.Suffixes[i]);
                    }
                }
            }
            return suffixes;
        }

        private List<string> GetFiles(List<string> suffixes)
        {
            List<string> files = new List<string>();

            foreach (string suffix in suffixes)
            {
                // Searches the working directory and all of its subdirectories for files matching
                // the suffix.
                string[] filesystementries = Directory.GetFiles(Program.mSetting.WorkingDir, "*." + suffix, System.IO.SearchOption.AllDirectories);
                // With a demo license, at most three files are kept for each suffix, taken in the
                // order Directory.GetFiles returns them.
                if (Program.mLicenseType == CaldaRex.cLicensingRhino.enmLicenseType.DemoLicense)
                {
                    Array.Resize(ref filesystementries, Math.Min(3, filesystementries.Length));
                }
                files.AddRange(filesystementries);
            }
            return files;
        }

        /// <summary>
        /// Creates a separate cFile for each matching printer, so one file on disk can show as
        /// several rows, each with its own status.
        /// </summary>
        private void AssignFileFormat2Printer(List<string> files)
        {

            IEnumerable<cPrinter> printersWithAssociatedSuffix;
            foreach (string file in files)
            {
                enmFormat fileFormat = enmFormat.XY;

                FileInfo fi = new FileInfo(file);

                // Only PDFs are measured; files with any other extension are treated as A4 without
                // being opened.
                if (fi.Extension.ToLower() == ".pdf") {
                    fileFormat = this.GetPdfFormat(fi.FullName);
                } else {
                    fileFormat = enmFormat.A4;
                }
                // A printer qualifies when it is enabled, lists the format, and lists the
                // lower-cased extension without its leading dot (".PDF" becomes "pdf").
                printersWithAssociatedSuffix = Program.mSetting.Printers.Where(x => x.Formats.Contains(fileFormat) & x.Enabled & x.Suffixes.Contains(fi.Extension.ToLower().Substring(1)));
                // Files that match no printer are only logged and get no row.
                if (printersWithAssociatedSuffix.Count() == 0) {

                    Log.Write(Log.enmMessageType.Warning, string.Format("{0} {1} {2}", file, Program.LocString("tPrinterNotSetForFormat"), fileFormat));
                }
                foreach (cPrinter printer in printersWithAssociatedSuffix)
                {
                    cFile printFile = new cFile();
                    printFile.Name = file;
                    printFile.Format = fileFormat;
                    if (printer.AvalaibleFiles == null) {
						printer.AvalaibleFiles = new List<cFile>();
                    }
                    printer.AvalaibleFiles.Add(printFile);
                }

            }
        }

        /// <summary>
        /// Reads only the first page's size and converts points to millimetres (72 points per inch,
        /// 25.4 mm per inch). It then checks that size against six portrait sizes from the ISO 216
        /// A series, allowing 3 mm either way. For example, 595 x 842 points gives about 209.9 x
        /// 297.0 mm, which matches index 1 and returns (enmFormat)4. A landscape page does not
        /// match, because width is compared only with the width list, and it gives XY.
        /// </summary>
        enmFormat GetPdfFormat(string file)
        {
            // Pagesize in mm
            PdfReader reader = new PdfReader(file);
            iTextSharp.text.Rectangle r = reader.GetPageSize(1);
            reader.Close();
            float width = r.Width / 2.83464567f;
            float height = r.Height / 2.83464567f;

            float[] width2search = { 148, 210, 297, 420, 594, 841 };
            float[] height2search = { 210, 297, 420, 594, 841, 1189 };
            float tol = 3;

            for (int i = height2search.GetUpperBound(0); i >= 0; i--)
            {
                if (width >= (width2search[i] - tol) & width <= (width2search[i] + tol) & height >= (height2search[i] - tol) & height <= (height2search[i] + tol)) {
                    // Index i maps to enum value 5 - i, so index 5 gives 0 and index 0 gives 5.
                    return (enmFormat)(5 - i);
                }
            }
            return enmFormat.XY;

        }

        #endregion 

        /// <summary>
        /// Each selected row's file is marked PrintReady and added to m_pq under its printer. A
        /// printer not yet in the queue gets a new entry holding the file; a printer already in it
        /// gets the file added unless that entry already holds it.
        /// </summary>
        public void CreatePrintQueue()
        {
            if (myListView.SelectedItems.Count == 0) {
                MessageBox.Show(Program.LocString("tNoItemSelected") + "...", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            } else {
                // Answering No cancels the request before any status changes.
                if (MessageBox.Show(Program.LocString("tItemsPrinted"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;

                if (m_pq == null)
                {
                    m_pq = new cPrintQueue();
                }

                foreach (ListViewItem item in myListView.SelectedItems)
                {
                    foreach (cPrinter printer in Program.mSetting.Printers.Where(p => (p.Name == item.SubItems[1].Text)))
                    {
                        IEnumerable<cFile> files = printer.AvalaibleFiles.Where(f => Common.GetStringDiff(Program.mSetting.WorkingDir, f.Name) == item.SubItems[2].Text);
                        foreach (cFile file in files)
                        {
                            file.BoxStatus = enmBoxStatus.PrintReady;
                            cPrintQueue.cPrintQueuePrinter pqP = new cPrintQueue.cPrintQueuePrinter();
                            pqP.PrinterName = printer.Name;
                            pqP.Files.Enqueue(file);
                            var printerInPqs = m_pq.Printers.Where(p => p.PrinterName == printer.Name);
                            if (printerInPqs.Count() == 0)
                            {
                                m_pq.Printers.Add(pqP);
                            } else
                            {
                                foreach (cPrintQueue.cPrintQueuePrinter pqPrinter in printerInPqs)
                                {
                                    if (!pqPrinter.Files.Contains(file))
                                    {
                                        pqPrinter.Files.Enqueue(file);
                                    }
                                }
                            }
                            
                        }
                    }
                }

                // Refreshes the rows first, so the queued files turn blue before the wrapper
                // starts work on the queue.
                FireUpdateTable();

                if (m_wrapper == null)
                {
                    m_wrapper = new cPrintQueueWrapper();
                }
                m_wrapper.WorkIt(m_pq);
            }
        }

        /// <summary>
        /// Clears the box and print-job status of the files behind every row, whether selected or
        /// not, and resets each row's colour. It then drops the queue, so the next CreatePrintQueue
        /// starts a fresh one.
        /// </summary>
        public void DeleteStatus()
        {
            if (MessageBox.Show(Program.LocString("tDeleteStatuses"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;

            foreach (ListViewItem item in myListView.Items)
            {
                foreach (cPrinter printer in Program.mSetting.Printers.Where(x => (x.Name == item.SubItems[1].Text)))
                {
                    // Unlike the other lookups, this one matches files whose full name contains
                    // the row's relative path, instead of comparing the relative path for
                    // equality.
                    foreach (cFile file in printer.AvalaibleFiles.Where(x => (x.Name.Contains(item.SubItems[2].Text))))
                    {
                        file.BoxStatus = enmBoxStatus.None;
                        file.PrintStatus = PrintJobStatus.None;
                        item.ForeColor = Color.Black;
                    }
                }
            }

            // After the reset, the refresh leaves the colours black, and Convert2HumanText returns
            // an empty string for these files, which clears their status column.
            FireUpdateTable();
            m_pq = null;
        }
    }

}
