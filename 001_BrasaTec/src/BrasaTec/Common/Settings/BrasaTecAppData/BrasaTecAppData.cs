using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Settings.JADE;


namespace BrasaTec.Common.Settings.BrasaTecAppData
{
	// @version 4.0.0
	/*
	 * appData/brasatec stores customer ini files altered by our programs like brasatec.ini
	 */
	public class BrasaTecAppData
	{
		internal static readonly BrasaTecAppData _instance = new BrasaTecAppData();

		public static BrasaTecAppData Instance
		{
			get { return _instance; }
		}

		public string InstallJadeIniPath { get; set; } = string.Empty;
		public string InstallBrasaTecIniPath { get; set; } = string.Empty;
		public bool UseInstallFolder = false;

		internal BrasaTecAppData()
		{
		}


		public string GetAppJadeIniPath(string archSuffix = "", bool forceAppDataPath = false)
		{
			// forceAppDataPath bypasses the install-folder setting, so callers can always reach
			// the per-user copy.
			if (UseInstallFolder && !forceAppDataPath)
			{
				return ThinClient.Instance.GetGlobalJadeIniPathUsingArch(archSuffix);
			}
			// We need to appened the architecture type after the filename but before the extension

			var pathx = IoUtil.GetChildPath(BrasaTecAppDataUtil.GetAppFolderPath, "jade" + archSuffix + ".ini");
			// The suffix goes before ".ini", so "64" gives "jade64.ini"; a null child path becomes
			// an empty string.
			return pathx ?? string.Empty;
		}


		public string GetAppBrasaTecIniPath
		{
			get
			{
				if (UseInstallFolder)
				{
					return ThinClient.Instance.GetGlobalBrasaTecIniPath;
				}

				var path = IoUtil.GetChildPath(BrasaTecAppDataUtil.GetAppFolderPath, "brasatec.ini");
				return path ?? string.Empty;
			}
		}

		// callers for admin functions and for non-admin functions that ovewrite the user
		//. ireg files need to be sure to create it using a transaction
		public bool UpdateAppJadeIni(string jadeIniPath, bool forceOverwrite, string archSuffix)

		{
			// if equals, do nothing
			if (jadeIniPath.EqualsI(GetAppJadeIniPath(archSuffix)))
			{
				return true;
			}

			string errMsg;
			// copy to the appdata folder
			return IoUtil.CopyFile(
				jadeIniPath, GetAppJadeIniPath(archSuffix), forceOverwrite, out errMsg);

		}

	}
}
