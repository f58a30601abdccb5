/*
 * Win32 service-manager constants and structs in their native numeric form: start types,
 * error-control levels, service type flags, the active/inactive state filter, and SERVICE_STATUS
 * nested inside ENUM_SERVICE_STATUSW so an array of returned entries can be read field by field.
 */
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Services
{
    public enum SERVICE_START_TYPE : uint
    {
        SERVICE_BOOT_START = 0,
        SERVICE_SYSTEM_START = 1,
        SERVICE_AUTO_START = 2,
        SERVICE_DEMAND_START = 3,
        SERVICE_DISABLED = 4,
    }

    public enum SERVICE_ERROR : uint
    {
        SERVICE_ERROR_IGNORE = 0,
        SERVICE_ERROR_NORMAL = 1,
        SERVICE_ERROR_SEVERE = 2,
        SERVICE_ERROR_CRITICAL = 3,
    }

    [global::System.Flags]
    public enum ENUM_SERVICE_TYPE : uint
    {
        SERVICE_KERNEL_DRIVER = 0x1,
        SERVICE_FILE_SYSTEM_DRIVER = 0x2,
        SERVICE_ADAPTER = 0x4,
        SERVICE_RECOGNIZER_DRIVER = 0x8,
        /// <summary>
        /// 0xB is the kernel (0x1), file-system (0x2) and recognizer (0x8) bits together; the
        /// adapter bit 0x4 is not part of it.
        /// </summary>
        SERVICE_DRIVER = 0xB,
        SERVICE_WIN32_OWN_PROCESS = 0x10,
        SERVICE_WIN32_SHARE_PROCESS = 0x20,
        /// <summary>
        /// 0x30 joins own-process 0x10 and share-process 0x20.
        /// </summary>
        SERVICE_WIN32 = 0x30,
        SERVICE_INTERACTIVE_PROCESS = 0x100,
    }

    public enum ENUM_SERVICE_STATE : uint
    {
        SERVICE_ACTIVE = 1,
        SERVICE_INACTIVE = 2,
        /// <summary>
        /// 3 is ACTIVE | INACTIVE, though this enum has no Flags attribute.
        /// </summary>
        SERVICE_STATE_ALL = 3,
    }

    public struct SERVICE_STATUS
    {
        public ENUM_SERVICE_TYPE dwServiceType;
        public uint dwCurrentState;
        public uint dwControlsAccepted;
        public uint dwWin32ExitCode;
        public uint dwServiceSpecificExitCode;
        public uint dwCheckPoint;
        public uint dwWaitHint;
    }

    /// <summary>
    /// One entry of EnumServicesStatusW; the strings point into the same buffer.
    /// </summary>
    public struct ENUM_SERVICE_STATUSW
    {
        public PWSTR lpServiceName;
        public PWSTR lpDisplayName;
        public SERVICE_STATUS ServiceStatus;
    }
}
