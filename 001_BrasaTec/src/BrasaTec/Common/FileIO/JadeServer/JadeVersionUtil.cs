/*
 * Reads the file version of jade.exe in the server bin folder once, on first use, and exposes its
 * parts as version checks and numbers.
 */
#region

using System;
using System.Diagnostics;

#endregion

namespace BrasaTec.Common.FileIO.JadeServer
{
  public static class JadeVersionUtil
  {
    /// <summary>
    /// Nothing is read until a property is first used, and that result is reused afterwards.
    /// </summary>
    internal static readonly Lazy<FileVersionInfo> LazyJadeVersion
      = new Lazy<FileVersionInfo>(() => IoUtil.GetExeVersion(JadeServerIO.GetJadeServerBinChildPath("jade.exe")));

    internal static FileVersionInfo CachedVersionInfo => LazyJadeVersion.Value;

    public static bool IsJade6Server { get => CachedVersionInfo?.FileMajorPart == 6; }

    public static bool IsJade7Server { get => CachedVersionInfo?.FileMajorPart == 7; }

    public static bool IsJade20Server { get => CachedVersionInfo?.FileMajorPart == 20; }

    /// <summary>
    /// If no version info is loaded, the lifted comparison gives false instead of throwing. For
    /// example, major 20 makes this property and IsJade20PlusServer both true.
    /// </summary>
    public static bool IsJade7PlusServer { get => CachedVersionInfo?.FileMajorPart >= 7; }

    public static bool IsJade20PlusServer { get => CachedVersionInfo?.FileMajorPart >= 20; }

    /// <summary>
    /// Falls back to 0 when no version info is loaded.
    /// </summary>
    public static int GetJadeVersionMajor { get => CachedVersionInfo?.FileMajorPart ?? 0; }

    public static int GetJadeVersionMinor { get => CachedVersionInfo?.FileMinorPart ?? 0; }

    public static int GetJadeVersionBuild { get => CachedVersionInfo?.FileBuildPart ?? 0; }

    public static int GetJadeVersionPrivate { get => CachedVersionInfo?.FilePrivatePart ?? 0; }

    /// <summary>
    /// Returns the cached object itself, with no fallback, unlike the numeric getters.
    /// </summary>
    public static FileVersionInfo GetJadeVersionInfo { get => CachedVersionInfo; }
  }
}
