using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings.JADE
{
	/// <summary>
	/// Thin-client settings: the install's ini files in the server folder, and the server port,
	/// SSL and mutual authentication from the [BrasaTec] section of the BrasaTec ini in use.
	/// </summary>
	public class ThinClient
	{
		public static ThinClient Instance { get; } = new ThinClient();

		/// <summary>
		/// The install's jade ini for an architecture, such as jade64.ini for "64".
		/// </summary>
		public string GetGlobalJadeIniPathUsingArch(string archSuffix) => JadeServerIO.GetJadeServerBaseChildPath("jade" + archSuffix + ".ini");

		public string GetGlobalBrasaTecIniPath => JadeServerIO.GetJadeServerBaseChildPath("brasatec.ini");

		public string ServerPort => Read("ServerPort", string.Empty);

		public bool ServerSSL => Read("ServerSSL", false);

		public bool SSLMutualAuth => Read("SSLMutualAuth", false);

		static T Read<T>(string key, T defaultValue)
			=> IniStatic.IniReadValue(JADEIniNames.SectionBrasaTec, key, defaultValue, BrasaTecAppData.BrasaTecAppData.Instance.GetAppBrasaTecIniPath);
	}
}
