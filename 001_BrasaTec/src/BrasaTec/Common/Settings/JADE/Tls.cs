using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using BrasaTec.Common.Crypto;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.FileIO.JadeServer;
using BrasaTec.Common.UI;
using static BrasaTec.Common.Settings.CertUtil;

namespace BrasaTec.Common.Settings.JADE
{
    /// <summary>
    /// Jade thin client and Jade server Transport Layer Security (TLS).
    /// </summary>
    public class Tls : NotifyPropertyChangedBase
    {
        internal static readonly Tls _instance;

        #region Constructors
        static Tls()
        {
            // The parameterless constructor runs ReloadAll, so the first access to Tls reads the
            // INI file and may write to it, for example the SSLMethod default and the path
            // entries.
            _instance = new Tls();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// It provides access to singleton instance.
        /// </summary>
        public static Tls Instance => _instance;
        #endregion Properties JADE instance



        /// <summary>
        /// It publishes default file location for CA pem base path.
        /// </summary>
        public string DefaultCaCertPemFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultCaCertPemFilename);

        /// <summary>
        /// It Loads the CA PEM file details.
        /// <para>Process logic:</para>
        /// <value>
        /// <para>* Read INI setting.</para>
        /// <para>* Validate CA cert PEM file.</para>
        /// <para>* Notify changes.</para>
        /// </value>
        /// </summary>
        public void LoadCaDetails() { LoadCaCertificateDetails(); }

        /// <summary>
        /// It indicates whether the CA certificate PEM file exists.
        /// </summary>
        public bool HasCaPem => IoUtil.CheckExistsFile(CaCertPemFilePath);

        /// <summary>
        /// It indicates whether the CA certificate PFX file exists.
        /// </summary>
        public bool HasCaPfx => IoUtil.CheckExistsFile(CaCertPfxFilePath);

        /// <summary>
        /// It indicates whether the CA certificate CRT file exists.
        /// </summary>
        public bool HasCaCrt => IoUtil.CheckExistsFile(CaCertCrtFilePath);

        /// <summary>
        /// It indicates whether this certificate is in the 'my' certificate store.
        /// </summary>
        public bool CaCertInMyStore => IsInCertificateStoreMy(CaCertificate);

        /// <summary>
        /// It indicates whether this certificate is in the 'Trusted Roots' certificate store.
        /// </summary>
        public bool CaCertInTrustedRootsStore => IsInCertificateStoreTrustedRoots(CaCertificate);

        /// <summary>
        /// It indicates whether the CA certificate has valid date/time.
        /// </summary>
        public bool CaCertIsValidDateTime { get; set; }

        /// <summary>
        /// It indicates whether the CA certificate is verified.
        /// </summary>
        public bool CaCertIsVerified { get; set; }

        /// <summary>
        /// It indicates whether the CA certificate has valid date/time and is verified.
        /// <para>A valid and verified certificate evaluates to true.</para>
        /// <para>An invalid and not verified certificate evaluates to false.</para>
        /// </summary>
        public bool CaCertIsValidAndVerified { get; set; }

        /// <summary>
        /// It publishes default file location for CA PFX base path.
        /// </summary>
        public string CaCertPfxFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultCaCertPfxFilename);

        /// <summary>
        /// It publishes default file location for CA CRT base path.
        /// </summary>
        public string CaCertCrtFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultCaCertCrtFilename);

        /// <summary>
        /// It is used to get/set file location for CA PEM base path.
        /// </summary>
        public string CaCertPemFilePath
        {
            get => _caCertPemFilePath;
            set
            {
                // CheckPropertyChanged returns false for an unchanged value, so the INI is written
                // only on a real change. A path to a missing file is stored in memory but written
                // to the INI as an empty string.
                if (!CheckPropertyChanged(nameof(CaCertPemFilePath), ref _caCertPemFilePath, ref value, false))
                    return;
                // set value in ini only if the file exists
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLCertificateAuthorityFile", CertFileExists(_caCertPemFilePath) ? _caCertPemFilePath : "", _jadeIniPath);
                RaiseEventPropertyChanged(nameof(CaCertPemFilePath));
            }
        }
        internal string _caCertPemFilePath = "";

        /// <summary>
        /// Certificate details publish start
        /// </summary>
        public CertificateDetails CaCertificate = new CertificateDetails();

        /// <summary>
        /// It Loads the CA certificate details from the CA pem file.
        /// <para>Process logic:</para>
        /// <value>
        /// <para>* Read INI setting.</para>
        /// <para>* Validate CA certificate pem file.</para>
        /// <para>* Notify changes.</para>
        /// </value>
        /// </summary>
        public void LoadCaCertificateDetails()
        {
            // Assigned to the field directly, bypassing the setter. Loading therefore never
            // rewrites the INI entry, which the setter would blank when the file is missing. The
            // change notification is raised below instead.
            _caCertPemFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeAppServer, "SSLCertificateAuthorityFile", "", _jadeIniPath);

            CaCertificate = new CertificateDetails();
            var path = JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, CaCertPfxFilePath);
            if (!string.IsNullOrEmpty(CaCertPfxFilePath) && IoUtil.Exists(path))
            {
                CaCertificate.LoadCertificate(path, TlsBrasaTec.Instance.CaPfxPassword);
                // The validity flags are updated only when the PFX file exists. Otherwise they
                // keep the values from any earlier load.
                CaCertIsValidDateTime = CaCertificate.IsValidDate;
                CaCertIsVerified = CaCertificate.IsVerified;
                CaCertIsValidAndVerified = CaCertIsValidDateTime && CaCertIsVerified;
            }
            // The derived properties (store presence, file existence) are computed on read, so the
            // notifications tell bindings to read them again after the reload.
            RaiseEventPropertyChanged(nameof(CaCertPemFilePath));
            RaiseEventPropertyChanged(nameof(CertificateDetails));
            RaiseEventPropertyChanged(nameof(CertificateLoaded));
            RaiseEventPropertyChanged(nameof(CaCertInMyStore));
            RaiseEventPropertyChanged(nameof(CaCertInTrustedRootsStore));
            RaiseEventPropertyChanged(nameof(HasCaPem));
            RaiseEventPropertyChanged(nameof(HasCaPfx));
            RaiseEventPropertyChanged(nameof(HasCaCrt));
        }

        /// <summary>
        /// It shows  the X509 certificate.
        /// </summary>
        public void ShowCaCertificateDetails()
        {
            // The null-conditional guards a field that callers can set to null.
            CaCertificate?.ShowX509Certificate2UI();
        }

        #region Client file deference
        /// <summary>
        /// PEM file name without path.
        /// </summary>
        public string ClientPemFilename => ClientCertPemFilePath.GetFileName() ?? string.Empty;

        /// <summary>
        /// It publishes default file location for client pem base path.
        /// </summary>
        public string DefaultClientCertPemFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultClientCertPemFilename);

        /// <summary>
        /// It indicates whether the certificate has valid date/time.
        /// </summary>
        public bool ClientCertIsValidDateTime { get; set; }

        /// <summary>
        /// It indicates whether the certificate is verified.
        /// </summary>
        public bool ClientCertIsVerified { get; set; }

        /// <summary>
        /// It indicates whether the certificate has valid date/time and is verified.
        /// <para>A valid and verified certificate evaluates to true.</para>
        /// <para>An invalid and not verified certificate evaluates to false.</para>
        /// </summary>
        public bool ClientCertIsValidAndVerified { get; set; }

        /// <summary>
        /// It Loads the client details.
        /// <para>Process logic:</para>
        /// <value>
        /// <para>* Read INI settings.</para>
        /// <para>* Validate cert pem and pem key files.</para>
        /// <para>* Merge cert pem and pem key files.</para>
        /// <para>* Initialize the INI, if empty.</para>
        /// <para>* Notify changes.</para>
        /// </value>
        /// </summary>
        public void LoadClientDetails()
        {
            // The setter writes both the app server and thin client sections. A value read here
            // that differs from the current one, including the one just read in LoadServerDetails,
            // is therefore written back into both sections.
            RpcEncryptionEnabled = IniStatic.IniReadValue<bool>(JADEIniNames.SectionJadeThinClient, "RPCEncryptionEnabled", false, _jadeIniPath);

            // The default is written first so the key is present in the INI file even if the value
            // is never changed afterwards.
            if (IniStatic.IniIsEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", _jadeIniPath))
            {
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", "<default>", _jadeIniPath);
            }
            // The thin client section takes the app server's method read in LoadServerDetails, so a
            // differing client entry never replaces the server's.
            IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", TlsMethod, _jadeIniPath);

            // The key path defaults to the certificate PEM path, because after a merge one file
            // holds both the certificate and the key.
            ClientCertPemFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateFile", DefaultClientCertPemFilePath, _jadeIniPath);
            ClientCertPemKeyFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", DefaultClientCertPemFilePath, _jadeIniPath);

            // When both paths are default or empty, the copy and merge steps are skipped and the
            // default file is used as it is.
            if (!(ClientPemFilePathIsDefault && ClientPemKeyFilePathIsDefault))
            {

                // copy if needed
                if (ClientCertPemFilePath.CheckExistsFile() && !DefaultClientCertPemFilePath.CheckExistsFile())
                {
                    string errorMessage;
                    // Overwrite is false, and the copy runs only when the default file is absent,
                    // so an existing default file is never replaced. On failure the error message
                    // is dropped and the configured path is kept.
                    if (IoUtil.CopyFile(ClientCertPemFilePath, DefaultClientCertPemFilePath, false, out errorMessage))
                    {
                        // Going through the setter means the INI entry is rewritten to the default
                        // path, subject to the setter's SslRemoteVerify and existence checks.
                        ClientCertPemFilePath = DefaultClientCertPemFilePath;
                    }
                }
                // merge with "Private Key"
                if (ClientCertPemKeyFilePath.CheckExistsFile() && !ClientCertPemFilePath.EqualsI(ClientCertPemKeyFilePath))
                {
                    var certPem = ClientCertPemFilePath.FileContentsAsString();
                    var certPemKey = ClientCertPemKeyFilePath.FileContentsAsString();
                    // append key to cert file
                    if (!certPem.ContainsI("PRIVATE KEY"))
                    {
                        // The key text is appended to whatever file ClientCertPemFilePath points
                        // to at this step. That is the default copy when the copy above succeeded,
                        // and otherwise the configured file itself. The leading CRLF keeps the
                        // key's BEGIN line off the certificate's last line: a file ending in
                        // "-----END CERTIFICATE-----" with no newline would otherwise become
                        // "-----END CERTIFICATE----------BEGIN ...".
                        File.AppendAllText(ClientCertPemFilePath, "\r\n" + certPemKey);
                    }
                    // assume both files are the same
                    ClientCertPemKeyFilePath = ClientCertPemFilePath;
                }
                // The key file is missing, but the certificate file already carries a key, so the
                // key path is pointed at the certificate file.
                if (!ClientCertPemKeyFilePath.CheckExistsFile() && !ClientCertPemFilePath.EqualsI(ClientCertPemKeyFilePath) && ClientCertPemFilePath.FileContentsAsString().ContainsI("PRIVATE KEY"))
                {
                    ClientCertPemKeyFilePath = ClientCertPemFilePath;
                }
            }
            // Runs after the path updates above so the certificate is loaded from the final paths.
            LoadClientCertificateDetails();
        }

        /// <summary>
        /// It indicates whether the client PEM path is the JADE default setting.
        /// </summary>
        public bool ClientPemFilePathIsDefault
        {
            get
            {
                // An empty path counts as default, so an empty INI entry also skips the copy and
                // merge steps.
                return string.IsNullOrEmpty(ClientCertPemFilePath) || ClientCertPemFilePath.FilePathIsDefault(DefaultClientCertPemFilePath);
            }
        }

        /// <summary>
        /// It indicates whether the client PEM path is the JADE default setting.
        /// </summary>
        public bool ClientPemKeyFilePathIsDefault
        {
            get
            {
                return string.IsNullOrEmpty(ClientCertPemKeyFilePath) || ClientCertPemKeyFilePath.FilePathIsDefault(DefaultClientCertPemFilePath);
            }
        }

        /// <summary>
        /// It is used to get/set file location for client certificate pem.
        /// </summary>
        public string ClientCertPemFilePath
        {
            get => _clientCertPemFilePath;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientCertPemFilePath), ref _clientCertPemFilePath, ref value, false))
                    return;
                // set value in ini only if the file exists
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateFile", SslRemoteVerify && CertFileExists(_clientCertPemFilePath) ? _clientCertPemFilePath : "", _jadeIniPath);

                RaiseEventPropertyChanged(nameof(ClientCertPemFilePath));
            }
        }
        /// <summary>
        /// Starting at "" means the first load through the setter counts as a change for any
        /// non-empty path, so constructing a Tls rewrites this INI entry.
        /// </summary>
        internal string _clientCertPemFilePath = "";

        /// <summary>
        /// It is used to get/set file location for client certificate pem key.
        /// </summary>
        public string ClientCertPemKeyFilePath
        {
            get => _clientCertPemKeyFilePath;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientCertPemKeyFilePath), ref _clientCertPemKeyFilePath, ref value, false))
                    return;
                // set value in ini only if the file exists
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", SslRemoteVerify && CertFileExists(_clientCertPemKeyFilePath) ? _clientCertPemKeyFilePath : "", _jadeIniPath);

                RaiseEventPropertyChanged(nameof(ClientCertPemKeyFilePath));
            }
        }
        internal string _clientCertPemKeyFilePath = "";

        /// <summary>
        /// It indicates whether the client certificate PEM file exists.
        /// </summary>
        public bool HasClientPem => IoUtil.CheckExistsFile(ClientCertPemFilePath);

        /// <summary>
        /// It indicates whether the client certificate PEM KEY file exists.
        /// </summary>
        public bool HasClientPemKey => IoUtil.CheckExistsFile(ClientCertPemKeyFilePath);

        /// <summary>
        /// It indicates whether the client certificate PFX file exists.
        /// </summary>
        public bool HasClientPfx => IoUtil.CheckExistsFile(ClientCertPfxFilePath);

        /// <summary>
        /// It indicates whether the client certificate CRT file exists.
        /// </summary>
        public bool HasClientCrt => IoUtil.CheckExistsFile(ClientCertCrtFilePath);

        /// <summary>
        /// It indicates whether this certificate is in the 'my' certificate store.
        /// </summary>
        public bool ClientCertInMyStore => IsInCertificateStoreMy(ClientCertificate);

        /// <summary>
        /// It indicates whether this certificate is in the 'Trusted Roots' certificate store.
        /// </summary>
        public bool ClientCertInTrustedRootsStore => IsInCertificateStoreTrustedRoots(ClientCertificate);
        #endregion Client file deference

        #region Client file
        /// <summary>
        /// It publishes default file location for client pfx base path.
        /// </summary>
        public string ClientCertPfxFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultClientCertPfxFilename);

        /// <summary>
        /// It publishes default file location for client crt base path.
        /// </summary>
        public string ClientCertCrtFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultClientCertCrtFilename);

        /// <summary>
        /// It Loads the client certificate details.
        /// <para>Process logic:</para>
        /// <value>
        /// <para>* Load certificate Pfx file.</para>
        /// <para>* Load certificate Pem file.</para>
        /// <para>* Notify changes.</para>
        /// </value>
        /// </summary>
        public void LoadClientCertificateDetails()
        {
            // A fresh instance keeps the previous certificate's details from being shown when no
            // file loads this time.
            ClientCertificate = new CertificateDetails();

            var certificateLoaded = false;

            if (!string.IsNullOrEmpty(ClientCertPfxFilePath) && IoUtil.Exists(ClientCertPfxFilePath))
            {
                // The password is taken from TlsBrasaTec.Instance, not from this class.
                certificateLoaded = ClientCertificate.LoadCertificate(ClientCertPfxFilePath, TlsBrasaTec.Instance.ClientPfxPassword);
                ClientCertIsValidDateTime = ClientCertificate.IsValidDate;
                ClientCertIsVerified = ClientCertificate.IsVerified;
                ClientCertIsValidAndVerified = ClientCertIsValidDateTime && ClientCertIsVerified;
            }
            // PEM is tried only when the PFX file is absent or LoadCertificate returned false.
            if (!certificateLoaded && !string.IsNullOrEmpty(ClientCertPemFilePath) && IoUtil.Exists(ClientCertPemFilePath))
            {
                // A fresh instance discards any state left by the failed PFX attempt.
                ClientCertificate = new CertificateDetails();

                // A null parser yields a null certificate, and the details stay empty.
                var certificate = CertParser?.LoadCertificatePem(ClientCertPemFilePath);

                if (certificate != null)
                {
                    ClientCertificate.LoadCertificate(certificate);
                    ClientCertIsValidDateTime = ClientCertificate.IsValidDate;
                    ClientCertIsVerified = ClientCertificate.IsVerified;
                    ClientCertIsValidAndVerified = ClientCertIsValidDateTime && ClientCertIsVerified;
                }
            }
            // CertificateDetails and CertificateLoaded describe the server certificate, but are
            // raised here as well so bindings refresh after any certificate reload.
            RaiseEventPropertyChanged(nameof(CertificateDetails));
            RaiseEventPropertyChanged(nameof(CertificateLoaded));
            RaiseEventPropertyChanged(nameof(ClientCertInMyStore));
            RaiseEventPropertyChanged(nameof(ClientCertInTrustedRootsStore));
            RaiseEventPropertyChanged(nameof(ClientCertIsValidAndVerified));
            RaiseEventPropertyChanged(nameof(HasClientPem));
            RaiseEventPropertyChanged(nameof(HasClientPfx));
        }

        /// <summary>
        /// It shows  the X509 certificate.
        /// </summary>
        public void ShowClientCertificateDetails()
        {
            // The null-conditional guards a field that callers can set to null.
            ClientCertificate?.ShowX509Certificate2UI();
        }


        /// <summary>
        /// Certificate details publish start
        /// </summary>
        public CertificateDetails ClientCertificate = new CertificateDetails();
        #endregion Client file
        #region Constructors 

        /// <summary>
        /// It initializes a new instance of a TLS serer.
        /// </summary>
        /// <param name="basePath">Jade directory path. Properties are initialized and the file path are calculated based on this value.</param>
        /// <param name="certParser">Certificate parser interface. This needs to be defined in the User interface (i.e., to support legacy .Net).</param>
        public Tls(string basePath, ICertParser certParser = null)
        {
            _basePath = basePath;
            _jadeIniPath = JadeServerIO.GetJadeServerIniPathFromBase(_basePath);
            // The major version is read once here, so HasAllRequiredCerts keeps using it for the
            // life of the instance.
            _jadeVersion = JadeVersionUtil.GetJadeVersionMajor;
            // CertParser must be assigned before ReloadAll, because the PEM fallback in the
            // certificate loads calls it. With a null parser, no certificate is loaded from PEM.
            CertParser = certParser;
            ReloadAll();
        }

        /// <summary>
        /// It initializes a new instance of a TLS serer.
        /// </summary>
        public Tls() : this(JadeServerIO.GetJadeServerBasePath)
        {
        }
        #endregion Constructors
        #region Public methods
        /// <summary>
        /// It clears existing settings and loads from files again.
        /// </summary>
        public void ReloadAll()
        {
            LoadCaDetails();
            LoadServerDetails();
            // This must run after LoadServerDetails, because the client path setters write their
            // INI entries only while SslRemoteVerify is true, and SslRemoteVerify is read from the
            // INI in LoadServerDetails.
            LoadClientDetails();
        }

        /// <summary>
        /// It is used to publish whether all required certificate files are set/exist.
        /// </summary>
        public bool HasAllRequiredCerts
        {
            get
            {
                // Version 7 and below need only PEM files: the server PEM always, and the client
                // PEM too when SslRemoteVerify is on. For example, version 7 with SslRemoteVerify
                // off and only the server PEM present gives true. Later versions need PFX and PEM
                // for the CA, server and client, plus the CA CRT. Server and client CRT files are
                // not required.
                if (_jadeVersion <= 7) // JADE 2020 and earlier
                    return SslRemoteVerify ? HasServerPem && HasClientPem : HasServerPem;
                else
                    return HasCaPfx && HasServerPfx && HasClientPfx && HasCaPem && HasServerPem && HasClientPem && HasCaCrt;
            }
        }

        /// <summary>
        /// It is used to publish whether some of the required certificate files are missing.
        /// </summary>
        public bool MissingSomeRequiredCerts => !HasAllRequiredCerts;
        #endregion Public methods

        internal bool CertFileExists(string path)
        {
            // Null or empty returns false without touching the file system.
            if (path.IsNullOrEmpty())
                return false;
            return IoUtil.CheckExistsFile(path);
        }

        internal string _serverCertPemFilePath = "";
        internal string _serverCertCertPemKeyFilePath = ""; // case is inverted

        #region Sever file
        /// <summary>
        /// PEM file name without path.
        /// </summary>
        public string ServerPemFilename => ServerCertPemFilePath.GetFileName() ?? string.Empty;

        /// <summary>
        /// It publishes default file location for server pem base path.
        /// </summary>
        public string DefaultServerCertPemFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultServerCertPemFilename);

        /// <summary>
        /// It indicates whether the certificate has valid date/time.
        /// </summary>
        public bool ServerCertIsValidDateTime { get; set; }

        /// <summary>
        /// It indicates whether the certificate is verified.
        /// </summary>
        public bool ServerCertIsVerified { get; set; }

        /// <summary>
        /// It indicates whether the certificate has valid date/time and is verified.
        /// <para>A valid and verified certificate evaluates to true.</para>
        /// <para>An invalid and not verified certificate evaluates to false.</para>
        /// </summary>
        public bool ServerCertIsValidAndVerified { get; set; }

        /// <summary>
        /// It Loads the server details.
        /// <para>Process logic:</para>
        /// <value>
        /// <para>* Read INI settings.</para>
        /// <para>* Validate cert pem and pem key files.</para>
        /// <para>* Merge cert pem and pem key files.</para>
        /// <para>* Initialize the INI, if empty.</para>
        /// <para>* Notify changes.</para>
        /// </value>
        /// </summary>
        public void LoadServerDetails()
        {
            // The setter writes this flag to both sections, so a change here also rewrites the
            // thin client entry.
            RpcEncryptionEnabled = IniStatic.IniReadValue<bool>(JADEIniNames.SectionJadeAppServer, "RPCEncryptionEnabled", false, _jadeIniPath);
            // Must be set before the client paths are loaded, because the client setters test it
            // when deciding whether to write a path or an empty string.
            SslRemoteVerify = IniStatic.IniReadValue<bool>(JADEIniNames.SectionJadeAppServer, "SSLRemoteVerify", false, _jadeIniPath);
            // Writes "<default>" into an empty entry so the INI holds an explicit value before it
            // is read back.
            if (IniStatic.IniIsEmptyValue(JADEIniNames.SectionJadeAppServer, "SSLMethod", _jadeIniPath))
            {
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLMethod", "<default>", _jadeIniPath);
            }
            TlsMethod = IniStatic.IniReadValue(JADEIniNames.SectionJadeAppServer, "SSLMethod", "<default>", _jadeIniPath);
            ServerCertPemFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeAppServer, "SSLCertificateFile", DefaultServerCertPemFilePath, _jadeIniPath);
            // The key path defaults to the certificate PEM path, because a merged file holds both.
            ServerCertPemKeyFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeAppServer, "SSLPrivateKeyFile", DefaultServerCertPemFilePath, _jadeIniPath);

            if (!(ServerPemFilePathIsDefault && ServerPemKeyFilePathIsDefault))
            {
                // copy if needed
                if (ServerCertPemFilePath.CheckExistsFile() && !DefaultServerCertPemFilePath.CheckExistsFile())
                {
                    if (IoUtil.CopyFile(ServerCertPemFilePath, DefaultServerCertPemFilePath, false, out string errorMessage))
                    {
                        // Going through the setter rewrites SSLCertificateFile to the default
                        // path.
                        ServerCertPemFilePath = DefaultServerCertPemFilePath;
                    }
                }
                // merge with "Private Key"
                if (ServerCertPemKeyFilePath.CheckExistsFile() && !ServerCertPemFilePath.EqualsI(ServerCertPemKeyFilePath))
                {
                    var certPem = ServerCertPemFilePath.FileContentsAsString();
                    var certPemKey = ServerCertPemKeyFilePath.FileContentsAsString();
                    // append key to cert file
                    if (!certPem.ContainsI("PRIVATE KEY"))
                    {
                        // As for the client, the leading CRLF keeps the appended key's BEGIN line
                        // apart from the certificate's last line. The file written is the default
                        // copy only when the copy above succeeded.
                        File.AppendAllText(ServerCertPemFilePath, "\r\n" + certPemKey);
                    }
                    // assume both files are the same
                    ServerCertPemKeyFilePath = ServerCertPemFilePath;
                }
                if (!ServerCertPemKeyFilePath.CheckExistsFile() && !ServerCertPemFilePath.EqualsI(ServerCertPemKeyFilePath) && ServerCertPemFilePath.FileContentsAsString().ContainsI("PRIVATE KEY"))
                {
                    ServerCertPemKeyFilePath = ServerCertPemFilePath;
                }
            }
            // Runs after the path updates above so the certificate is loaded from the final paths.
            LoadServerCertificateDetails();
        }

        /// <summary>
        /// It is used to track whether the server PEM path is the default setting.
        /// </summary>
        public bool ServerPemFilePathIsDefault
        {
            // Compared with the default certificate PEM path.
            get { return ServerCertPemFilePath.FilePathIsDefault(DefaultServerCertPemFilePath); }
        }

        /// <summary>
        /// It is used to track whether the server PEM key path is the default setting.
        /// </summary>
        public bool ServerPemKeyFilePathIsDefault
        {
            // The key's default is the certificate PEM path, because the merged file holds both.
            get { return ServerCertPemKeyFilePath.FilePathIsDefault(DefaultServerCertPemFilePath); }
        }

        /// <summary>
        /// It is used to get/set file location for server certificate pem.
        /// </summary>
        public string ServerCertPemFilePath
        {
            get => _serverCertPemFilePath;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerCertPemFilePath), ref _serverCertPemFilePath, ref value, false))
                    return;
                // Unlike the CA and client setters, the server paths are written to the INI as
                // given, whether or not the file exists.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLCertificateFile", _serverCertPemFilePath, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerCertPemFilePath));
            }
        }

        /// <summary>
        /// It is used to get/set file location for server certificate pem key.
        /// </summary>
        public string ServerCertPemKeyFilePath
        {
            get => _serverCertCertPemKeyFilePath;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerCertPemKeyFilePath), ref _serverCertCertPemKeyFilePath, ref value, false))
                    return;
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLPrivateKeyFile", _serverCertCertPemKeyFilePath, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerCertPemKeyFilePath));
            }
        }


        /// <summary>
        /// It indicates whether the server certificate PEM file exists.
        /// </summary>
        public bool HasServerPem => IoUtil.CheckExistsFile(ServerCertPemFilePath);

        /// <summary>
        /// It indicates whether the server certificate PEM KEY file exists.
        /// </summary>
        public bool HasServerPemKey => IoUtil.CheckExistsFile(ServerCertPemKeyFilePath);

        /// <summary>
        /// It indicates whether the server certificate PFX file exists.
        /// </summary>
        public bool HasServerPfx => IoUtil.CheckExistsFile(ServerCertPfxFilePath);

        /// <summary>
        /// It indicates whether the server certificate CRT file exists.
        /// </summary>
        public bool HasServerCrt => IoUtil.CheckExistsFile(ServerCertCrtFilePath);

        /// <summary>
        /// It indicates whether this certificate is in the 'my' certificate store.
        /// </summary>
        public bool ServerCertInMyStore => IsInCertificateStoreMy(ServerCertificate);

        /// <summary>
        /// It indicates whether this certificate is in the 'Trusted Roots' certificate store.
        /// </summary>
        public bool ServerCertInTrustedRootsStore => IsInCertificateStoreTrustedRoots(ServerCertificate);
        #endregion Sever file

        #region Server file deference
        /// <summary>
        /// It publishes default file location for server pfx base path.
        /// </summary>
        public string ServerCertPfxFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultServerCertPfxFilename);

        /// <summary>
        /// It publishes default file location for server crt base path.
        /// </summary>
        public string ServerCertCrtFilePath => JadeServerIO.GetJadeServerBinChildPathFromBase(_basePath, TlsConstants.DefaultServerCertCrtFilename);

        /// <summary>
        /// It provider user-friendly formatted server certificate info.
        /// </summary>
        public string CertificateDetails => ServerCertificate.GetDetails;

        /// <summary>
        /// It indicates whether the certificate was loaded successfully.
        /// </summary>
        public bool CertificateLoaded => ServerCertificate.GetStrength.Length > 0;
        #endregion Server file deference

        #region local variables

        internal readonly string _basePath;
        internal readonly int _jadeVersion;

        /// <summary>
        /// Certificate parser used to load PEM certificates.
        /// </summary>
        public ICertParser CertParser;

        internal readonly string _jadeIniPath = "";
        internal bool _rpcEncryptionEnabled;
        internal bool _sslRemoteVerify;
        internal string _tlsMethod = "";
        #endregion local variables
        #region Server properties 
        /// <summary>
        /// Determines whether encryption is enabled.  If true, calls be encoded/decoded using "rpc-ssl" to distinguish between client/server and server/server communications.
        /// </summary>
        public bool RpcEncryptionEnabled
        {
            get => _rpcEncryptionEnabled;
            set
            {
                if (!CheckPropertyChanged(nameof(RpcEncryptionEnabled), ref _rpcEncryptionEnabled, ref value, false))
                    return;
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "RPCEncryptionEnabled", _rpcEncryptionEnabled, _jadeIniPath);
                // The hook DLL name is written to both sections on every change, including when
                // encryption is turned off.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "RPCEncryptionHookDLL", "SSL_TLS", _jadeIniPath);

                // The thin client section gets the same flag, so both ends of the connection stay
                // in step.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "RPCEncryptionEnabled", _rpcEncryptionEnabled, _jadeIniPath);
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "RPCEncryptionHookDLL", "SSL_TLS", _jadeIniPath);

                RaiseEventPropertyChanged(nameof(RpcEncryptionEnabled));
            }
        }

        /// <summary>
        /// It enables remote verification of client certificates when enabled. Remote verification allows the JadeServer to authenticate clients.
        /// </summary>
        public bool SslRemoteVerify
        {
            get => _sslRemoteVerify;
            set
            {
                if (!CheckPropertyChanged(nameof(SslRemoteVerify), ref _sslRemoteVerify, ref value, false))
                    return;
                // Only the app server section holds this flag. The client certificate entries
                // depend on it through their setters.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLRemoteVerify", _sslRemoteVerify, _jadeIniPath);

                RaiseEventPropertyChanged(nameof(SslRemoteVerify));
            }
        }

        /// <summary>
        /// Sets the TLS method based upon the server settings.
        /// </summary>
        public string TlsMethod
        {
            get => _tlsMethod;
            set
            {
                if (!CheckPropertyChanged(nameof(TlsMethod), ref _tlsMethod, ref value, false))
                    return;
                // Written to both sections, so the thin clients use the server's method.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLMethod", _tlsMethod, _jadeIniPath);
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", _tlsMethod, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(TlsMethod));
            }
        }

        /// <summary>
        /// Certificate details publish start
        /// </summary>
        public CertificateDetails ServerCertificate = new CertificateDetails();

        /// <summary>
        /// Loads the server certificate details.
        /// <para>Process logic:</para>
        /// <value>
        /// <para>* Load certificate Pfx file.</para>
        /// <para>* Load certificate Pem file.</para>
        /// <para>* Notify changes.</para>
        /// </value>
        /// </summary>
        public void LoadServerCertificateDetails()
        {
            ServerCertificate = new CertificateDetails();
            var certificateLoaded = false;

            if (!string.IsNullOrEmpty(ServerCertPfxFilePath) && IoUtil.Exists(ServerCertPfxFilePath))
            {
                certificateLoaded = ServerCertificate.LoadCertificate(ServerCertPfxFilePath, TlsBrasaTec.Instance.ServerPfxPassword);
                ServerCertIsValidDateTime = ServerCertificate.IsValidDate;
                ServerCertIsVerified = ServerCertificate.IsVerified;
                ServerCertIsValidAndVerified = ServerCertIsValidDateTime && ServerCertIsVerified;
            }
            // PEM is tried only when the PFX file is absent or failed to load.
            if (!certificateLoaded && !string.IsNullOrEmpty(ServerCertPemFilePath) && IoUtil.Exists(ServerCertPemFilePath))
            {
                // A fresh instance discards any state left by the failed PFX attempt.
                ServerCertificate = new CertificateDetails();

                // A null parser yields a null certificate, and the server details stay empty.
                var certificate = CertParser?.LoadCertificatePem(ServerCertPemFilePath);

                if (certificate != null)
                {
                    ServerCertificate.LoadCertificate(certificate);
                    ServerCertIsValidDateTime = ServerCertificate.IsValidDate;
                    ServerCertIsVerified = ServerCertificate.IsVerified;
                    ServerCertIsValidAndVerified = ServerCertIsValidDateTime && ServerCertIsVerified;
                }
            }
            RaiseEventPropertyChanged(nameof(CertificateDetails));
            RaiseEventPropertyChanged(nameof(CertificateLoaded));
            RaiseEventPropertyChanged(nameof(ServerCertInMyStore));
            RaiseEventPropertyChanged(nameof(ServerCertInTrustedRootsStore));
            RaiseEventPropertyChanged(nameof(ServerCertIsValidAndVerified));
            RaiseEventPropertyChanged(nameof(HasServerPem));
            RaiseEventPropertyChanged(nameof(HasServerPfx));
            RaiseEventPropertyChanged(nameof(HasServerCrt));
        }

        /// <summary>
        /// It shows  the X509 certificate.
        /// </summary>
        public void ShowServerCertificateDetails()
        {
            // The null-conditional guards a field that callers can set to null.
            ServerCertificate?.ShowX509Certificate2UI();
        }

        #endregion Server properties
    }
}
