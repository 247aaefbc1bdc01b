/*
 * Exercises the certificate side of EncryptDecrypt with the installed test certificates: choosing
 * one by serial number, encrypting and decrypting files and text, mapping a certificate for the
 * supplier, reading a certificate from Base64 and testing certificates for encryption. Calls
 * return "Success", "e" or "Error" with the detail in MessageCode, so tests check both. Parallel
 * runs are turned off because the tests share the current user's certificate stores, which one
 * test changes, and the dialog tests look for the first open CertDialog.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brideDex.Tests
{
    public class EncryptDecryptTests
    {
        [Fact]
        public void GenerateHashWritesTheSha1BytesOfTheTextAsDecimalNumbers()
        {
            // SHA-1 of "abc" starts with the bytes 169, 153, 62, 54, written here as decimal text
            // with no separators, so all 20 bytes run together in one string.
            Assert.Equal("1691536254716129106186623711312080194108156208216157", new EncryptDecrypt().GenerateHash("abc"));
        }

        [Fact]
        public void FileEncryptedToTheChosenCertificateIsDecryptedBack()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt { SerialNo = TestCerts.Serial("user256") };
            Assert.Equal("Success", encrypt.GetCertificate());
            Assert.Equal("Test user256", encrypt.SubjectCN);
            Assert.Equal(TestCerts.Serial("user256"), encrypt.CertSerialNo);

            string path = Path.GetTempFileName();
            byte[] original = { 1, 2, 3, 0, 255 };
            File.WriteAllBytes(path, original);
            Assert.Equal("Success", encrypt.EncryptAnyFile(path));
            File.Delete(path);

            // A new instance with no certificate chosen decrypts the file and writes it back under
            // the name without the .pkcs7 ending, which the next line reads.
            Assert.Equal("Success", new EncryptDecrypt().DecryptAnyFile(path + ".pkcs7"));
            Assert.Equal(original, File.ReadAllBytes(path));

            byte[] encryptedFile = File.ReadAllBytes(path + ".pkcs7");
            File.Move(path + ".pkcs7", path + ".encrypted");
            // The same bytes under another ending are refused with "e" and the file is left as it
            // was.
            Assert.Equal("e", new EncryptDecrypt().DecryptAnyFile(path + ".encrypted"));
            Assert.Equal(encryptedFile, File.ReadAllBytes(path + ".encrypted"));
        }

        [Fact]
        public void DataEncryptedToAnAddressBookCertificateIsDecryptedBack()
        {
            // The text holds non-ASCII letters so the round trip also shows the text encoding is
            // kept.
            EncryptDecrypt encrypt = new EncryptDecrypt { SerialNo = TestCerts.Serial("user384"), Content = "secret text: Grüße, नमस्ते" };
            Assert.Equal("Success", encrypt.EncryptAnyData());
            Assert.Equal("ED17", encrypt.MessageCode);

            EncryptDecrypt decrypt = new EncryptDecrypt { EncryptedData = encrypt.EncryptedData };
            Assert.Equal("Success", decrypt.DecryptAnyData());
            Assert.Equal("ED22", decrypt.MessageCode);
            Assert.Equal("secret text: Grüße, नमस्ते", decrypt.Content);
        }

        [Fact]
        public void MappedCertificateEncryptsForTheSupplier()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt { SerialNo = TestCerts.Serial("user256"), Content = "secret text: Grüße, नमस्ते" };
            Assert.Equal("Success", encrypt.MapEncryptionCertificate());

            EncryptDecrypt decrypt = new EncryptDecrypt { EncryptedData11 = encrypt.EncryptedData11 };
            Assert.Equal("Success", decrypt.DecryptAnyData_Supplier());
            Assert.Equal("secret text: Grüße, नमस्ते", decrypt.Content);
        }

        [Fact]
        public void GetCertFromPublicKeyReadsTheCertificateOrReportsTheKey()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt();
            // GetCertFromPublicKey is given the Base64 of the whole certificate, not of its key
            // alone; the same instance is reused and each call overwrites its SubjectCN.
            Assert.Equal("Success", encrypt.GetCertFromPublicKey(Convert.ToBase64String(TestCerts.Load("user256").RawData)));
            Assert.Equal("ED09", encrypt.MessageCode);
            Assert.Equal("Test user256", encrypt.SubjectCN);
            Assert.Equal("Success", encrypt.GetCertFromPublicKey(Convert.ToBase64String(TestCerts.Load("nopolicy").RawData)));
            Assert.Equal("Test nopolicy", encrypt.SubjectCN);

            // Empty input gives ED08, while text that is not Base64 gives ED10.
            Assert.Equal("e", encrypt.GetCertFromPublicKey(""));
            Assert.Equal("ED08", encrypt.MessageCode);
            Assert.Equal("e", encrypt.GetCertFromPublicKey("not a key"));
            Assert.Equal("ED10", encrypt.MessageCode);
        }

        [Fact]
        public void TestCertificateByPublicKeyAddsItToTheAddressBookAndAsksForEncipherment()
        {
            X509Certificate2 cert = TestCerts.Load("user256");
            X509Store store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // user256 is removed from the AddressBook store first, so finding it afterwards shows
            // that TestCertificateByPublicKey added it.
            store.Remove(cert);
            Assert.Empty(store.Certificates.Find(X509FindType.FindBySerialNumber, cert.SerialNumber, false));

            Assert.True(new EncryptDecrypt().TestCertificateByPublicKey(Convert.ToBase64String(cert.RawData)));
            store.Close();
            store.Open(OpenFlags.ReadOnly);
            Assert.Single(store.Certificates.Find(X509FindType.FindBySerialNumber, cert.SerialNumber, false));
            store.Close();

            Assert.False(new EncryptDecrypt().TestCertificateByPublicKey(Convert.ToBase64String(TestCerts.Load("nokey").RawData)));
            EncryptDecrypt test = new EncryptDecrypt();
            // Once user256 is in the store its serial number passes; an unknown serial and the
            // nopolicy certificate, which SignVerify can still sign with, are refused.
            Assert.True(test.TestCertificateBySerialNo(cert.SerialNumber));
            Assert.False(test.TestCertificateBySerialNo("0123456789"));
            Assert.False(new EncryptDecrypt().TestCertificateBySerialNo(TestCerts.Serial("nopolicy")));
        }

        [Fact]
        public void EncryptionAndDecryptionReportTheirErrors()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt();
            // With no certificate chosen, encrypting fails with ED16.
            Assert.Equal("e", encrypt.EncryptAnyFile(Path.GetTempFileName()));
            Assert.Equal("ED16", encrypt.MessageCode);

            // DecryptAnyData reports failure as "Error" rather than the "e" the other calls
            // return.
            encrypt.EncryptedData = "not encrypted";
            Assert.Equal("Error", encrypt.DecryptAnyData());
            Assert.Equal("ED23", encrypt.MessageCode);

            encrypt.SerialNo = "0123456789";
            Assert.Equal("e", encrypt.GetCertificate());
            Assert.Equal("ED03", encrypt.MessageCode);
        }
    }
}
