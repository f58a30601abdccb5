/*
 * Named NtQueryInformationProcess information classes; numbers between them have no member here.
 */
namespace Windows.Win32.System.Threading
{
    public enum PROCESSINFOCLASS
    {
        ProcessBasicInformation = 0,
        ProcessDebugPort = 7,
        ProcessWow64Information = 26,
        ProcessImageFileName = 27,
        ProcessBreakOnTermination = 29,
    }
}
