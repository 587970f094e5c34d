namespace ObviMex
{
    partial class ucPrinter
    {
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
            this.components = new System.ComponentModel.Container();
            this.chkEnabled = new System.Windows.Forms.CheckBox();
            this.pnlPrinter = new System.Windows.Forms.Panel();
            this.txtSuffixList = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkA5 = new System.Windows.Forms.CheckBox();
            this.chkA3 = new System.Windows.Forms.CheckBox();
            this.chkA1 = new System.Windows.Forms.CheckBox();
            this.chkA4 = new System.Windows.Forms.CheckBox();
            this.chkA2 = new System.Windows.Forms.CheckBox();
            this.chkA0 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnFindPrinter = new System.Windows.Forms.Button();
            this.txtPrinter = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.pnlPrinter.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkEnabled
            // 
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Checked = true;
            this.chkEnabled.CheckState = System.Windows.Forms.CheckState.Indeterminate;
            this.chkEnabled.Location = new System.Drawing.Point(3, 3);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new System.Drawing.Size(119, 17);
            this.chkEnabled.TabIndex = 0;
            this.chkEnabled.Text = "Aktivní konfigurace";
            this.chkEnabled.UseVisualStyleBackColor = true;
            this.chkEnabled.CheckedChanged += new System.EventHandler(this.chkEnabled_CheckedChanged);
            // 
            // pnlPrinter
            // 
            this.pnlPrinter.Controls.Add(this.txtSuffixList);
            this.pnlPrinter.Controls.Add(this.label3);
            this.pnlPrinter.Controls.Add(this.chkA5);
            this.pnlPrinter.Controls.Add(this.chkA3);
            this.pnlPrinter.Controls.Add(this.chkA1);
            this.pnlPrinter.Controls.Add(this.chkA4);
            this.pnlPrinter.Controls.Add(this.chkA2);
            this.pnlPrinter.Controls.Add(this.chkA0);
            this.pnlPrinter.Controls.Add(this.label2);
            this.pnlPrinter.Controls.Add(this.btnFindPrinter);
            this.pnlPrinter.Controls.Add(this.txtPrinter);
            this.pnlPrinter.Controls.Add(this.label1);
            this.pnlPrinter.Location = new System.Drawing.Point(3, 20);
            this.pnlPrinter.Name = "pnlPrinter";
            this.pnlPrinter.Size = new System.Drawing.Size(322, 100);
            this.pnlPrinter.TabIndex = 1;
            // 
            // txtSuffixList
            // 
            this.txtSuffixList.Location = new System.Drawing.Point(88, 74);
            this.txtSuffixList.Name = "txtSuffixList";
            this.txtSuffixList.Size = new System.Drawing.Size(163, 20);
            this.txtSuffixList.TabIndex = 12;
            this.txtSuffixList.Text = "pdf,doc";
            this.toolTip1.SetToolTip(this.txtSuffixList, "Přípony souborů odděleny čárkou");
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 77);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "a typy souborů:";
            // 
            // chkA5
            // 
            this.chkA5.AutoSize = true;
            this.chkA5.Location = new System.Drawing.Point(267, 50);
            this.chkA5.Name = "chkA5";
            this.chkA5.Size = new System.Drawing.Size(39, 17);
            this.chkA5.TabIndex = 10;
            this.chkA5.Text = "A5";
            this.chkA5.UseVisualStyleBackColor = true;
            // 
            // chkA3
            // 
            this.chkA3.AutoSize = true;
            this.chkA3.Location = new System.Drawing.Point(177, 50);
            this.chkA3.Name = "chkA3";
            this.chkA3.Size = new System.Drawing.Size(39, 17);
            this.chkA3.TabIndex = 9;
            this.chkA3.Text = "A3";
            this.chkA3.UseVisualStyleBackColor = true;
            // 
            // chkA1
            // 
            this.chkA1.AutoSize = true;
            this.chkA1.Location = new System.Drawing.Point(87, 51);
            this.chkA1.Name = "chkA1";
            this.chkA1.Size = new System.Drawing.Size(39, 17);
            this.chkA1.TabIndex = 8;
            this.chkA1.Text = "A1";
            this.chkA1.UseVisualStyleBackColor = true;
            // 
            // chkA4
            // 
            this.chkA4.AutoSize = true;
            this.chkA4.Location = new System.Drawing.Point(222, 50);
            this.chkA4.Name = "chkA4";
            this.chkA4.Size = new System.Drawing.Size(39, 17);
            this.chkA4.TabIndex = 6;
            this.chkA4.Text = "A4";
            this.chkA4.UseVisualStyleBackColor = true;
            // 
            // chkA2
            // 
            this.chkA2.AutoSize = true;
            this.chkA2.Location = new System.Drawing.Point(132, 50);
            this.chkA2.Name = "chkA2";
            this.chkA2.Size = new System.Drawing.Size(39, 17);
            this.chkA2.TabIndex = 5;
            this.chkA2.Text = "A2";
            this.chkA2.UseVisualStyleBackColor = true;
            // 
            // chkA0
            // 
            this.chkA0.AutoSize = true;
            this.chkA0.Location = new System.Drawing.Point(42, 51);
            this.chkA0.Name = "chkA0";
            this.chkA0.Size = new System.Drawing.Size(39, 17);
            this.chkA0.TabIndex = 4;
            this.chkA0.Text = "A0";
            this.chkA0.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(111, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "bude tisknout formáty:";
            // 
            // btnFindPrinter
            // 
            this.btnFindPrinter.Location = new System.Drawing.Point(257, 4);
            this.btnFindPrinter.Name = "btnFindPrinter";
            this.btnFindPrinter.Size = new System.Drawing.Size(58, 22);
            this.btnFindPrinter.TabIndex = 2;
            this.btnFindPrinter.Text = "Zvolit";
            this.btnFindPrinter.UseVisualStyleBackColor = true;
            this.btnFindPrinter.Click += new System.EventHandler(this.btnFindPrinter_Click);
            // 
            // txtPrinter
            // 
            this.txtPrinter.Location = new System.Drawing.Point(57, 6);
            this.txtPrinter.Name = "txtPrinter";
            this.txtPrinter.ReadOnly = true;
            this.txtPrinter.Size = new System.Drawing.Size(194, 20);
            this.txtPrinter.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Tiskárna";
            // 
            // printDialog1
            // 
            this.printDialog1.UseEXDialog = true;
            // 
            // ucPrinter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlPrinter);
            this.Controls.Add(this.chkEnabled);
            this.Name = "ucPrinter";
            this.Size = new System.Drawing.Size(328, 123);
            this.Leave += new System.EventHandler(this.ucPrinter_Leave);
            this.pnlPrinter.ResumeLayout(false);
            this.pnlPrinter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox chkEnabled;
        private System.Windows.Forms.Panel pnlPrinter;
        private System.Windows.Forms.TextBox txtPrinter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkA5;
        private System.Windows.Forms.CheckBox chkA3;
        private System.Windows.Forms.CheckBox chkA1;
        private System.Windows.Forms.CheckBox chkA4;
        private System.Windows.Forms.CheckBox chkA2;
        private System.Windows.Forms.CheckBox chkA0;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnFindPrinter;
        private System.Windows.Forms.TextBox txtSuffixList;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.PrintDialog printDialog1;
    }
}
