using System.IO;
using System.Linq;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Settings;
using BrasaTec.Common.Settings.JADE;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class WebApplicationsTests
	{
		[Fact]
		public void AMissingWebXmlIsGeneratedForTheSchemaAndLoaded()
		{
			using var server = new ServerFolder();
			// The schema must be in the INI before construction, because the generated file and
			// its application list follow it.
			IniStatic.IniWriteValue("BrasaTec", "Schema", "Baker", server.IniPath);

			var webApps = new WebApplications();

			Assert.True(File.Exists(JadeServerIO.GetJadeServerWebXmlPath));
			// The expected order is the order in the generated file, with each name carrying the
			// schema's BK suffix.
			Assert.Equal(new[] { "RestServiceBK", "RestfulJsonServiceBK", "WebServices", "WebOrder", "WebNIP", "BakerServices" },
				webApps.WebAppList.Select(app => app.Application));
			var rest = webApps.WebAppList[0];
			Assert.Equal("RestServices", rest.ApplicationType);
			Assert.Equal("3", rest.ApplicationCopies);
			Assert.True(rest.EnableByDefault);
			// The fourth entry, WebOrder, is generated disabled, unlike the first.
			Assert.False(webApps.WebAppList[3].EnableByDefault);
			// The static lookup answers for a pair that is not among the loaded applications.
			Assert.Equal("WebEnabledForms", WebApplications.GetWebAppDetails("StockAgent", "WebSale").ApplicationType);
		}

		[Fact]
		public void AnUnknownSchemaGetsTwoDefaultApplications()
		{
			using var server = new ServerFolder();
			// The file is written before construction, so there is nothing to generate.
			SettingFileDefault.GenerateWebConfigBlank(JadeServerIO.GetJadeServerWebXmlPath, "Other");

			var webApps = new WebApplications();

			Assert.Equal(new[] { "RestServiceXX", "RestfulJsonServiceXX" }, webApps.WebAppList.Select(app => app.Application));
			Assert.All(webApps.WebAppList, app => Assert.Equal("", app.ApplicationType));
		}

		[Fact]
		public void PortsComeFromConnectionNamesAndOnlyAnyAddressIsBoundExternally()
		{
			using var server = new ServerFolder();
			// Duplicates, padding and bad entries together yield 443, 8080 and 9000, sorted and
			// distinct: an empty host, an empty port, 70000, "x" and an empty name add nothing.
			var names = new[] { "0.0.0.0:8080", "127.0.0.1:9000", "0.0.0.0:8080", " host:443 ", ":1", "host:", "host:70000", "host:x", "" };
			File.WriteAllText(JadeServerIO.GetJadeServerWebXmlPath, "<?xml version=\"1.0\"?>\r\n<jade_config>\r\n" +
				string.Concat(names.Select(name => WebApp.GetWebAppString("Baker", "App", name, "1"))) + "</jade_config>\r\n");

			Assert.Equal(new[] { 443, 8080, 9000 }, WebApplications.GetConfiguredPorts(JadeServerIO.GetJadeServerWebXmlPath));
			// A missing file gives an empty result rather than an error.
			Assert.Empty(WebApplications.GetConfiguredPorts(server.Bin("missing.xml")));
			Assert.Equal(new[] { 8080 }, new WebApplications().GetExternallyBoundPorts());

			// One application parses as a single object, not a list.
			File.WriteAllText(JadeServerIO.GetJadeServerWebXmlPath, "<jade_config>" + WebApp.GetWebAppString("Baker", "App", "0.0.0.0:8090", "1") + "</jade_config>");
			Assert.Equal(new[] { 8090 }, new WebApplications().GetExternallyBoundPorts());
		}
	}
}
