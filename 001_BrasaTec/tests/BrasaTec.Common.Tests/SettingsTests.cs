/*
 * Drives the settings layer against a temporary server ini: JadeDefaults deciding which values to
 * add, correct or delete, IniFile reading and rewriting entries in place, and the thin-client ini
 * built from a wrapper ini. Each test makes its own ServerFolder, so the library's process-wide
 * server path points at a fresh folder until disposal.
 */
using System.IO;
using System.Linq;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Settings;
using BrasaTec.Common.Settings.BrasaTecAppData;
using BrasaTec.Common.Settings.JADE;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void JadeDefaultsWriteTheServerFoldersAndListWhatNeedsUpdating()
		{
			using var server = new ServerFolder();
			// The node name Prod shows up as JadeProd in ServerNodeSpecifications below.
			IniStatic.IniWriteValue("JadeServer", "NodeName", "Prod", server.IniPath);

			// Constructing is enough to write the default log and ACL template directories, both
			// under the base path.
			var defaults = new JadeDefaults(server.IniPath);

			Assert.Equal(Path.Combine(server.BasePath, "logs"), server.Ini("JadeLog", "LogDirectory"));
			Assert.Equal(Path.Combine(server.BasePath, "temp"), server.Ini("JadeEnvironment", "ACLTemplateDirectory"));
			Assert.True(defaults.RequiresUpdates());
			var updates = defaults.GetUpdatedBaseValues();
			Assert.Contains(updates, entry => entry.Key == "ServerNodeSpecifications" && entry.NewValue == "JadeLocal,JadeProd");
			Assert.Contains(updates, entry => entry.Key == "EnableArchivalRecovery" && entry.NewValue == "true");

			defaults.WriteServerNodeSpecifications();
			Assert.Equal("JadeLocal,JadeProd", server.Ini("JadeClient", "ServerNodeSpecifications"));
			Assert.Empty(defaults.GetUpdatedValues());
		}

		[Fact]
		public void BaseUpdatesApplyMinimumMaximumMemoryBooleanAndDeleteRules()
		{
			using var server = new ServerFolder();
			var ini = new IniFile(server.IniPath);
			// IniVersion 3 decides which versioned delete rules apply: a rule fires only when its
			// version is above 3.
			ini.IniWriteValue("BrasaTec", "IniVersion", 3);
			ini.IniWriteValue("PersistentDb", "BackupBuffers", 3);
			ini.IniWriteValue("PersistentDb", "ResourceErrorRetryLimit", 40);
			ini.IniWriteValue("JadeAppServer", "KeepAliveTime", 5);
			ini.IniWriteValue("PersistentDb", "JournalMaxSize", "8M");
			ini.IniWriteValue("PersistentDb", "DefInitialFileSize", "20M");
			ini.IniWriteValue("PersistentDb", "EnableArchivalRecovery", false);
			ini.IniWriteValue("PersistentDb", "UseJournalDescriptions", true);
			ini.IniWriteValue("PersistentDb", "SpaceReuseOption", "1");
			ini.IniWriteValue("JadeLog", "LogFile", "x.log");
			ini.IniWriteValue("JadeAppServer", "ServerApplication1", "App");

			// Keyed as Section/Key for lookup; ToDictionary would throw if one pair were listed
			// twice.
			var updates = new JadeDefaults(server.IniPath).GetUpdatedBaseValues().ToDictionary(entry => entry.Section + "/" + entry.Key);

			Assert.Equal("10", updates["PersistentDb/BackupBuffers"].NewValue); // below the minimum 5: the default
			Assert.False(updates.ContainsKey("PersistentDb/ResourceErrorRetryLimit")); // above the minimum
			Assert.Equal("1", updates["JadeAppServer/KeepAliveTime"].NewValue); // above the maximum
			// 8M is below the 16M minimum and is replaced by the 64M default, not raised to 16M.
			Assert.Equal("64M", updates["PersistentDb/JournalMaxSize"].NewValue); // below 16M
			Assert.False(updates.ContainsKey("PersistentDb/DefInitialFileSize")); // above 1M
			// Booleans are written as lowercase text; a value already true is not listed.
			Assert.Equal("true", updates["PersistentDb/EnableArchivalRecovery"].NewValue);
			Assert.False(updates.ContainsKey("PersistentDb/UseJournalDescriptions"));
			Assert.True(updates["PersistentDb/SpaceReuseOption"].ToDelete); // version 10 is above the file's 3
			Assert.True(updates["JadeAppServer/ServerApplication1"].ToDelete); // -1: every update
			Assert.False(updates.ContainsKey("JadeLog/LogFile")); // version 3 is not above the file's 3
			Assert.False(updates.ContainsKey("JadeAppServer/ServerApplication2")); // not in the file

			ini.IniWriteValue("BrasaTec", "IniVersion", JadeDefaults.MyIniVersion);
			// At the current MyIniVersion nothing is listed, not even the out-of-range
			// BackupBuffers, so every base update is tied to an older file version.
			Assert.Empty(new JadeDefaults(server.IniPath).GetUpdatedBaseValues());
		}

		[Fact]
		public void IniFilesTellMissingEmptyAndSetApartAndKeepTheRestOfTheFile()
		{
			using var server = new ServerFolder();
			// Starts with a comment line, spaces around one equals sign and a blank line between
			// sections.
			File.WriteAllText(server.IniPath, "; settings\n[JadeServer]\nNodeName = Prod\nEmpty=\n\n[Other]\nKey=1\n");
			var ini = new IniFile(server.IniPath);

			// Section and key match regardless of case, and the spaces around = are trimmed.
			Assert.Equal("Prod", ini.IniReadValue("jadeserver", "NODENAME", "<unset>"));
			Assert.Equal("", ini.IniReadValue("JadeServer", "Empty", "<unset>"));
			Assert.Equal("<unset>", ini.IniReadValue("JadeServer", "Missing", "<unset>"));
			Assert.Equal("<unset>", IniStatic.IniReadValue("JadeServer", "NodeName", "<unset>", server.Bin("none.ini")));
			// An empty value and a missing key both count as empty.
			Assert.True(ini.IniIsEmptyValue("JadeServer", "Empty") && ini.IniIsEmptyValue("JadeServer", "Missing"));
			// A missing key returns the typed default.
			Assert.Equal(7, ini.IniReadValue("Other", "Bad", 7));

			// The existing line is rewritten in place as NodeName=Test; new keys go after the
			// section's last entry and before the blank line, new sections at the end, and a
			// deleted key leaves its header.
			ini.IniWriteValue("JADESERVER", "NodeName", "Test");
			ini.IniWriteValue("JadeServer", "Flag", true);
			ini.IniWriteValue("New", "Key", "v");
			ini.IniDeleteValue("Other", "Key");
			Assert.Equal("; settings\n[JadeServer]\nNodeName=Test\nEmpty=\nFlag=true\n\n[Other]\n[New]\nKey=v\n", File.ReadAllText(server.IniPath));
			Assert.True(ini.IniReadValue("JadeServer", "Flag", false));

			// <default> counts as default; a real name does not.
			ini.IniWriteValue("JadeServer", "Method", "<default>");
			Assert.True(ini.IniIsDefaultOrEmptyValue("JadeServer", "Method"));
			Assert.False(ini.IniIsDefaultOrEmptyValue("JadeServer", "NodeName"));
			// Only the named section loses its entries; [New] keeps Key.
			ini.IniDeleteSectionContents("JadeServer");
			Assert.Equal("<unset>", ini.IniReadValue("JadeServer", "NodeName", "<unset>"));
			Assert.Equal("v", ini.IniReadValue("New", "Key", ""));
		}

		[Fact]
		public void ThinClientIniTakesTlsAndProxySettingsFromTheWrapperIni()
		{
			using var server = new ServerFolder();
			// BrasaTecAppData.Instance is shared by every test, so the flag is reset in finally.
			BrasaTecAppData.Instance.UseInstallFolder = true;
			try
			{
				var wrapper = new IniFile(ThinClient.Instance.GetGlobalBrasaTecIniPath);
				wrapper.IniWriteValue("BrasaTec", "ServerPort", "6005");
				wrapper.IniWriteValue("BrasaTec", "ServerSSL", true);
				wrapper.IniWriteValue("BrasaTec", "SSLMutualAuth", true);
				wrapper.IniWriteValue("JadeThinClient", "SSLMethodName", "TLSv1_2");
				// <default> here ends up as an empty proxy host in the output.
				wrapper.IniWriteValue("JadeThinClient", "SSLProxyHost", "<default>");
				wrapper.IniWriteValue("JadeThinClient", "SSLProxyPort", "3128");
				wrapper.IniWriteValue("JadeThinClient", "SSLCertificateFile", "client.pem");
				wrapper.IniWriteValue("JadeThinClient", "SSLPrivateKeyFile", "client.key");
				var jade = new IniFile(server.IniPath);
				// A key outside the thin-client settings, expected to be gone after the write.
				jade.IniWriteValue("JadeSound", "Volume", "5");

				JADEIniThinClient.WriteThinClientIni(jade, wrapper, ThinClient.Instance);

				Assert.Equal("6005", server.Ini("JadeThinClient", "SSLSecurePort"));
				Assert.Equal("true", server.Ini("JadeThinClient", "RPCEncryptionEnabled"));
				Assert.Equal("true", server.Ini("JadeThinClient", "AutomaticDownload"));
				Assert.Equal("false", server.Ini("JadeThinClient", "AskToDownload"));
				Assert.Equal("TLSv1_2", server.Ini("JadeThinClient", "SSLMethodName"));
				Assert.Equal("", server.Ini("JadeThinClient", "SSLProxyHost"));
				Assert.Equal("3128", server.Ini("JadeThinClient", "SSLProxyPort"));
				// The certificate and key file names come across only while SSLMutualAuth is on;
				// switching it off writes them as empty.
				Assert.Equal("client.pem", server.Ini("JadeThinClient", "SSLCertificateFile"));
				Assert.Equal("client.key", server.Ini("JadeThinClient", "SSLPrivateKeyFile"));
				Assert.Equal("<unset>", server.Ini("JadeSound", "Volume"));

				wrapper.IniWriteValue("BrasaTec", "SSLMutualAuth", false);
				JADEIniThinClient.WriteThinClientIni(jade, wrapper, ThinClient.Instance);
				Assert.Equal("", server.Ini("JadeThinClient", "SSLCertificateFile"));
				Assert.Equal("", server.Ini("JadeThinClient", "SSLPrivateKeyFile"));
			}
			finally
			{
				BrasaTecAppData.Instance.UseInstallFolder = false;
			}
		}
	}
}
