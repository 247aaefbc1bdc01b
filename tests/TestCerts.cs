using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace brideDex.Tests
{
    /// <summary>
    /// The certificates that certs.sh made and installed, and an answer to the certificate dialog.
    /// </summary>
    internal static class TestCerts
    {
        public static X509Certificate2 Load(string name)
        {
            // BRIDEDEX_CERTS must name the folder that holds the "<name>.cer" files.
            return new X509Certificate2(Path.Combine(Environment.GetEnvironmentVariable("BRIDEDEX_CERTS"), name + ".cer"));
        }

        public static string Serial(string name)
        {
            return Load(name).SerialNumber;
        }

        /// <summary>
        /// Once the dialog opens, selects the row of the serial number and presses OK, or presses Cancel for null.
        /// </summary>
        public static Timer AnswerDialog(string serial)
        {
            // The timer polls every 100 ms on the message loop that the modal dialog runs.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                CertDialog dialog = Application.OpenForms.OfType<CertDialog>().FirstOrDefault();
                if (dialog == null)
                {
                    return;
                }
                // Stop before clicking, so that a later tick cannot answer a second dialog.
                timer.Stop();
                foreach (ListViewItem item in dialog.Controls.OfType<ListView>().Single().Items)
                {
                    // Column 3 shows the serial number. Every other row is deselected.
                    item.Selected = item.SubItems[3].Text == serial;
                }
                // Single throws unless exactly one button has that text.
                dialog.Controls.OfType<Button>().Single(b => b.Text == (serial == null ? "Cancel" : "OK")).PerformClick();
            };
            timer.Start();
            return timer;
        }
    }
}
