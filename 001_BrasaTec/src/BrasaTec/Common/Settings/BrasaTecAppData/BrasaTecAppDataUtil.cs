/*
 * Builds, and in most getters creates, the BrasaTec folders under local application data, and
 * removes the matching per-install folders from every user profile. The per-install folder is
 * BrasaTec\<name>, where the name joins the last segment of the running assembly's directory to a
 * short hash of the full directory, so separate installs keep separate data.
 * GetAppFolderPathFromBase supplies that path for the current user and, with another base path,
 * for other profiles. DeleteAllUsersBrasaTecAppData collects the folders that exist and passes
 * them to DeleteAppDataFolders, along with message-box callbacks for confirmation and for failure
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings.BrasaTecAppData
{
    public static class BrasaTecAppDataUtil
    {
        /// <summary>
        /// Get BrasaTec application data folder path in local application data. Will be created if
        /// it does not already exist in local application data.
        /// </summary>
        public static string GetAppDataBrasaTecFolderPath
        {
            get
            {
                // Each read checks for the folder and creates it when absent, so callers can use
                // the returned path straight away.
                string path = IoUtil.GetChildPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrasaTec") ?? string.Empty;
                if (!IoUtil.Exists(path))
                {
                    IoUtil.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Get BrasaTec application data folder path for the running assembly's directory.
        /// </summary>
        public static string GetAppFolderPath
        {
            get
            {
                // The path comes from GetAppFolderPathFromBase, which only builds it; this getter
                // is what creates the per-install folder.
                string path = GetAppFolderPathFromBase(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                if (!IoUtil.Exists(path))
                {
                    IoUtil.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Get app folder child path and create if does not exist.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public static string GetAppFolderChildFolderPath(string child)
        {
            // Reading GetAppFolderPath first creates the per-install parent, so the child is made
            // inside an existing folder; the logs and temp getters both come through here.
            string path = IoUtil.GetChildPath(GetAppFolderPath, child) ?? string.Empty;
            if (!IoUtil.Exists(path))
            {
                IoUtil.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Get logs folder and create if it does not already exists.
        /// </summary>
        public static string GetAppLogsPath
        {
            get
            {
                return GetAppFolderChildFolderPath("logs");
            }
        }

        /// <summary>
        /// Get temp folder and create if it does not already exists.
        /// </summary>
        public static string GetAppTempPath
        {
            get
            {
                return GetAppFolderChildFolderPath("temp");
            }
        }

        /// <summary>
        /// Get BrasaTec application data folder for base path.
        /// </summary>
        /// <param name="basePath"></param>
        /// <returns></returns>
        public static string GetAppFolderPathFromBase(string basePath)
        {
            // A null AssemblyDirectory is treated as empty, so the name is then just "-" followed
            // by the hash of an empty string.
            string processName = IoUtil.AssemblyDirectory ?? string.Empty;
            // Path.GetFileName keeps only the last segment: for an assembly directory C:\Apps\Tool
            // the name is "Tool-" plus the first 10 characters of SHA1String applied to the
            // ToLowerI form of "C:\Apps\Tool".
            var folderName = Path.GetFileName(processName + "-" + Extensions.SHA1String(processName.ToLowerI()).Substring(0, 10));
            // Result is basePath\BrasaTec\<folderName>; nothing is created here, unlike the
            // getters.
            var result = IoUtil.GetChildPath(IoUtil.GetChildPath(basePath, "BrasaTec") ?? string.Empty, folderName) ?? string.Empty;
            return result;
        }

        /// <summary>
        /// Get the Users folder for Vista onwards was \users or XP only was \Documents and Settings.
        /// </summary>
        /// <returns></returns>
        public static string GetUsersFolder
        {
            get
            {
                // Walks up from local application data until the parent is the drive root, then
                // returns the top-level folder below it. For C:\Users\someone\AppData\Local, the
                // loop steps res through AppData and someone and stops at C:\Users, whose parent
                // is C:\. A null parent falls back to the drive, which ends the loop.
                string drive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                string res = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string parent = IoUtil.GetParentDirectory(res);
                while (!drive.EqualsI(parent))
                {
                    res = IoUtil.GetParentDirectory(res) ?? drive;
                    parent = IoUtil.GetParentDirectory(res) ?? drive;
                }
                return res;
            }
        }

        public static bool DeleteAllUsersBrasaTecAppData()
        {
            List<string> oldBrasaTecAppData = new List<string>();
            // Delete per-user appdata.
            DirectoryInfo usersDir = new DirectoryInfo(GetUsersFolder);
            // If the computed folder does not exist, the older profile root is tried instead.
            if (!usersDir.Exists)
            {
                // Check to see if this is an old machine.
                usersDir = new DirectoryInfo(@"C:\Documents and Settings");
            }
            if (usersDir.Exists)
            {
                // appName and companyDir are the last two segments of the current user's local
                // application data; for ...\AppData\Local they are "Local" and "AppData". They are
                // rebuilt under each profile to reach that profile's matching folder.
                string appName = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).Name;
                string companyDir = new DirectoryInfo(IoUtil.GetParentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))).Name;

                // Without both names no per-profile path can be rebuilt, so the method gives up
                // before prompting.
                if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(companyDir))
                {
                    return false;
                }
                
                // Each profile is checked level by level, and any missing level skips that profile
                // instead of failing.
                foreach (DirectoryInfo userDir in usersDir.GetDirectories())
                {
                    if (!userDir.Exists)
                    {
                        continue;
                    }
                    string companyPath = Path.Combine(userDir.FullName, companyDir);
                    if (!IoUtil.CheckExistsDirectory(companyPath))
                    {
                        continue;
                    }
                    string appLocalPath = Path.Combine(companyPath, appName);
                    if (!IoUtil.CheckExistsDirectory(appLocalPath))
                    {
                        continue;
                    }

                    // The per-install name comes from the running assembly, so only this install's
                    // folders are collected, with at most one per profile.
                    string userLocalBrasaTecAppDataFolder = GetAppFolderPathFromBase(appLocalPath);
                    if (IoUtil.CheckExistsDirectory(userLocalBrasaTecAppDataFolder))
                    {
                        oldBrasaTecAppData.Add(userLocalBrasaTecAppDataFolder);
                    }
                }
            }
            // Returns false when nothing was found, when the user declines, or when any delete
            // fails; the bool returned by IoUtil.DeleteDirectory marks each folder's success.
            return DeleteAppDataFolders(
                oldBrasaTecAppData,
                message => BrasaTecMessageBox.Show(message, "", Common.MessageBox.BrasaTecMessageBoxButtons.YesNo, Common.MessageBox.BrasaTecMessageBoxIcon.None, Common.MessageBox.BrasaTecMessageBoxDefaultButton.Button1) == Common.MessageBox.BrasaTecDialogResult.Yes,
                IoUtil.DeleteDirectory,
                message => BrasaTecMessageBox.Show(message, "", Common.MessageBox.BrasaTecMessageBoxButtons.OK, Common.MessageBox.BrasaTecMessageBoxIcon.None, Common.MessageBox.BrasaTecMessageBoxDefaultButton.Button1));
        }

        internal static bool DeleteAppDataFolders(
            IEnumerable<string> folders,
            Func<string, bool> confirmDelete,
            Func<string, bool> deleteDirectory,
            Action<string> showFailure)
        {
            // The list is materialised once, so the same folders drive the prompt, the deletes and
            // the failure report.
            List<string> localFolders = folders.ToList();
            // An empty list returns false without asking the user anything.
            if (localFolders.Count <= 0)
            {
                return false;
            }

            if (!confirmDelete("Delete folders:\r\n" + string.Join("\r\n", localFolders.ToArray())))
            {
                return false;
            }

            // ToList forces a delete attempt on every folder, even after an earlier one fails; the
            // folders whose delete returned false are gathered for the report.
            List<string> failures = localFolders.Where(folder => !deleteDirectory(folder)).ToList();
            if (failures.Count <= 0)
            {
                return true;
            }

            showFailure("Failed to delete folders:\r\n" + string.Join("\r\n", failures.ToArray()));
            return false;
        }
    }
}
