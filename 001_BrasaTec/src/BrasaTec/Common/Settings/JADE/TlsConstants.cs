namespace BrasaTec.Common.Settings.JADE
{
    /// <summary>
    /// Jade TLS advanced properties constants.
    /// </summary>
    public class TlsConstants
    {
        #region CA defaults
        /// <summary>
        /// It is the default CA certificate base name for both .NET and other.
        /// </summary>
        public const string DefaultCaCertBaseName = "BrasaTecCertificateCA";

        /// <summary>
        /// It is the default CA certificate PEM file name.
        /// </summary>
        public const string DefaultCaCertPemFilename = "BrasaTecCertificateCA.pem";
        /// <summary>
        /// It is the default CA certificate PFX file name.
        /// </summary>
        public const string DefaultCaCertPfxFilename = "BrasaTecCertificateCA.pfx";

        /// <summary>
        /// It is the default CA certificate CRT file name.
        /// </summary>
        public const string DefaultCaCertCrtFilename = "BrasaTecCertificateCA.crt";
        #endregion CA defaults

        #region Server defaults
        /// <summary>
        /// It is the default server certificate base name for both .NET and other.
        /// </summary>
        public const string DefaultServerCertBaseName = "BrasaTecCertificateServer";

        /// <summary>
        /// It is the default server certificate PEM file name.
        /// </summary>
        public const string DefaultServerCertPemFilename = "BrasaTecCertificateServer.pem";

        /// <summary>
        /// It is the default server certificate PFX file name.
        /// </summary>
        public const string DefaultServerCertPfxFilename = "BrasaTecCertificateServer.pfx";

        /// <summary>
        /// It is the default server certificate CRT file name.
        /// </summary>
        public const string DefaultServerCertCrtFilename = "BrasaTecCertificateServer.crt";
        #endregion Server defaults

        #region Client defaults
        /// <summary>
        /// It is the default client certificate base name for both .NET and other.
        /// </summary>
        public const string DefaultClientCertBaseName = "BrasaTecCertificateClient";

        /// <summary>
        /// It is the default client certificate PEM file name.
        /// </summary>
        public const string DefaultClientCertPemFilename = "BrasaTecCertificateClient.pem";

        /// <summary>
        /// It is the default client certificate PFX file name.
        /// </summary>
        public const string DefaultClientCertPfxFilename = "BrasaTecCertificateClient.pfx";

        /// <summary>
        /// It is the default client certificate CRT file name.
        /// </summary>
        public const string DefaultClientCertCrtFilename = "BrasaTecCertificateClient.crt";
        #endregion Client defaults
        /// <summary>
        /// It is the password when configured as TLS certificates authority.
        /// <para>It is additionally used for legacy JADE certificate trust.</para>
        /// </summary>
        public const string DefaultPassword = "password";

    }
}
