/*
 * Exercises SignVerify with the installed test certificates: most tests choose one through Chosen,
 * which sets SerialNo and requires GetCertificate to succeed, then sign text or a file and verify
 * the result. Detached signatures are checked against Content, attached ones give the signed text
 * back, and failures return "e" with an SV code in MessageCode.
 */
using System.IO;
using Xunit;

namespace brideDex.Tests
{
    public class SignVerifyTests
    {
        private static SignVerify Chosen(string name)
        {
            SignVerify sign = new SignVerify { SerialNo = TestCerts.Serial(name) };
            Assert.Equal("Success", sign.GetCertificate());
            return sign;
        }

        [Fact]
        public void GetCertificateBySerialNoFillsTheCertificateProperties()
        {
            SignVerify sign = Chosen("user256");
            Assert.Equal("Test user256", sign.SubjectCN);
            Assert.Equal("Test user256", sign.CertIssuedTo);
            Assert.Equal(TestCerts.Serial("user256"), sign.CertSerialNo);
            // CertPublicKey holds the Base64 of the certificate's full raw bytes, not only its
            // public key.
            Assert.Equal(TestCerts.Load("user256").RawData, System.Convert.FromBase64String(sign.CertPublicKey));
        }

        [Fact]
        public void DetachedSignatureVerifiesOnlyWithTheSignedContent()
        {
            SignVerify sign = Chosen("user256");
            sign.Content = "signed text";
            Assert.Equal("Success", sign.SignAnyData(true));

            Assert.Equal("Success", sign.VerifyAnyData(sign.SignedData, true));
            Assert.Equal("SV12", sign.MessageCode);

            // Changing Content after signing makes the detached check fail with SV11, since the
            // signature no longer matches the text.
            sign.Content = "other text";
            Assert.Equal("e", sign.VerifyAnyData(sign.SignedData, true));
            Assert.Equal("SV11", sign.MessageCode);
        }

        [Fact]
        public void AttachedSignatureGivesTheSignedTextBack()
        {
            SignVerify sign = Chosen("user256");
            sign.Content = "signed text";
            Assert.Equal("Success", sign.SignAnyData(false));

            // A fresh instance verifies the attached form and takes Content from the signature
            // itself.
            SignVerify verify = new SignVerify { SignedData = sign.SignedData };
            Assert.Equal("Success", verify.VerifyAnyData(sign.SignedData, false));
            Assert.Equal("signed text", verify.Content);
        }

        [Fact]
        public void SignedFileVerifiesAndIsWrittenBack()
        {
            string path = Path.GetTempFileName();
            byte[] original = { 1, 2, 3, 0, 255 };
            File.WriteAllBytes(path, original);
            SignVerify sign = Chosen("user256");
            // SignAnyFile writes the path plus .p7sec; the original is deleted so that
            // VerifyAnyFile must recreate it from the signed file.
            Assert.Equal("Success", sign.SignAnyFile(path));
            File.Delete(path);

            Assert.Equal("Success", new SignVerify().VerifyAnyFile(path + ".p7sec"));
            Assert.Equal(original, File.ReadAllBytes(path));

            byte[] signedFile = File.ReadAllBytes(path + ".p7sec");
            File.Move(path + ".p7sec", path + ".signed");
            // Renamed to another ending, the signed file is refused and left unchanged.
            Assert.Equal("e", new SignVerify().VerifyAnyFile(path + ".signed"));
            Assert.Equal(signedFile, File.ReadAllBytes(path + ".signed"));
        }

        [Fact]
        public void CertificateWithoutPoliciesOrKeyUsageSignsAndVerifies()
        {
            // The nopolicy certificate is accepted here for both signing and verifying, while
            // EncryptDecrypt refuses it in TestCertificateBySerialNo.
            SignVerify sign = Chosen("nopolicy");
            sign.Content = "signed text";
            Assert.Equal("Success", sign.SignAnyData(true));

            SignVerify verify = new SignVerify { Content = "signed text", SignedData = sign.SignedData };
            Assert.Equal("Success", verify.VerifyAnyData(sign.SignedData, true));
            Assert.Equal("Test nopolicy", verify.SubjectCN);
        }

        [Fact]
        public void SignatureOfARevokedCertificateIsNotVerified()
        {
            SignVerify sign = Chosen("revoked");
            sign.Content = "signed text";
            // Signing with the revoked certificate succeeds; only verification fails, with the
            // same SV11 as a content mismatch.
            Assert.Equal("Success", sign.SignAnyData(true));

            Assert.Equal("e", sign.VerifyAnyData(sign.SignedData, true));
            Assert.Equal("SV11", sign.MessageCode);
        }

        [Fact]
        public void SigningAndChoosingReportTheirErrors()
        {
            SignVerify sign = Chosen("user256");
            // Chosen sets no Content, so signing fails with SV05.
            Assert.Equal("e", sign.SignAnyData(true));
            Assert.Equal("SV05", sign.MessageCode);

            sign = new SignVerify { SerialNo = "0123456789" };
            Assert.Equal("e", sign.GetCertificate());
            Assert.Equal("SV02", sign.MessageCode);

            sign = new SignVerify { SerialNo = TestCerts.Serial("nokey") };
            Assert.Equal("e", sign.GetCertificate());
            Assert.Equal("SV04", sign.MessageCode);

            // With CDate set, the same user256 certificate that Chosen accepts is refused with
            // SV03.
            sign = new SignVerify { SerialNo = TestCerts.Serial("user256"), CDate = "01/01/2098" };
            Assert.Equal("e", sign.GetCertificate());
            Assert.Equal("SV03", sign.MessageCode);
        }
    }
}
