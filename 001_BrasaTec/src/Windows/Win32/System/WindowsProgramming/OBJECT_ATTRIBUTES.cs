using Windows.Win32.Foundation;

namespace Windows.Win32.System.WindowsProgramming
{
    /// <summary>
    /// Length must be the size of this struct; LsaOpenPolicy wants every other field zero.
    /// </summary>
    public unsafe struct OBJECT_ATTRIBUTES
    {
        public uint Length;
        public HANDLE RootDirectory;
        public UNICODE_STRING* ObjectName;
        public uint Attributes;
        public void* SecurityDescriptor;
        public void* SecurityQualityOfService;
    }
}
