/*
 * Runs a command-line round trip: signs the text with the certificate of the given serial number
 * and verifies it in a fresh SignVerify, then encrypts the text and decrypts it in a fresh
 * EncryptDecrypt. Results pass between instances only through copied properties, and the run stops
 * with exit code 1 at the first job that does not answer "Success".
 */
using System;

namespace brideDex.Example
{
    /// <summary>
    /// Signs and verifies a text, then encrypts and decrypts it, with the certificate of a serial number.
    /// Usage: mono Example.exe SERIALNO TEXT
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: mono Example.exe SERIALNO TEXT");
                return 2;
            }

            SignVerify sign = new SignVerify { SerialNo = args[0], Content = args[1] };
            // Arguments are evaluated left to right, so MessageCode and Message are read after
            // each job runs; the || skips SignAnyData when GetCertificate fails.
            if (!Report("GetCertificate", sign.GetCertificate(), sign.MessageCode, sign.Message)
                || !Report("SignAnyData", sign.SignAnyData(true), sign.MessageCode, sign.Message))
            {
                return 1;
            }
            SignVerify verify = new SignVerify { Content = args[1], SignedData = sign.SignedData };
            if (!Report("VerifyAnyData", verify.VerifyAnyData(sign.SignedData, true), verify.MessageCode, verify.Message))
            {
                return 1;
            }
            Console.WriteLine("Signed by: " + verify.CertIssuedTo);

            EncryptDecrypt encrypt = new EncryptDecrypt { SerialNo = args[0], Content = args[1] };
            if (!Report("MapEncryptionCertificate", encrypt.MapEncryptionCertificate(), encrypt.MessageCode, encrypt.Message))
            {
                return 1;
            }
            // The decrypting instance gets only EncryptedData11; its Content is not set here.
            EncryptDecrypt decrypt = new EncryptDecrypt { EncryptedData11 = encrypt.EncryptedData11 };
            if (!Report("DecryptAnyData_Supplier", decrypt.DecryptAnyData_Supplier(), decrypt.MessageCode, decrypt.Message))
            {
                return 1;
            }
            Console.WriteLine("Decrypted: " + decrypt.Content);
            return 0;
        }

        /// <summary>
        /// Prints a job's result, MessageCode and Message; true when the job answered "Success".
        /// </summary>
        private static bool Report(string job, object result, string messageCode, string message)
        {
            Console.WriteLine(job + ": " + result + " " + messageCode + " " + message);
            // The comparison is ordinal and case-sensitive and holds only for a string result; a
            // null result prints as empty and counts as failure.
            return "Success".Equals(result);
        }
    }
}
