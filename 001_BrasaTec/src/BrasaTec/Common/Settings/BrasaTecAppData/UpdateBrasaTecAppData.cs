using System;
using System.IO;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common.Settings.BrasaTecAppData
{
    /// <summary>
    /// Singleton for the update server's data folder; the path-taking constructor lets the base
    /// folder be set to something other than local application data.
    /// </summary>
    public class UpdateBrasaTecAppData
    {
        internal readonly string _localApplicationDataPath;

        /// <summary>
        /// Created in the static constructor, so the local application data path is read once when
        /// the type is first used.
        /// </summary>
        internal static readonly UpdateBrasaTecAppData _instance;
        static UpdateBrasaTecAppData() {
            _instance = new UpdateBrasaTecAppData();
        }
        public static UpdateBrasaTecAppData Instance {
            get {
                return _instance;
            }
        }

        internal UpdateBrasaTecAppData()
            : this(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
        {

        }

        internal UpdateBrasaTecAppData(string localApplicationDataPath)
        {
            _localApplicationDataPath = localApplicationDataPath;
        }

        /// <summary>
        /// Get BrasaTec app data folder in local application data...Will be created if it does not already
        /// exist in local application data.
        /// </summary>
        public string GetAppDataBrasaTecFolderPath
        {
            get
            {
                string path = IoUtil.GetChildPath(_localApplicationDataPath, "BrasaTec") ?? string.Empty;
                if (!IoUtil.Exists(path))
                {
                    IoUtil.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Get BrasaTec application data folder. Will be created if does not already exist.
        /// </summary>
        public string GetAppFolderPath
        {
            get
            {
                // Every access walks and, if needed, creates both BrasaTec and
                // BrasaTec\UpdateServer.
                string path = IoUtil.GetChildPath(GetAppDataBrasaTecFolderPath, "UpdateServer") ?? string.Empty;
                if (!IoUtil.Exists(path))
                {
                    IoUtil.CreateDirectory(path);
                }
                return path;
            }
        }

        internal string GetAppFolderChildFolderPath(string child)
        {
            string path = IoUtil.GetChildPath(GetAppFolderPath, child) ?? string.Empty;
            if (!IoUtil.Exists(path))
            {
                IoUtil.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Path of current local app data zip file.
        /// </summary>
        public string BrasaTecWrappers7zAppData
        {
            get
            {
                // Reading this path creates the parent folder but not the archive file itself.
                return IoUtil.GetChildPath(GetAppFolderPath, "BrasaTecWrappers.7z") ?? string.Empty;
            }
        }

        /// <summary>
        /// Path of current local zip file signature.
        /// </summary>
        public string BrasaTecWrappersSigAppData
        {
            get
            {
                // Lives next to the archive in the same folder, so the two paths always share a
                // parent.
                return IoUtil.GetChildPath(GetAppFolderPath, "BrasaTecWrappers.sig") ?? string.Empty;
            }
        }
    }
}
