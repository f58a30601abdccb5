/*
 * Holds the section and key names used when reading and writing JADE ini files and the BrasaTec
 * wrapper ini. The const names are fixed at compile time, while the static string fields can be
 * reassigned at run time. Two section names are built from another field when the type
 * initialises.
 */
namespace BrasaTec.Common.Settings.JADE
{
    public static class JADEIniNames
    {
        // BRASATEC Settings
        public const string SectionBrasaTec = "BrasaTec";

        // Jade Server Sections
        public static string SectionJadeServer = "JadeServer";
        /// <summary>
        /// Unlike the const names, these static fields are not readonly, so any code can change
        /// them and every later reader sees the new value.
        /// </summary>
        public static string SectionJadeClient = "JadeClient";
        public static string SectionJadeAppServer = "JadeAppServer";
        public static string SectionJadeThinClient = "JadeThinClient";
        public static string SectionJadeInterpreter = "JadeInterpreter";
        public static string SectionPersistentDb = "PersistentDb";

        // BrasaTec Explict Sections
        public static string SectionBrasaTecTls = "BrasaTec.Tls";
        public static string SectionBrasaTecJadeAppServer = "BrasaTec.JadeAppServer";
        /// <summary>
        /// Built from SectionBrasaTecJadeAppServer at type initialisation, giving
        /// "BrasaTec.JadeAppServer-JadeClient"; changing the base field later does not update this
        /// one.
        /// </summary>
        public static string SectionBrasaTec_AppServer_JadeClient = SectionBrasaTecJadeAppServer + "-JadeClient";
        /// <summary>
        /// Static initialisers run in textual order, so this line must stay below
        /// SectionBrasaTecJadeAppServer. If it moved above that field, it would read null and the
        /// result would be just "-JadeInterpreter".
        /// </summary>
        public static string SectionBrasaTec_AppServer_JadeInterpreter = SectionBrasaTecJadeAppServer + "-JadeInterpreter";
        public static string KeyBrasaTec_Version = "Version";
        public static string BrasaTecTlsClientCertPemFilename = "ClientCertPemFilename";

        // Jade AppServer
        public const string ObjectCacheSizeLimit            = "ObjectCacheSizeLimit";
        public const string TransientCacheSizeLimit         = "TransientCacheSizeLimit";
        public const string RemoteTransientCacheSizeLimit   = "RemoteTransientCacheSizeLimit";
        public const string DiskCacheBlocksPerSegment       = "DiskCacheBlocksPerSegment";
        public const string DiskCacheMinSegments            = "DiskCacheMinSegments";
        public const string DiskCacheMaxSegments            = "DiskCacheMaxSegments";
        public const string MethodCacheLimit                = "MethodCacheLimit";
        public const string StringPoolLimit                 = "StringPoolLimit";

        // Jade SSL and Auth
        public const string SSLMethod                       = "SSLMethod";
        public const string RPCEncryptionEnabled            = "RPCEncryptionEnabled";
        public const string RPCEncryptionHookDLL            = "RPCEncryptionHookDLL";
        /// <summary>
        /// This is a value rather than a key: WriteCommonJadeIni writes it under the
        /// RPCEncryptionHookDLL key in the JadeThinClient section.
        /// </summary>
        public const string RPCEncryptionHookDLL_Default    = "SSL_TLS";
        // AppServer:
        public const string SSLCertificateAuthorityFile     = "SSLCertificateAuthorityFile";
        /// <summary>
        /// SSLCertificateFile and SSLPrivateKeyFile are also used as keys in the JadeThinClient
        /// section, where the thin-client writer fills them only when mutual authentication is on.
        /// </summary>
        public const string SSLCertificateFile              = "SSLCertificateFile";
        public const string SSLPrivateKeyFile               = "SSLPrivateKeyFile";
        public const string SSLRemoteCertCheck              = "SSLRemoteCertCheck";
        // Client:
        public const string SSLRemoteVerify = "SSLRemoteVerify";
    }
}
