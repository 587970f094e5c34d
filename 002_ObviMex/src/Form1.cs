/*
 * Builds the main window with three tabs: a jobs tab that embeds a frmPrintingTask, a settings tab
 * that edits Program.mSetting, and an about tab that shows a ucLicense built from Program's
 * licence fields. The constructor creates Program.mSetting if it is still null, sets every caption
 * through Program.LocString and adds one ucPrinter per stored printer. Add and Remove change
 * Program.mSetting.Printers and the printer panel together. Save copies the edited values into two
 * stores, cSetting and the per-user application settings, and writes both. Printing is refused
 * while Program.mTrialExpired is set.
 */
using System;
using System.Windows.Forms;
using CaldaRex;
using CaltaTro;

namespace ObviMex
{
    /// <summary>
    /// Main window: the printing jobs list, the settings with the printers and the licence.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPrintingJobs;
        private System.Windows.Forms.TabPage tabSettings;
        private System.Windows.Forms.TabPage tabAbout;
        private System.Windows.Forms.Panel pnlButtons;
        internal System.Windows.Forms.Button btnPrint;
        internal System.Windows.Forms.Button btnDeleteStatus;
        private System.Windows.Forms.Label lblWorkingDirectory;
        internal System.Windows.Forms.TextBox txtWorkingDir;
        internal System.Windows.Forms.CheckBox chkNotifyWww;
        private System.Windows.Forms.GroupBox gboxPrinters;
        internal System.Windows.Forms.FlowLayoutPanel pnlPrinters;
        internal System.Windows.Forms.Button btnAdd;
        internal System.Windows.Forms.Button btnRemove;
        internal System.Windows.Forms.Button btnSave;

        /// <summary>
        /// Created once in the constructor and then used by the Print, Delete status and Save
        /// handlers.
        /// </summary>
        internal frmPrintingTask mPrintingTask;
        /// <summary>
        /// Holds the printer control that last received focus; Remove acts on it and then clears
        /// it, so a second Remove without a new selection does nothing.
        /// </summary>
        private ucPrinter mSelectedPrinter;

        public Form1()
        {
            // Při prvním startu ještě není uložené nastavení.
            if (Program.mSetting == null)
                Program.mSetting = new cSetting();

            // Must run before the captions are set, because the controls are null until it creates
            // them.
            InitializeComponent();
            tabPrintingJobs.Text = Program.LocString("tPrintingJobs");
            tabSettings.Text = Program.LocString("tSettings");
            tabAbout.Text = Program.LocString("tAbout");
            btnPrint.Text = Program.LocString("tPrint");
            btnDeleteStatus.Text = Program.LocString("tDeleteStatus");
            lblWorkingDirectory.Text = Program.LocString("tWorkingDirectory");
            chkNotifyWww.Text = Program.LocString("tNotifyWww");
            gboxPrinters.Text = Program.LocString("tPrinters");
            btnAdd.Text = Program.LocString("tAdd");
            btnRemove.Text = Program.LocString("tRemove");
            btnSave.Text = Program.LocString("tSave");

            mPrintingTask = new frmPrintingTask();
            // A form must stop being top-level before it can be added to another control's
            // Controls; otherwise the add throws.
            mPrintingTask.TopLevel = false;
            mPrintingTask.FormBorderStyle = FormBorderStyle.None;
            mPrintingTask.Dock = DockStyle.Fill;
            tabPrintingJobs.Controls.Add(mPrintingTask);
            // Docking is laid out from the back of the z-order, so bringing the Fill control to
            // the front makes it dock last and fill only the area above the bottom button panel.
            mPrintingTask.BringToFront();
            mPrintingTask.Show();

            txtWorkingDir.Text = Program.mSetting.WorkingDir;
            // This flag is kept in the user settings and not in cSetting, so btnSave_Click saves
            // it separately.
            chkNotifyWww.Checked = ObviMex.Properties.Settings.Default.CheckingWwwVersion;
            foreach (cPrinter printer in Program.mSetting.Printers)
                AddPrinterControl(printer);

            ucLicense.cData data = new ucLicense.cData();
            data.Type = Program.mLicenseType;
            data.Attributes = Program.mLicenseAttributes;
            data.TrialExpiration = Program.mLicenseTrialExpiration;
            data.CultureInfo = Program.mCi;
            ucLicense license = new ucLicense(data);
            license.Dock = DockStyle.Fill;
            tabAbout.Controls.Add(license);
        }

        private void AddPrinterControl(cPrinter printer)
        {
            ucPrinter uc = new ucPrinter(printer);
            // Enter also fires when focus moves onto a child of the control, so clicking any field
            // of a printer selects it for Remove.
            uc.Enter += (sender, e) => mSelectedPrinter = uc;
            pnlPrinters.Controls.Add(uc);
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (Program.mTrialExpired)
            {
                MessageBox.Show(Program.LocString("tTrialExpired"), "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            mPrintingTask.CreatePrintQueue();
        }

        private void btnDeleteStatus_Click(object sender, EventArgs e)
        {
            mPrintingTask.DeleteStatus();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            cPrinter printer = new cPrinter();
            printer.Enabled = true;
            // The new printer exists only in memory until Save writes the settings file.
            Program.mSetting.Printers.Add(printer);
            AddPrinterControl(printer);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (mSelectedPrinter == null)
                return;
            Program.mSetting.Printers.Remove(mSelectedPrinter.Printer);
            pnlPrinters.Controls.Remove(mSelectedPrinter);
            // Removing a control from Controls does not dispose it, so it is disposed here
            // explicitly.
            mSelectedPrinter.Dispose();
            mSelectedPrinter = null;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Program.mSetting.WorkingDir = txtWorkingDir.Text;
            ObviMex.Properties.Settings.Default.CheckingWwwVersion = chkNotifyWww.Checked;
            // The cSetting object goes to Program.SETTING_FILE, and the check box value goes to
            // the user settings on the next line; both have already been copied from the controls.
            Serializer.SaveSetting(Program.SETTING_FILE, Program.mSetting);
            ObviMex.Properties.Settings.Default.Save();
            // Runs only after both stores have been written.
            mPrintingTask.GetFiles();
        }

        /// <summary>
        /// Leaves every caption empty, because the constructor fills them in. The settings buttons
        /// are anchored to the bottom so that they follow a resize.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPrintingJobs = new System.Windows.Forms.TabPage();
            this.tabSettings = new System.Windows.Forms.TabPage();
            this.tabAbout = new System.Windows.Forms.TabPage();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnDeleteStatus = new System.Windows.Forms.Button();
            this.lblWorkingDirectory = new System.Windows.Forms.Label();
            this.txtWorkingDir = new System.Windows.Forms.TextBox();
            this.chkNotifyWww = new System.Windows.Forms.CheckBox();
            this.gboxPrinters = new System.Windows.Forms.GroupBox();
            this.pnlPrinters = new System.Windows.Forms.FlowLayoutPanel();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPrintingJobs);
            this.tabControl1.Controls.Add(this.tabSettings);
            this.tabControl1.Controls.Add(this.tabAbout);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(700, 440);
            // 
            // tabPrintingJobs
            // 
            this.tabPrintingJobs.Controls.Add(this.pnlButtons);
            this.tabPrintingJobs.Name = "tabPrintingJobs";
            this.tabPrintingJobs.Size = new System.Drawing.Size(692, 414);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnPrint);
            this.pnlButtons.Controls.Add(this.btnDeleteStatus);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(700, 35);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new System.Drawing.Point(6, 6);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(120, 23);
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnDeleteStatus
            // 
            this.btnDeleteStatus.Location = new System.Drawing.Point(132, 6);
            this.btnDeleteStatus.Name = "btnDeleteStatus";
            this.btnDeleteStatus.Size = new System.Drawing.Size(120, 23);
            this.btnDeleteStatus.Click += new System.EventHandler(this.btnDeleteStatus_Click);
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.lblWorkingDirectory);
            this.tabSettings.Controls.Add(this.txtWorkingDir);
            this.tabSettings.Controls.Add(this.chkNotifyWww);
            this.tabSettings.Controls.Add(this.gboxPrinters);
            this.tabSettings.Controls.Add(this.btnAdd);
            this.tabSettings.Controls.Add(this.btnRemove);
            this.tabSettings.Controls.Add(this.btnSave);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.Size = new System.Drawing.Size(692, 414);
            // 
            // lblWorkingDirectory
            // 
            this.lblWorkingDirectory.Location = new System.Drawing.Point(6, 9);
            this.lblWorkingDirectory.Name = "lblWorkingDirectory";
            this.lblWorkingDirectory.Size = new System.Drawing.Size(120, 13);
            // 
            // txtWorkingDir
            // 
            this.txtWorkingDir.Location = new System.Drawing.Point(132, 6);
            this.txtWorkingDir.Name = "txtWorkingDir";
            this.txtWorkingDir.Size = new System.Drawing.Size(400, 20);
            // 
            // chkNotifyWww
            // 
            this.chkNotifyWww.Location = new System.Drawing.Point(6, 32);
            this.chkNotifyWww.Name = "chkNotifyWww";
            this.chkNotifyWww.Size = new System.Drawing.Size(400, 17);
            // 
            // gboxPrinters
            // 
            this.gboxPrinters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gboxPrinters.Controls.Add(this.pnlPrinters);
            this.gboxPrinters.Location = new System.Drawing.Point(6, 55);
            this.gboxPrinters.Name = "gboxPrinters";
            this.gboxPrinters.Size = new System.Drawing.Size(680, 324);
            // 
            // pnlPrinters
            // 
            this.pnlPrinters.AutoScroll = true;
            this.pnlPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPrinters.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlPrinters.WrapContents = false;
            this.pnlPrinters.Name = "pnlPrinters";
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(6, 385);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(100, 23);
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(112, 385);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(100, 23);
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(586, 385);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 23);
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // tabAbout
            // 
            this.tabAbout.Name = "tabAbout";
            this.tabAbout.Size = new System.Drawing.Size(692, 414);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 440);
            this.Controls.Add(this.tabControl1);
            this.Name = "Form1";
            this.Text = "ObviMex";
            this.ResumeLayout(false);
        }
    }
}
