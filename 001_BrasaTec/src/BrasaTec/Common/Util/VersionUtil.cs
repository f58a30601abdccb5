/*
 * Reports the version parts of jade.exe in the server's bin folder, plus checks on its major file
 * version. Every property repeats the lookup on each access, so nothing is cached and each read
 * reflects the file as it is at that moment.
 */
using System.Diagnostics;
using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Util
{
    public static class VersionUtil
    {
        public static bool IsJade6Server => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMajorPart == 6;
        public static bool IsJade7Server => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMajorPart == 7;
        public static bool IsJade20Server => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMajorPart == 20;
        public static bool IsJade7PlusServer => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMajorPart >= 7;
        public static bool IsJade20PlusServer => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMajorPart >= 20;
        /// <summary>
        /// The ?? 0 makes a missing version read as 0 for each numeric part instead of throwing.
        /// </summary>
        public static int GetJadeVersionMajor => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMajorPart ?? 0;
        public static int GetJadeVersionMinor => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileMinorPart ?? 0;
        public static int GetJadeVersionBuild => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FileBuildPart ?? 0;
        public static int GetJadeVersionPrivate => IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) )?.FilePrivatePart ?? 0;

        public static FileVersionInfo GetJadeVersionInfo
        {
            get
            {
                var fvi = IoUtil.GetExeVersion( JadeServerIO.GetJadeServerBinChildPath( @"jade.exe" ) );
                return fvi;
            }
        }
    }
}
