/*
 * Picks X.509 certificates from the current user's certificate stores, tests them against class,
 * policy, chain, key-usage and authority-key rules, and uses them to wrap strings or files in CMS
 * enveloped data and to unwrap them again. Public entry points first refuse to run after a fixed
 * cutoff date. They then select a certificate by serial number or through a CertDialog, keep it in
 * the private Signature property and copy its details into the public Cert* and Subject*
 * properties. Encryption goes through EncryptMsg, and decryption goes through DecryptMsg, which
 * finds the recipient certificate by the serial number stored in the envelope. Results come back
 * as status strings while MessageCode and Message carry the reason, and a separate symmetric path
 * hands StrData and StrKey to an external clsDecryption object.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.IO;
using System.Security.Cryptography.Xml;


namespace brideDex
{
    /// <summary>
    /// Each public operation returns a short status string such as "Success", "e" or "Error" and
    /// leaves the reason in MessageCode and Message. Most exceptions are caught and turned into
    /// codes, so callers should read those properties after a failure. State carries over between
    /// calls on one instance: the certificate a lookup or prompt leaves in Signature is the one
    /// later encryption calls use.
    /// </summary>
    public class EncryptDecrypt
    {

        #region Class Level Members.

        /// <summary>
        /// The _content to Encrypt/Decrypt
        /// </summary>
        private string _content;
        /// <summary>
        /// The _encrypted data
        /// </summary>
        private string _encryptedData;

        /// <summary>
        /// Holds the Base64 envelope produced by MapEncryptionCertificate. DecryptAnyData_Supplier
        /// reads it back, and it is kept apart from _encryptedData, which EncryptAnyData and
        /// DecryptAnyData use.
        /// </summary>
        private string _mappedEncryptedData;

        /// <summary>
        /// Replaced at the start of every certificate check with the array returned by
        /// SignVerify.GETAKI, so the 100 empty slots created here are only seen before the first
        /// check. Entries are compared by exact string equality with an upper-cased key identifier
        /// that has its spaces removed.
        /// </summary>
        public string[] AKIArrayenc = new string[100];


        /// <summary>
        /// The _x509 cert
        /// </summary>
        private X509Certificate2 _x509Cert;
        /// <summary>
        /// The _message code
        /// </summary>
        private string _messageCode;
        /// <summary>
        /// The _message
        /// </summary>
        private string _message;
        /// <summary>
        /// The _signature
        /// </summary>
        private X509Certificate2 _signature;
        /// <summary>
        /// The _serial no
        /// </summary>
        private string _serialNo;
        /// <summary>
        /// The _show cert dialog
        /// </summary>
        private bool _showCertDialog;
        /// <summary>
        /// The _c date
        /// </summary>
        private string _cDate;
        /// <summary>
        /// The _server date
        /// </summary>
        private DateTime _serverDate;
        /// <summary>
        /// The _CHK chain
        /// </summary>
        private bool _chkChain;
        /// <summary>
        /// The _CHK class type
        /// </summary>
        private string _chkClassType;
        /// <summary>
        /// The _signing date time
        /// </summary>
        private DateTime _SigningDateTime;
        /// <summary>
        /// The _ cert subject
        /// </summary>
        private string _CertSubject;
        /// <summary>
        /// The _ cert thumb print
        /// </summary>
        private string _CertThumbPrint;
        /// <summary>
        /// The _ cert name
        /// </summary>
        private string _CertName;
        /// <summary>
        /// The _ cert serial no
        /// </summary>
        private string _CertSerialNo;
        /// <summary>
        /// The _ cert email address
        /// </summary>
        private string _CertEmailAddress;
        /// <summary>
        /// The _ cert valid from
        /// </summary>
        private string _CertValidFrom;
        /// <summary>
        /// The _ cert valid to
        /// </summary>
        private string _CertValidTo;
        /// <summary>
        /// The _ cert issuer
        /// </summary>
        private string _CertIssuer;
        /// <summary>
        /// The _ cert public key
        /// </summary>
        private string _CertPublicKey;
        /// <summary>
        /// The _ cert version
        /// </summary>
        private int _CertVersion;
        /// <summary>
        /// The _ cert issued to
        /// </summary>
        private string _CertIssuedTo;
        /// <summary>
        /// The _cert class
        /// </summary>
        private string _certClass;
        /// <summary>
        /// The _cert issued for
        /// </summary>
        private string _certIssuedFor;


        #endregion Class Level Members.

        /// <summary>
        /// The key
        /// </summary>
        private static byte[] m_Key = new byte[8];
        /// <summary>
        /// The IV
        /// </summary>
        private static byte[] m_IV = new byte[8];

        /// <summary>
        /// The key
        /// </summary>
        byte[] key = new byte[] { };
        /// <summary>
        /// The IV
        /// </summary>
        byte[] IV = new byte[] { 10, 20, 30, 40, 50, 60, 70, 80 };
        /// <summary>
        /// Culture used for every dd/MM/yyyy parse in this class, both for the cutoff date and for
        /// CDate.
        /// </summary>
        IFormatProvider format = new System.Globalization.CultureInfo("en-GB", true);
        /// <summary>
        /// Cutoff checked at the start of most public methods. Once DateTime.Now passes it, those
        /// methods return a failure with code ED01 before doing any other work.
        /// </summary>
        string dateRestrictiion = "01/01/2099";

        /// <summary>
        /// Optional semicolon-separated serial-number filter. Its first two entries are read by
        /// index, so a non-empty value needs at least one semicolon. It starts empty, which skips
        /// every filter that reads it.
        /// </summary>
        private static string AllowOnly = "";

        /// <summary>
        /// Gets or sets the subject CN.
        /// </summary>
        /// <value>The subject CN.</value>
        public string SubjectCN
        {
            get { return _SubjectCN; }
            set { _SubjectCN = value; }
        }

        /// <summary>
        /// Gets or sets the subject DN.
        /// </summary>
        /// <value>The subject DN.</value>
        public string SubjectDN
        {
            get { return _SubjectDN; }
            set { _SubjectDN = value; }
        }

        /// <summary>
        /// Gets or sets the OID.
        /// </summary>
        /// <value>The OID.</value>
        public string OID
        {
            get { return _OID; }
            set { _OID = value; }
        }

        #region Public Properties.

        /// <summary>
        /// Gets or sets the signature.
        /// </summary>
        /// <value>The signature.</value>
        private X509Certificate2 Signature
        {
            // Signature holds the currently selected certificate. Lookups, prompts and
            // GetCertFromPublicKey replace it, and every certificate-dependent method reads it.
            get { return _signature; }
            set { _signature = value; }
        }

        /// <summary>
        /// Gets or sets the serial no.
        /// </summary>
        /// <value>The serial no.</value>
        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show cert dialog].
        /// </summary>
        /// <value><c>true</c> if [show cert dialog]; otherwise, <c>false</c>.</value>
        public bool ShowCertDialog
        {
            get { return _showCertDialog; }
            set { _showCertDialog = value; }
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Gets or sets the encrypted data.
        /// </summary>
        /// <value>The encrypted data.</value>
        public string EncryptedData
        {
            get { return _encryptedData; }
            set { _encryptedData = value; }
        }

        /// <summary>
        /// Gets or sets the data that MapEncryptionCertificate encrypted.
        /// </summary>
        /// <value>The data that MapEncryptionCertificate encrypted.</value>
        public string EncryptedData11
        {
            // Backed by _mappedEncryptedData rather than _encryptedData, so data encrypted by
            // MapEncryptionCertificate does not overwrite EncryptedData.
            get { return _mappedEncryptedData; }
            set { _mappedEncryptedData = value; }
        }

        /// <summary>
        /// Gets or sets the X509 cert.
        /// </summary>
        /// <value>The X509 cert.</value>
        private X509Certificate2 X509Cert
        {
            get { return _x509Cert; }
            set { _x509Cert = value; }
        }

        /// <summary>
        /// Gets or sets the c date.
        /// </summary>
        /// <value>The c date.</value>
        public string CDate
        {
            get { return _cDate; }
            set { _cDate = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [CHK chain].
        /// </summary>
        /// <value><c>true</c> if [CHK chain]; otherwise, <c>false</c>.</value>
        public bool ChkChain
        {
            get { return _chkChain; }
            set { _chkChain = value; }
        }

        /// <summary>
        /// Gets or sets the type of the CHK class.
        /// </summary>
        /// <value>The type of the CHK class.</value>
        private string ChkClassType
        {
            get { return _chkClassType; }
            set { _chkClassType = value; }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Gets or sets the message code.
        /// </summary>
        /// <value>The message code.</value>
        public string MessageCode
        {
            get { return _messageCode; }
            set { _messageCode = value; }
        }

        /// <summary>
        /// Gets or sets the signing date time.
        /// </summary>
        /// <value>The signing date time.</value>
        private DateTime SigningDateTime
        {
            get { return _SigningDateTime; }
            set { _SigningDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the server date.
        /// </summary>
        /// <value>The server date.</value>
        private DateTime ServerDate
        {
            get { return _serverDate; }
            set { _serverDate = value; }
        }

        /// <summary>
        /// Gets or sets the cert subject.
        /// </summary>
        /// <value>The cert subject.</value>
        public string CertSubject
        {
            get { return _CertSubject; }
            set { _CertSubject = value; }
        }
        /// <summary>
        /// Gets or sets the cert thumb print.
        /// </summary>
        /// <value>The cert thumb print.</value>
        public string CertThumbPrint
        {
            get { return _CertThumbPrint; }
            set { _CertThumbPrint = value; }
        }
        /// <summary>
        /// Gets or sets the name of the cert.
        /// </summary>
        /// <value>The name of the cert.</value>
        public string CertName
        {
            get { return _CertName; }
            set { _CertName = value; }
        }
        /// <summary>
        /// Gets or sets the cert serial no.
        /// </summary>
        /// <value>The cert serial no.</value>
        public string CertSerialNo
        {
            get { return _CertSerialNo; }
            set { _CertSerialNo = value; }
        }
        /// <summary>
        /// Gets or sets the cert email address.
        /// </summary>
        /// <value>The cert email address.</value>
        public string CertEmailAddress
        {
            get { return _CertEmailAddress; }
            set { _CertEmailAddress = value; }
        }
        /// <summary>
        /// Gets or sets the cert valid from.
        /// </summary>
        /// <value>The cert valid from.</value>
        public string CertValidFrom
        {
            get { return _CertValidFrom; }
            set { _CertValidFrom = value; }
        }
        /// <summary>
        /// Gets or sets the cert valid to.
        /// </summary>
        /// <value>The cert valid to.</value>
        public string CertValidTo
        {
            get { return _CertValidTo; }
            set { _CertValidTo = value; }
        }
        /// <summary>
        /// Gets or sets the cert issuer.
        /// </summary>
        /// <value>The cert issuer.</value>
        public string CertIssuer
        {
            get { return _CertIssuer; }
            set { _CertIssuer = value; }
        }
        /// <summary>
        /// Gets or sets the cert public key.
        /// </summary>
        /// <value>The cert public key.</value>
        public string CertPublicKey
        {
            get { return _CertPublicKey; }
            set { _CertPublicKey = value; }
        }
        /// <summary>
        /// Gets or sets the cert version.
        /// </summary>
        /// <value>The cert version.</value>
        public int CertVersion
        {
            get { return _CertVersion; }
            set { _CertVersion = value; }
        }
        /// <summary>
        /// Gets or sets the cert issued to.
        /// </summary>
        /// <value>The cert issued to.</value>
        public string CertIssuedTo
        {
            get { return _CertIssuedTo; }
            set { _CertIssuedTo = value; }
        }
        /// <summary>
        /// Gets or sets the cert class.
        /// </summary>
        /// <value>The cert class.</value>
        public string CertClass
        {
            get { return _certClass; }
            set { _certClass = value; }
        }
        /// <summary>
        /// Gets or sets the cert issued for.
        /// </summary>
        /// <value>The cert issued for.</value>
        public string CertIssuedFor
        {
            get { return _certIssuedFor; }
            set { _certIssuedFor = value; }
        }
        #endregion Public Properties.

        /// <summary>
        /// Gets or sets the key for symmetric encryption.
        /// </summary>
        /// <value>The key.</value>

        public string StrKey
        {
            get { return _strKey; }
            set { _strKey = value; }
        }

        /// <summary>
        /// Gets or sets the data for symmetric encryption.
        /// </summary>
        /// <value>The data.</value>
        public string StrData
        {
            get { return _strData; }
            set { _strData = value; }
        }

        /// <summary>
        /// Back the StrData and StrKey properties, which the symmetric methods pass to
        /// clsDecryption without changing them.
        /// </summary>
        private string _strKey;
        private string _strData;


        /// <summary>
        /// Rewritten on every SetCertificateProperties call with the first characters of the
        /// certificate-policy identifier, or with an empty string when there is no policy.
        /// </summary>
        private string _OID;
        /// <summary>
        /// SubjectCN and SubjectDN are set only when a matching subject part is found. A
        /// certificate without CN or O therefore leaves the previous certificate's value in place.
        /// </summary>
        private string _SubjectCN;
        private string _SubjectDN;

        #region Get Certificate By Serial No.
        /// <summary>
        /// Gets the certificate.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetCertificate()
        {
            // The cutoff string is parsed again on each call with the en-GB culture and compared
            // with local time.
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                // CDate lets a caller supply the reference date for the certificate checks; an
                // empty or unparsable value falls back to the local clock. ServerDate and
                // ChkClassType must be set here, before any prompt, because the mandatory checks
                // read both while filtering candidates.
                if (!String.IsNullOrEmpty(CDate))
                {
                    try
                    {
                        ServerDate = DateTime.ParseExact(CDate, "dd/MM/yyyy", format);
                    }
                    catch
                    {
                        ServerDate = DateTime.Now;
                    }
                }
                else
                    ServerDate = DateTime.Now;
                // Class "3" is the value the subject-based rule in the mandatory checks looks for.
                ChkClassType = "3";
                ChkChain = true;
                // The dialog is used when ShowCertDialog is set. Otherwise a blank SerialNo also
                // opens the dialog, and a given SerialNo is looked up directly. The dialog path
                // reads the AddressBook store, while the serial path reads the personal My store.
                if (ShowCertDialog)
                {
                    // PromptForSignatureForEnc has already set MessageCode and Message when it
                    // returns false, so they are left alone here.
                    if (!PromptForSignatureForEnc())
                        return "e";
                }
                else
                {
                    if (String.IsNullOrEmpty(SerialNo))
                    {
                        if (!PromptForSignatureForEnc())
                        {
                            MessageCode = "ED02";
                            Message = "There was some problem accessing digital certificate.";
                            return "e";
                        }
                    }
                    else
                    {
                        // Refuses a serial that AllowOnly excludes and otherwise takes the first
                        // match in the My store. This path skips the mandatory checks entirely,
                        // which is why the dates are tested again below.
                        if (!GetCertificateBySerialNo())
                        {
                            MessageCode = "ED03";
                            Message = "There was some problem in accessing the digital signature by serial number.";
                            return "e";
                        }
                    }
                }
                // If no certificate was stored, "e" is returned and the messages set earlier
                // remain.
                if (Signature != null)
                {
                    // Validity is checked again against the local clock, because the mandatory
                    // checks compared NotAfter with ServerDate, which may come from CDate. A
                    // failing certificate is cleared from Signature so a later EncryptAnyFile call
                    // cannot use it.
                    if ((Signature.NotAfter < DateTime.Now)
                        || (Signature.NotBefore > DateTime.Now))
                    {
                        MessageCode = "ED04";
                        Message = "Certificate date is not valid and can not be used.";
                        Signature = null;
                        return "e";
                    }
                    else
                    {
                        // Copies subject, serial, validity, issuer, encoded certificate and class
                        // details into the public properties before reporting success.
                        SetCertificateProperties();
                        return "Success";
                    }
                }
                else
                    return "e";
            }
        }
        #endregion Get Certificate By Serial No.

        #region Prompt For Signature
        /// <summary>
        /// Prompts for signature for mapping.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool PromptForSignatureForMapping()
        {
            // Searches the current user's personal My store. Candidates must pass
            // CertMandatoryChecksForMapping, which requires a private key.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            X509Certificate2Collection collection = null;
            try
            {
                store.Open(OpenFlags.ReadOnly);
                collection = store.Certificates;
                // A non-empty SerialNo narrows the candidates to certificates with that serial;
                // the value is trimmed and upper-cased before matching.
                if (!String.IsNullOrEmpty(SerialNo))
                {
                    collection = store.Certificates.Find(X509FindType.FindBySerialNumber, SerialNo.Trim().ToUpper(), false);
                }
                // certCount is captured before filtering. requestNO 1 is passed only when the
                // store offered exactly one candidate, which lets the check set the ED11 or ED14
                // messages it suppresses when several candidates compete.
                int certCount = collection.Count;
                // Walks backwards so RemoveAt on index i never shifts a candidate that has not
                // been visited yet. For example, with three certificates, removing index 2 leaves
                // indexes 0 and 1 in place for the next passes.
                for (int i = collection.Count - 1; i >= 0; i--)
                {
                    bool chkCertOid = false;
                    if (certCount == 1)
                    {
                        if (!CertMandatoryChecksForMapping(collection[i], 1))
                        {
                            collection.RemoveAt(i);
                            chkCertOid = true;
                            continue;
                        }
                    }
                    else
                    {
                        if (!CertMandatoryChecksForMapping(collection[i], 0))
                        {
                            collection.RemoveAt(i);
                            chkCertOid = true;
                            continue;
                        }
                    }
                    // With AllowOnly set to "A;B", a candidate stays only if its upper-cased
                    // serial contains A or B. While AllowOnly is empty, this filter does nothing.
                    if (!String.IsNullOrEmpty(AllowOnly) && (chkCertOid == false))
                    {
                        String[] allowcerts = AllowOnly.Split(';');
                        if (!(collection[i].SerialNumber.ToUpper().Contains(allowcerts[0].ToUpper()) || collection[i].SerialNumber.ToUpper().Contains(allowcerts[1].ToUpper())))
                        {
                            collection.RemoveAt(i);
                            continue;
                        }
                    }
                }
                // CertDialog shows the remaining candidates and reports the chosen serial in
                // Xcertno; an empty string means the user cancelled.
                if (collection.Count > 0)
                {
                    CertDialog dialog = new CertDialog();
                    dialog.Xcollection = collection;
                    dialog.ShowDialog();
                    if (dialog.Xcertno != "")
                    {
                        // The chosen serial becomes SerialNo and is reloaded from the My store
                        // into Signature. The reload's own result is not checked, so true is
                        // returned once a serial has been chosen.
                        SerialNo = dialog.Xcertno;
                        GetCertificateBySerialNo();
                        return true;
                    }
                    else if (dialog.Xcertno == "")
                    {
                        MessageCode = "ED05";
                        Message = "You have 'CANCELED' the Certificate Selection.";
                        return false;
                    }
                    else
                    {
                        MessageCode = "ED06";
                        Message = "There was some problem occured!! Please Try Again.";
                        return false;
                    }
                }
                else if (collection.Count == 0)
                {
                    // When nothing survives filtering, the method still returns true but clears
                    // Signature. Callers such as MapEncryptionCertificate detect this case through
                    // Signature being null.
                    MessageCode = "ED04";
                    Message = "There is no Valid Class 3 digital certificate in the system Or the digital certificate is expired.";
                }
                Signature = null;
                return true;
            }
            catch (Exception ex)
            {
                // Sets a generic access message before rethrowing, so a caller that catches the
                // exception can still read ED07.
                MessageCode = "ED07";
                Message = "Problem in accessing Digital Certificate. Pls. check your Certificate.";
                throw ex;
            }
            finally
            {
                store = null;
                collection = null;
            }
        }

        /// <summary>
        /// Prompts for signature for enc.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool PromptForSignatureForEnc()
        {
            // Searches the current user's AddressBook store of other parties' certificates.
            // Encrypting to a recipient needs only its public key, and CertMandatoryChecksForEnc
            // does not ask for a private key.
            X509Store encstore = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
            X509Certificate2Collection collection = null;
            try
            {
                encstore.Open(OpenFlags.ReadOnly);
                collection = encstore.Certificates;
                if (!String.IsNullOrEmpty(SerialNo))
                {
                    collection = encstore.Certificates.Find(X509FindType.FindBySerialNumber, SerialNo.Trim().ToUpper(), false);
                }
                // As in the mapping prompt, requestNO is 1 only when there is a single candidate,
                // and the reverse loop keeps removals from skipping entries.
                int certCount = collection.Count;
                for (int i = collection.Count - 1; i >= 0; i--)
                {
                    if (certCount == 1)
                    {
                        if (!CertMandatoryChecksForEnc(collection[i], 1))
                        {
                            collection.RemoveAt(i);
                            continue;
                        }
                    }
                    else
                    {
                        if (!CertMandatoryChecksForEnc(collection[i], 0))
                        {
                            collection.RemoveAt(i);
                            continue;
                        }
                    }
                }
                if (collection.Count > 0)
                {
                    CertDialog dialog = new CertDialog();
                    dialog.Xcollection = collection;
                    dialog.ShowDialog();
                    if (dialog.Xcertno != "")
                    {
                        // Reloads the chosen serial from the AddressBook store into Signature; a
                        // failed reload becomes ED02.
                        SerialNo = dialog.Xcertno;
                        bool getCertBySerialNo = GetEncryptionCertificateBySerialNo();
                        if (getCertBySerialNo)
                        {
                            return true;
                        }
                        else
                        {
                            MessageCode = "ED02";
                            Message = "There was some problem accessing digital certificate.";
                            return false;
                        }
                    }
                    else if (dialog.Xcertno == "")
                    {
                        MessageCode = "ED05";
                        Message = "You have 'CANCELED' the Certificate Selection.";
                        return false;
                    }
                    else
                    {
                        MessageCode = "ED02";
                        Message = "There was some problem accessing digital certificate.";
                        return false;
                    }
                }
                else if (collection.Count == 0)
                {
                    // Unlike the mapping prompt, an empty candidate list is reported here as a
                    // failure.
                    MessageCode = "ED04";
                    Message = "There is no Valid Class 3 digital certificate in the system Or the digital certificate is expired.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                encstore = null;
                collection = null;
            }
        }
        #endregion Prompt For Signature

        #region Get Cert By Serial No
        /// <summary>
        /// Gets the certificate by serial no.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool GetCertificateBySerialNo()
        {
            // With AllowOnly "A;B", a serial that contains A but not B is refused before the store
            // is opened. A serial that contains neither is allowed.
            if (!String.IsNullOrEmpty(AllowOnly))
            {
                String[] allowcerts = AllowOnly.Split(';');
                if (SerialNo.Trim().ToUpper().Contains(allowcerts[0].ToUpper()) && !SerialNo.Trim().ToUpper().Contains(allowcerts[1].ToUpper()))
                {
                    return false;
                }
            }
            X509Store store = null;
            X509Certificate2Collection collection = null;
            try
            {
                // Opens My with MaxAllowed and stores the first certificate whose serial matches
                // in Signature. On no match it returns false and leaves Signature as it was. No
                // mandatory checks run here.
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.MaxAllowed);
                collection = store.Certificates.Find(X509FindType.FindBySerialNumber, SerialNo.Trim().ToUpper(), false);
                if (collection.Count > 0)
                {
                    Signature = collection[0];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                store = null;
                collection = null;
            }
        }

        /// <summary>
        /// Gets the encryption certificate by serial no.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool GetEncryptionCertificateBySerialNo()
        {
            // Applies the same AllowOnly rule as GetCertificateBySerialNo.
            if (!String.IsNullOrEmpty(AllowOnly))
            {
                String[] allowcerts = AllowOnly.Split(';');
                if (SerialNo.Trim().ToUpper().Contains(allowcerts[0].ToUpper()) && !SerialNo.Trim().ToUpper().Contains(allowcerts[1].ToUpper()))
                {
                    return false;
                }
            }
            try
            {
                // Performs the same lookup against the AddressBook store instead of My; Signature
                // is replaced only on a match.
                X509Store store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
                store.Open(OpenFlags.MaxAllowed);
                X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindBySerialNumber, SerialNo.Trim().ToUpper(), false);
                if (collection.Count > 0)
                {
                    Signature = collection[0];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Rebuilds a certificate from Base64 DER bytes, which is the format
        /// SetCertificateProperties writes into CertPublicKey, so a value read from CertPublicKey
        /// round-trips here. No store is touched and no validity or class check runs. On success
        /// MessageCode is ED09, and the certificate becomes Signature for later EncryptAnyFile
        /// calls.
        /// </summary>
        public string GetCertFromPublicKey(string pKey)
        {
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            if (String.IsNullOrEmpty(pKey))
            {
                MessageCode = "ED08";
                Message = "Please provide public key for the certificate.";
                return "e";
            }
            try
            {
                // A string that is not Base64, or not a certificate, throws here and is reported
                // as ED10; Signature then keeps its previous value.
                Signature = new X509Certificate2(Convert.FromBase64String(pKey));
                SetCertificateProperties();
                MessageCode = "ED09";
                Message = "Got certificate information from public key.";
                return "Success";
            }
            catch (Exception)
            {
                MessageCode = "ED10";
                Message = "Public key provided is not in correct format or tampered.";
                return "e";
            }
        }

        /// <summary>
        /// Loads the certificate from the My store by serial, which also refreshes the Cert*
        /// properties. It then reports whether the key-usage text mentions Encipherment, as in Key
        /// Encipherment or Data Encipherment. No cutoff, validity or chain check runs, and a
        /// certificate without the extension gives false.
        /// </summary>
        public Boolean TestCertificateBySerialNo(string CertNO)
        {
            Boolean result = false;
            if (!GetCertificateBySerialNo(CertNO))
            {
                return false;
            }
            X509Extension xEx = Signature.Extensions["2.5.29.15"];
            string keyUsage = xEx == null ? string.Empty : xEx.Format(true);
            if (keyUsage.Contains("Encipherment"))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Imports a Base64 DER certificate, adds it to the current user's AddressBook store and
        /// reports whether its key usage allows encipherment. The add happens before the key-usage
        /// test, so even a certificate that yields false stays in the store.
        /// PromptForSignatureForEnc and GetEncryptionCertificateBySerialNo can later find it there.
        /// </summary>
        public Boolean TestCertificateByPublicKey(string pKey)
        {
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return false;
            }
            if (String.IsNullOrEmpty(pKey))
            {
                MessageCode = "ED08";
                Message = "Please provide public key for the certificate.";
                return false;
            }

            try
            {
                Signature = new X509Certificate2(Convert.FromBase64String(pKey));

                X509Store store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(Signature);
                store.Close();

                X509Extension xEx = Signature.Extensions["2.5.29.15"];
                // A certificate without the key-usage extension leaves xEx null, so Format throws.
                // The catch below turns that, like any other failure, into false without setting
                // MessageCode.
                string keyUsage = xEx.Format(true);
                if (keyUsage.Contains("Encipherment"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion Get Cert By Serial No

        /// <summary>
        /// Certs the mandatory checks for mapping.
        /// </summary>
        /// <param name="xCert">The x cert.</param>
        /// <param name="requestNO">The request NO.</param>
        /// <returns>System.Boolean.</returns>
        private bool CertMandatoryChecksForMapping(X509Certificate2 xCert, int requestNO)
        {
            // Decides whether one My-store certificate may be offered for mapping. It returns true
            // only when the authority-key step passes, a private key is present, and either the
            // policy-based or the subject-based rule succeeds. requestNO 0 suppresses ED11 and
            // ED14, but ED12, ED13 and ED15 are always written, so across several candidates
            // Message holds the last failure seen. The AKI list is fetched anew from SignVerify
            // for every certificate.
            SignVerify signVerify = new SignVerify();
            AKIArrayenc = signVerify.GETAKI();

            bool IsValidCertForEncOid = false;
            bool keyUsageEncipherment = false;
            bool CertChainCheck = false;

            string[] akiParts = { };

            foreach (X509Extension extension in xCert.Extensions)
            {
                Console.WriteLine(extension.Oid.FriendlyName + "(" + extension.Oid.Value + ")");
                if ((extension.Oid.FriendlyName == "Authority Key Identifier") && (extension.Oid.Value == "2.5.29.35"))
                {
                    // Format(true) gives text such as "KeyID=1a 2b 3c". After upper-casing,
                    // splitting on '=' and removing spaces, the part after the first '=' becomes
                    // "1A2B3C", which must equal an entry exactly.
                    String akiText = extension.Format(true);
                    akiText = akiText.ToUpper().Trim();

                    akiParts = akiText.Split('=');

                    string aki = akiParts[1].ToUpper().Trim().Replace(" ", "");
                    bool isValid = false;

                    foreach(string akiEach in AKIArrayenc){
                        if (akiEach == aki)
                        {
                            isValid = true;
                        }
                    }

                    if (isValid == false)
                    {
                        return false;
                    }
                }
            }




            // A missing private key ends the check at once, before any date or policy test.
            if (xCert.HasPrivateKey == false)
            {
                if (requestNO != 0)
                {
                    MessageCode = "ED11";
                    Message = "Certificate found but does not have private key.";
                }
                return false;
            }
            else if ((xCert.NotAfter > ServerDate) && (xCert.SignatureAlgorithm.FriendlyName.Contains("256") == true))
            {
                // This branch covers certificates still valid at ServerDate whose signature
                // algorithm name contains "256", such as sha256RSA. They need three things: a
                // class "3" digit from the certificate-policy extension, a chain that builds, and
                // Encipherment in key usage. Older algorithms, and certificates past ServerDate,
                // fall to the subject-based rule below.
                string certPolicy = string.Empty;
                X509Extension ext = xCert.Extensions["2.5.29.32"];
                certPolicy = ext == null ? string.Empty : ext.Format(true);
                if (certPolicy == "" || certPolicy==null)
                {
                    IsValidCertForEncOid = false;
                }
                else
                {
                    try
                    {
                        // Cuts the policy text down to one character: take the part after the
                        // first '=', join it onto one line, keep its first 16 characters, keep
                        // everything up to one character past the last dot, reverse it and take
                        // the first character. For example, "1.23.456.789.1.3" is 16 characters
                        // with the last dot at index 14, so all 16 are kept and reversing puts "3"
                        // first, giving class 3.
                        certPolicy = certPolicy.Trim(Path.GetInvalidPathChars());
                        if (certPolicy.Contains("Policy Identifier="))
                        {
                            certPolicy = certPolicy.Substring(certPolicy.IndexOf("=") + 1, certPolicy.Length - 1 - certPolicy.IndexOf("="));
                            certPolicy = certPolicy.Replace("\r\n", "").Trim();
                            certPolicy = certPolicy.Substring(0, 16);
                            certPolicy = certPolicy.Substring(0, certPolicy.LastIndexOf(".") + 2);
                            certPolicy = ReverseString(certPolicy);
                            certPolicy = certPolicy.Substring(0, 1);
                        }
                    }
                    catch
                    { }
                    // A policy shorter than 16 characters makes Substring throw. The empty catch
                    // then leaves certPolicy at whatever the last successful step produced, and
                    // that value is what gets compared with "3".
                    if (certPolicy == "3")
                    {
                        IsValidCertForEncOid = true;
                    }
                    else
                    {
                        IsValidCertForEncOid = false;
                    }
                }
                // Builds the chain with revocation checking turned off, so only path building and
                // the other chain rules decide; a failure records ED12.
                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (chain.Build(xCert))
                {
                    CertChainCheck = true;
                }
                else
                {
                    MessageCode = "ED12";
                    Message = "Digital certificate chain not found.";
                    CertChainCheck = false;
                }
                // Matches key usage as text; "Key Encipherment" and "Data Encipherment" both
                // satisfy it.
                X509Extension xEx = xCert.Extensions["2.5.29.15"];
                string keyUsage = xEx == null ? string.Empty : xEx.Format(true);

                if (keyUsage.Contains("Encipherment"))
                {
                    keyUsageEncipherment = true;
                }
                else
                {
                    MessageCode = "ED13";
                    Message = "Digital certificate can not be used for encryption.";
                    keyUsageEncipherment = false;
                }
                // All three flags must be true, so a certificate without a policy extension never
                // passes this branch, even when its chain and key usage are fine.
                if ((IsValidCertForEncOid) && (CertChainCheck != false) && (keyUsageEncipherment))
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Subject-based rule for certificates not handled above. The certificate must
                // still be valid by the local clock, build a chain, and have a subject containing
                // "OU=Class III" or "OU=Class 3" while ChkClassType contains "3". ChkClassType is
                // set only by GetCertificate and MapEncryptionCertificate; if it is null, Contains
                // throws and the empty catch leaves the certificate rejected.
                if (xCert.NotAfter > DateTime.Now)
                {
                    try
                    {
                        X509Chain chain = new X509Chain();
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        if (chain.Build(xCert))
                        {
                            CertChainCheck = true;
                        }
                        else
                        {
                            MessageCode = "ED12";
                            Message = "Digital certificate chain not found.";
                            CertChainCheck = false;
                        }


                        if (ChkClassType.Contains("3") && (xCert.Subject.Contains("OU=Class III") || xCert.Subject.Contains("OU=Class 3")))
                        {
                            IsValidCertForEncOid = true;
                        }
                        else
                        {
                            if (requestNO != 0)
                            {
                                MessageCode = "ED14";
                                Message = "Digital certificate neither belong to class 3 or class 2.";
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
                    // An expired certificate only records ED15 and falls through to the final
                    // test, which returns false because neither flag was set.
                    MessageCode = "ED15";
                    Message = "Digital Certificate has expired.";
                }
                if ((IsValidCertForEncOid) && (CertChainCheck != false))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Certs the mandatory checks for enc.
        /// </summary>
        /// <param name="xCert">The x cert.</param>
        /// <param name="requestNO">The request NO.</param>
        /// <returns>System.Boolean.</returns>
        private bool CertMandatoryChecksForEnc(X509Certificate2 xCert, int requestNO)
        {
            // Applies the same rules as CertMandatoryChecksForMapping to AddressBook candidates,
            // except that no private key is required. The AKI list is again fetched anew for every
            // certificate.
            SignVerify signVerify = new SignVerify();
            AKIArrayenc = signVerify.GETAKI();

            bool IsValidCertForEncOid = false;
            bool keyUsageEncipherment = false;
            bool CertChainCheck = false;

            string[] akiParts = { };

            foreach (X509Extension extension in xCert.Extensions)
            {
                Console.WriteLine(extension.Oid.FriendlyName + "(" + extension.Oid.Value + ")");
                if ((extension.Oid.FriendlyName == "Authority Key Identifier") && (extension.Oid.Value == "2.5.29.35"))
                {
                    String akiText = extension.Format(true);
                    akiText = akiText.ToUpper().Trim();

                    akiParts = akiText.Split('=');

                    string aki = akiParts[1].ToUpper().Trim().Replace(" ", "");
                    bool isValid = false;

                    foreach (string akiEach in AKIArrayenc)
                    {
                        if (akiEach == aki)
                        {
                            isValid = true;
                        }
                    }

                    if (isValid == false)
                    {
                        return false;
                    }
                }
            }

            // Policy branch: the certificate must be valid at ServerDate and have a signature
            // algorithm name containing "256". It then needs class "3" from the policy, a chain
            // that builds, and Encipherment key usage. When this runs from EncryptAnyData,
            // ServerDate holds whatever an earlier GetCertificate or MapEncryptionCertificate call
            // assigned, or DateTime.MinValue on a fresh instance.
            if ((xCert.NotAfter > ServerDate) && (xCert.SignatureAlgorithm.FriendlyName.Contains("256") == true))
            {
                string certPolicy = string.Empty;
                X509Extension ext = xCert.Extensions["2.5.29.32"];
                certPolicy = ext == null ? string.Empty : ext.Format(true);
                if (certPolicy == "" || certPolicy==null)
                {
                    IsValidCertForEncOid = false;
                }
                else
                {
                    try
                    {
                        // Uses the same one-character extraction as the mapping check; for
                        // "1.23.456.789.1.3" the result is "3".
                        certPolicy = certPolicy.Trim(Path.GetInvalidPathChars());
                        if (certPolicy.Contains("Policy Identifier="))
                        {
                            certPolicy = certPolicy.Substring(certPolicy.IndexOf("=") + 1, certPolicy.Length - 1 - certPolicy.IndexOf("="));
                            certPolicy = certPolicy.Replace("\r\n", "").Trim();
                            certPolicy = certPolicy.Substring(0, 16);
                            certPolicy = certPolicy.Substring(0, certPolicy.LastIndexOf(".") + 2);
                            certPolicy = ReverseString(certPolicy);
                            certPolicy = certPolicy.Substring(0, 1);
                        }
                    }
                    catch
                    { }
                    if (certPolicy == "3")
                    {
                        IsValidCertForEncOid = true;
                    }
                    else
                    {
                        IsValidCertForEncOid = false;
                    }
                }
                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (chain.Build(xCert))
                {
                    CertChainCheck = true;
                }
                else
                {
                    MessageCode = "ED12";
                    Message = "Digital certificate chain not found.";
                    CertChainCheck = false;
                }
                X509Extension xEx = xCert.Extensions["2.5.29.15"];
                string keyUsage = xEx == null ? string.Empty : xEx.Format(true);

                if (keyUsage.Contains("Encipherment"))
                {
                    keyUsageEncipherment = true;
                }
                else
                {
                    MessageCode = "ED13";
                    Message = "Digital certificate can not be used for encryption.";
                    keyUsageEncipherment = false;
                }
                if ((IsValidCertForEncOid) && (CertChainCheck != false) && (keyUsageEncipherment))
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Subject-based fallback using the local clock; any exception in the class test is
                // swallowed and leaves the certificate rejected.
                if (xCert.NotAfter > DateTime.Now)
                {
                    X509Chain chain = new X509Chain();
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    if (chain.Build(xCert))
                    {
                        CertChainCheck = true;
                    }
                    else
                    {
                        MessageCode = "ED12";
                        Message = "Digital certificate chain not found.";
                        CertChainCheck = false;
                    }
                    try
                    {

                        if (ChkClassType.Contains("3") && (xCert.Subject.Contains("OU=Class III") || xCert.Subject.Contains("OU=Class 3")))
                        {
                            IsValidCertForEncOid = true;
                        }
                        else
                        {
                            if (requestNO != 0)
                            {
                                MessageCode = "ED14";
                                Message = "Digital certificate neither belong to class 3 or class 2.";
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
                    MessageCode = "ED15";
                    Message = "Digital Certificate has expired.";
                }
                if ((IsValidCertForEncOid) && (CertChainCheck != false))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the certificate properties.
        /// </summary>
        private void SetCertificateProperties()
        {
            // Reads everything from Signature, which must be non-null. The policy text is reduced
            // to the identifier after the first '=', joined onto one line and capped at 16
            // characters with Math.Min, so short identifiers do not throw here.
            string certPolicy = string.Empty;
            X509Extension ext = Signature.Extensions["2.5.29.32"];
            certPolicy = ext == null ? string.Empty : ext.Format(true);
            certPolicy = certPolicy.Trim(Path.GetInvalidPathChars());
            if (certPolicy.Contains("Policy Identifier="))
            {
                certPolicy = certPolicy.Substring(certPolicy.IndexOf("=") + 1, certPolicy.Length - 1 - certPolicy.IndexOf("="));
                certPolicy = certPolicy.Replace("\r\n", "").Trim();
                certPolicy = certPolicy.Substring(0, Math.Min(16, certPolicy.Length));
            }

            // Splits the subject on commas and takes the CN and O values. For example, "CN=Test
            // User, O=Example Org, C=XX" gives SubjectCN "Test User" and SubjectDN "Example Org".
            // The loop stops before the last part, and a comma inside a quoted value also splits
            // it.
            string[] subDetails;
            string subject = Signature.Subject;
            subDetails = subject.Split(',');
            for (int i = 0; i < subDetails.Length - 1; i++)
            {
                // A part containing "CN=" is tested first. "OU=" does not contain "O=", so
                // organisational units are not taken as SubjectDN.
                if (subDetails[i].Trim().Contains("CN="))
                {
                    SubjectCN = subDetails[i].Trim();
                    SubjectCN = SubjectCN.Replace("\"", "");
                    SubjectCN = SubjectCN.Substring(3, SubjectCN.Length - 3);
                }
                else if (subDetails[i].Trim().Contains("O="))
                {
                    SubjectDN = subDetails[i].Trim();
                    SubjectDN = SubjectDN.Replace("\"", "");
                    SubjectDN = SubjectDN.Substring(2, SubjectDN.Length - 2);
                }
            }
            OID = certPolicy.Trim();
            // Quotes are stripped from the subject and issuer text.
            CertSubject = Signature.Subject.Replace("\"", "");
            CertName = Signature.FriendlyName;
            CertSerialNo = Signature.SerialNumber;
            // CertPublicKey holds the whole DER certificate in Base64, not only the key;
            // GetCertFromPublicKey and TestCertificateByPublicKey accept exactly this form.
            CertPublicKey = Convert.ToBase64String(Signature.GetRawCertData());
            CertThumbPrint = Signature.Thumbprint;
            // The '/' and ':' in the custom format take the current culture's separators, so the
            // text can differ between machines.
            CertValidFrom = Signature.NotBefore.ToString("MM/dd/yyyy HH:mm:ss");
            CertValidTo = Signature.NotAfter.ToString("MM/dd/yyyy HH:mm:ss");
            CertVersion = Signature.Version;
            CertIssuer = Signature.Issuer.Replace("\"", "");
            CertEmailAddress = Signature.GetNameInfo(X509NameType.EmailName, false);
            CertIssuedTo = Signature.GetNameInfo(X509NameType.SimpleName, false);
            // CertIssuedFor receives the key-usage text, and CertClass receives the one-character
            // class from getCertificateClass, or an empty string.
            CertIssuedFor = getCertificateIssuedFor(Signature);
            CertClass = getCertificateClass(Signature);
        }

        /// <summary>
        /// Gets the certificate class.
        /// </summary>
        /// <param name="x509">The x509.</param>
        /// <returns>System.String.</returns>
        private string getCertificateClass(X509Certificate2 x509)
        {
            // Mirrors the two rules in the mandatory checks but returns the class digit instead of
            // a yes or no. Here the policy text keeps its line breaks and is cut to 20 characters,
            // not 16, before the last-dot step. Any exception, such as one caused by a missing
            // policy extension, leaves the result empty.
            string certClass = string.Empty;
            try
            {
                if ((x509.NotAfter > System.DateTime.Now) && (x509.SignatureAlgorithm.FriendlyName.Contains("256") == true))
                {
                    X509Extension ext = x509.Extensions["2.5.29.32"];
                    certClass = ext.Format(true);
                    if (!String.IsNullOrEmpty(certClass))
                    {
                        certClass = certClass.Trim(Path.GetInvalidPathChars());
                        if (certClass.Contains("Policy Identifier="))
                        {
                            certClass = certClass.Substring(certClass.IndexOf("=") + 1, certClass.Length - 1 - certClass.IndexOf("="));
                            certClass = certClass.Substring(0, 20);
                            certClass = certClass.Substring(0, certClass.LastIndexOf(".") + 2);
                            certClass = ReverseString(certClass);
                            certClass = certClass.Substring(0, 1);
                        }
                    }
                }
                else if (x509.NotAfter > System.DateTime.Now)
                {
                    // The subject rule gives "3" only when ChkClassType contains "3"; otherwise,
                    // and for an expired certificate, the result stays empty.
                    if (ChkClassType.Contains("3") && (x509.Subject.Contains("OU=Class III") || x509.Subject.Contains("OU=Class 3")))
                    {
                        certClass = "3";
                    }
                }
            }
            catch
            {
            }
            return certClass;
        }

        /// <summary>
        /// Gets the certificate issued for.
        /// </summary>
        /// <param name="x509">The x509.</param>
        /// <returns>System.String.</returns>
        private string getCertificateIssuedFor(X509Certificate2 x509)
        {
            try
            {
                // Returns the key-usage text with the characters listed by
                // Path.GetInvalidPathChars trimmed from both ends. A certificate without key usage
                // makes Format throw, which yields an empty string.
                X509Extension ext = x509.Extensions["2.5.29.15"];
                string issuedFor = ext.Format(true);
                issuedFor = issuedFor.Trim(Path.GetInvalidPathChars());

                return issuedFor;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Encrypts the any file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>System.String.</returns>
        public string EncryptAnyFile(string filePath)
        {
            // Encrypts a whole file to the certificate already held in Signature. Nothing is
            // selected here, so a call such as GetCertificate or GetCertFromPublicKey must come
            // first. The output goes to the same path plus ".pkcs7", so "report.txt" becomes
            // "report.txt.pkcs7", and an existing file there is replaced.
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                try
                {
                    X509Certificate2 cert;
                    if (Signature != null)
                        cert = Signature;
                    else
                    {
                        MessageCode = "ED16";
                        Message = "Certificate not found.";
                        return "e";
                    }
                    // A missing input file returns "e" without setting MessageCode or Message.
                    if (File.Exists(filePath))
                    {
                        // The whole file is held in memory, because EnvelopedCms takes its content
                        // as one array.
                        byte[] bytes = StreamFile(filePath);
                        byte[] encoded = EncryptMsg(bytes, cert);
                        filePath += ".pkcs7";
                        if (WriteFromBuffer(filePath, encoded))
                        {
                            return "Success";
                        }
                    }
                    else
                        return "e";
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    // Read, encryption and write errors all end here as ED99 with the exception
                    // text.
                    MessageCode = "ED99";
                    Message = "Error occured. Details: " + ex.Message;
                    return "e";
                }
            }
        }

        /// <summary>
        /// Streams the file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>System.Byte[].</returns>
        /// <exception cref="System.Exception"></exception>
        private byte[] StreamFile(string filename)
        {
            try
            {
                // Reads the file in one Read call sized to its length. A length above int.MaxValue
                // bytes makes Convert.ToInt32 throw, and that exception reaches the caller.
                FileStream objFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                byte[] objBytes = new byte[objFileStream.Length];
                objFileStream.Read(objBytes, 0, Convert.ToInt32(objFileStream.Length));
                objFileStream.Close();
                return (objBytes);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes from buffer.
        /// </summary>
        /// <param name="FilePath">The file path.</param>
        /// <param name="Buffer">The buffer.</param>
        /// <returns>System.Boolean.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool WriteFromBuffer(string FilePath, byte[] Buffer)
        {
            try
            {
                // FileMode.Create truncates an existing file or creates a new one. The method
                // returns true on success and otherwise rethrows, so callers see either true or an
                // exception.
                FileStream WriteStream = new FileStream(FilePath, FileMode.Create);
                WriteStream.Write(Buffer, 0, Buffer.Length);
                WriteStream.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Encrypts the any data.
        /// </summary>
        /// <returns>System.String.</returns>
        public string EncryptAnyData()
        {
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                // Content is encoded as UTF-16 little-endian, two bytes per char, so "AB" becomes
                // 41 00 42 00; DecryptAnyData decodes with the same encoding.
                UnicodeEncoding byteConverter = new UnicodeEncoding();

                // Selection follows GetCertificate's order but uses the AddressBook store for both
                // the dialog and the serial lookup. It does not assign ServerDate or ChkClassType,
                // so the dialog's checks use whatever an earlier call left there.
                if (ShowCertDialog)    //if show cert dialog is true for encryption
                {
                    if (!PromptForSignatureForEnc())
                        return "e";
                }
                else
                {
                    if (String.IsNullOrEmpty(SerialNo))
                    {
                        if (!PromptForSignatureForEnc())
                        {
                            MessageCode = "ED02";
                            Message = "There was some problem accessing digital certificate.";
                            return "e";
                        }
                    }
                    else
                    {
                        if (!GetEncryptionCertificateBySerialNo())
                        {
                            MessageCode = "ED03";
                            Message = "There was some problem in accessing the digital signature by serial number.";
                            return "e";
                        }
                    }
                }
                // The chosen certificate is copied to X509Cert, which the error messages here and
                // in the decrypt methods use to name the serial.
                if (Signature != null)
                    X509Cert = Signature;
                else
                {
                    MessageCode = "ED16";
                    Message = "Certificate not found.";
                    return "e";
                }
                byte[] bytes;
                try
                {
                    // A null Content makes GetBytes throw, and the catch reports that as ED18
                    // because X509Cert is already set.
                    byte[] bytesToBeEncrypted = byteConverter.GetBytes(Content);
                    bytes = EncryptMsg(bytesToBeEncrypted, X509Cert);
                    // The envelope is stored as Base64 in EncryptedData, and
                    // SetCertificateProperties runs only after encryption succeeds.
                    EncryptedData = Convert.ToBase64String(bytes);
                    SetCertificateProperties();
                    MessageCode = "ED17";
                    Message = "Data encrypted successfully.";
                    return "Success";
                }
                catch (Exception ex)
                {
                    if (X509Cert != null)
                    {
                        MessageCode = "ED18";
                        Message = "Make sure certificate with Serial No. " + X509Cert.SerialNumber + " is installed. " + ex.Message;
                    }
                    else
                    {
                        MessageCode = "ED19";
                        Message = "Encryption failed. Details : " + ex.Message;
                    }

                    byteConverter = null;
                    bytes = null;
                    return "e";
                }
                finally
                {
                    byteConverter = null;
                    bytes = null;
                }
            }
        }

        /// <summary>
        /// Maps the encryption certificate.
        /// </summary>
        /// <returns>System.String.</returns>
        public string MapEncryptionCertificate()
        {

            // Follows the same flow as GetCertificate but over the personal My store with a
            // private key required, then encrypts Content to that certificate into
            // EncryptedData11. The recipient is the user's own certificate, so
            // DecryptAnyData_Supplier can open the result wherever the matching private key is
            // installed.
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                // As in GetCertificate, ServerDate and ChkClassType are set before the prompt
                // because the mapping checks read them.
                if (!String.IsNullOrEmpty(CDate))
                {
                    try
                    {
                        ServerDate = DateTime.ParseExact(CDate, "dd/MM/yyyy", format);
                    }
                    catch
                    {
                        ServerDate = DateTime.Now;
                    }
                }
                else
                    ServerDate = DateTime.Now;
                ChkClassType = "3";
                ChkChain = true;
                if (ShowCertDialog)
                {
                    // PromptForSignatureForMapping can return true with Signature cleared when no
                    // certificate qualifies; the null test below catches that case.
                    if (!PromptForSignatureForMapping())
                        return "e";
                }
                else
                {
                    if (String.IsNullOrEmpty(SerialNo))
                    {
                        if (!PromptForSignatureForMapping())
                        {
                            MessageCode = "ED02";
                            Message = "There was some problem accessing digital certificate.";
                            return "e";
                        }
                    }
                    else
                    {
                        if (!GetCertificateBySerialNo())
                        {
                            MessageCode = "ED03";
                            Message = "There was some problem in accessing the digital signature by serial number.";
                            return "e";
                        }
                    }
                }
                if (Signature != null)
                {
                    // Dates are rechecked against the local clock and HasPrivateKey is tested
                    // again, clearing Signature on either failure. ED20 matters mainly on the
                    // serial-number path, which skipped the mandatory checks.
                    if ((Signature.NotAfter < DateTime.Now)
                        || (Signature.NotBefore > DateTime.Now))
                    {
                        MessageCode = "ED04";
                        Message = "Certificate date is not valid and can not be used.";
                        Signature = null;
                        return "e";
                    }
                    else if (Signature.HasPrivateKey != true)
                    {
                        MessageCode = "ED20";
                        Message = "Certificate does not have private key.";
                        Signature = null;
                        return "e";
                    }
                    else
                    {
                        SetCertificateProperties();
                        if (Signature != null)
                            X509Cert = Signature;
                        else
                        {
                            MessageCode = "ED16";
                            Message = "Certificate not found.";
                            return "e";
                        }
                        // This encryption step has no try block, so a failure in GetBytes or
                        // EncryptMsg reaches the caller as an exception instead of becoming a
                        // code.
                        UnicodeEncoding byteConverter = new UnicodeEncoding();
                        byte[] bytes;
                        byte[] bytesToBeEncrypted = byteConverter.GetBytes(Content);
                        bytes = EncryptMsg(bytesToBeEncrypted, X509Cert);
                        EncryptedData11 = Convert.ToBase64String(bytes);
                        MessageCode = "ED17";
                        Message = "Data encrypted successfully.";
                        return "Success";
                    }
                }
                else
                    return "e";
            }
        }

        /// <summary>
        /// Encrypts the MSG.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="recipientCert">The recipient cert.</param>
        /// <returns>System.Byte[].</returns>
        private byte[] EncryptMsg(byte[] msg, X509Certificate2 recipientCert)
        {
            // Wraps msg as CMS data content and encrypts it for one recipient identified by issuer
            // and serial number, using the library's default content-encryption algorithm.
            // DecryptMsg casts the recipient identifier to X509IssuerSerial, so changing the
            // identifier type here would break decryption of new envelopes.
            ContentInfo contentInfo = new ContentInfo(msg);
            EnvelopedCms envCms = new EnvelopedCms(contentInfo);
            CmsRecipient recip = new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, recipientCert);
            envCms.Encrypt(recip);
            return envCms.Encode();
        }

        /// <summary>
        /// Decrypts the any file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>System.String.</returns>
        public string DecryptAnyFile(string filePath)
        {
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                try
                {
                    // Only names ending in ".pkcs7" are accepted. The output path removes every
                    // ".pkcs7" occurrence, so "report.txt.pkcs7" is written back to "report.txt",
                    // replacing any file there.
                    if (!filePath.EndsWith(".pkcs7"))
                    {
                        MessageCode = "ED28";
                        Message = "The encrypted file name must end with .pkcs7.";
                        return "e";
                    }
                    byte[] bytes = ReadFully(filePath);
                    byte[] bytesDecoded = DecryptMsg(bytes);
                    if (WriteFromBuffer(filePath.Replace(".pkcs7", string.Empty), bytesDecoded))
                    {
                        MessageCode = "ED01";
                        Message = "File decrypted successfully and saved at " + filePath.Replace(".pkcs7", string.Empty) + ".";
                        return "Success";
                    }
                }
                catch (Exception e)
                {
                    // Read, decrypt and write failures, including a missing recipient certificate,
                    // are reported as ED21 with the exception text.
                    MessageCode = "ED21";
                    Message = "An unknown exception occured. Details: " + e.Message;
                    return "e";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the fully.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>System.Byte[].</returns>
        /// <exception cref="System.Exception"></exception>
        private static byte[] ReadFully(string input)
        {
            try
            {
                // FileMode.Open without an access argument opens the file for reading and writing,
                // so the file must be writable. Bytes are then copied one at a time through
                // BinaryReader.
                FileStream fs = new FileStream(input, FileMode.Open);
                BinaryReader reader = new BinaryReader(fs);
                byte[] buffer = new byte[fs.Length];
                for (Int64 b = 0; b < fs.Length; ++b)
                    buffer[b] = reader.ReadByte();
                fs.Close();
                reader.Close();
                return buffer;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Decrypts the any data.
        /// </summary>
        /// <returns>System.String.</returns>
        public string DecryptAnyData()
        {
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                // Reverses EncryptAnyData: the Base64 text in EncryptedData is decoded, opened
                // with DecryptMsg and read as UTF-16, and any '\0' characters are removed from
                // Content.
                Encoding encoder = Encoding.Unicode;
                byte[] bytesDecoded;
                try
                {
                    bytesDecoded = Convert.FromBase64String(EncryptedData);
                    byte[] bytes = DecryptMsg(bytesDecoded);
                    Content = encoder.GetString(bytes).Replace("\0", string.Empty);
                    MessageCode = "ED22";
                    Message = "Content Decrypted Successfully.";
                    return "Success";
                }
                catch (Exception ex)
                {
                    // X509Cert is set only by EncryptAnyData or MapEncryptionCertificate. On a
                    // fresh instance failures therefore report ED23; otherwise they report ED18
                    // with the serial last used for encryption.
                    if (X509Cert != null)
                    {
                        MessageCode = "ED18";
                        Message = "Make sure certificate with Serial No. " + X509Cert.SerialNumber + " is installed. " + ex.Message;
                    }
                    else
                    {
                        MessageCode = "ED23";
                        Message = "Decryption failed. Details : " + ex.Message;
                    }

                    bytesDecoded = null;
                    // Failure here returns "Error", not the "e" used by the encrypt methods.
                    return "Error";
                }
                finally
                {
                    bytesDecoded = null;
                }
            }

        }

        /// <summary>
        /// Decrypts the any data_ supplier.
        /// </summary>
        /// <returns>System.String.</returns>
        public string DecryptAnyData_Supplier()
        {
            DateTime compareDate = DateTime.ParseExact(dateRestrictiion, "dd/MM/yyyy", format);
            if (System.DateTime.Now > compareDate)
            {
                MessageCode = "ED01";
                Message = "Component expired please obtain New licence, Contact Northwind Labs.";
                return "e";
            }
            else
            {
                Encoding encoder = Encoding.Unicode;
                byte[] bytesDecoded;
                try
                {
                    // Identical to DecryptAnyData except that the envelope comes from
                    // EncryptedData11, which MapEncryptionCertificate fills.
                    bytesDecoded = Convert.FromBase64String(EncryptedData11);
                    byte[] bytes = DecryptMsg(bytesDecoded);
                    Content = encoder.GetString(bytes).Replace("\0", string.Empty);
                    MessageCode = "ED22";
                    Message = "Content Decrypted Successfully.";
                    return "Success";
                }
                catch (Exception ex)
                {
                    if (X509Cert != null)
                    {
                        MessageCode = "ED18";
                        Message = "Make sure certificate with Serial No. " + X509Cert.SerialNumber + " is installed. " + ex.Message;
                    }
                    else
                    {
                        MessageCode = "ED23";
                        Message = "Decryption failed. Details : " + ex.Message;
                    }

                    bytesDecoded = null;
                    return "Error";
                }
                finally
                {
                    bytesDecoded = null;
                }
            }

        }

        /// <summary>
        /// Decrypts the MSG.
        /// </summary>
        /// <param name="encodedEnvelopedCms">The encoded enveloped CMS.</param>
        /// <returns>System.Byte[].</returns>
        private byte[] DecryptMsg(byte[] encodedEnvelopedCms)
        {
            try
            {
                // Decodes the envelope and takes its first recipient. Only that recipient's serial
                // number is used to find the certificate in the My store; the issuer is not
                // compared.
                EnvelopedCms envCms = new EnvelopedCms();
                envCms.Decode(encodedEnvelopedCms);
                X509IssuerSerial ris = (X509IssuerSerial)envCms.RecipientInfos[0].RecipientIdentifier.Value;
                string serial = ris.SerialNumber;

                // The lookup replaces Signature, or sets it to null when nothing matches, and
                // refreshes the Cert* properties. ED25 and the missing-private-key message are
                // only recorded: decryption is still attempted, and its exception reaches the
                // caller, whose catch overwrites MessageCode and Message.
                if (!GetCertificateBySerialNo(serial))
                {
                    MessageCode = "ED25";
                    Message = "Certificate not found. Unable to decrypt.";
                }

                if ((Signature != null) && !Signature.HasPrivateKey)
                {
                    MessageCode = "00";
                    Message = "Certificate found but can not decrypt. Private key missing.";
                }

                // Passes Signature as the extra certificate collection searched for the private
                // key of the first recipient; the decrypted bytes come back from
                // ContentInfo.Content.
                envCms.Decrypt(envCms.RecipientInfos[0], new X509Certificate2Collection(Signature));
                return envCms.ContentInfo.Content;
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Gets the certificate by serial no.
        /// </summary>
        /// <param name="srNo">The sr no.</param>
        /// <returns>System.Boolean.</returns>
        /// <exception cref="System.Exception"></exception>
        private bool GetCertificateBySerialNo(string srNo)
        {
            X509Store store = null;
            X509Certificate2Collection collection = null;
            try
            {
                // Unlike the parameterless overload, this one ignores AllowOnly and opens the My
                // store read-only. It clears Signature when no certificate matches and refreshes
                // the Cert* properties when one does.
                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                collection = store.Certificates.Find(X509FindType.FindBySerialNumber, srNo.Trim().ToUpper(), false);

                if (collection.Count > 0)
                {
                    Signature = collection[0];
                }
                else
                {
                    Signature = null;
                }
                if (Signature != null)
                {
                    SetCertificateProperties();
                }
                return Signature != null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                store = null;
                collection = null;
            }
        }

        /// <summary>
        /// Reverses the string.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>System.String.</returns>
        private static string ReverseString(string s)
        {
            // Used by the policy parsers so that taking the first character yields the last
            // character of the truncated identifier.
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Generates a Hash using SHA1 algorithm.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>System.String.</returns>
        public string GenerateHash(string data)
        {
            // Hashes the text's bytes in Encoding.Default, so for non-ASCII text the result
            // depends on the runtime's default encoding. Each of the 20 SHA-1 bytes is appended as
            // an unpadded decimal number with no separator, so 0x0A followed by 0xFF gives
            // "10255", and the output is between 20 and 60 characters long.
            System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
            byte[] hashData = sha1.ComputeHash(System.Text.Encoding.Default.GetBytes(data));
            System.Text.StringBuilder returnValue = new System.Text.StringBuilder();
            for (int i = 0; i < hashData.Length; i++)
            {
                returnValue.Append(hashData[i].ToString());
            }
            return returnValue.ToString();
        }



        // End Hash

        /// <summary>
        /// Initializes the key.
        /// </summary>
        /// <param name="strKey">The string key.</param>
        /// <returns>System.Boolean.</returns>
        private static bool InitKey(string strKey)
        {
            try
            {
                // Derives an 8-byte key and an 8-byte IV from the SHA-1 hash of strKey's ASCII
                // bytes: hash bytes 0 to 7 go into m_Key, 8 to 15 into m_IV, and 16 to 19 are not
                // used. Both arrays are static, so every instance shares the last key set.
                // Characters outside ASCII become '?', and a null strKey throws inside the try,
                // which returns false.
                byte[] cbKey = new byte[strKey.Length];
                System.Text.ASCIIEncoding b = new System.Text.ASCIIEncoding();
                b.GetBytes(strKey, 0, strKey.Length, cbKey, 0);
                System.Security.Cryptography.SHA1CryptoServiceProvider crypt = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                byte[] bytHash = crypt.ComputeHash(cbKey);
                int Count = 0;
                for (Count = 0; Count < 8; Count++)
                    m_Key[Count] = bytHash[Count];
                for (Count = 8; Count < 16; Count++)
                    m_IV[Count - 8] = bytHash[Count];
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Encrypts the any data on symmetric basis.
        /// </summary>
        /// <returns>System.String.</returns>
        public string EncryptAnyDataSym()
        {
            try
            {
                // Clears both message properties first so text from an earlier call does not
                // remain; the exception handler appends to Message rather than replacing it.
                Message = "";
                MessageCode = "";
                string encrypteddata = "";
                // The work is delegated to clsDecryption. cse is set to 0 here and to 1 in
                // DecryptAnyDataSym before the call, and the third argument is an empty string in
                // both.
                ServerDecryption.clsDecryption objsymm = new ServerDecryption.clsDecryption();
                // Only an exactly empty string is rejected here; a null StrData or StrKey is
                // passed on to EncDataSym.
                if (StrData == "")
                {
                    MessageCode = "ED25";
                    Message = "Error. Please enter data.";
                    return "Error";
                }
                if (StrKey == "")
                {
                    MessageCode = "ED26";
                    Message = "Error. Please enter key.";
                    return "Error";
                }
                objsymm.cse = 0;
                encrypteddata = objsymm.EncDataSym(StrData, StrKey, "");
                return encrypteddata;
            }
            catch (Exception e)
            {
                Message += e.Message + " Error in symmetric encryption";
                return "e";
            }
        }

        /// <summary>
        /// Decrypts the any data on symmetric basis.
        /// </summary>
        /// <returns>System.String.</returns>
        public string DecryptAnyDataSym()
        {
            // Has no exception handler, so any exception from clsDecryption reaches the caller.
            // The input checks mirror EncryptAnyDataSym, with ED27 for missing data.
            string decrypteddata;
            ServerDecryption.clsDecryption objsymmdec = new ServerDecryption.clsDecryption();
            if (StrData == "")
            {
                MessageCode = "ED27";
                Message = "Error. Please enter hash.";
                return "Error";
            }
            else if (StrKey == "")
            {
                MessageCode = "ED26";
                Message = "Error. Please enter key.";
                return "Error";
            }
            else
            {
                objsymmdec.cse = 1;
                decrypteddata = objsymmdec.DecDataSym(StrData, StrKey, "");
                return decrypteddata;
            }
        }
    }

}
