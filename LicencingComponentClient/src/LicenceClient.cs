/*
 * Decides whether the stored licence for one product and version is valid on this machine. The
 * constructor loads an RSA public key, opens a LicenceDataRepository and derives a host ID from
 * hardware serial numbers. CheckLicence verifies the stored signature against that key, the
 * product, version and host ID, then checks trial expiry, and asks the server through HTTPClient
 * when the licence requires an online check. ImportLicenceFile writes a new licence into the
 * repository and runs the same check. The signed text includes the host ID, so a licence signed on
 * another machine's hardware values does not verify here.
 */
using System;
using System.Management;

namespace LicencingComponent.Client
{
    using Protocol;

    public delegate int ChangeRegCallbackType(ref string username, ref string password);

    public partial class LicenceClient : IDisposable
    {
        /// <summary>
        /// Holds the public key built in the constructor; null means the key could not be loaded,
        /// and CheckLicence then always returns RS_WRONG_LICENCE_KEY.
        /// </summary>
        private System.Security.Cryptography.RSACryptoServiceProvider _cryptoProvider;
        private System.Security.Cryptography.RSACryptoServiceProvider _publicKey;

        private ChangeRegCallbackType _callback;

        private int _productID;
        private int _versionID;
        private string _hostID;

        private HTTPClient _httpClient;
        private LicenceDataRepository _licenceData;

        public LicenceClient(string publicKey,
                                string keyExponent,
                                int productID,
                                int versionID,
                                string storageLocation,
                                bool currentUserOnly,
                                string serverName,
                                int serverPort,
                                string requestPage)
        {
            _callback = null;

            _productID = productID;
            _versionID = versionID;

            _httpClient = new HTTPClient(serverName,
                                        serverPort,
                                        requestPage);
            _licenceData = new LicenceDataRepository(storageLocation,
                                            currentUserOnly);

            // Places the modulus and exponent into the XML form that FromXmlString reads, so both
            // must already be in the Base64 text that format uses.
            try
            {
                // create public key from provided parameters
                string publicKeyXML = @"<RSAKeyValue><Modulus>" + publicKey 
                                    + @"</Modulus><Exponent>" + keyExponent 
                                    + @"</Exponent></RSAKeyValue>";
                // FromXmlString replaces the key created by the 1024-bit constructor with the
                // supplied public key.
                _cryptoProvider = new System.Security.Cryptography.RSACryptoServiceProvider(1024);
                _cryptoProvider.FromXmlString(publicKeyXML);
                _publicKey = null;
            }
            catch (Exception)
            {
                _cryptoProvider = null;
                _publicKey = null;

                // Returning here skips CalculateHostID, so _hostID stays null; CheckLicence tests
                // _cryptoProvider before it calls VerifySignature, so that null is never reached.
                return;
            }

            _hostID = CalculateHostID();
        }

        private void ClearCryptoProvider()
        {
            if (_cryptoProvider != null)
            {
                _cryptoProvider.Clear();
            }
        }

        public ResponseStatus ImportLicenceFile(LicenceFile file)
        {
            // Each Store call updates the cached value only when its registry write succeeds, so
            // after a failed write CheckLicence judges the value stored earlier.
            _licenceData.StoreLicenceKey(file.GetLicenceKey());
            _licenceData.StoreSignature(file.GetSignature());
            _licenceData.StoreOnlineCheckFlag(file.GetOnlineLicenceChecking());
            _licenceData.StoreTrialPeriod(file.GetTrialTime());
            _licenceData.StoreRegistrationDate(file.GetDate());
            _licenceData.StoreLicenceType(file.GetLicenceType());

            return CheckLicence();
        }

        public ResponseStatus CheckLicence()
        {
            // Order matters: the null-provider test comes before VerifySignature, and the
            // registration date and licence type are checked here because VerifySignature checks
            // only the other four fields.
            if (!_licenceData.IsRegistrationDateStored() || !_licenceData.IsLicenceTypeStored() ||
                    _cryptoProvider == null || !VerifySignature())
            {
                return ResponseStatus.RS_WRONG_LICENCE_KEY;
            }
            // Expiry is tested only after the signature holds, so changed trial values fail as
            // RS_WRONG_LICENCE_KEY before any expiry test.
            if (_licenceData.IsExpired())
            {
                return ResponseStatus.RS_LICENCE_EXPIRED;
            }
            if (_licenceData.GetOnlineCheckFlag())
            {
                // Sends the stored key with the product, version and host ID; the server's status
                // becomes the result, so a refusal from the server overrides a locally valid
                // licence.
                ResponseMessage response = _httpClient.SendRequest(new CheckLicenceRequestMessage(
                    new LicenceRequestInfo(_licenceData.GetStoredLicenceKey(), _productID, _versionID, _hostID)));
                if (response == null)
                {
                    return ResponseStatus.RS_UNKNOWN_ERROR;
                }
                return response.GetStatus();
            }
            return ResponseStatus.RS_OK;
        }

        public string GetHostID()
        {
            return _hostID;
        }

        public ChangeRegCallbackType GetChangeRegistrationCallback()
        {
            return _callback;
        }

        public void SetChangeRegistrationCallback(ChangeRegCallbackType callback)
        {
            _callback = callback;
        }

        public HTTPClient GetHTTPCilent()
        {
            return _httpClient;
        }

        // 'private' members
        private string CalculateHostID()
        {
            string id = String.Empty;

            ManagementScope wmiSource;

            try
            {
                // connect to local wmi provider
                wmiSource = new ManagementScope(@"\\.\ROOT\CIMV2");
                wmiSource.Connect();
            }
            catch (Exception)
            {
                // on any error return empty string
                return "";
            }

            // Joins four hardware lines with CRLF; their order and separators are part of the
            // hashed text, so changing either changes every host ID and makes existing signatures
            // fail.
            id += GetHardwareID(@"Win32_BaseBoard", "SerialNumber", "Product", wmiSource);
            id += "\r\n";

            id += GetHardwareID(@"Win32_BIOS", "SerialNumber", "Version", wmiSource);
            id += "\r\n";

            id += GetHardwareID(@"Win32_DiskDrive", "SerialNumber", "Model", wmiSource);
            id += "\r\n";

            id += GetHardwareID(@"Win32_Processor", "ProcessorID", "Name", wmiSource);

            System.Security.Cryptography.SHA1CryptoServiceProvider sha =
                new System.Security.Cryptography.SHA1CryptoServiceProvider();

            // Hashes the UTF-16 bytes with SHA1 and stores the Base64 text of the hash in id, so
            // the result does not depend on how long the hardware strings were.
            byte[] hashValue = sha.ComputeHash(System.Text.Encoding.Unicode.GetBytes(id));
            Base64.Encode(hashValue, hashValue.Length, ref id);
            sha.Clear();

            return id;
        }

        /// <summary>
        /// Builds the WQL query "SELECT valueName,altValueName FROM component" and appends one
        /// value for each matching instance, for example one for each disk drive.
        /// </summary>
        private string GetHardwareID(string component,
                                    string valueName,
                                    string altValueName,
                                    ManagementScope wmiProvider)
        {
            string query = "SELECT ";
            
            query += valueName;
            query += ",";
            query += altValueName;
            query += " FROM ";
            query += component;

            string id = String.Empty;

            try
            {
                ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(wmiProvider, new ObjectQuery(query));
                ManagementObjectCollection matches = wmiSearcher.Get();

                foreach (ManagementObject obj in matches)
                {
                    string value;

                    value = (string)obj[valueName];
                    // A primary value shorter than five characters is replaced by the alternative
                    // property; for example, a board serial of "0" contributes its Product name
                    // instead.
                    if (value.Length < 5)
                    {
                        id += (string)obj[altValueName];
                    }
                    else
                    {
                        id += value;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception, such as one raised by a missing property value, ends the scan and the
            // text gathered so far is returned; if the query itself fails the result is empty.
            return id;
        }

        /// <summary>
        /// Rebuilds the signed text from cached licence data plus this client's product, version
        /// and host ID, then checks the stored Base64 signature against it using SHA1 and the RSA
        /// public key.
        /// </summary>
        private bool VerifySignature()
        {
            System.Text.StringBuilder buffer;
            LicenceDataRepository licenceData = _licenceData;

            // The registration date and licence type are checked by CheckLicence before this
            // method runs.
            if (licenceData.IsLicenceKeyStored() &&
                    licenceData.IsOnlineCheckFlagStored() &&
                        licenceData.IsTrialPeriodStored() &&
                            licenceData.IsSignatureStored())
            {
                // initialize buffer
                string regDate = licenceData.GetRegistrationDate();
                string licenceKey = licenceData.GetStoredLicenceKey();
                string signature = licenceData.GetStoredSignature();

                // prepare data for signature calculation
                buffer = new System.Text.StringBuilder(_hostID.Length
                                                         + regDate.Length
                                                         + licenceKey.Length
                                                         + 30); // extra preventive space
                // Example: key "K", product 3, version 2, host "H", online check on, trial 30,
                // date "D" and type 1 give "K32HT30D1"; numbers are added as decimal text with no
                // separators, so the field order must match the signed text exactly.
                buffer.Append(licenceKey);
                buffer.Append(_productID);
                buffer.Append(_versionID);
                buffer.Append(_hostID);

                string ct;
                if (_licenceData.GetOnlineCheckFlag())
                {
                    ct = "T";
                }
                else
                {
                    ct = "F";
                }
                buffer.Append(ct);

                int tp = _licenceData.GetTrialPeriod();
                buffer.Append(tp);

                buffer.Append(_licenceData.GetRegistrationDate());

                int lt = _licenceData.GetLicenceType();
                buffer.Append(lt);

                System.Security.Cryptography.SHA1CryptoServiceProvider sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                byte[] dataToVerify = null;
                try
                {
                    // If Base64.Decode or VerifyData throws on a malformed signature, the licence
                    // counts as not verified.
                    Base64.Decode(signature, signature.Length, ref dataToVerify);
                    // Encoding.Unicode is UTF-16 little-endian, the same encoding used for the
                    // host ID hash.
                    bool result = _cryptoProvider.VerifyData(System.Text.Encoding.Unicode.GetBytes(buffer.ToString()), sha, dataToVerify);
                    sha.Clear();
                    return result;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When disposing is true, clears the RSA provider and its key; when false, nothing is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources.
                if (_cryptoProvider != null)
                {
                    _cryptoProvider.Clear();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Prevent GC from calling Finalize(), because Dispose() was
            // previously called.
            GC.SuppressFinalize(this);
        }
    }
}
