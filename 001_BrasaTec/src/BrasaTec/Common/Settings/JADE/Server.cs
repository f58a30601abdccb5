using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings.JADE
{
	/// <summary>
	/// The server's node name and schema, read from the server ini on each access.
	/// </summary>
	public class Server
	{
		public static Server Instance { get; } = new Server();

		public string NodeName => IniStatic.IniReadValue(JADEIniNames.SectionJadeServer, "NodeName", "JadeService", JadeServerIO.GetJadeServerIniPath);

		public string Schema => IniStatic.IniReadValue(JADEIniNames.SectionBrasaTec, "Schema", string.Empty, JadeServerIO.GetJadeServerIniPath);
	}
}
