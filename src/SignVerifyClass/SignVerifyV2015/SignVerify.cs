/*
 * Signs and verifies CMS (PKCS #7) messages with a certificate from the current user's personal
 * store. GetCertificate picks a certificate, through a dialog after CertMandatoryChecks filtering
 * or directly by serial number, and keeps it in the private Signature field. SignAnyData and
 * SignAnyFile then sign with it. VerifyAnyData and VerifyAnyFile decode a signed message, check
 * its signatures and each signer's chain, and load the first signer's certificate into Signature.
 * SetCertificateProperties copies details of Signature into the public Cert*, SubjectCN, SubjectDN
 * and OID properties after GetCertificate and on several verification paths. Results are status
 * strings ("Success", "e", sometimes "error") with the reason in MessageCode and Message, and
 * GetCertificate and the sign/verify methods first refuse with SV01 once DateTime.Now passes the
 * date held in dateRestrictiion.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;
using System.IO;
using ServerDecryption;


namespace brideDex
{
    public class SignVerify
    {
        #region Variables Declaration
        public string XCertNo;
        private string _content;
        private string _signedData;
        private X509Certificate2 _x509Cert;
        private string _message;
        private string _messageCode;
        private X509Certificate2 _signature;
        private string _serialNo;
        private bool _showCertDialog;
        private string _cDate;
        private DateTime _serverDate;
        private string _certClass;
        private string _certIssuedFor;
        private bool _chkChain;
        private string _chkClassType;
        private DateTime _SigningDateTime;
        private string _CertSubject;
        private string _CertThumbPrint;
        private string _CertName;
        private string _CertSerialNo;
        private string _CertEmailAddress;
        private string _CertValidFrom;
        private string _CertValidTo;
        private string _CertIssuer;
        private string _CertPublicKey;
        private int _CertVersion;
        private string _CertIssuedTo;
        private string _CertClassType;
        private string _CRL;
        private string _OID;
        private string _SubjectCN;
        private string _SubjectDN;
        /// <summary>
        /// en-GB culture used with ParseExact, so the '/' in the dd/MM/yyyy pattern matches a
        /// literal slash whatever the machine's culture is.
        /// </summary>
        private IFormatProvider format = new System.Globalization.CultureInfo("en-GB", true);
        /// <summary>
        /// Cutoff date text, parsed again each time GetCertificate or a sign/verify method runs;
        /// once DateTime.Now is past it those methods return "e" with code SV01.
        /// </summary>
        private string dateRestrictiion = "01/01/2099";
        PreRequisites objPre = new PreRequisites();
        /// <summary>
        /// Replaced by a fresh table from GETAKI at the start of every CertMandatoryChecks call, so
        /// values a caller stores here are overwritten before use.
        /// </summary>
        public string[] AKIArray = new string[100];
        /// <summary>
        /// Static, so every instance shares it; when non-empty it is split on ';' and its first two
        /// entries are matched as substrings of certificate serial numbers in PromptForSignature
        /// and GetCertificateBySerialNo, which index both entries and so need at least two.
        /// </summary>
        static string AllowOnly = "";
        #endregion

        #region Class Properties

        /// <summary>
        /// Writes a fixed text to the console and touches no instance state.
        /// </summary>
        public static void GETINFO()
        {
            Console.Write("HI");

        }


        /// <summary>
        /// Set from the subject's CN part by SetCertificateProperties; it keeps its previous value
        /// when no CN part is found before the subject's last comma-separated part.
        /// </summary>
        public string SubjectCN
        {
            get { return _SubjectCN; }
            set { _SubjectCN = value; }
        }

        public string SubjectDN
        {
            get { return _SubjectDN; }
            set { _SubjectDN = value; }
        }

        /// <summary>
        /// Holds up to 16 characters of formatted certificate-policy text from
        /// SetCertificateProperties, which is not necessarily a complete OID.
        /// </summary>
        public string OID
        {
            get { return _OID; }
            set { _OID = value; }
        }

        /// <summary>
        /// Get or set the content data
        /// </summary>
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Get or set the Hash data
        /// </summary>
        public string SignedData
        {
            get { return _signedData; }
            set { _signedData = value; }
        }

        /// <summary>
        /// Get and set the final signing certificate
        /// </summary>
        private X509Certificate2 X509Cert
        {
            get { return _x509Cert; }
            set { _x509Cert = value; }
        }

        /// <summary>
        /// Get or set the final signing certificate
        /// </summary>
        private X509Certificate2 Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }

        /// <summary>
        /// Get serial no from ineToken Service
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        /// <summary>
        /// get or set value for showing certificate dialog or not
        /// </summary>
        public bool ShowCertDialog
        {
            get { return _showCertDialog; }
            set { _showCertDialog = value; }
        }

        /// <summary>
        /// get or set the server date as text (dd/MM/yyyy)
        /// </summary>
        public string CDate
        {
            get { return _cDate; }
            set { _cDate = value; }
        }

        /// <summary>
        /// Get server date
        /// </summary>
        private DateTime ServerDate
        {
            get { return _serverDate; }
            set { _serverDate = value; }
        }

        /// <summary>
        /// GetCertificate sets this to true, but CertMandatoryChecks works with a local flag of the
        /// same name and never reads this property.
        /// </summary>
        public bool ChkChain
        {
            get { return _chkChain; }
            set { _chkChain = value; }
        }

        /// <summary>
        /// Tested with Contains("3") in CertMandatoryChecks and getCertificateClass on their
        /// subject-text path; GetCertificate overwrites it with "3" before any check runs, and a
        /// null value makes that test throw, which those methods swallow as a failed check.
        /// </summary>
        public string ChkClassType
        {
            get { return _chkClassType; }
            set { _chkClassType = value; }
        }
        /// <summary>
        /// If CertClass=2 Certificate belongs to class 2 , If CertClass=3 Certificate belongs to class 3 and So on
        /// </summary>
        public string CertClass
        {
            get { return _certClass; }
            set { _certClass = value; }
        }

        public string CRL
        {
            get { return _CRL; }
            set { _CRL = value; }
        }

        public string CertIssuedFor
        {
            get { return _certIssuedFor; }
            set { _certIssuedFor = value; }
        }

        /// <summary>
        /// Text for the latest status; some paths append to it and others overwrite it, so read it
        /// together with MessageCode right after each call.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Codes SV01 to SV23, SV99 and "00" are set in this class; several success paths, such as
        /// SignAnyData, leave an earlier code in place.
        /// </summary>
        public string MessageCode
        {
            get { return _messageCode; }
            set { _messageCode = value; }
        }
        private DateTime SigningDateTime
        {
            get { return _SigningDateTime; }
            set { _SigningDateTime = value; }
        }

        public string CertSubject
        {
            get { return _CertSubject; }
            set { _CertSubject = value; }
        }

        public string CertThumbPrint
        {
            get { return _CertThumbPrint; }
            set { _CertThumbPrint = value; }
        }
        public string CertName
        {
            get { return _CertName; }
            set { _CertName = value; }
        }

        public string CertSerialNo
        {
            get { return _CertSerialNo; }
            set { _CertSerialNo = value; }
        }

        public string CertEmailAddress
        {
            get { return _CertEmailAddress; }
            set { _CertEmailAddress = value; }
        }

        public string CertValidFrom
        {
            get { return _CertValidFrom; }
            set { _CertValidFrom = value; }
        }

        public string CertValidTo
        {
            get { return _CertValidTo; }
            set { _CertValidTo = value; }
        }

        public string CertIssuer
        {
            get { return _CertIssuer; }
            set { _CertIssuer = value; }
        }
        /// <summary>
        /// SetCertificateProperties fills this with the Base64 of the whole raw certificate from
        /// GetRawCertData, not only its key.
        /// </summary>
        public string CertPublicKey
        {
            get { return _CertPublicKey; }
            set { _CertPublicKey = value; }
        }

        public int CertVersion
        {
            get { return _CertVersion; }
            set { _CertVersion = value; }
        }
        public string CertIssuedTo
        {
            get { return _CertIssuedTo; }
            set { _CertIssuedTo = value; }
        }

        public string CertClassType
        {
            get { return _CertClassType; }
            set { _CertClassType = value; }
        }
        #endregion

        #region Service Methods
        /// <summary>
        /// Loads the signing certificate into Signature and validates it, returning "Success" or
        /// "e". ServerDate comes from CDate as dd/MM/yyyy and falls back to DateTime.Now when CDate
        /// is empty or cannot be parsed. The validity window and CertMandatoryChecks compare
        /// against ServerDate, so a caller can test certificates against a server-supplied day
        /// instead of the local clock.
        /// </summary>
        public string GetCertificate()
        {

            // The same cutoff test opens each public sign/verify method.
            DateTime restrictionDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);

            if (DateTime.Now > restrictionDate)
            {
                this.MessageCode = "SV01";
                this.Message = "Component expired please obtain New licence, Contact Examplesoft.";
                return "e";
            }
            else
            {
                if (!string.IsNullOrEmpty(this.CDate))
                {
                    try
                    {
                        // ParseExact with a date-only pattern gives midnight of that day, so the
                        // window check below treats a certificate that ends later that day as
                        // still valid.
                        this.ServerDate = DateTime.ParseExact(this.CDate, "dd/MM/yyyy", format);
                    }
                    catch
                    {
                        this.ServerDate = DateTime.Now;
                    }

                }
                else
                {
                    this.ServerDate = DateTime.Now;
                }
                // Forces class-3 checking before PromptForSignature reaches CertMandatoryChecks,
                // which reads ChkClassType, and overrides any value the caller set.
                this.ChkClassType = "3";
                this.ChkChain = true;


                try
                {
                    // The dialog runs whenever ShowCertDialog is set or no SerialNo is given. A
                    // SerialNo without the dialog goes straight to the store lookup, which skips
                    // CertMandatoryChecks entirely.
                    if (this.ShowCertDialog)
                    {
                        if (!PromptForSignature())
                        {
                            return "e";
                        }
                    }
                    else //not null
                    {
                        if (string.IsNullOrEmpty(this.SerialNo))
                        {
                            if (!PromptForSignature())
                            {
                                return "e";
                            }
                        }
                        else
                        {
                            if (!GetCertificateBySerialNo())
                            {
                                this.MessageCode = "SV02";
                                this.Message = "There was some problem in accessing the digital signature by serial number.";
                                return "e";
                            }
                        }
                    }

                    //finally check whether digital signature retreived is not null
                    if (this.Signature != null)
                    {
                        // The certificate must cover ServerDate and carry a private key. On
                        // failure Signature is cleared, so a following SignAnyData reports SV08
                        // and SignAnyFile reports SV21 instead of signing with it.
                        if (this.Signature.NotAfter < this.ServerDate || this.Signature.NotBefore > this.ServerDate)
                        {
                            this.MessageCode = "SV03";
                            this.Message = "Certificate date is not valid and can not be used.";
                            this.Signature = null;
                            return "e";
                        }
                        if (!this.Signature.HasPrivateKey)
                        {
                            this.MessageCode = "SV04";
                            this.Message = "Certificate does not have private key.";
                            this.Signature = null;
                            return "e";
                        }
                        // Public certificate properties are refreshed only after both checks pass.
                        this.SetCertificateProperties();
                        return "Success";
                    }
                }
                catch (Exception exGET)
                {
                    // Appends the exception text to whatever Message a helper set before throwing,
                    // for example the SV15 text PromptForSignature sets before it rethrows.
                    this.Message = this.Message + exGET.Message;
                    return "e";
                }
                return "e";
            }
        }

        /// <summary>
        /// Builds a new 100-slot table of authority key identifiers in upper-case hex without
        /// spaces, the form CertMandatoryChecks produces before comparing. Slots 1 to 81 are
        /// filled; slot 0 and the slots after 81 stay null and never equal a parsed identifier.
        /// </summary>
        public string[] GETAKI()
        {
            string[] AKI = new string[100];
            AKI[1] = "4E9E00A2F279122C";
            AKI[2] = "44995FC0230A09BC";
            AKI[3] = "41773219A94842FF";
            AKI[4] = "4D9C247D819BD98D";
            AKI[5] = "4352C846DE9DD805";
            AKI[6] = "42EE1E31F66DAA75";
            AKI[7] = "4E15BBFDA657318F";
            AKI[8] = "46EDAA4A604B6159";
            AKI[9] = "43CB024E7A0897B4";
            AKI[10] = "4C5C6A0481124CBD";

            AKI[11] = "4BA9DA0F7301D95A";
            AKI[12] = "4DEBA4FDC2CC31C3";
            AKI[13] = "412769CF7B3555B3";
            AKI[14] = "495440B2E82EBDB4";
            AKI[15] = "4F569894E08EBE9F";
            AKI[16] = "481A4DBAA6F0F0FE";
            AKI[17] = "4FE37DDD0A7C80E3";
            AKI[18] = "46ECEE27B72E2E98";
            AKI[19] = "464F076A2C28700D";
            AKI[20] = "4E41CD8FE0A9CDEF";

            AKI[21] = "4EE3A5B6A8D4D745";
            AKI[22] = "43560B3B7E63FCE7";
            AKI[23] = "4D7BF753E27BF8C3";
            AKI[24] = "43590C6628A234C9";
            AKI[25] = "470AEF8229AD931E";
            AKI[26] = "4DF1842E64D36498";
            AKI[27] = "4640096498B2D903";
            AKI[28] = "491D19108011C0E0";
            AKI[29] = "4970B2EF1B60728B";
            AKI[30] = "4658A83DFB35A585";

            AKI[31] = "E8A4EF84041F52AAE5CD113860510D8F3FAA1B4B";
            AKI[32] = "D7E9E35EB4431B3580B45B0CF31518A168ACC370";
            AKI[33] = "AF8845BB3BA2F353088F2964022CD6427FDFAF17";
            AKI[34] = "5449479F1AC094D46395149D625004C0B8D64070";
            AKI[35] = "8BDD667454A4B3F7B73F944704AA9DC22E842129";
            AKI[36] = "5704FDFE950AF3135752EE442CF6F79E6FF43B99";
            AKI[37] = "E637502B1ABA243B3349AF4A5476A6DC648F3A1A";
            AKI[38] = "19C1D463FA2FB92C1126C88AFB7DCF7891C3D39F";
            AKI[39] = "FF9BC92B104EF5EBF90509F97E0B3C0A926C1FA2";
            AKI[40] = "60B399AB10F077D9F8DFF6893CCD971ED94E6D23";

            AKI[41] = "D3A51E692758C8AD56D02A4AC21BF09CF1F99598";
            AKI[42] = "171057075014E06E1C6A7CE19B7BAB9BE5A582CA";
            AKI[43] = "20402BEFA3066031CCEBF44E1DB09E0E4E2CEDD3";
            AKI[44] = "8B51F47E70FD3DD721D60E0EAB73500E2EF6E183";
            AKI[45] = "4CC282C25E14A836";
            AKI[46] = "49B94A34592C24A1";
            AKI[47] = "4916B3133011F55F";
            AKI[48] = "4C277B6E0DB2FF54";
            AKI[49] = "402C8F3AAE1CAA1E";
            AKI[50] = "4B73500E2EF6E183";
           
            AKI[51] = "4BE0A2C880DE027E";
            AKI[52] = "4C5722FFD6BF051E";
            AKI[53] = "47902F973DEE0412";
            AKI[54] = "46AE34713060D4CB";
            AKI[55] = "4AE6DD87E0F02928";
            AKI[56] = "4964E5408D5D46D6";
            AKI[57] = "41E1D63369015FAD";
            AKI[58] = "4F5A6DA7155B24DD";
            AKI[59] = "47A53EFF26985525";
            AKI[60] = "4D07BEF19E9DFBBD";
           
            AKI[61] = "44C051A30A216DE2";
            AKI[62] = "4B12F24C63933747";
            AKI[63] = "430E3757E927D908";

            AKI[64] = "DB6A0B9C34D342CBDFC167884E75B4A64C29042B";
            AKI[65] = "84E7763CDFE3C91BC0EFA4895427D4FC4B9305FF";
            AKI[66] = "452B4058A5ECBF6A";
            AKI[67] = "4CD1BD2A114804D3";
            AKI[68] = "4B314EE100A4A979";
            AKI[69] = "46610E14859608C0";
            AKI[70] = "4E68A67ADF7156DC";
            AKI[71] = "4BDDBFB795228BFE";
            AKI[72] = "48416EE1B84CD0D2";
            AKI[73] = "5BFDD1BC01FC08AB6F282A6B2EEEA7660220A62B";

            AKI[74] = "4C1D629D30A6AF69";
            AKI[75] = "43409B1DFF9985CA";
            AKI[76] = "438004A007B5E0CF";
            AKI[77] = "4A86A8A354758BC2";
            AKI[78] = "4D1DE8FB32453082";
            AKI[79] = "92C9D61D90B3999C44312B2B3EC05616411C382D";
            AKI[80] = "4BAEE433C4E68424";
            AKI[81] = "4B115C5DB483A710";

            return AKI;
        }
        #endregion

        #region Signing methods

        /// <summary>
        /// Signs Content with the certificate GetCertificate left in Signature and stores the
        /// Base64 CMS message in SignedData. sMode is SignedCms's detached flag: true leaves the
        /// content out of the message, so the verifier must supply the same text; false embeds it.
        /// Returns "Success", "e" for missing content or certificate, and "error" when signing
        /// throws.
        /// </summary>
        public object SignAnyData(bool sMode)
        {
            DateTime restrictionDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);

            if (DateTime.Now > restrictionDate)
            {
                this.MessageCode = "SV01";
                this.Message = "Component expired please obtain New licence, Contact Examplesoft.";
                return "e";
            }
            else
            {
                if (string.IsNullOrEmpty(this.Content))
                {
                    this.MessageCode = "SV05";
                    this.Message = "Please provide data to sign.";
                    return "e";
                }
                else if (this.Signature != null)
                {
                    // X509Cert is the field the catch block reads to report the serial number.
                    this.X509Cert = this.Signature;
                    try
                    {
                        System.Text.Encoding unicode = System.Text.Encoding.Unicode;
                        // Content is encoded as UTF-16 (Encoding.Unicode); VerifyAnyData decodes
                        // with the same encoding, so the signed bytes match only when both sides
                        // use it.
                        ContentInfo info = new ContentInfo(unicode.GetBytes(this.Content));
                        SignedCms cms = new SignedCms(info, sMode);
                        CmsSigner signer = new CmsSigner(this.X509Cert);
                        // Passing false for silent lets the key store show UI, such as a PIN
                        // prompt, while the private key is used.
                        cms.ComputeSignature(signer, false);
                        //encode message
                        byte[] signed = cms.Encode();
                        this.SignedData = Convert.ToBase64String(signed);
                        //dispose objects
                        unicode = null;
                        info = null;
                        cms = null;
                        signer = null;
                        return "Success";
                    }
                    catch (Exception exSign)
                    {
                        if (this.X509Cert != null)
                        {
                            // SV06 includes the certificate's serial number so the caller can tell
                            // which certificate failed.
                            this.MessageCode = "SV06";
                            this.Message = "Make sure certificate with Serial No. " + this.X509Cert.SerialNumber + " is installed. " + exSign.Message;
                        }
                        else
                        {
                            this.MessageCode = "SV07";
                            this.Message = "Signing failed. Details : " + exSign.Message;
                        }
                        return "error";
                    }
                }
                else
                {
                    this.MessageCode = "SV08";
                    this.Message = "You have 'CANCELED' the Certificate Selection.";
                    return "e";
                }
            }
        }

        /// <summary>
        /// Checks a Base64 CMS message passed as signedData. With sMode true the message is handled
        /// as detached and checked against Content; with sMode false the content is read from the
        /// message and written back to Content. Both paths test that the SignedData property is
        /// non-empty but decode the signedData argument, so callers must set both. On success
        /// MessageCode is SV12.
        /// </summary>
        public object VerifyAnyData(string signedData, bool sMode)
        {
            DateTime restrictionDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);

            if (DateTime.Now > restrictionDate)
            {
                this.MessageCode = "SV01";
                this.Message = "Component expired please obtain New licence, Contact Examplesoft.";
                return "e";
            }
            else
            {
                if (sMode)
                {
                    //for attached mode
                    if (string.IsNullOrEmpty(this.Content))
                    {
                        this.MessageCode = "SV09";
                        this.Message = "Content cannot be left blank.";
                        return "e";
                    }
                    else if (string.IsNullOrEmpty(this.SignedData))
                    {
                        this.MessageCode = "SV10";
                        this.Message = "Please provide hash of signed data.";
                        return "e";
                    }
                    else
                    {
                        //to support unicode
                        System.Text.Encoding unicode = System.Text.Encoding.Unicode;
                        // SignedCms(info, true) marks the message as detached, so Decode keeps
                        // this ContentInfo and CheckSignature hashes Content rather than anything
                        // carried in the message.
                        ContentInfo info = new ContentInfo(unicode.GetBytes(this.Content));
                        SignedCms cms = new SignedCms(info, true);
                        try
                        {
                            // Bad Base64 throws FormatException and malformed CMS throws
                            // CryptographicException; both end as SV11 with the exception text.
                            cms.Decode(Convert.FromBase64String(signedData));
                        }
                        catch (FormatException exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                        catch (Exception exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                        int bb = 0;
                        // Every pass reads SignerInfos[0], so X509Cert ends up holding the first
                        // signer's certificate whatever the count; with no signers it keeps its
                        // earlier value.
                        if (cms.SignerInfos.Count > 0)
                        {
                            for (bb = 0; bb <= cms.SignerInfos.Count - 1; bb++)
                            {
                                this.X509Cert = cms.SignerInfos[0].Certificate;
                            }
                        }
                        try
                        {
                            // Passing true verifies only the signatures, not certificate validity.
                            // CheckSignerChains then builds each signer's chain and throws
                            // CryptographicException when one fails, which lands in the SV11
                            // catch.
                            cms.CheckSignature(true);
                            CheckSignerChains(cms);
                            this.MessageCode = "SV12";
                            this.Message = "Data successfully verified.";
                            // Signature is replaced only after verification passes, so
                            // SetCertificateProperties describes a verified signer.
                            this.Signature = this.X509Cert;
                            this.SetCertificateProperties();
                            return "Success";
                        }
                        catch (CryptographicException exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                        catch (Exception exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                    }
                }
                else
                {
                    //for detached mode
                    if (string.IsNullOrEmpty(this.SignedData))
                    {
                        this.MessageCode = "SV10";
                        this.Message = "Please provide hash of signed data.";
                        return "e";
                    }
                    else
                    {
                        // A parameterless SignedCms expects the content inside the message, and
                        // Decode fills ContentInfo from it.
                        SignedCms cms = new SignedCms();
                        //to support unicode
                        System.Text.Encoding e = System.Text.Encoding.Unicode;
                        try
                        {
                            cms.Decode(Convert.FromBase64String(signedData));
                        }
                        catch (FormatException exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                        catch (Exception exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                        int bb = 0;
                        if (cms.SignerInfos.Count > 0)
                        {
                            for (bb = 0; bb <= cms.SignerInfos.Count - 1; bb++)
                            {
                                // Signature is replaced before CheckSignature, so after a failed
                                // check it still holds the decoded signer's certificate.
                                this.Signature = cms.SignerInfos[0].Certificate;
                            }
                        }
                        try
                        {
                            cms.CheckSignature(true);
                            CheckSignerChains(cms);
                            // Embedded bytes are decoded as UTF-16 to match SignAnyData and then
                            // trimmed. SetCertificateProperties is not called on this path, so the
                            // Cert* properties keep their earlier values.
                            this.Content = e.GetString(cms.ContentInfo.Content).Trim();
                            this.MessageCode = "SV12";
                            this.Message = "Data successfully verified.";
                            return "Success";
                        }
                        catch (CryptographicException exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                        catch (Exception exSign)
                        {
                            this.MessageCode = "SV11";
                            this.Message = "Verification failed. Details : " + exSign.Message;
                            return "e";
                        }
                    }
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Identify whether iden Key or virtual key
        /// </summary>
        /// <param name="StoreCertSrNo"></param>
        /// <param name="eTokenCertSrNo"></param>
        /// <returns></returns>
        private bool IsIneToken(string StoreCertSrNo, System.Text.StringBuilder eTokenCertSrNo)
        {
            // Exact, case-sensitive match of StoreCertSrNo against each ';'-separated entry. For
            // example, "AB12" against "CD34;AB12" gives true, while "ab12" gives false. An empty
            // list yields one empty entry, which only an empty serial matches.
            bool bRetToken = false;
            string[] temp = eTokenCertSrNo.ToString().Split(';');
            for (int ii = 0; ii <= temp.Length - 1; ii++)
            {
                if (StoreCertSrNo == temp[ii])
                {
                    bRetToken = true;
                    break;
                }
            }

            return bRetToken;
        }

        /// <summary>
        /// Prompt for digital signatures
        /// </summary>
        /// <returns>True/False</returns>
        private bool PromptForSignature()
        {
            // Lists the current user's personal certificates, narrowed to SerialNo when it is set,
            // and drops those failing CertMandatoryChecks or AllowOnly. The rest are shown in
            // CertDialog, and the chosen one is loaded through GetCertificateBySerialNo. Returns
            // false with a message code when there are no candidates or the user cancels; store
            // errors set SV15 and are rethrown to GetCertificate.
            X509Store stMy = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            X509Certificate2Collection fcollection = null;

            try
            {
                stMy.Open(OpenFlags.ReadOnly);
                fcollection = stMy.Certificates;

                if (!string.IsNullOrEmpty(this.SerialNo))
                {
                    // validOnly is false, so expired certificates or those without a chain are
                    // still found here and left to CertMandatoryChecks; the serial is trimmed and
                    // upper-cased before matching.
                    fcollection = stMy.Certificates.Find(X509FindType.FindBySerialNumber, this.SerialNo.Trim().ToUpper(), false);
                }
                int ct = fcollection.Count;
                // Walks from the end so RemoveAt shifts only items already visited.
                int i = fcollection.Count - 1;
                for (; i >= 0; i--)
                {
                    bool _removeCertificate = false;
                    // With a single candidate, requestNO 1 lets CertMandatoryChecks set its SV16
                    // or SV19 rejection message; with several candidates those two messages are
                    // suppressed.
                    if (ct == 1)
                    {
                        if (!CertMandatoryChecks(fcollection[i], 1))
                        {
                            fcollection.RemoveAt(i);
                            _removeCertificate = true;
                        }
                    }
                    else
                    {
                        if (!CertMandatoryChecks(fcollection[i], 0))
                        {
                            fcollection.RemoveAt(i);
                            _removeCertificate = true;
                        }
                    }

                    // Skipped for a certificate just removed, because index i would then point at
                    // another item or past the end. Otherwise the certificate is dropped when its
                    // serial contains neither the first nor the second AllowOnly entry, compared
                    // case-insensitively.
                    if (!string.IsNullOrEmpty(AllowOnly) && !_removeCertificate)
                    {

                        string[] customallowedSrno = AllowOnly.Split(';');
                        if ((!fcollection[i].SerialNumber.ToUpper().Contains(customallowedSrno[0].ToUpper())) && (!fcollection[i].SerialNumber.ToUpper().Contains(customallowedSrno[1].ToUpper())))
                        {
                            fcollection.RemoveAt(i);
                        }
                    }
                }
                if (fcollection.Count > 0)
                {
                    CertDialog dlgCert = new CertDialog();
                    dlgCert.Xcollection = fcollection;
                    dlgCert.ShowDialog();
                    // A non-empty Xcertno is used as the serial number to load; an empty one is
                    // treated as cancellation (SV08).
                    if (dlgCert.Xcertno != "")
                    {
                        this.SerialNo = dlgCert.Xcertno;
                        bool retCert = GetCertificateBySerialNo();
                        if (retCert)
                        {
                            return true;
                        }
                        this.MessageCode = "SV13";
                        this.Message = "There was some problem in accessing the digital signature!! Please Try Again.";
                        return false;
                    }
                    else if (dlgCert.Xcertno == "")
                    {
                        this.MessageCode = "SV08";
                        this.Message = "You have 'CANCELED' the Certificate Selection.";
                        return false;
                    }
                    else
                    {
                        this.MessageCode = "SV14";
                        this.Message = "There was some problem occured!! Please Try Again.";
                        return false;
                    }
                }
                else if (fcollection.Count == 0)
                {
                    // SV04 covers every rejection reason here and overwrites any per-certificate
                    // message CertMandatoryChecks set during filtering.
                    this.MessageCode = "SV04";
                    this.Message = "There is no Valid Class 3 digital certificate in the system Or the digital certificate is expired.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Message is set before rethrowing so GetCertificate can append the exception text
                // to it.
                this.MessageCode = "SV15";
                this.Message = "Problem in accessing Digital Certificate. Pls. check your Certificate.";
                throw ex;
            }
            finally
            {
                stMy = null;
                fcollection = null;
            }
        }

        /// <summary>
        /// check whether certificate belongs to the type of user and age is valid or not
        /// </summary>
        /// <param name="xCert"></param>
        /// <param name="requestNO"></param>
        /// <returns></returns>
        private bool CertMandatoryChecks(X509Certificate2 xCert, int requestNO)
        {
            // Returns true only when xCert has a private key, any Authority Key Identifier it
            // carries is in the GETAKI table, and one of two rule sets below passes. A requestNO
            // other than 0 enables the SV16 and SV19 messages, while SV17, SV18 and SV20 are set
            // regardless. The method relies on ServerDate and ChkClassType having been set by
            // GetCertificate.
            this.AKIArray = GETAKI();
            bool _chkClass3 = false;
            bool _chkUsage = false;
            bool _chkChain = false;

            if (!xCert.HasPrivateKey)
            {
                if (requestNO != 0)
                {
                    this.MessageCode = "SV16";
                    this.Message = "Certificate found but does not have private key.";
                }
                return false;
            }

            foreach (X509Extension extension in xCert.Extensions)
            {
                // Writes each extension's friendly name and OID to the console.
                Console.WriteLine(extension.Oid.FriendlyName + "(" + extension.Oid.Value + ")");
                if (extension.Oid.FriendlyName == "Authority Key Identifier" && extension.Oid.Value == "2.5.29.35")
                {
                    string strFormat = extension.Format(true);
                    strFormat = strFormat.ToUpper().Trim();
                    string[] strArr = strFormat.Split('=');
                    // Keeps the text between the first and second '=' and removes spaces. For
                    // example, the formatted text "KEYID=4A 1B" becomes "4A1B". Formatted text
                    // with no '=' makes the index throw, which PromptForSignature turns into SV15.
                    string aki = strArr[1].ToUpper().Trim().Replace(" ", "");
                    bool _authKeyB = false;
                    // Compares against every slot, null ones included; a match anywhere sets the
                    // flag, and no match rejects the certificate at once.
                    foreach (string st in this.AKIArray)
                    {
                        if (st == aki)
                        {
                            _authKeyB = true;
                        }
                    }
                    if (_authKeyB == false)
                    {
                        return false;
                    }
                }
            }
            // Certificates still valid at ServerDate whose signature-algorithm name contains "256"
            // get their class from the certificate-policy OID. All others fall to the subject-text
            // rules below, which test expiry against DateTime.Now rather than ServerDate.
            if (xCert.NotAfter > this.ServerDate && xCert.SignatureAlgorithm.FriendlyName.Contains("256"))
            {
                string policyOid = string.Empty;
                X509Extension ext = xCert.Extensions["2.5.29.32"];
                policyOid = ext == null ? string.Empty : ext.Format(true);
                if (policyOid == "" || policyOid == null)
                {
                    _chkClass3 = false;
                }
                else
                {
                    try
                    {
                        // Trims from both ends the characters returned by
                        // Path.GetInvalidPathChars, which include control characters such as CR
                        // and LF.
                        policyOid = policyOid.Trim(Path.GetInvalidPathChars());
                        if (policyOid.Contains("Policy Identifier="))
                        {
                            // Takes everything after the first '=', drops line breaks, keeps 16
                            // characters, cuts just after the character that follows the last '.',
                            // reverses the result and keeps its first character. For
                            // "1.22.333.100.2.3.1": the 16 characters are "1.22.333.100.2.3", the
                            // last '.' is at index 14 so all 16 are kept, the reverse is
                            // "3.2.001.333.22.1", and the result is "3". A step that runs out of
                            // text throws into the empty catch, leaving the partly cut string for
                            // the comparison below.
                            policyOid = policyOid.Substring(policyOid.IndexOf("=") + 1, policyOid.Length - 1 - policyOid.IndexOf("="));
                            policyOid = policyOid.Replace("\r\n", "").Trim();
                            policyOid = policyOid.Substring(0, 16);
                            policyOid = policyOid.Substring(0, policyOid.LastIndexOf(".") + 2);
                            policyOid = ReverseString(policyOid);
                            policyOid = policyOid.Substring(0, 1);
                        }

                    }
                    catch
                    {
                    }

                    if (policyOid == "3")
                    {
                        _chkClass3 = true;
                    }
                    else
                    {
                        _chkClass3 = false;
                    }
                }
                // The chain is built without revocation checking, at the current time; only the
                // Build result is used.
                X509Chain c = new X509Chain();
                c.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (c.Build(xCert))
                {
                    _chkChain = true;
                }
                else
                {
                    this.MessageCode = "SV17";
                    this.Message = "Digital certificate chain not found.";
                    _chkChain = false;
                }
                X509Extension X509Ext = xCert.Extensions["2.5.29.15"];
                string ChkKeyUsage = X509Ext == null ? string.Empty : X509Ext.Format(true);
                // Formatted Key Usage text such as "Digital Signature, Non-Repudiation" passes on
                // the word "Digital"; a missing extension gives an empty string and fails.
                if (ChkKeyUsage.Contains("Digital"))
                {
                    _chkUsage = true;
                }
                else
                {
                    this.MessageCode = "SV18";
                    this.Message = "Digital certificate can not be used for signing.";
                    _chkUsage = false;
                }
                // All three checks must hold; each failing check overwrites MessageCode, so the
                // later failure's code remains.
                if (_chkClass3 && _chkChain != false && _chkUsage)
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (xCert.NotAfter > DateTime.Now)
                {
                    // Any exception from chain building or the subject test is swallowed and
                    // leaves the flags as they were, so the result is false unless both were
                    // already set.
                    try
                    {
                        X509Chain c = new X509Chain();
                        c.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        if (c.Build(xCert))
                        {
                            _chkChain = true;
                        }
                        else
                        {
                            this.MessageCode = "SV17";
                            this.Message = "Digital certificate chain not found.";
                            _chkChain = false;
                        }
                        // Class 3 is read from the subject text "OU=Class III" or "OU=Class 3",
                        // and only when ChkClassType contains "3"; anything else rejects at once.
                        if (this.ChkClassType.Contains("3") && (xCert.Subject.Contains("OU=Class III") || xCert.Subject.Contains("OU=Class 3")))
                        {
                            _chkClass3 = true;
                        }
                        else
                        {
                            if (requestNO != 0)
                            {
                                this.MessageCode = "SV19";
                                this.Message = "Digital certificate neither belong to class 3 or class 2.";
                            }
                            return false;
                        }

                    }
                    catch
                    {
                    }

                }
                else
                {
                    // Both flags stay false, so an expired certificate returns false below.
                    this.MessageCode = "SV20";
                    this.Message = "Digital Certificate has expired.";
                }

                if (_chkClass3 && _chkChain)
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Get certificate object from serial no
        /// </summary>
        /// <returns>ascertainment about digital certificate selected</returns>
        Boolean GetCertificateBySerialNo()
        {
            // Rejects SerialNo when it contains the first AllowOnly entry but not the second.
            // Otherwise the first personal-store certificate with that serial is loaded into
            // Signature. No CertMandatoryChecks run here; GetCertificate checks only dates and the
            // private key afterwards. Returns false when nothing matches, and store errors
            // propagate to the caller.
            if (!string.IsNullOrEmpty(AllowOnly))
            {
                string[] customallowedSrno = AllowOnly.Split(';');
                if ((SerialNo.Trim().ToUpper().Contains(customallowedSrno[0].ToUpper())) && (!SerialNo.Trim().ToUpper().Contains(customallowedSrno[1].ToUpper())))
                {
                    return false;
                }
            }

            X509Store objStore = null;
            X509Certificate2Collection objCerts = null;
            try
            {
                objStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                objStore.Open(OpenFlags.MaxAllowed);
                // validOnly is false, so expired certificates are returned as well; GetCertificate
                // rejects them afterwards by date.
                objCerts = objStore.Certificates.Find(X509FindType.FindBySerialNumber, this.SerialNo.Trim().ToUpper(), false);
                if (objCerts.Count > 0)
                {
                    this.Signature = objCerts[0];
                    return true;
                }
                return false;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                objStore = null;
                objCerts = null;
            }
        }

        //for auto detecting certificate
        private void SetCertificateProperties()
        {
            // Reads Signature, which must be non-null, into the public description properties. OID
            // gets at most the first 16 characters after the first '=' of the formatted policy
            // text, without the class cut used elsewhere, and stays empty when there is no policy
            // extension.
            string policyOid = string.Empty;
            X509Extension ext = this.Signature.Extensions["2.5.29.32"];
            policyOid = ext == null ? string.Empty : ext.Format(true);
            policyOid = policyOid.Trim(Path.GetInvalidPathChars());
            if (policyOid.Contains("Policy Identifier="))
            {
                policyOid = policyOid.Substring(policyOid.IndexOf("=") + 1, policyOid.Length - 1 - policyOid.IndexOf("="));
                policyOid = policyOid.Replace("\r\n", "").Trim();
                policyOid = policyOid.Substring(0, Math.Min(16, policyOid.Length));

            }



            string[] subjecttemp;
            string subjectName = this.Signature.Subject;

            // Splits the subject on commas and stops before the last part. A part containing "CN="
            // sets SubjectCN without its prefix and quotes, and a part containing "O=" sets
            // SubjectDN. For example, "CN=Test User, O=Org, C=XX" gives SubjectCN "Test User" and
            // SubjectDN "Org". A later match overwrites an earlier one, and quoted values that
            // contain commas are split too.
            subjecttemp = subjectName.Split(',');
            for (int a = 0; a < subjecttemp.Length - 1; a++)
            {
                if (subjecttemp[a].Trim().Contains("CN="))
                {
                    this.SubjectCN = subjecttemp[a].Trim();
                    this.SubjectCN = this.SubjectCN.Replace("\"", "");
                    this.SubjectCN = this.SubjectCN.Substring(3, this.SubjectCN.Length - 3);

                }
                else if (subjecttemp[a].Trim().Contains("O="))
                {
                    this.SubjectDN = subjecttemp[a].Trim();
                    this.SubjectDN = this.SubjectDN.Replace("\"", "");
                    this.SubjectDN = this.SubjectDN.Substring(2, this.SubjectDN.Length - 2);
                }
            }
            this.OID = policyOid.Trim();
            this.CertSubject = this.Signature.Subject.Replace("\"", "");
            this.CertName = this.Signature.FriendlyName;
            this.CertSerialNo = this.Signature.SerialNumber;
            this.CertPublicKey = Convert.ToBase64String(this.Signature.GetRawCertData());
            this.CertThumbPrint = this.Signature.Thumbprint;
            // Validity dates are written month first (MM/dd/yyyy), unlike the day-first CDate
            // input.
            this.CertValidFrom = this.Signature.NotBefore.ToString("MM/dd/yyyy HH:mm:ss");
            this.CertValidTo = this.Signature.NotAfter.ToString("MM/dd/yyyy HH:mm:ss");
            this.CertVersion = this.Signature.Version;
            this.CertIssuer = this.Signature.Issuer.Replace("\"", "");
            this.CertEmailAddress = this.Signature.GetNameInfo(X509NameType.EmailName, false);
            this.CertIssuedTo = this.Signature.GetNameInfo(X509NameType.SimpleName, false);
            // CertIssuedFor receives the formatted Key Usage text, and CertClass receives the
            // class digit or the partly cut policy text from getCertificateClass.
            this.CertIssuedFor = getCertificateIssuedFor(this.Signature);
            this.CertClass = getCertificateClass(this.Signature);
        }

        /// <summary>
        /// Setting the certificate certificateClass.
        /// </summary>
        /// <param name="x509">X590Certificate </param>
        /// <returns>returns classType of certificate</returns>
        string getCertificateClass(X509Certificate2 x509)
        {
            // Applies the class rules of CertMandatoryChecks. For a certificate valid at
            // ServerDate with "256" in its algorithm name, the policy OID is cut as there, but to
            // 20 characters and without removing line breaks; otherwise a subject OU of Class III
            // or Class 3 gives "3". An expired certificate, no match, or any exception returns
            // whatever text policyOid held at that point. A missing policy extension makes Format
            // throw on null, which also returns empty.
            string policyOid = string.Empty;
            try
            {
                if (x509.NotAfter > this.ServerDate && x509.SignatureAlgorithm.FriendlyName.Contains("256"))
                {
                    X509Extension ext = x509.Extensions["2.5.29.32"];
                    policyOid = ext.Format(true);
                    if (!string.IsNullOrEmpty(policyOid))
                    {
                        policyOid = policyOid.Trim(Path.GetInvalidPathChars());
                        if (policyOid.Contains("Policy Identifier="))
                        {
                            policyOid = policyOid.Substring(policyOid.IndexOf("=") + 1, policyOid.Length - 1 - policyOid.IndexOf("="));
                            // For "1.22.333.100.2.3.1.5": the 20 characters are the whole OID, the
                            // last '.' is at index 18 so all 20 are kept, and the reversed first
                            // character gives "5".
                            policyOid = policyOid.Substring(0, 20);
                            policyOid = policyOid.Substring(0, policyOid.LastIndexOf(".") + 2);
                            policyOid = ReverseString(policyOid);
                            policyOid = policyOid.Substring(0, 1);
                        }
                    }
                }
                else if (x509.NotAfter > this.ServerDate)
                {
                    if (this.ChkClassType.Contains("3") && (x509.Subject.Contains("OU=Class III") || x509.Subject.Contains("OU=Class 3")))
                    {
                        policyOid = "3";
                    }
                }
            }
            catch
            {
            }
            return policyOid;
        }

        /// <summary>
        /// Setting the certificate certificateClass.
        /// </summary>
        /// <param name="x509">X590Certificate </param>
        /// <returns>returns isuedFor value of x509 certificate</returns>
        string getCertificateIssuedFor(X509Certificate2 x509)
        {
            try
            {
                // The collection indexer yields null when Key Usage is absent, so Format throws
                // and the empty catch turns that into string.Empty.
                return x509.Extensions["2.5.29.15"].Format(true);
            }
            catch
            {
            }
            return string.Empty;
        }

        //reverse string
        static string ReverseString(string s)
        {
            // Reverses by UTF-16 code unit; the class code uses it to bring the last character of
            // a cut OID to the front.
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        //build the certificate chain of every signer, at the time of signing when it is given; a revoked
        //certificate fails, one whose revocation list can not be had passes
        private static void CheckSignerChains(SignedCms cms)
        {
            foreach (SignerInfo signerInfo in cms.SignerInfos)
            {
                X509Chain chain = new X509Chain();
                // Online revocation checking may go to the network for every signer's chain.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                // Certificates carried in the CMS message are offered as extra chain material, so
                // intermediate certificates need not be installed locally.
                chain.ChainPolicy.ExtraStore.AddRange(cms.Certificates);
                foreach (CryptographicAttributeObject attribute in signerInfo.SignedAttributes)
                {
                    // 1.2.840.113549.1.9.5 is the PKCS #9 signing-time attribute; without it
                    // VerificationTime keeps its default, the current time.
                    if (attribute.Oid != null && attribute.Oid.Value == "1.2.840.113549.1.9.5" && attribute.Values.Count > 0)
                    {
                        Pkcs9SigningTime signingTime = attribute.Values[0] as Pkcs9SigningTime;
                        if (signingTime != null)
                        {
                            chain.ChainPolicy.VerificationTime = signingTime.SigningTime;
                        }
                    }
                }
                // A failed build is tolerated only when every status lies within
                // RevocationStatusUnknown | OfflineRevocation, because masking those bits leaves
                // zero. A status such as NotTimeValid or Revoked leaves a non-zero value and
                // throws. A missing signer certificate throws outright.
                if (signerInfo.Certificate == null || (!chain.Build(signerInfo.Certificate)
                    && chain.ChainStatus.Any(status => (status.Status & ~(X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) != 0)))
                {
                    throw new CryptographicException("The signer certificate chain could not be validated.");
                }
            }
        }
        #endregion

        #region File Signing Methods

        /// <summary>
        /// Signing a file on the file path 
        /// </summary>
        /// <param name="filePath">file path for the file to sign</param>
        /// <returns>success/error</returns>
        public string SignAnyFile(string filePath)
        {
            DateTime restrictionDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);

            if (DateTime.Now > restrictionDate)
            {
                this.MessageCode = "SV01";
                this.Message = "Component expired please obtain New licence, Contact Examplesoft.";
                return "e";
            }
            else
            {
                // Requires Signature from GetCertificate. The file is signed with its content
                // embedded and written beside the original with ".p7sec" appended, replacing any
                // existing file of that name.
                X509Certificate2 certi;

                try
                {
                    if (this.Signature != null)
                    {
                        certi = this.Signature;
                    }
                    else
                    {
                        this.MessageCode = "SV21";
                        this.Message = "Certificate not found.";
                        return "e";
                    }

                    if (File.Exists(filePath))
                    {
                        // Clearing Message lets the check below see only what SignFileContent set,
                        // which is "Success" when signing completes.
                        this.Message = string.Empty;
                        this.MessageCode = string.Empty;
                        byte[] byteContent, signedFile;
                        byteContent = StreamFile(filePath);
                        try
                        {
                            signedFile = SignFileContent(byteContent, false);
                        }
                        catch (Exception exSign)
                        {
                            this.MessageCode = "SV99";
                            this.Message = exSign.Message;
                            return "e";
                        }

                        filePath = filePath + ".p7sec";
                        if (!string.IsNullOrEmpty(this.Message) && !this.Message.ToUpper().Contains("SUCCESS"))
                        {
                            return "e";
                        }
                        if (WriteFromBuffer(filePath, signedFile))
                        {
                            return "Success";
                        }
                    }
                    else
                    {
                        // A missing file returns "e" without setting MessageCode or Message.
                        return "e";
                    }
                }
                catch (Exception ex)
                {
                    this.MessageCode = "SV22";
                    this.Message = "An error occured. Details: " + ex.Message;
                    return "e";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// reading and streaming the file
        /// </summary>
        /// <param name="filename">content of file</param>
        /// <returns>success/error</returns>
        private byte[] StreamFile(string filename)
        {
            try
            {
                // Reads the whole file, opened read-only, into one buffer sized to its length with
                // a single Read call.
                FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
                stream.Close();
                return buffer;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Initialization for writing data on the file
        /// </summary>
        /// <param name="FilePath">file path with file name to write data</param>
        /// <param name="Buffer">signature binary stream </param>
        /// <returns>success/error</returns>
        private bool WriteFromBuffer(string FilePath, byte[] Buffer)
        {
            try
            {
                // FileMode.Create truncates an existing file; the method returns true or throws,
                // and never returns false.
                FileStream stream = new FileStream(FilePath, FileMode.Create);
                stream.Write(Buffer, 0, Buffer.Length);
                stream.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        #endregion

        #region Verifying Private Methods for the File

        /// <summary>
        /// verifying the file with the filepath
        /// </summary>
        /// <param name="filePath">file path of the file to verify</param>
        /// <returns>success/error</returns>
        public string VerifyAnyFile(string filePath)
        {
            DateTime restrictionDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);

            if (DateTime.Now > restrictionDate)
            {
                this.MessageCode = "SV01";
                this.Message = "Component expired please obtain New licence, Contact Examplesoft.";
                return "e";
            }
            else
            {
                // Cleared first so the SUCCESS test below reflects only VerifyFileContent, whose
                // "Data successfully verified." upper-cases to text containing "SUCCESS".
                this.MessageCode = string.Empty;
                this.Message = string.Empty;
                try
                {
                    // Case-sensitive suffix test, so "a.P7SEC" is rejected with SV23.
                    if (!filePath.EndsWith(".p7sec"))
                    {
                        this.MessageCode = "SV23";
                        this.Message = "The signed file name must end with .p7sec.";
                        return "e";
                    }
                    byte[] byteContent = ReadFully(filePath), signContent;
                    try
                    {
                        // Null content with sMode false takes the embedded-content branch, which
                        // returns the original bytes carried in the message.
                        signContent = VerifyFileContent(null, byteContent, false);
                    }
                    catch (Exception exVerify)
                    {
                        this.MessageCode = "SV99";
                        this.Message = exVerify.Message;
                        return "e";
                    }
                    if (!string.IsNullOrEmpty(this.Message) && !this.Message.ToUpper().Contains("SUCCESS"))
                    {
                        return "e";
                    }
                    // Replace removes every ".p7sec" in the path. For example, "report.pdf.p7sec"
                    // is written back as "report.pdf", replacing any existing file of that name.
                    if (WriteFromBuffer(filePath.Replace(".p7sec", string.Empty), signContent))
                    {
                        return "Success";
                    }
                }
                catch (Exception ex)
                {
                    // Unlike SignAnyFile, exceptions outside the inner block, such as a failure to
                    // open the file in ReadFully, reach the caller.
                    throw ex;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Starting the reading of byte stream
        /// </summary>
        /// <param name="input">file name with file path</param>
        /// <returns>byte stream of file content</returns>
        private static byte[] ReadFully(string input)
        {
            try
            {
                // FileMode.Open alone requests read and write access, so a read-only file or one
                // locked against writing fails to open; bytes are then copied one at a time.
                FileStream inputStream = new FileStream(input, FileMode.Open);
                BinaryReader reader = new BinaryReader(inputStream);
                byte[] arr = new byte[inputStream.Length];
                long bb = 0;
                for (bb = 0; bb < inputStream.Length; bb++) arr[bb] = reader.ReadByte();
                inputStream.Close();
                reader.Close();
                return arr;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// sign the content of the file 
        /// </summary>
        /// <param name="byteContent">content of the file in byte stream </param>
        /// <param name="sMode">signing mode</param>
        /// <returns>signed content in byte stream</returns>
        private byte[] SignFileContent(byte[] byteContent, bool sMode)
        {
            try
            {
                // Raw file bytes are signed as they are, with no text encoding; SignAnyFile passes
                // sMode false, so they are embedded in the message.
                ContentInfo info = new ContentInfo(byteContent);
                SignedCms cms = new SignedCms(info, sMode);
                CmsSigner signer = new CmsSigner(this.Signature);
                cms.ComputeSignature(signer, false);
                byte[] signed = cms.Encode();
                byteContent = null;
                //dispose objects
                cms = null;
                info = null;
                signer = null;
                // "00" and "Success" are the values SignAnyFile's SUCCESS check accepts.
                this.MessageCode = "00";
                this.Message = "Success";
                return signed;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// verify the content of the file
        /// </summary>
        /// <param name="byteContent"></param>
        /// <param name="signedByteContent"></param>
        /// <param name="sMode"></param>
        /// <returns></returns>
        private byte[] VerifyFileContent(byte[] byteContent, byte[] signedByteContent, bool sMode)
        {
            try
            {
                // With sMode true the message is detached and checked against byteContent, and the
                // signed bytes are returned unchanged at the end; with sMode false the content
                // comes from the message and is returned.
                if (sMode)
                {
                    //for attached mode
                    ContentInfo info = new ContentInfo(byteContent);
                    SignedCms cms = new SignedCms(info, true);
                    cms.Decode(signedByteContent);
                    if (cms.SignerInfos.Count > 0)
                    {
                        for (int b = 0; b <= cms.SignerInfos.Count - 1; b++)
                        {
                            // As in VerifyAnyData, only the first signer's certificate is kept.
                            this.Signature = cms.SignerInfos[0].Certificate;
                        }
                    }
                    cms.CheckSignature(true);
                    CheckSignerChains(cms);
                    this.MessageCode = "SV12";
                    this.Message = "Data successfully verified.";
                    // SignerInfo.Certificate is null when the signer's certificate is not found in
                    // the message, so the property copy is skipped.
                    if (this.Signature != null)
                        this.SetCertificateProperties();
                }
                else
                {
                    //detached mode
                    SignedCms cms = new SignedCms();
                    cms.Decode(signedByteContent);
                    if (cms.SignerInfos.Count > 0)
                    {
                        for (int b = 0; b <= cms.SignerInfos.Count - 1; b++)
                        {
                            this.Signature = cms.SignerInfos[0].Certificate;
                        }
                    }
                    cms.CheckSignature(true);
                    CheckSignerChains(cms);
                    this.MessageCode = "SV12";
                    this.Message = "Data successfully verified.";
                    if (this.Signature != null)
                        this.SetCertificateProperties();
                    return cms.ContentInfo.Content;
                }
                return signedByteContent;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
