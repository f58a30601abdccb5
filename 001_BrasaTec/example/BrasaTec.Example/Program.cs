/*
 * Brings a JADE server folder up to date and reports on it, taking the folder as the only
 * argument. The folder is set as the base path first, because every later ini, web XML and TLS
 * path is derived from it. Then it applies the ini default updates, stamps the ini version, lists
 * the configured and externally bound web ports, and reports the TLS certificate state. It exits
 * with 2 on a wrong argument count and 0 otherwise.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BrasaTec.Common.Crypto;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Settings;
using BrasaTec.Common.Settings.JADE;

/// <summary>
/// What a calling program does with BrasaTec.Common: point it at a JADE server folder, write the
/// jade.ini defaults, load the web applications and the TLS settings.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono BrasaTec.Example.exe <JADE server folder>");
            // Exit code 2 marks a usage error, as opposed to 0 for a completed run.
            return 2;
        }
        // This must come before any path getter is read, because the setter stores a full path
        // that every derived path uses; without it the parent of the program's own folder is used.
        JadeServerIO.GetJadeServerBasePath = args[0];

        var defaults = new JadeDefaults(JadeServerIO.GetJadeServerIniPath);
        var updates = defaults.GetUpdatedBaseValues();
        // Each entry is either deleted or written, and each write rewrites the ini while keeping
        // its other lines.
        foreach (var entry in updates)
        {
            if (entry.ToDelete)
                IniStatic.IniDeleteValue(entry.Section, entry.Key, JadeServerIO.GetJadeServerIniPath);
            else
                IniStatic.IniWriteValue(entry.Section, entry.Key, entry.NewValue, JadeServerIO.GetJadeServerIniPath);
        }
        // The version is written only after every update entry has been applied.
        IniStatic.IniWriteValue("BrasaTec", "IniVersion", JadeDefaults.MyIniVersion, JadeServerIO.GetJadeServerIniPath);
        Console.WriteLine($"{JadeServerIO.GetJadeServerIniPath}: {updates.Count} entries updated");

        var webApps = WebApplications.Instance;
        var configured = WebApplications.GetConfiguredPorts(JadeServerIO.GetJadeServerWebXmlPath);
        Console.WriteLine($"{JadeServerIO.GetJadeServerWebXmlPath}: configured ports [{string.Join(", ", configured)}], " +
                          $"bound on all addresses [{string.Join(", ", webApps.GetExternallyBoundPorts())}]");

        var tls = new Tls(JadeServerIO.GetJadeServerBasePath, new PemCertParser());
        Console.WriteLine($"TLS: all required certificates {(tls.HasAllRequiredCerts ? "present" : "missing")}, server certificate {(tls.CertificateLoaded ? "loaded" : "not loaded")}");
        return 0;
    }

    /// <summary>
    /// Reads the first certificate of a PEM file: base64 DER between its BEGIN and END lines.
    /// </summary>
    sealed class PemCertParser : ICertParser
    {
        public X509Certificate2 LoadCertificatePem(string path)
        {
            // Lines are trimmed so indented markers still match; Skip(1) drops the BEGIN line, and
            // TakeWhile stops at the first END, so only the first certificate is read.
            var lines = path.FileContentsAsStrings().Select(line => line.Trim())
                .SkipWhile(line => line != "-----BEGIN CERTIFICATE-----").Skip(1)
                .TakeWhile(line => line != "-----END CERTIFICATE-----");
            var base64 = string.Concat(lines);
            // A file with no BEGIN line yields an empty string and null instead of an exception;
            // text that isn't valid base64 makes Convert.FromBase64String throw.
            return base64.Length == 0 ? null : new X509Certificate2(Convert.FromBase64String(base64));
        }
    }
}
