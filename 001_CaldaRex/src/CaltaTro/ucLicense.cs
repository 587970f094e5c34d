/*
 * Shows a license information panel and lets a trial user send a license request to a SOAP license
 * service. The panel paints details from a static cData, which also supplies the culture for every
 * localized string, so the cData constructor must run before painting, loading or any request. The
 * send button validates the email, asks for confirmation and builds a cWsLicense, which checks the
 * host with cWwwVersion.PingSuccess before creating the proxy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using CaltaTro.wsLicense;
using System.Reflection;
using System.Web;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Threading;
using System.Resources;
using System.Collections;
using System.Drawing.Drawing2D;
using CaldaRex;

namespace CaltaTro
    {
    public class ucLicense : UserControl
        {
        private const string LICENSEHOST = "license.example";

        private Gartadex_License ws;
        private ResourceManager rm;
        private TextBox txtEmail;
        private Label lblEmail;
        private GroupBox gboxRequestLicense;
        private Button btnSendRequest;
        private IContainer components = null;

        /// <summary>
        /// Being nested and derived, it uses the private ws field and LocString; it is built
        /// through the parameterless constructor, so it has no child controls, and LocString still
        /// reads the static mData set by the panel.
        /// </summary>
        public class cWsLicense : ucLicense
            {
            public cWsLicense(string licenseHost)
                {
                // A null host falls back to the local machine; clearing DefaultWebProxy affects
                // every later WebRequest in the process.
                if (licenseHost == null) licenseHost = "127.0.0.1";
                System.Net.WebRequest.DefaultWebProxy = null;

                // When the check fails, ws stays null and each method shows an unreachable message
                // instead of calling.
                if (CaldaRex.cWwwVersion.PingSuccess(licenseHost))
                    {
                    try
                        {
                        ws = new Gartadex_License();
                        ws.Timeout = 20000;
                        ws.Url = string.Format("http://{0}/license/server.php", licenseHost);
                        ws.UseDefaultCredentials = true;
                        }
                    catch (Exception)
                        {
                        throw;
                        }
                    }
                }

            public void EvidenceCustomer(string email, string programmName, int programmType, string language)
                {
                if (ws == null)
                    {
                    MessageBox.Show(LocString("tHostUnreachable"), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                    }
                // The request carries the disk serial from Common.GetHddSn; any exception from the
                // call propagates to the caller.
                int value = ws.customerEvidence(email, programmName, programmType, language, Common.GetHddSn());

                string message = LocString("tRequestSent");
                // Zero means accepted; any other code is shown as a number, for example 3 gives
                // "Error 3".
                if (value != 0) message = string.Format("Error {0}", value);
                MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

            public object GetCustomer(int varSymbol)
                {
                if (ws == null)
                    {
                    MessageBox.Show(LocString("tHostUnreachable"), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                    }
                try
                    {
                    return ws.getCustomer(varSymbol);
                    }
                catch (Exception)
                    {
                    }
                return null;
                }
            }

        /// <summary>
        /// Attributes must hold a "printers" key, since OnPaint reads it by indexer;
        /// TrialExpiration is shown only for TRIAL.
        /// </summary>
        public class cData
            {
            public CaldaRex.cLicensingRhino.enmLicenseType Type;
            public IDictionary<string, string> Attributes;
            public DateTime TrialExpiration;
            public System.Globalization.CultureInfo CultureInfo;
            }


        /// <summary>
        /// Static, so it is shared by all instances and the last constructed panel's data is used.
        /// </summary>
        static cData mData;

        public ucLicense()
            {
            }


        public ucLicense(cData data)
            {
            InitializeComponent();
            mData = data;
            }

        /// <summary>
        /// Lines step 15 px down from y = 10 and attribute lines are indented 10 px: author at
        /// (5,10), heading at (5,25), printers at (15,40), type at (15,55), and for TRIAL the
        /// expiry at (15,70).
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
            {
            Rectangle rect = this.ClientRectangle;
            LinearGradientBrush myBrush = new LinearGradientBrush(
                rect, Color.SkyBlue, Color.AliceBlue, 60.0f);

            e.Graphics.FillRectangle(myBrush, rect);

            float infoLeft = 5.0f;
            float infoTop = 10f;
            float infoOffsetLeft = 0;
            float infoOffsetTop = 0;
            float infoVStep = 15.0f;
            float infoHStep = 10f;
            e.Graphics.DrawString(string.Format("{0}: {1}", LocString("tAuthor"), "author@mail.example"), new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular),
                                       Brushes.Black, new PointF(infoLeft + infoOffsetLeft, infoTop + infoOffsetTop));
            infoOffsetTop += infoVStep;

            e.Graphics.DrawString(LocString("tLicenseAttributes"), new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic),
                                Brushes.Black, new PointF(infoLeft + infoOffsetLeft, infoTop + infoOffsetTop));

            infoOffsetLeft += infoHStep;
            infoOffsetTop += infoVStep;
            e.Graphics.DrawString(string.Format("{0} = {1}", LocString("tPrintersText"), mData.Attributes["printers"]), new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular),
                                       Brushes.Red, new PointF(infoLeft + infoOffsetLeft, infoTop + infoOffsetTop));

            infoOffsetTop += infoVStep;
            e.Graphics.DrawString(string.Format("{0} = {1}", LocString("tLicenseType"), mData.Type), new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular),
                                        Brushes.Red, new PointF(infoLeft + infoOffsetLeft, infoTop +infoOffsetTop));
            if (mData.Type == cLicensingRhino.enmLicenseType.TRIAL)
                {
                infoOffsetTop += infoVStep;
                e.Graphics.DrawString(string.Format("{0} = {1}", LocString("tExpirationDate"), mData.TrialExpiration), new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular),
                                        Brushes.Red, new PointF(infoLeft + infoOffsetLeft, infoTop +infoOffsetTop));
                }
            base.OnPaint(e);
            }

        private void ucLicense_Load(object sender, EventArgs e)
            {
            gboxRequestLicense.Text = LocString("tRequestLicense");
            lblEmail.Text = LocString("tEmail");
            btnSendRequest.Text = LocString("tRequestSend");
            gboxRequestLicense.Visible = (mData.Type == CaldaRex.cLicensingRhino.enmLicenseType.TRIAL);
            }

        private string LocString(string key)
            {
            // Created once on first use; lookup uses mData.CultureInfo, so mData must be set.
            if (rm == null) rm = new ResourceManager("CaltaTro.Properties.Resources", Assembly.GetExecutingAssembly());
            return rm.GetString(key, mData.CultureInfo);
            }
        private void btnSendRequest_Click(object sender, EventArgs e)
            {
            CancelEventArgs cea = new CancelEventArgs();
            // Runs the validation handler directly so a rejected address stops the request before
            // any dialog.
            txtEmail_Validating(txtEmail, cea);
            if (cea.Cancel) return;

            // Dotaz zda opravdu chce poslat požadavek
            string msg = string.Format("{0}\r\n{1}", LocString("tSendReq1"), LocString("tSendReq2"));
         if (System.Windows.Forms.MessageBox.Show(msg, "",
           MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.No)
                {
                return;
                }


            try
                {
                // A new client, and so a new host check, is made on each click; program type 1 and
                // the two-letter language of the culture, "cs" for Czech, are sent.
                cWsLicense wsLicense = new cWsLicense(LICENSEHOST);
                wsLicense.EvidenceCustomer(txtEmail.Text, "ObviMex", 1, mData.CultureInfo.TwoLetterISOLanguageName);
                }
            catch (Exception ex)
                {
                // Errors from creating the client or from the service call end here as an error
                // box.
                System.Windows.Forms.MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        private void txtEmail_Validating(object sender, CancelEventArgs e)
            {
            // Parses the text by adding it as a mail recipient: success colours the box green, any
            // exception colours it red and cancels.
            MailMessage msg = new MailMessage();
            try
                {
                msg.To.Add(txtEmail.Text);
                txtEmail.BackColor = Color.Green;
                }
            catch (Exception)
                {
                txtEmail.BackColor = Color.Red;
                e.Cancel = true;
                }
            }

        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }

        /// <summary>
        /// Designer layout: the email label, box and button sit in the request group; only the
        /// cData constructor calls this.
        /// </summary>
        private void InitializeComponent()
            {
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.gboxRequestLicense = new System.Windows.Forms.GroupBox();
            this.btnSendRequest = new System.Windows.Forms.Button();
            this.gboxRequestLicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblEmail
            // 
            this.lblEmail.Location = new System.Drawing.Point(6, 16);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(100, 23);
            this.lblEmail.TabIndex = 2;
            this.lblEmail.Text = "Your email";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(70, 13);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(134, 20);
            this.txtEmail.TabIndex = 1;
            this.txtEmail.Validating += new System.ComponentModel.CancelEventHandler(this.txtEmail_Validating);
            // 
            // gboxRequestLicense
            // 
            this.gboxRequestLicense.BackColor = System.Drawing.Color.Transparent;
            this.gboxRequestLicense.Controls.Add(this.btnSendRequest);
            this.gboxRequestLicense.Controls.Add(this.txtEmail);
            this.gboxRequestLicense.Controls.Add(this.lblEmail);
            this.gboxRequestLicense.Location = new System.Drawing.Point(11, 93);
            this.gboxRequestLicense.Name = "gboxRequestLicense";
            this.gboxRequestLicense.Size = new System.Drawing.Size(214, 70);
            this.gboxRequestLicense.TabIndex = 0;
            this.gboxRequestLicense.TabStop = false;
            // 
            // btnSendRequest
            // 
            this.btnSendRequest.Location = new System.Drawing.Point(93, 39);
            this.btnSendRequest.Name = "btnSendRequest";
            this.btnSendRequest.Size = new System.Drawing.Size(111, 23);
            this.btnSendRequest.TabIndex = 0;
            this.btnSendRequest.Text = "Send request";
            this.btnSendRequest.UseVisualStyleBackColor = true;
            this.btnSendRequest.Click += new System.EventHandler(this.btnSendRequest_Click);
            // 
            // ucLicense
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gboxRequestLicense);
            this.Name = "ucLicense";
            this.Size = new System.Drawing.Size(236, 176);
            this.Load += new System.EventHandler(this.ucLicense_Load);
            this.gboxRequestLicense.ResumeLayout(false);
            this.gboxRequestLicense.PerformLayout();
            this.ResumeLayout(false);
            }
        }
    }
