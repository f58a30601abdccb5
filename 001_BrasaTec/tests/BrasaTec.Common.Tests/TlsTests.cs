/*
 * Builds temporary server folders holding copies of the test certificates and checks how the TLS
 * settings classes find, merge, load and record them in the server ini. The server version from
 * bin/jade.exe decides which certificate files count as required. PemParser gives Tls a way to
 * read PEM certificates through X509Certificate2.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using BrasaTec.Common.Crypto;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Settings.JADE;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class TlsTests
	{
		/// <summary>The PEM reader a calling program hands to Tls; Mono reads PEM certificates itself.</summary>
		sealed class PemParser : ICertParser
		{
			public X509Certificate2 LoadCertificatePem(string path) => new X509Certificate2(path);
		}

		/// <summary>
		/// Creates the target's folder, overwrites any file there and returns the target so its
		/// path can be written to the ini.
		/// </summary>
		static string CopyTestCert(ServerFolder server, string name, string target)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(ServerFolder.TestData(name), target, true);
			return target;
		}

		[Fact]
		public void TlsCopiesTheConfiguredServerPemMergesItsKeyAndLoadsTheCertificate()
		{
			using var server = new ServerFolder();
			var pem = CopyTestCert(server, "server.pem", Path.Combine(server.BasePath, "certs", "server.pem"));
			var key = CopyTestCert(server, "server.key.pem", Path.Combine(server.BasePath, "certs", "server.key"));
			IniStatic.IniWriteValue("JadeAppServer", "SSLCertificateFile", pem, server.IniPath);
			IniStatic.IniWriteValue("JadeAppServer", "SSLPrivateKeyFile", key, server.IniPath);

			// Construction copies the configured PEM into bin under the default name, appends the
			// key there, and points both paths and SSLPrivateKeyFile at that merged file; the
			// source PEM keeps no key.
			var tls = new Tls(server.BasePath, new PemParser());

			var merged = server.Bin(TlsConstants.DefaultServerCertPemFilename);
			Assert.Equal(merged, tls.ServerCertPemFilePath);
			Assert.Equal(merged, tls.ServerCertPemKeyFilePath);
			Assert.Equal(merged, server.Ini("JadeAppServer", "SSLPrivateKeyFile"));
			Assert.Contains("PRIVATE KEY", File.ReadAllText(merged));
			Assert.DoesNotContain("PRIVATE KEY", File.ReadAllText(pem));
			Assert.True(tls.CertificateLoaded);
			Assert.Contains("localhost", tls.CertificateDetails);
			// An unset SSLMethod is written as <default>.
			Assert.Equal("<default>", server.Ini("JadeAppServer", "SSLMethod"));
			tls.TlsMethod = "TLSv1_2";
			// A second instance reads the method the setter stored.
			Assert.Equal("TLSv1_2", new Tls(server.BasePath, new PemParser()).TlsMethod);
			IniStatic.IniWriteValue("JadeThinClient", "SSLMethod", "TLSv1_3", server.IniPath);
			tls.ReloadAll();
			Assert.Equal("TLSv1_2", server.Ini("JadeAppServer", "SSLMethod")); // the client section does not overrule the server
			Assert.True(tls.HasAllRequiredCerts);
			Assert.False(tls.ServerCertInTrustedRootsStore);
		}

		[Fact]
		public void RequiredCertificatesDependOnTheServerVersion()
		{
			using (var server = new ServerFolder())
			{
				server.UseJadeExe(ServerFolder.Version1Assembly);
				CopyTestCert(server, "server.pem", server.Bin(TlsConstants.DefaultServerCertPemFilename));
				Assert.True(new Tls(server.BasePath).HasAllRequiredCerts); // version 7 and below: PEM only
				IniStatic.IniWriteValue("JadeAppServer", "SSLRemoteVerify", true, server.IniPath);
				Assert.False(new Tls(server.BasePath).HasAllRequiredCerts); // and the client PEM for remote verify
			}

			using (var server = new ServerFolder())
			{
				server.UseJadeExe(ServerFolder.Version20Assembly);
				// Version 20 needs CA, server and client PEMs, the CA .crt and three PFX files;
				// each is a copy of the same test file.
				foreach (var pem in new[] { TlsConstants.DefaultCaCertPemFilename, TlsConstants.DefaultCaCertCrtFilename, TlsConstants.DefaultServerCertPemFilename, TlsConstants.DefaultClientCertPemFilename })
					CopyTestCert(server, "server.pem", server.Bin(pem));
				foreach (var pfx in new[] { TlsConstants.DefaultCaCertPfxFilename, TlsConstants.DefaultServerCertPfxFilename, TlsConstants.DefaultClientCertPfxFilename })
					CopyTestCert(server, "server.pfx", server.Bin(pfx));
				IniStatic.IniWriteValue("JadeAppServer", "SSLCertificateAuthorityFile", server.Bin(TlsConstants.DefaultCaCertPemFilename), server.IniPath);
				var tls = new Tls(server.BasePath);
				Assert.True(tls.HasAllRequiredCerts);
				Assert.True(tls.CertificateLoaded); // from the PFX, with the default password and no PEM parser
				File.Delete(server.Bin(TlsConstants.DefaultCaCertCrtFilename));
				// The same instance now reports a file missing, so the check reads the folder
				// again on each call.
				Assert.False(tls.HasAllRequiredCerts);
			}
		}

		[Fact]
		public void OlderTlsSettingsReadAndWriteTheirKeys()
		{
			using var server = new ServerFolder();
			// The older TLS class reads its own values from the BrasaTec.Tls section.
			IniStatic.IniWriteValue("BrasaTec.Tls", "ServerHostname", "host1", server.IniPath);
			IniStatic.IniWriteValue("BrasaTec.Tls", "ClientCertPemFilename", "client.pem", server.IniPath);
			IniStatic.IniWriteValue("JadeAppServer", "RPCEncryptionEnabled", true, server.IniPath);
			IniStatic.IniWriteValue("JadeAppServer", "SSLCertificateFile", "server.pem", server.IniPath);
			CopyTestCert(server, "server.pem", Path.Combine(server.BasePath, "server.pem")); // the base folder, where HasServerPem looks

			var tls = new TLS();

			Assert.Equal("host1", tls.ServerHostname);
			// The PFX name comes from the PEM name with its extension swapped.
			Assert.Equal("client.pfx", tls.ClientCertPfxFilename);
			Assert.True(tls.RpcEncryptionEnabled);
			// By now the server's RPCEncryptionEnabled has been copied to the thin-client section.
			Assert.Equal("true", server.Ini("JadeThinClient", "RPCEncryptionEnabled"));
			// The key-file entry has been set to the certificate file name.
			Assert.Equal("server.pem", server.Ini("JadeAppServer", "SSLPrivateKeyFile"));
			Assert.True(tls.HasServerPem);
			Assert.True(tls.CertificateLoaded);
			tls.ServerCertificateThumbprint = "AB12";
			// The thumbprint setter writes straight through to the ini.
			Assert.Equal("AB12", server.Ini("BrasaTec.Tls", "ServerCertificateThumbprint"));
		}

		[Fact]
		public void BrasaTecAndThinClientTlsValuesLiveInTheIni()
		{
			using var server = new ServerFolder();
			var brasaTec = new TlsBrasaTec(server.BasePath);
			// Constructing TlsBrasaTec fills in the default PFX password and this machine's name
			// as the hostname.
			Assert.Equal("password", server.Ini("BrasaTec.Tls", "ServerPfxPassword"));
			Assert.Equal(Environment.MachineName, server.Ini("BrasaTec.Tls", "ServerHostname"));
			brasaTec.ServerThumbprint = "CD34";
			Assert.Equal("CD34", server.Ini("BrasaTec.Tls", "ServerThumbprint"));
			var otherBase = Path.Combine(server.BasePath, "other");
			// A second base folder has its own ini, which a TlsBrasaTec built on it reads.
			IniStatic.IniWriteValue("BrasaTec.Tls", "ServerHostname", "host2", JadeServerIO.GetJadeServerIniPathFromBase(otherBase));
			Assert.Equal("host2", new TlsBrasaTec(otherBase).ServerHostname);

			var thin = new TlsThin(server.IniPath);
			thin.ClientCertPemFilePath = "client.pem";
			// A bare name resolves into bin; while the file is missing the ini entry stays empty.
			Assert.Equal(server.Bin("client.pem"), thin.ClientCertPemFilePath);
			Assert.Equal("", server.Ini("JadeThinClient", "SSLCertificateFile")); // the file is missing
			CopyTestCert(server, "server.pem", server.Bin("client.pem"));
			// The folder part is dropped: the file is looked up in bin, and both the certificate
			// and key entries point at it.
			thin.ClientCertPemFilePath = "certs/client.pem";
			Assert.Equal(server.Bin("client.pem"), server.Ini("JadeThinClient", "SSLCertificateFile"));
			Assert.Equal(server.Bin("client.pem"), server.Ini("JadeThinClient", "SSLPrivateKeyFile"));
			Assert.True(thin.CertificateLoaded);
		}
	}
}
