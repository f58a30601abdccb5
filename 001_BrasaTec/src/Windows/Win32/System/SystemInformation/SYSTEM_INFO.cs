/*
 * Native layout of the Win32 SYSTEM_INFO struct; the void* fields make it unsafe, and nuint keeps
 * the processor mask pointer-sized in both 32- and 64-bit processes.
 */
namespace Windows.Win32.System.SystemInformation
{
    /// <summary>
    /// wProcessorArchitecture: 0 x86, 5 ARM, 9 x64, 12 ARM64.
    /// </summary>
    public unsafe struct SYSTEM_INFO
    {
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        public void* lpMinimumApplicationAddress;
        public void* lpMaximumApplicationAddress;
        public nuint dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }
}
