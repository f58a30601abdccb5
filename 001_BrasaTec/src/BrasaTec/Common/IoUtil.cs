using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common
{
	/// <summary>
	/// File and folder helpers; where Extensions already does the work it is called.
	/// </summary>
	public static class IoUtil
	{
		/// <summary>
		/// The version resource of an executable, or null when the file is missing.
		/// </summary>
		public static FileVersionInfo GetExeVersion(string path)
			=> path.CheckExistsFile() ? FileVersionInfo.GetVersionInfo(path) : null;

		public static string GetChildPath(string directoryPath, string childName) => directoryPath.GetChildPath(childName);

		/// <summary>
		/// False with the reason in error when the copy fails, for example when the target exists
		/// and overwrite is false.
		/// </summary>
		public static bool CopyFile(string source, string destination, bool overwrite, out string error)
		{
			error = string.Empty;
			try
			{
				File.Copy(source, destination, overwrite);
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}

		public static bool Exists(string path) => path.Exists();

		public static bool CheckExistsFile(string path) => path.CheckExistsFile();

		public static bool CheckExistsDirectory(string path) => path.CheckExistsDirectory();

		public static bool CreateDirectory(string path) => path.CreateDirectory();

		/// <summary>
		/// Deletes the folder and everything in it; a missing folder counts as deleted.
		/// </summary>
		public static bool DeleteDirectory(string path)
		{
			try
			{
				if (path.CheckExistsDirectory())
					Directory.Delete(path, true);
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// The parent folder, or null at the root.
		/// </summary>
		public static string GetParentDirectory(string path) => new DirectoryInfo(path).Parent?.FullName;

		/// <summary>
		/// A full local path such as C:\x or /x; relative, drive-relative and UNC paths are not.
		/// </summary>
		public static bool IsAbsoluteLocalPath(string path)
			=> !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path) && !path.StartsWith(@"\\")
			   && (Path.GetPathRoot(path).Length > 2 || Path.DirectorySeparatorChar == '/');

		public static string AssemblyPath => Assembly.GetExecutingAssembly().Location;

		public static string AssemblyDirectory => Path.GetDirectoryName(AssemblyPath);

		public static string GetApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
	}
}
