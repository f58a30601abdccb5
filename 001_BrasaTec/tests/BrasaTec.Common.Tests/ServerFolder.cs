using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.FileIO.JadeServer;
using Xunit;

// The library keeps process-wide settings (the server folder, singletons), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaTec.Common.Tests
{
	/// <summary>
	/// A JADE server folder in a temp directory that the library is pointed at, as a calling program
	/// points it at its server.
	/// </summary>
	sealed class ServerFolder : IDisposable
	{
		public readonly string BasePath = Path.Combine(Path.GetTempPath(), "brasatec-" + Path.GetRandomFileName());

		public ServerFolder()
		{
			Directory.CreateDirectory(Bin(""));
			JadeServerIO.GetJadeServerBasePath = BasePath;
			UseJadeExe(null);
		}

		public string IniPath => JadeServerIO.GetJadeServerIniPath;

		public string Bin(string name) => Path.Combine(BasePath, "bin", name);

		public string Ini(string section, string key) => IniStatic.IniReadValue(section, key, "<unset>", IniPath);

		/// <summary>
		/// Copies an assembly as bin/jade.exe (null: no jade.exe) and drops the library's cached
		/// server version, which it otherwise keeps for the life of the process.
		/// </summary>
		public void UseJadeExe(string versionSource)
		{
			if (versionSource != null)
				File.Copy(versionSource, Bin("jade.exe"), true);
			typeof(JadeVersionUtil).GetField("LazyJadeVersion", BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, new Lazy<FileVersionInfo>(() => IoUtil.GetExeVersion(JadeServerIO.GetJadeServerBinChildPath("jade.exe"))));
		}

		/// <summary>The test assembly, whose file version is 20.1.2.3.</summary>
		public static string Version20Assembly => typeof(ServerFolder).Assembly.Location;

		/// <summary>BrasaTec.Common, whose file version is 1.0.0.0.</summary>
		public static string Version1Assembly => typeof(IoUtil).Assembly.Location;

		public static string TestData(string name) => Path.Combine(Path.GetDirectoryName(Version20Assembly), "TestData", name);

		public void Dispose()
		{
			JadeServerIO.GetJadeServerBasePath = null;
			Directory.Delete(BasePath, true);
		}
	}
}
