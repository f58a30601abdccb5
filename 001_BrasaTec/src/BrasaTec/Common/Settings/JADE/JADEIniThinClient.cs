using BrasaTec.Common.FileIO;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common.Settings.JADE
{
    public static class JADEIniThinClient
    {
        /// <summary>
        /// Copies thin-client TLS and proxy settings from the wrapper ini into the database ini.
        /// The common block is written first with isServer false, which turns on automatic
        /// downloads.
        /// </summary>
        public static void WriteThinClientIni(IniFile jadeInifile, IniFile wrapperIniFile, ThinClient settings)
        {
            // Ini-settings common to serveronly and serverwithclient thinclient.
            WriteCommonJadeIni(jadeInifile, settings.ServerPort, settings.ServerSSL, false);

            // Ini-settings for serveronly thinclient.
            jadeInifile.IniWriteValue("JadeThinClient", "PostInstallExe", "jade.exe");

            // Sync to client..

            // Check if the there is an IniValue for SSLMethodName.
            if (wrapperIniFile.IniIsDefaultOrEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLMethodName"))
            {
                // Remove the ini value.
                jadeInifile.IniDeleteValue(JADEIniNames.SectionJadeThinClient, "SSLMethodName");
            }
            else
            {
                jadeInifile.IniWriteValue(
                    JADEIniNames.SectionJadeThinClient,
                    "SSLMethodName",
                    wrapperIniFile.IniReadValue(
                        JADEIniNames.SectionJadeThinClient,
                        "SSLMethodName",
                        string.Empty));
            }

            // Set SSL proxy ini settings.
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLProxyDetect", wrapperIniFile.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLProxyDetect", true));

            // An absent or default proxy host is written as an empty value rather than deleted, so
            // the key stays in the file.
            if (!wrapperIniFile.IniIsDefaultOrEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLProxyHost"))
            {
                jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLProxyHost", wrapperIniFile.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLProxyHost", string.Empty));
            }
            else
            {
                // Delete the ini value.
                jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLProxyHost", string.Empty);
            }

            if (!wrapperIniFile.IniIsDefaultOrEmptyValue(JADEIniNames.SectionJadeThinClient, "SSLProxyPort"))
            {
                jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLProxyPort", wrapperIniFile.IniReadValue(JADEIniNames.SectionJadeThinClient, "SSLProxyPort", string.Empty));
            }
            else
            {
                // Delete the ini value.
                jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLProxyPort", string.Empty);
            }

            // SSLCertificateFile
            if (settings.SSLMutualAuth && !wrapperIniFile.IniIsDefaultOrEmptyValue(JADEIniNames.SectionJadeThinClient, JADEIniNames.SSLCertificateFile))
            {
                // Certificate and private key are copied only when mutual auth is enabled;
                // otherwise the key is blanked so an earlier value does not linger.
                jadeInifile.IniWriteValue(
                    JADEIniNames.SectionJadeThinClient,
                    JADEIniNames.SSLCertificateFile,
                    wrapperIniFile.IniReadValue(
                        JADEIniNames.SectionJadeThinClient,
                        JADEIniNames.SSLCertificateFile,
                        "client.pem"));
            }
            else
            {
                jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, JADEIniNames.SSLCertificateFile, string.Empty);
            }

            // SSLPrivateKeyFile
            if (settings.SSLMutualAuth && !wrapperIniFile.IniIsDefaultOrEmptyValue(JADEIniNames.SectionJadeThinClient, JADEIniNames.SSLPrivateKeyFile))
            {
                jadeInifile.IniWriteValue(
                    JADEIniNames.SectionJadeThinClient,
                    JADEIniNames.SSLPrivateKeyFile,
                    wrapperIniFile.IniReadValue(
                        JADEIniNames.SectionJadeThinClient,
                        JADEIniNames.SSLPrivateKeyFile,
                        "client.pem"));
            }
            else
            {
                jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, JADEIniNames.SSLPrivateKeyFile, string.Empty);
            }
        }

        /// <summary>
        /// isServer flips the four download flags together. Server: ask to download and
        /// pre-download, no automatic download, keep pre-download files. Client: the reverse.
        /// </summary>
        internal static void WriteCommonJadeIni(IniFile jadeInifile, string port, bool useSSL, bool isServer)
        {
            // Sync to client..
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, JADEIniNames.RPCEncryptionHookDLL, JADEIniNames.RPCEncryptionHookDLL_Default);
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, JADEIniNames.RPCEncryptionEnabled, useSSL ? "true" : "false");
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "SSLSecurePort", port);
            // The JadeSound section is cleared before one key is written, so any other sound
            // settings there are discarded.
            jadeInifile.IniDeleteSectionContents("JadeSound");
            jadeInifile.IniWriteValue("JadeSound", "EnableSoundSupport", "false");

            // For serverwithclient, we want to override the following
            // ini settings to false, so that dependent .dat files are
            // automatically downloaded since server may not be able
            // generate pre-install files due to long paths.

            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "AskToDownload", isServer);
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "AskToPreDownload", isServer);
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "AutomaticDownload", !isServer);
            jadeInifile.IniWriteValue(JADEIniNames.SectionJadeThinClient, "RemovePreDownloadFiles", !isServer);
        }

        /// <summary>
        /// Server variant: the thin-client SSL method is copied from the app-server section of the
        /// same file instead of from a wrapper ini.
        /// </summary>
        public static void WriteServerThinClientJadeIni(IniFile jadeInifile, string port, bool useSSL)
        {
            JADEIniThinClient.WriteCommonJadeIni(jadeInifile, port, useSSL, true);

            // Check if the there is an IniValue for SSLMethodName.
            if (!jadeInifile.IniIsEmptyValue(JADEIniNames.SectionJadeAppServer, "SSLMethodName"))
            {
                jadeInifile.IniWriteValue(
                    JADEIniNames.SectionJadeThinClient,
                    "SSLMethodName",
                    jadeInifile.IniReadValue(JADEIniNames.SectionJadeAppServer, "SSLMethodName", string.Empty));
            }
            else
            {
                // Remove the ini value.
                jadeInifile.IniDeleteValue(JADEIniNames.SectionJadeThinClient, "SSLMethodName");
            }

            // For server with client, we want to just reuse Thinclient Server.
            // It will show the Web Jade Server Webpage, then launch Thinclient afterwards.
            if (!jadeInifile.IniReadValue(JADEIniNames.SectionBrasaTec, "SkipShowUserInterrupt", false))
            {
                // Skipped when BrasaTec's SkipShowUserInterrupt is true, so an existing
                // ShowUserInterrupt value is then left unchanged.
                jadeInifile.IniWriteValue("Jade", "ShowUserInterrupt", "false");
            }
        }
    }
}
