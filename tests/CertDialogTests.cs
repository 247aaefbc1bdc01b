/*
 * Drives the certificate dialog of SignVerify and EncryptDecrypt through TestCerts.AnswerDialog,
 * whose timer selects a serial number's row or cancels once the dialog is open. Each test starts
 * that timer before the call that opens the dialog, checks the call's result inside the using
 * block and reads the rest of the outcome after the timer is disposed.
 */
using System.Windows.Forms;
using Xunit;

namespace brideDex.Tests
{
    public class CertDialogTests
    {
        [Fact]
        public void Class3CertificateChosenInTheDialogIsTakenForSigning()
        {
            // ShowCertDialog makes the choice come from the dialog; no SerialNo is set, so user384
            // can only arrive through the row the timer selects.
            SignVerify sign = new SignVerify { ShowCertDialog = true };
            using (Timer timer = TestCerts.AnswerDialog(TestCerts.Serial("user384")))
            {
                Assert.Equal("Success", sign.GetCertificate());
            }
            Assert.Equal(TestCerts.Serial("user384"), sign.CertSerialNo);
            Assert.Equal("3", sign.CertClass);
        }

        [Fact]
        public void CertificateChosenInTheDialogIsTakenForEncryption()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt { ShowCertDialog = true };
            using (Timer timer = TestCerts.AnswerDialog(TestCerts.Serial("user384")))
            {
                Assert.Equal("Success", encrypt.GetCertificate());
            }
            Assert.Equal(TestCerts.Serial("user384"), encrypt.CertSerialNo);
            Assert.Equal("3", encrypt.CertClass);
            Assert.Contains("Key Encipherment", encrypt.CertIssuedFor);
        }

        [Fact]
        public void CancelledDialogChoosesNoCertificate()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt { ShowCertDialog = true };
            // A null serial makes the timer press Cancel, which GetCertificate reports as "e" with
            // code ED05.
            using (Timer timer = TestCerts.AnswerDialog(null))
            {
                Assert.Equal("e", encrypt.GetCertificate());
            }
            Assert.Equal("ED05", encrypt.MessageCode);
        }

        [Fact]
        public void CertificateChosenInTheDialogIsMapped()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt { ShowCertDialog = true, Content = "secret text" };
            using (Timer timer = TestCerts.AnswerDialog(TestCerts.Serial("user384")))
            {
                Assert.Equal("Success", encrypt.MapEncryptionCertificate());
            }
            Assert.False(string.IsNullOrEmpty(encrypt.EncryptedData11));
        }
    }
}
