using System.IO;

namespace BrasaTec.Common.FileIO
{
	/// <summary>
	/// The layout of a JADE server folder: bin (jade.exe and the certificates), logs, temp, the
	/// server ini jade.ini and the web application XML jade_config.xml. The base folder is the parent
	/// of the folder the running program sits in (a program run from the server's bin folder) unless
	/// a caller sets GetJadeServerBasePath to another server folder.
	/// </summary>
	public static class JadeServerIO
	{
		static string _basePath;

		public static string GetJadeServerBasePath
		{
			get => _basePath ?? IoUtil.GetParentDirectory(IoUtil.GetApplicationDirectory) ?? IoUtil.GetApplicationDirectory;
			set => _basePath = value == null ? null : Path.GetFullPath(value);
		}

		public static string GetJadeServerIniPath => GetJadeServerIniPathFromBase(GetJadeServerBasePath);

		public static string GetJadeServerTempPath => GetJadeServerBaseChildPath("temp");

		public static string GetJadeServerLogsPath => GetJadeServerBaseChildPath("logs");

		public static string GetJadeServerWebXmlPath => GetJadeServerBaseChildPath("jade_config.xml");

		/// <summary>
		/// Where a blank web XML is generated; the same file that GetJadeServerWebXmlPath loads.
		/// </summary>
		public static string GetJadeServerWebXmlDefaultPath => GetJadeServerWebXmlPath;

		public static string GetJadeServerBinChildPath(string name) => GetJadeServerBinChildPathFromBase(GetJadeServerBasePath, name);

		public static string GetJadeServerBaseChildPath(string name) => IoUtil.GetChildPath(GetJadeServerBasePath, name);

		public static string GetJadeServerBinChildPathFromBase(string basePath, string name) => IoUtil.GetChildPath(IoUtil.GetChildPath(basePath, "bin"), name);

		public static string GetJadeServerIniPathFromBase(string basePath) => IoUtil.GetChildPath(basePath, "jade.ini");
	}
}
