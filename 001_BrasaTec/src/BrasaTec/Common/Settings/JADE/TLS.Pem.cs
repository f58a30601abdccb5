/*
 * Loads the TLS settings for a JADE application server from its server ini file and writes each
 * change back to that file. A process-wide instance is built once by the static constructor
 * through the parameterless constructor, which reads every key and then loads the server
 * certificate. Some values are assigned through their property setters and others straight into
 * fields, which decides whether loading writes to the ini and raises PropertyChanged. Each setter
 * writes its key to `_jadeIniPath` only after `CheckPropertyChanged` accepts the new value, then
 * raises change events. The certificate file names are kept as PEM names, and the key, PFX and CRT
 * names are derived from them by swapping the extension.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings.JADE
{
    /// <summary>
    ///     (Transport Layer Security) Retrieved from the registry and/or a JADE server.ini file
    ///     The server.ini also has it's own copy.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1309:FieldNamesMustNotBeginWithUnderscore",
        Justification = "Reviewed.")]
    public class TLS : UI.NotifyPropertyChangedBase
    {
        // Static constructor is called at most one time, before any
        // instance constructor is invoked or member is accessed.

        private static readonly TLS _instance;
        /// <summary>
        /// Replaced by a new object on every `LoadCertificateDetails` call, and read by
        /// `CertificateDetails`, `CertificateLoaded` and `ShowCertificateDetails`.
        /// </summary>
        private Crypto.CertificateDetails _certificate;

        // special support with setters to write the server.ini for the TLS values
        private bool _rpcEncryptionEnabled;
        private string _tlsMethod;
        /// <summary>
        /// The constructor assigns these ten fields directly rather than through their setters, so
        /// loading them writes nothing to the ini and raises no PropertyChanged event.
        /// </summary>
        private string _serverHostname;
        private string _serverCertificateThumbprint;
        private string _serverCertificateName;
        private string _clientCertificateThumbprint;
        private string _clientCertificateName;
        private string _serverDnsAddress;
        private string _serverDnsAddresses;
        private string _sanDnsAddresses;
        private string _sanIpAddresses;
        private bool _requireClientCertificate;

        static TLS()
        {
            // The singleton uses the parameterless constructor, so the first use of `TLS` reads,
            // and may write, the real server ini. An exception thrown here surfaces as a
            // TypeInitializationException, and the type cannot be used for the rest of the
            // process.
            _instance = new TLS();
        }

        public static TLS Instance => _instance;

        /// <summary>
        /// Chaining to the path constructor sets `_jadeIniPath` before this body runs. The setters
        /// below depend on that path for their writes.
        /// </summary>
        public TLS()
            : this(JadeServerIO.GetJadeServerIniPath)
        {
            // Assigning through the setter rather than the field means that a value
            // `CheckPropertyChanged` treats as changed from the field's starting false is written
            // back, along with the hook keys in both sections.
            RpcEncryptionEnabled = IniStatic.IniReadValue(JADEIniNames.SectionJadeAppServer, "RPCEncryptionEnabled", false, _jadeIniPath);

            //Pem
            ServerCertPemFilename = IniStatic.IniReadValue(
                JADEIniNames.SectionJadeAppServer,
                "SSLCertificateFile",
                DefaultServerCertPemFilename,
                _jadeIniPath);

            // The client PEM name is kept in the BrasaTec TLS section, unlike the server name,
            // which lives in the JADE app server section under SSLCertificateFile.
            ClientCertPemFilename = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                JADEIniNames.BrasaTecTlsClientCertPemFilename,
                DefaultClientCertPemFilename,
                _jadeIniPath);


            // 2.4 added SSLMethod key
            if (IniStatic.IniIsEmptyValue(JADEIniNames.SectionJadeAppServer, "SSLMethod", _jadeIniPath))
            {
                // Seeds the key when it is empty, so the file holds an explicit "<default>" entry
                // rather than relying on the read fallback below.
                IniStatic.IniWriteValue(
                    JADEIniNames.SectionJadeAppServer,
                    "SSLMethod",
                    "<default>",
                    _jadeIniPath);
            }

            // Going through the setter means a value that differs from the field's starting null
            // is written back to SSLMethod, and a TLSMethod change is raised.
            TLSMethod = IniStatic.IniReadValue(
                JADEIniNames.SectionJadeAppServer,
                "SSLMethod",
                "<default>", _jadeIniPath);

            // The BrasaTec TLS keys are read from JadeServerIO.GetJadeServerIniPath, while the
            // setters write to _jadeIniPath; the two only match when the default constructor is
            // used.
            _serverHostname = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ServerHostname",
                "",
                JadeServerIO.GetJadeServerIniPath);

            if (_serverHostname.IsNullOrEmpty())
            {
                // The machine name is only a runtime fallback, and it is not written to the ini
                // because the field is set directly. The key stays blank until the
                // `ServerHostname` setter is used.
                _serverHostname = Environment.MachineName;
            }

            _serverCertificateThumbprint = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ServerCertificateThumbprint",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _serverCertificateName = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ServerCertificateName",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _clientCertificateThumbprint = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ClientCertificateThumbprint",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _clientCertificateName = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ClientCertificateName",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _serverDnsAddress = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ServerDnsAddress",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _serverDnsAddresses = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "ServerDnsAddresses",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _sanDnsAddresses = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "SanDnsAddresses",
                "",
                JadeServerIO.GetJadeServerIniPath);

            _sanIpAddresses = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "SanIpAddresses",
                "",
                JadeServerIO.GetJadeServerIniPath);

            // A missing key reads as true, so client certificates are required unless the ini
            // explicitly turns them off.
            _requireClientCertificate = IniStatic.IniReadValue(
                JADEIniNames.SectionBrasaTecTls,
                "RequireClientCertificate",
                true,
                JadeServerIO.GetJadeServerIniPath);

            MigrateIfNeeded();
            // Runs last so the loaded details match the final `ServerCertPemFilename`, after every
            // key has been read.
            LoadCertificateDetails();
        }

        private readonly string _jadeIniPath = "";
        /// <summary>
        /// Because these start empty, the constructor's assignment of a non-empty name counts as a
        /// change. The setter then writes the ini keys and loads the certificate.
        /// </summary>
        private string _serverCertPemFilename = "";
        private string _clientCertPemFilename = "";
        /// <summary>
        /// These are the fallbacks when the ini has no file name key, and they are also what
        /// `HasDefaultServerPem` and `HasDefaultClientPem` look for, whatever name is configured.
        /// </summary>
        public const string DefaultServerCertPemFilename = "BrasaTecCertificateServer.pem";
        public const string DefaultClientCertPemFilename = "BrasaTecCertificateClient.pem";

        // Test
        public TLS(string jadeIniPath)
        {
            // Only stores the path. No ini value is read, and `_certificate` stays unset until
            // `LoadCertificateDetails` is called or a PEM file name setter runs.
            _jadeIniPath = jadeIniPath;
        }

        /// <summary>
        /// The Has* checks look in the server base folder, where LoadCertificateDetails loads the
        /// PEM from too.
        /// </summary>
        public bool HasServerPem => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(ServerCertPemFilename));
        /// <summary>
        /// Checks the derived name, for example "BrasaTecCertificateServer.pem" gives
        /// "BrasaTecCertificateServer.key". Because of that, the result follows any change to
        /// `ServerCertPemFilename`.
        /// </summary>
        public bool HasServerKey => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(ServerCertKeyFilename));
        public bool HasServerPfx => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(ServerCertPfxFilename));
        public bool HasServerCrt => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(ServerCertCrtFilename));
        public bool HasClientPem => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(ClientCertPemFilename));
        public bool HasClientPfx => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(ClientCertPfxFilename));
        /// <summary>
        /// Checks the built-in default name, so this can be true while `HasServerPem` is false if
        /// the ini names a different file.
        /// </summary>
        public bool HasDefaultServerPem => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(DefaultServerCertPemFilename));
        public bool HasDefaultClientPem => IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(DefaultClientCertPemFilename));

        private void MigrateIfNeeded()
        {
            IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerBaseChildPath(Path.ChangeExtension(ServerCertPemFilename,".key")));

            if (!HasServerPem && !HasDefaultServerPem)
                return;

            bool n = HasServerPfx;
        }

        #region ServerCertificateThumbprint

        public string ServerCertificateThumbprint
        {
            get => _serverCertificateThumbprint;
            set
            {
                // The pattern shared by the setters below: stop when `CheckPropertyChanged`
                // reports no change, so the ini is not rewritten and no event fires, then write
                // the key, then notify.
                if (CheckPropertyChanged("ServerCertificateThumbprint", ref _serverCertificateThumbprint, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerCertificateThumbprint", _serverCertificateThumbprint, _jadeIniPath);

                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ServerCertificateThumbprint");
            }
        }

        #endregion ServerCertificateThumbprint

        #region ServerCertificateName

        public string ServerCertificateName
        {
            get => _serverCertificateName;
            set
            {
                if (CheckPropertyChanged("ServerCertificateName", ref _serverCertificateName, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerCertificateName", _serverCertificateName, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ServerCertificateName");
            }
        }

        #endregion ServerCertificateName

        #region ClientCertificateThumbprint

        public string ClientCertificateThumbprint
        {
            get => _clientCertificateThumbprint;
            set
            {
                if (CheckPropertyChanged("ClientCertificateThumbprint", ref _clientCertificateThumbprint, ref value) == false)
                {
                    return;
                }
                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientCertificateThumbprint", _clientCertificateThumbprint, _jadeIniPath);

                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ClientCertificateThumbprint");
            }
        }

        #endregion ClientCertificateThumbprint

        #region ClientCertificateName

        public string ClientCertificateName
        {
            get => _clientCertificateName;
            set
            {
                if (CheckPropertyChanged("ClientCertificateName", ref _clientCertificateName, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ClientCertificateName", _clientCertificateName, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ClientCertificateName");
            }
        }

        #endregion ClientCertificateName

        #region ServerHostname

        public string ServerHostname
        {
            get => _serverHostname;
            set
            {
                // A value set here replaces the machine-name fallback and is persisted. Setting
                // the machine name explicitly writes it too.
                if (CheckPropertyChanged("ServerHostname", ref _serverHostname, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerHostname", _serverHostname, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ServerHostname");
            }
        }

        #endregion ServerHostname

        #region ServerDnsAddress

        public string ServerDnsAddress
        {
            get => _serverDnsAddress;
            set
            {
                if (CheckPropertyChanged("ServerDnsAddress", ref _serverDnsAddress, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerDnsAddress", _serverDnsAddress, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ServerDnsAddress");
            }
        }

        #endregion ServerDnsAddress

        #region ServerDnsAddresses

        public string ServerDnsAddresses
        {
            get => _serverDnsAddresses;
            set
            {
                if (CheckPropertyChanged("ServerDnsAddresses", ref _serverDnsAddresses, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "ServerDnsAddresses", _serverDnsAddresses, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ServerDnsAddresses");
            }
        }

        #endregion ServerDnsAddresses

        #region SanDnsAddresses

        public string SanDnsAddresses
        {
            get => _sanDnsAddresses;
            set
            {
                // The value is stored as one string exactly as given. Nothing here splits or
                // validates the addresses.
                if (CheckPropertyChanged("SanDnsAddresses", ref _sanDnsAddresses, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "SanDnsAddresses", _sanDnsAddresses, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("SanDnsAddresses");
            }
        }

        #endregion SanDnsAddresses

        #region SanIpAddresses

        public string SanIpAddresses
        {
            get => _sanIpAddresses;
            set
            {
                if (CheckPropertyChanged("SanIpAddresses", ref _sanIpAddresses, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "SanIpAddresses", _sanIpAddresses, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("SanIpAddresses");
            }
        }

        #endregion SanIpAddresses

        #region RequireClientCertificate

        public bool RequireClientCertificate
        {
            get => _requireClientCertificate;
            set
            {
                if (CheckPropertyChanged("RequireClientCertificate", ref _requireClientCertificate, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionBrasaTecTls, "RequireClientCertificate", _requireClientCertificate, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("RequireClientCertificate");
            }
        }

        #endregion RequireClientCertificate

        /// <summary>
        /// Reflects whichever certificate the last `LoadCertificateDetails` call produced, which is
        /// a fresh, unloaded object when the PEM file was missing.
        /// </summary>
        public string CertificateDetails => _certificate.GetDetails;
        /// <summary>
        /// Whether a certificate counts as loaded is judged by a non-empty strength string, not by
        /// whether a file was found.
        /// </summary>
        public bool CertificateLoaded => _certificate.GetStrength.Length > 0;

        #region RpcEncryptionEnabled

        public bool RpcEncryptionEnabled
        {
            get => _rpcEncryptionEnabled;
            set
            {
                // The four writes below happen on every change, enabling or disabling. The hook
                // DLL entry is rewritten as "SSL_TLS" either way.
                if (CheckPropertyChanged("RpcEncryptionEnabled", ref _rpcEncryptionEnabled, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "RPCEncryptionEnabled", _rpcEncryptionEnabled, _jadeIniPath);

                IniStatic.IniWriteValue(
                    JADEIniNames.SectionJadeAppServer,
                    "RPCEncryptionHookDLL",
                    "SSL_TLS",
                    _jadeIniPath);

                // The thin client section gets the same flag and hook, so both ends of the RPC
                // link are set together in the one file.
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeThinClient, "RPCEncryptionEnabled", _rpcEncryptionEnabled, _jadeIniPath);

                IniStatic.IniWriteValue(
                    JADEIniNames.SectionJadeThinClient,
                    "RPCEncryptionHookDLL",
                    "SSL_TLS",
                    _jadeIniPath);

                // don't write a jade.ini, no one running JADE command-line needs TLS over RPC!!!

                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("RpcEncryptionEnabled");
            }
        }

        #endregion RpcEncryptionEnabled

        #region TLSMethod

        /// <summary>
        /// SSLMethod
        /// TLS version for TLSv1_2_method, tlsv1-tlsv1-3 }  default <default> blank is SSL_METHOD(v2-v3}
        /// Supported values: SSLv3 | TLSv1 | TLSv1_1 | TLSv1_2 | TLSv1_3 | <default>
        /// </summary>
        public string TLSMethod
        {
            get => _tlsMethod;
            set
            {
                // The value is written as given. Nothing here checks it against the supported list
                // above.
                if (CheckPropertyChanged("TLSMethod", ref _tlsMethod, ref value) == false)
                {
                    return;
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                IniStatic.IniWriteValue(JADEIniNames.SectionJadeAppServer, "SSLMethod", _tlsMethod, _jadeIniPath);
                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("TLSMethod");
            }
        }

        #endregion TLSMethod


        #region ServerCertPemFilename

        public string ServerCertPemFilename
        {
            get => _serverCertPemFilename;
            set
            {
                // The field is updated by the time the writes below run, so `HasServerKey` checks
                // the key file for the new name.
                if (CheckPropertyChanged("ServerCertPemFilename", ref _serverCertPemFilename, ref value) == false)
                {
                    return;
                }

                // SSLCertificateFile
                // Required :if SSLVerify is Yes
                // Fully qualified filename of TLS certificate file (CRT extension).
                // INSTALLDIR\AppServer\BrasaTecCertificateServer.pem
                IniStatic.IniWriteValue(
                    JADEIniNames.SectionJadeAppServer,
                    "SSLCertificateFile",
                    _serverCertPemFilename,
                    _jadeIniPath);

                // Uses the derived .key name, for example "server.pem" gives "server.key", looked
                // up in the server base folder. If a separate key file exists, SSLPrivateKeyFile
                // is left unchanged.
                if (!HasServerKey)
                {
                    // .key missing, make this certificate hold both parts of the KeyPair
                    IniStatic.IniWriteValue(
                        JADEIniNames.SectionJadeAppServer,
                        "SSLPrivateKeyFile",
                        _serverCertPemFilename,
                        _jadeIniPath);
                }

                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ServerCertPemFilename");
                // `ServerCertPfxFilename` is derived from this name, so bindings on it must be
                // told to re-read as well.
                RaiseEventPropertyChanged("ServerCertPfxFilename");

                // Reloading here keeps `CertificateDetails` in step with the newly named file,
                // without a separate call.
                LoadCertificateDetails();
            }
        }

        #endregion ServerCertPemFilename
        
        #region ClientCertPemFilename

        public string ClientCertPemFilename
        {
            get => _clientCertPemFilename;
            set
            {
                if (CheckPropertyChanged("ClientCertPemFilename", ref _clientCertPemFilename, ref value) == false)
                {
                    return;
                }

                // Fully qualified filename of TLS certificate file (CRT extension).

                IniStatic.IniWriteValue(
                    JADEIniNames.SectionBrasaTecTls,
                    JADEIniNames.BrasaTecTlsClientCertPemFilename,
                    _clientCertPemFilename,
                    _jadeIniPath);

                // ReSharper disable once ExplicitCallerInfoArgument
                RaiseEventPropertyChanged("ClientCertPemFilename");
                // Raised for the same reason as the server one: `ClientCertPfxFilename` is
                // computed from this name.
                RaiseEventPropertyChanged("ClientCertPfxFilename");

                // `LoadCertificateDetails` reads only the server PEM, so this call refreshes the
                // server certificate details, not anything about the client file.
                LoadCertificateDetails();
            }
        }

        #endregion ClientCertPemFilename

        #region certificate paths

        // Required if only a .PEM file is used
        public string ServerCertKeyFilename => Path.ChangeExtension(ServerCertPemFilename, ".key");


        /// <summary>
        /// Fully qualified filename of TLS certificate .pfx file created from certificate.pem
        /// </summary>
        public string ServerCertPfxFilename => Path.ChangeExtension(ServerCertPemFilename, ".pfx");

        /// <summary>
        /// `Path.ChangeExtension` replaces only the last extension and adds one when there is none:
        /// "client.pem" gives "client.pfx", and "client" also gives "client.pfx".
        /// </summary>
        public string ClientCertPfxFilename => Path.ChangeExtension(ClientCertPemFilename,".pfx");

        /// <summary>
        /// Follows the same rule as the other derived names. A name like "a.b.pem" gives "a.b.crt".
        /// </summary>
        public string ServerCertCrtFilename => Path.ChangeExtension(ServerCertPemFilename, ".crt");
        public string ClientCertCrtFilename => Path.ChangeExtension(ClientCertPemFilename, ".crt");

        #endregion certificate paths

        /// <summary>
        /// Builds a new details object, loads the server PEM into it when the configured file
        /// exists in the server base folder, then raises change events for both derived properties.
        /// </summary>
        public void LoadCertificateDetails()
        {
            // Created before the existence check, so a missing or unnamed file leaves an empty
            // object rather than the previous certificate.
            _certificate = new Crypto.CertificateDetails();
            
            var pem = JadeServerIO.GetJadeServerBaseChildPath(ServerCertPemFilename);

            // An empty name skips the load, as does a name that does not resolve to an existing
            // file.
            if (!string.IsNullOrEmpty(ServerCertPemFilename) && IoUtil.Exists(pem))
            {
                _certificate.LoadCertificate(pem);
            }

            // Both read-only properties depend on `_certificate`, so bindings need these events to
            // refresh after it is replaced.
            RaiseEventPropertyChanged("CertificateDetails");
            RaiseEventPropertyChanged("CertificateLoaded");
        }

        /// <summary>
        /// Shows whatever `_certificate` currently holds, so call `LoadCertificateDetails` first
        /// when the details must reflect the current PEM file name.
        /// </summary>
        public void ShowCertificateDetails() => _certificate.ShowX509Certificate2UI();
    }
}
