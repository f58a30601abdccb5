using Microsoft.Win32;
using BrasaTec.Common.Crypto;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.FileIO.JadeServer;
using BrasaTec.Common.UI;
using System;

namespace BrasaTec.Common.Settings.JADE
{
    /// <summary>
    /// Configuration extension for standard Server TLS configuration
    /// </summary>
    public class TlsBrasaTec : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Singleton access for standard  Server TLS configuration
        /// </summary>
        static readonly TlsBrasaTec _instance = new();

        /// <summary>
        /// Static access for standard  Server TLS configuration
        /// </summary>
        public static TlsBrasaTec Instance => _instance;

        /// <summary>
        /// Current INI TLS version (caution when changing constant, INI files assume default value of 0)
        /// </summary>
        public const int BrasaTecTlsIniVersionConst = 4;

        /// <summary>
        /// JADE server INI file path
        /// </summary>
        readonly string _jadeIniPath;

        /// <summary>
        /// JADE server base path
        /// </summary>
        readonly string _basePath;

        /// <summary>
        /// Major JADE version
        /// </summary>
        readonly int _jadeVersion;

        #region Fields

        /// <summary>
        /// CA certificate friendly name
        /// </summary>
        string _caFriendlyName = "";

        /// <summary>
        /// CA pfx password
        /// </summary>
        string _caPfxPassword = "";

        /// <summary>
        /// CA certificate thumbprint
        /// </summary>
        string _caThumbprint = "";

        /// <summary>
        /// Client certificate friendly name
        /// </summary>
        string _clientFriendlyName = "";

        /// <summary>
        /// Client pfx password
        /// </summary>
        string _clientPfxPassword = "";

        /// <summary>
        /// Client certificate thumbprint
        /// </summary>
        string _clientThumbprint = "";

        /// <summary>
        /// INI Tls version
        /// </summary>
        int _brasatecTlsIniVersion;

        /// <summary>
        /// Whether a custom TLS configuration is defined
        /// </summary>
        bool _brasatecCustomTlsConfig;

        /// <summary>
        /// Server dns address
        /// </summary>
        string _serverDnsAddress = "";

        /// <summary>
        /// Server certificate friendly name
        /// </summary>
        string _serverFriendlyName = "";

        /// <summary>
        /// Server hostname
        /// </summary>
        string _serverHostname = "";

        /// <summary>
        /// Server certificate name
        /// </summary>
        string _serverName = "";

        /// <summary>
        /// Server pfx password
        /// </summary>
        string _serverPfxPassword = "";

        /// <summary>
        /// Server certificate thumbprint
        /// </summary>
        string _serverThumbprint = "";

        /// <summary>
        /// Server certificate required only for client connections
        /// </summary>
        bool _serverCertificateOnly;

        /// <summary>
        /// Server certificate settings toggle from Client to Server
        /// </summary>
        bool _serverCertificateOnlyEnabled;

        #endregion Fields

        #region Init

        /// <summary>
        /// Initializes new instance of the <see cref="TlsBrasaTec"/> class
        /// </summary>
        public TlsBrasaTec(string basePath)
        {
            // The INI path is fixed here from the base path. LoadBrasaTecTls reads from this path
            // and the property setters write to it.
            _basePath = basePath;
            _jadeIniPath = JadeServerIO.GetJadeServerIniPathFromBase(_basePath);
            _jadeVersion = JadeVersionUtil.GetJadeVersionMajor;
            // Loading runs in the constructor, so every instance, including the static Instance,
            // reads and may write the INI as soon as it is created.
            LoadBrasaTecTls();
        }

        /// <summary>
        /// Initializes new instance of the <see cref="TlsBrasaTec"/> class
        /// </summary>
        public TlsBrasaTec() : this(JadeServerIO.GetJadeServerBasePath)
        { }

        /// <summary>
        /// Gets whether the INI TLS configuration needs migration
        /// </summary>
        public bool BrasaTecTlsNeedMigration
            => BrasaTecTlsIniVersion < BrasaTecTlsIniVersionConst;

        /// <summary>
        /// Gets shared <see cref="TlsBrasaTec"/> configuration from the INI
        /// </summary>
        public void LoadBrasaTecTls()
        {
            // The version key is read first and defaults to 0 when absent. An INI that never
            // stored it therefore reports BrasaTecTlsNeedMigration as long as
            // BrasaTecTlsIniVersionConst is above 0.
            BrasaTecTlsIniVersion = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "BrasaTecTlsIniVersion", 0, _jadeIniPath);
            BrasaTecCustomTlsConfig = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "BrasaTecCustomTlsConfig", false, _jadeIniPath);
            ServerCertificateOnly = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "ServerCertificateOnly", false, _jadeIniPath);
            // When the key is missing, the local machine name is the fallback and is then saved as
            // ServerHostname.
            ServerHostname = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "ServerHostname", Environment.MachineName, _jadeIniPath);
            ServerDnsAddress = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "ServerDnsAddress", "", _jadeIniPath);

            // Each value is loaded through its property setter. Whenever the loaded value differs
            // from the field's initial value, the setter writes it back to the INI. With the keys
            // absent, the "password" defaults and the machine name in ServerHostname get written
            // out on the first load, while values equal to "" or false are not written.
            CaPfxPassword = LoadBrasaTecTlsValue("CaPfxPassword", "password");
            CaThumbprint = LoadBrasaTecTlsValue("CaThumbprint", "");
            CaFriendlyName = LoadBrasaTecTlsValue("CaFriendlyName", "");

            ClientPfxPassword = LoadBrasaTecTlsValue("ClientPfxPassword", "password");
            ClientThumbprint = LoadBrasaTecTlsValue("ClientThumbprint", "");
            ClientFriendlyName = LoadBrasaTecTlsValue("ClientFriendlyName", "");

            ServerName = LoadBrasaTecTlsValue("ServerName", "");
            ServerPfxPassword = LoadBrasaTecTlsValue("ServerPfxPassword", "password");
            ServerThumbprint = LoadBrasaTecTlsValue("ServerThumbprint", "");
            ServerFriendlyName = LoadBrasaTecTlsValue("ServerFriendlyName", "");
        }

        /// <summary>
        /// Helper function to load INI TLS values
        /// </summary>
        /// <param name="key">INI TLS key</param>
        /// <param name="defaultValue">INI TLS Default value</param>
        /// <returns>INI TLS value</returns>
        internal string LoadBrasaTecTlsValue(string key, string defaultValue)
            => IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, key, defaultValue, _jadeIniPath);

        #endregion Init

        #region Parameters

        /// <summary>
        /// Gets or sets forefront CA certificate friendly name
        /// </summary>
        public string CaFriendlyName
        {
            get => _caFriendlyName;
            set
            {
                // No INI write and no event occur when the value is unchanged. A load that returns
                // the current value therefore leaves the file untouched.
                if (!CheckPropertyChanged(nameof(CaFriendlyName), ref _caFriendlyName, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "CaFriendlyName", _caFriendlyName, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(CaFriendlyName));
            }
        }

        /// <summary>
        /// Gets or sets forefront CA pfx password
        /// </summary>
        public string CaPfxPassword
        {
            get => _caPfxPassword;
            set
            {
                if (!CheckPropertyChanged(nameof(CaPfxPassword), ref _caPfxPassword, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "CaPfxPassword", _caPfxPassword, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(CaPfxPassword));
            }
        }

        /// <summary>
        /// Gets or sets forefront CA certificate thumbprint
        /// </summary>
        public string CaThumbprint
        {
            get => _caThumbprint;
            set
            {
                if (!CheckPropertyChanged(nameof(CaThumbprint), ref _caThumbprint, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "CaThumbprint", _caThumbprint, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(CaThumbprint));
            }
        }

        /// <summary>
        /// Gets or sets forefront Client certificate friendly name
        /// </summary>
        public string ClientFriendlyName
        {
            get => _clientFriendlyName;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientFriendlyName), ref _clientFriendlyName, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientFriendlyName", _clientFriendlyName, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ClientFriendlyName));
            }
        }

        /// <summary>
        /// Gets or sets forefront Client pfx password
        /// </summary>
        public string ClientPfxPassword
        {
            get => _clientPfxPassword;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientPfxPassword), ref _clientPfxPassword, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientPfxPassword", _clientPfxPassword, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ClientPfxPassword));
            }
        }

        /// <summary>
        /// Gets or sets forefront Client certificate thumbprint
        /// </summary>
        public string ClientThumbprint
        {
            get => _clientThumbprint;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientThumbprint), ref _clientThumbprint, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientThumbprint", _clientThumbprint, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ClientThumbprint));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server certificate only mode
        /// </summary>
        public bool ServerCertificateOnly
        {
            get => _serverCertificateOnly;
            set
            {
                // The bool is written as an INI value. ServerCertificateOnlyEnabled reads this
                // field directly, so switching this on also makes that flag report true.
                if (!CheckPropertyChanged(nameof(ServerCertificateOnly), ref _serverCertificateOnly, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerCertificateOnly", _serverCertificateOnly, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerCertificateOnly));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server Certificate Only control toggle from Client to Server
        /// </summary>
        public bool ServerCertificateOnlyEnabled
        {
            // Reads as enabled whenever ServerCertificateOnly is set, whatever was assigned here.
            // Clearing this flag has no visible effect while ServerCertificateOnly is true, and
            // the setter's change check compares only the stored field.
            get => _serverCertificateOnly || _serverCertificateOnlyEnabled;
            set
            {
                // This flag is held only in memory, unlike the other settings. It is never written
                // to the INI and never loaded from it.
                if (!CheckPropertyChanged(nameof(ServerCertificateOnlyEnabled), ref _serverCertificateOnlyEnabled, ref value)) { return; }

                RaiseEventPropertyChanged(nameof(ServerCertificateOnlyEnabled));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server dns address
        /// </summary>
        public string ServerDnsAddress
        {
            get => _serverDnsAddress;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerDnsAddress), ref _serverDnsAddress, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerDnsAddress", _serverDnsAddress, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerDnsAddress));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server certificate friendly name
        /// </summary>
        public string ServerFriendlyName
        {
            get => _serverFriendlyName;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerFriendlyName), ref _serverFriendlyName, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerFriendlyName", _serverFriendlyName, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerFriendlyName));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server hostname
        /// </summary>
        public string ServerHostname
        {
            get => _serverHostname;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerHostname), ref _serverHostname, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerHostname", _serverHostname, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerHostname));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server certificate name
        /// </summary>
        public string ServerName
        {
            get => _serverName;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerName), ref _serverName, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerName", _serverName, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerName));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server pfx password
        /// </summary>
        public string ServerPfxPassword
        {
            get => _serverPfxPassword;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerPfxPassword), ref _serverPfxPassword, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerPfxPassword", _serverPfxPassword, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerPfxPassword));
            }
        }

        /// <summary>
        /// Gets or sets forefront Server certificate thumbprint
        /// </summary>
        public string ServerThumbprint
        {
            get => _serverThumbprint;
            set
            {
                if (!CheckPropertyChanged(nameof(ServerThumbprint), ref _serverThumbprint, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerThumbprint", _serverThumbprint, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ServerThumbprint));
            }
        }

        /// <summary>
        /// Gets or sets whether a custom TLS configuration has been defined
        /// </summary>
        public bool BrasaTecCustomTlsConfig
        {
            get => _brasatecCustomTlsConfig;
            set
            {
                if (!CheckPropertyChanged(nameof(BrasaTecCustomTlsConfig), ref _brasatecCustomTlsConfig, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "BrasaTecCustomTlsConfig", _brasatecCustomTlsConfig, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(BrasaTecCustomTlsConfig));
            }
        }

        /// <summary>
        /// Gets or sets forefront Tls ini version
        /// </summary>
        public int BrasaTecTlsIniVersion
        {
            get => _brasatecTlsIniVersion;
            set
            {
                // Saving the version marks the INI as migrated. Writing BrasaTecTlsIniVersionConst
                // here clears BrasaTecTlsNeedMigration.
                if (!CheckPropertyChanged(nameof(BrasaTecTlsIniVersion), ref _brasatecTlsIniVersion, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "BrasaTecTlsIniVersion", _brasatecTlsIniVersion, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(BrasaTecTlsIniVersion));
            }
        }

        #endregion Parameters
    }

    /// <summary>
    /// Configuration extension for thin client specific TLS configuration
    /// </summary>
    public class TlsThin : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Singleton access for thin client specific TLS configuration
        /// </summary>
        static readonly TlsThin _instance = new();

        /// <summary>
        /// Static access for thin client specific TLS configuration
        /// </summary>
        public static TlsThin Instance => _instance;

        #region Fields

        /// <summary>
        /// JADE server INI file path
        /// </summary>
        readonly string _jadeIniPath = "";

        /// <summary>
        /// Value of client certificate/chain public key in PEM
        /// </summary>
        string _clientCertPemFilePath = "";

        /// <summary>
        /// Value of client certificate private key in PEM
        /// </summary>
        string _clientCertPemKeyFilePath = "";

        /// <summary>
        /// Value of thin client TLS method
        /// </summary>
        string _thinTlsMethod = "";

        /// <summary>
        /// Stores the thumbprint of the client's TLS certificate
        /// </summary>
        string _clientCertificateThumbprint = "";

        /// <summary>
        /// Stores the client's CN of the made at Subject field of the TLS certificate
        /// </summary>
        string _clientCertificateName = "";

        /// <summary>
        /// Value of basic certificate data
        /// </summary>
        CertificateDetails _clientCertificate;

        /// <summary>
        /// Whether the RPC hook for encrypion is enabled in the INI file
        /// </summary>
        bool _thinRpcEncryptionEnabled;

        #endregion Fields

        #region Init

        /// <summary>
        /// Initializes new instance of the <see cref="TlsThin"/> class
        /// </summary>
        public TlsThin(string jadeIniPath)
        {
            // Only the path is stored here, and certificate details start empty. The parameterless
            // constructor is the one that reads and seeds the INI.
            _jadeIniPath = jadeIniPath;

            _clientCertificate = new CertificateDetails();
        }

        /// <summary>
        /// Initializes new instance of the <see cref="TlsThin"/> class
        /// </summary>
        public TlsThin() : this(JadeServerIO.GetJadeServerIniPath)
        {
            // This read goes through the property setter, so a true value from the INI also
            // rewrites RPCEncryptionHookDLL as "SSL_TLS".
            ThinRpcEncryptionEnabled = IniStatic.IniReadValue(JADEIniNames.SectionJadeThinClient, "RPCEncryptionEnabled", false, _jadeIniPath);

            // The default client PEM is offered only when no custom TLS configuration is flagged
            // and the file exists in the bin folder. Otherwise the thin client keys stay as they
            // are.
            string clientPem = JadeServerIO.GetJadeServerBinChildPath("BrasaTecCertificateClient.pem");
            if (!IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "BrasaTecCustomTlsConfig", false, JadeServerIO.GetJadeServerIniPath) && clientPem.CheckExistsFile())
            {
                // Only empty keys are filled in, so paths the user chose are kept. The same PEM
                // file is used for both the certificate and the private key.
                if (IniStatic.IniIsEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateFile", _jadeIniPath))
                {
                    IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateFile", clientPem, _jadeIniPath);
                }

                if (IniStatic.IniIsEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", _jadeIniPath))
                {
                    IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", clientPem, _jadeIniPath);
                }
            }

            // The paths are assigned to the fields directly, bypassing the setters. This avoids
            // rewriting the INI and reloading details during construction.
            _clientCertPemFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateFile", "", _jadeIniPath);

            _clientCertPemKeyFilePath = IniStatic.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", "", _jadeIniPath);

            // An empty SSLMethod is replaced with "<default>" in the file, so the key always has a
            // value after construction.
            if (IniStatic.IniIsEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", _jadeIniPath))
            {
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", "<default>", _jadeIniPath);
            }

            // The field starts as "", so this setter call always differs from it. It raises a
            // change and writes SSLMethod back once.
            ThinTLSMethod = IniStatic.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", "<default>", _jadeIniPath);

            // These are assigned to the fields directly, so construction never writes them back.
            _clientCertificateThumbprint = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "ClientCertificateThumbprint", "", JadeServerIO.GetJadeServerIniPath);

            _clientCertificateName = IniStatic.IniReadValue(JADEIniNames.SectionBrasaTecTls, "ClientCertificateName", "", JadeServerIO.GetJadeServerIniPath);

            // This runs last, because it needs ClientCertPemFilePath to be set already.
            LoadCertificateDetails();
        }

        /// <summary>
        /// Reload certificate details
        /// </summary>
        public void LoadCertificateDetails()
        {
            // A fresh instance discards details from any earlier certificate. When the file is
            // missing, the details stay empty and CertificateLoaded reports false.
            _clientCertificate = new CertificateDetails();

            if (IoUtil.Exists(ClientCertPemFilePath))
            {
                // The PEM is loaded with an empty password.
                _clientCertificate.LoadCertificate(ClientCertPemFilePath, "");
            }

            // HasClientPem, CertificateDetails and CertificateLoaded are computed values with no
            // setters. They are raised here so bound views read them again after a reload.
            RaiseEventPropertyChanged(nameof(HasClientPem));
            RaiseEventPropertyChanged(nameof(CertificateDetails));
            RaiseEventPropertyChanged(nameof(CertificateLoaded));
        }

        #endregion Init

        #region Parameters

        /// <summary>
        /// client pfx certificate file path
        /// </summary>
        public string ClientCertPfxFilePath
            => JadeServerIO.GetJadeServerBinChildPath("BrasaTecCertificateClient.pfx");

        /// <summary>
        /// client crt certificate file path
        /// </summary>
        public string ClientCertCrtFilePath
            => JadeServerIO.GetJadeServerBinChildPath("BrasaTecCertificateClient.crt");

        /// <summary>
        /// Default client pem certificate file path
        /// </summary>
        public string DefaultClientCertPemFilePath
            => JadeServerIO.GetJadeServerBinChildPath("BrasaTecCertificateClient.pem");

        /// <summary>
        /// Gets whether client pem certificate is assigned
        /// </summary>
        public bool HasClientPem
            => IoUtil.CheckExistsFile(ClientCertPemFilePath);

        /// <summary>
        /// Gets whether client pem certificate key is assigned
        /// </summary>
        public bool HasClientKey
            => IoUtil.CheckExistsFile(ClientCertPemKeyFilePath);

        /// <summary>
        /// Gets whether client pfx certificate is assigned
        /// </summary>
        public bool HasClientPfx
            => IoUtil.CheckExistsFile(ClientCertPfxFilePath);

        /// <summary>
        /// Gets whether client certificate is assigned
        /// </summary>
        public bool HasClientCrt
            => IoUtil.CheckExistsFile(ClientCertCrtFilePath);

        /// <summary>
        /// Gets whether default client pem certificate exists
        /// </summary>
        public bool HasDefaultClientPem
            => IoUtil.CheckExistsFile(DefaultClientCertPemFilePath);

        /// <summary>
        /// Gets client certificate details
        /// </summary>
        public string CertificateDetails
            => _clientCertificate.GetDetails;

        /// <summary>
        /// Gets whether client certificate is loaded
        /// </summary>
        public bool CertificateLoaded
            => _clientCertificate.GetStrength.Length > 0;

        #region Commands

        /// <summary>
        /// Show client certificate X509Certificate2UI
        /// </summary>
        public void ShowClientCertificateDetails()
        {
            _clientCertificate.ShowX509Certificate2UI();
        }

        #endregion Commands
        /// <summary>
        /// Gets or sets client certificate thumbprint
        /// </summary>
        public string ClientCertificateThumbprint
        {
            get => _clientCertificateThumbprint;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientCertificateThumbprint), ref _clientCertificateThumbprint, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientCertificateThumbprint", _clientCertificateThumbprint, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ClientCertificateThumbprint));
            }
        }
        /// <summary>
        /// Gets or sets client certificate name
        /// </summary>
        public string ClientCertificateName
        {
            get => _clientCertificateName;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientCertificateName), ref _clientCertificateName, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientCertificateName", _clientCertificateName, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ClientCertificateName));
            }
        }

        /// <summary>
        /// Gets or sets thin client rpc encryption enabled
        /// </summary>
        public bool ThinRpcEncryptionEnabled
        {
            get => _thinRpcEncryptionEnabled;
            set
            {
                if (!CheckPropertyChanged(nameof(ThinRpcEncryptionEnabled), ref _thinRpcEncryptionEnabled, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "RPCEncryptionEnabled", _thinRpcEncryptionEnabled, _jadeIniPath);
                // The hook name is written on every change, including when encryption is turned
                // off.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "RPCEncryptionHookDLL", "SSL_TLS", _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ThinRpcEncryptionEnabled));
            }
        }

        /// <summary>
        /// Gets or sets TLS encryption level
        /// </summary>
        public string ThinTLSMethod
        {
            get => _thinTlsMethod;
            set
            {
                if (!CheckPropertyChanged(nameof(ThinTLSMethod), ref _thinTlsMethod, ref value)) { return; }

                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLMethod", _thinTlsMethod, _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ThinTLSMethod));
            }
        }

        /// <summary>
        /// Gets or sets thin client client pem public key chain
        /// </summary>
        public string ClientCertPemFilePath
        {
            get => _clientCertPemFilePath;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientCertPemFilePath), ref _clientCertPemFilePath, ref value)) { return; }

                // A relative path or a bare name is reduced to its file name under the server bin
                // folder. For example, "certs\client.pem" becomes "<bin>\client.pem". Any folder
                // part of a relative input is dropped.
                if (!IoUtil.IsAbsoluteLocalPath(_clientCertPemFilePath))
                {
                    _clientCertPemFilePath = JadeServerIO.GetJadeServerBinChildPath(System.IO.Path.GetFileName(_clientCertPemFilePath));
                }

                // A path to a missing file is saved in the INI as empty, but the property still
                // keeps the path that was entered.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateFile", _clientCertPemFilePath.CheckExistsFile() ? _clientCertPemFilePath : "", _jadeIniPath);
                // HasClientKey checks the key path already in memory. The private key is set to
                // this PEM only when that path does not point to an existing file.
                if (!HasClientKey) //just initially load saved key from cert if key control is not yet set
                    IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", _clientCertPemFilePath.CheckExistsFile() ? _clientCertPemFilePath : "", _jadeIniPath);
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLCertificateAuthorityFile", "", _jadeIniPath); //clear CA cert file, as the authentication is done by public key in pem public key only
                RaiseEventPropertyChanged(nameof(ClientCertPemFilePath));

                // Details are reloaded from the new path after the INI is updated. This refreshes
                // HasClientPem and CertificateLoaded.
                LoadCertificateDetails();
            }
        }

        /// <summary>
        /// Gets or sets thin client client pem private key
        /// </summary>
        public string ClientCertPemKeyFilePath
        {
            get => _clientCertPemKeyFilePath;
            set
            {
                if (!CheckPropertyChanged(nameof(ClientCertPemKeyFilePath), ref _clientCertPemKeyFilePath, ref value)) { return; }

                // The same relative-path rule applies as for the certificate path, so a bare key
                // file name resolves into the bin folder.
                if (!IoUtil.IsAbsoluteLocalPath(_clientCertPemKeyFilePath))
                {
                    _clientCertPemKeyFilePath = JadeServerIO.GetJadeServerBinChildPath(System.IO.Path.GetFileName(_clientCertPemKeyFilePath));
                }

                // An absent key file clears SSLPrivateKeyFile in the INI. The certificate is
                // reloaded afterwards, even though only the key changed.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLPrivateKeyFile", _clientCertPemKeyFilePath.CheckExistsFile() ? _clientCertPemKeyFilePath : "", _jadeIniPath);
                RaiseEventPropertyChanged(nameof(ClientCertPemKeyFilePath));

                LoadCertificateDetails();
            }
        }
    }
    #endregion Parameters

    /// <summary>
    /// Manage JADE web application configuration
    /// </summary>
    public class WebApp : NotifyPropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// Database connection name from db.cfg used by this application
        /// </summary>
        string _connectionname;

        /// <summary>
        /// Number of instances of this application to run
        /// </summary>
        string _applicationcopies;

        /// <summary>
        /// Virtual directory to serve application on
        /// </summary>
        string _virtualdirectory;

        /// <summary>
        /// Whether this web application is enabled
        /// </summary>
        bool _enabled;
        #endregion Fields

        #region Constants

        /// <summary>
        /// These are the element and attribute names used in the web application XML.
        /// </summary>
        public const string APPLICATION = "application";
        public const string SCHEMA = "schema";
        public const string NAME = "name";
        public const string WEB_CONFIG = "web_config";
        public const string CONNECTION_NAME = "connection_name";
        public const string APPLICATION_COPIES = "application_copies";

        #endregion Constants

        /// <summary>
        /// enable web app by default during configuration setup
        /// </summary>
        public bool EnableByDefault { get; }

        #region ctor

        /// <summary>
        /// create new web app from schema and web app
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="application"></param>
        /// <param name="applicationType"></param>
        /// <param name="enableByDefault"></param>
        public WebApp(string schema, string application, string applicationType, bool enableByDefault = true)
        {
            // A new app starts disabled with one copy and no connection or virtual directory.
            // EnableByDefault is only stored here, and nothing in this class sets Enabled from it.
            Schema = schema;
            Application = application;
            ApplicationType = applicationType;
            _connectionname = string.Empty;
            _applicationcopies = "1";
            _virtualdirectory = string.Empty;
            _enabled = false;
            EnableByDefault = enableByDefault;
        }

        /// <summary>
        /// create new web app from existing web app
        /// </summary>
        /// <param name="oldApp"></param>
        public WebApp(WebApp oldApp)
        {
            Schema = oldApp.Schema;
            Application = oldApp.Application;
            ApplicationType = oldApp.ApplicationType;
            // Copying keeps schema, name, type, copy count and the default flag. Connection name,
            // virtual directory and the enabled state are reset, so the copy starts disabled and
            // unbound.
            _connectionname = string.Empty;
            _applicationcopies = oldApp.ApplicationCopies;
            _virtualdirectory = string.Empty;
            _enabled = false;
            EnableByDefault = oldApp.EnableByDefault;
        }
        #endregion ctor

        #region Parameters

        /// <summary>
        /// JADE application schema name
        /// </summary>
        public string Schema { get; }

        /// <summary>
        /// JADE application name
        /// </summary>
        public string Application { get; }

        /// <summary>
        /// JADE application type
        /// </summary>
        public string ApplicationType { get; }

        /// <summary>
        /// Database connection name from db.cfg used by this application
        /// </summary>
        public string ConnectionName
        {
            get => _connectionname;
            set
            {
                if (!CheckPropertyChanged(nameof(ConnectionName), ref _connectionname, ref value))
                {
                    return;
                }
                RaiseEventPropertyChanged(nameof(ConnectionName));
            }
        }

        /// <summary>
        /// Number of instances of this application to run
        /// </summary>
        public string ApplicationCopies
        {
            get => _applicationcopies;
            set
            {
                if (!CheckPropertyChanged(nameof(ApplicationCopies), ref _applicationcopies, ref value))
                {
                    return;
                }
                RaiseEventPropertyChanged(nameof(ApplicationCopies));
            }
        }

        /// <summary>
        /// Virtual directory to serve application on
        /// </summary>
        public string VirtualDirectory
        {
            get => _virtualdirectory;
            set
            {
                if (!CheckPropertyChanged(nameof(VirtualDirectory), ref _virtualdirectory, ref value))
                {
                    return;
                }
                RaiseEventPropertyChanged(nameof(VirtualDirectory));
            }
        }

        /// <summary>
        /// Whether this web application is enabled
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (!CheckPropertyChanged(nameof(Enabled), ref _enabled, ref value))
                {
                    return;
                }
                RaiseEventPropertyChanged(nameof(Enabled));
            }
        }
        #endregion Parameters

        #region utils

        /// <summary>
        /// XML configuration string
        /// </summary>
        /// <returns></returns>
        public string GetConfigXml()
        {
            // Only schema, name, connection and copy count reach the XML. VirtualDirectory,
            // Enabled and ApplicationType are not part of it.
            return GetWebAppString(Schema, Application, ConnectionName, ApplicationCopies);
        }

        /// <summary>
        /// the XML configuration for 1 web app
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="application"></param>
        /// <param name="connectionName"></param>
        /// <param name="applicationCopies"></param>
        /// <returns></returns>
        public static string GetWebAppString(string schema, string application, string connectionName, string applicationCopies)
        {
            // This builds one application element with CRLF line ends and two-space indentation
            // per level, ready to be placed inside an enclosing document. The id attribute is
            // always empty. Session timeout 30, logging off, messages off, no output limit and
            // firewall on are fixed for every app. The arguments are inserted verbatim, so the
            // call with "S", "App", "Db", "2" yields schema="S" name="App" and the values Db and 2
            // in the child elements.
            return $"  <application schema=\"{schema}\" name=\"{application}\" id=\"\">\r\n" +
                "    <web_config>\r\n" +
                $"      <connection_name>{connectionName}</connection_name>\r\n" +
                $"      <application_copies>{applicationCopies}</application_copies>\r\n" +
                "      <session_timeout>30</session_timeout>\r\n" +
                "      <disable_messages>true</disable_messages>\r\n" +
                "      <output_maximum_length>0</output_maximum_length>\r\n" +
                "      <log_file_name/>\r\n" +
                "      <disable_logging>true</disable_logging>\r\n" +
                "      <prompt_on_shutdown>false</prompt_on_shutdown>\r\n" +
                "      <firewall>true</firewall>\r\n" +
                "    </web_config>\r\n" +
                "  </application>\r\n";
        }

        #endregion utils
    }
}
