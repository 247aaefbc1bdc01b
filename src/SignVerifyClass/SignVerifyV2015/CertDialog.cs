/*
 * Shows a window listing the certificates in Xcollection, one row each with subject, issuer,
 * expiry date and serial number, and records the serial number of the row the user confirms with
 * OK. The caller must set Xcollection before the dialog loads, since rows are built only once, in
 * OnLoad. Afterward Xcertno holds the chosen serial number, or stays empty when the window is
 * closed without a confirmed choice.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace brideDex
{
    /// <summary>
    /// Lists certificates and lets the user choose one of them.
    /// </summary>
    public class CertDialog : Form
    {
        #region Variables Declaration
        private X509Certificate2Collection _xcollection;
        /// <summary>
        /// Starts empty so callers can tell no choice was made; only btnOK_Click assigns it.
        /// </summary>
        private string _xcertno = "";
        private ListView lstCertificates = new ListView();
        private Button btnOK = new Button();
        private Button btnCancel = new Button();
        #endregion

        #region Class Properties

        /// <summary>
        /// Get or set the certificates to list
        /// </summary>
        public X509Certificate2Collection Xcollection
        {
            get { return _xcollection; }
            set { _xcollection = value; }
        }

        /// <summary>
        /// Get the serial number of the chosen certificate, "" until one is chosen
        /// </summary>
        public string Xcertno
        {
            get { return _xcertno; }
        }
        #endregion

        #region Dialog Methods

        /// <summary>
        /// Lays out the list and the buttons.
        /// </summary>
        public CertDialog()
        {
            this.Text = "Select Certificate";
            this.ClientSize = new System.Drawing.Size(600, 300);
            this.StartPosition = FormStartPosition.CenterScreen;

            lstCertificates.View = View.Details;
            lstCertificates.FullRowSelect = true;
            // Single selection keeps SelectedItems to at most one row, which btnOK_Click reads at
            // index 0.
            lstCertificates.MultiSelect = false;
            // Keeps the chosen row highlighted while focus moves to the buttons.
            lstCertificates.HideSelection = false;
            lstCertificates.SetBounds(10, 10, 580, 240);
            lstCertificates.Columns.Add("Issued To", 160);
            lstCertificates.Columns.Add("Issued By", 160);
            lstCertificates.Columns.Add("Valid To", 110);
            lstCertificates.Columns.Add("Serial Number", 140);

            btnOK.Text = "OK";
            btnOK.SetBounds(420, 260, 80, 28);
            btnOK.Click += new EventHandler(btnOK_Click);

            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(510, 260, 80, 28);
            btnCancel.Click += new EventHandler(btnCancel_Click);

            this.Controls.Add(lstCertificates);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            // Enter triggers OK and Escape triggers Cancel.
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Fills the list from Xcollection when the dialog opens.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no collection the list stays empty, so OK can never set Xcertno.
            if (this.Xcollection == null)
            {
                return;
            }
            foreach (X509Certificate2 cert in this.Xcollection)
            {
                // The second argument selects the subject (false) or the issuer (true) name.
                ListViewItem item = new ListViewItem(cert.GetNameInfo(X509NameType.SimpleName, false));
                item.SubItems.Add(cert.GetNameInfo(X509NameType.SimpleName, true));
                // Formatted as day, month, then four-digit year.
                item.SubItems.Add(cert.NotAfter.ToString("dd/MM/yyyy"));
                item.SubItems.Add(cert.SerialNumber);
                // The serial number is kept in Tag so btnOK_Click reads it without depending on
                // column text.
                item.Tag = cert.SerialNumber;
                lstCertificates.Items.Add(item);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With nothing selected, OK does nothing and the dialog stays open.
            if (lstCertificates.SelectedItems.Count > 0)
            {
                _xcertno = (string)lstCertificates.SelectedItems[0].Tag;
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
