/*
 * Declares native entry points from AdvApi32, Kernel32, IPHlpApi, NTDll and User32, each loaded
 * only from System32, plus a few managed overloads that adapt SafeHandle and out parameters.
 * Wide-string functions bind to their W exports through PCWSTR and PWSTR. Calls marked
 * SetLastError let callers read Marshal.GetLastWin32Error after a false BOOL or a zero handle. The
 * LSA calls and NtQueryInformationProcess report through a returned NTSTATUS instead, which
 * LsaNtStatusToWinError turns into a Win32 code.
 */
using global::System;
using global::System.Diagnostics;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Runtime.InteropServices;
using global::System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;
using global::Windows.Win32.Foundation;
using global::Windows.Win32.NetworkManagement.IpHelper;
using global::Windows.Win32.Security;
using global::Windows.Win32.System.Services;
using global::Windows.Win32.System.SystemInformation;
using global::Windows.Win32.System.Threading;
using global::Windows.Win32.System.WindowsProgramming;

namespace Windows.Win32
{
    public static class PInvoke
    {
        /// <summary>
        /// A PCWSTR with a null pointer leaves that setting unchanged. When lpDependencies is
        /// given, it is a list of names, each ended by '\0', with an extra '\0' closing the list.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", EntryPoint = "ChangeServiceConfigW", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL ChangeServiceConfig(
            SC_HANDLE hService,
            uint dwServiceType,
            SERVICE_START_TYPE dwStartType,
            SERVICE_ERROR dwErrorControl,
            PCWSTR lpBinaryPathName,
            PCWSTR lpLoadOrderGroup,
            [Optional] uint* lpdwTagId,
            PCWSTR lpDependencies,
            PCWSTR lpServiceStartName,
            PCWSTR lpPassword,
            PCWSTR lpDisplayName);

        /// <summary>
        /// Returns a zero handle on failure, with the reason in the last error. A non-zero handle
        /// must be closed with CloseServiceHandle.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", EntryPoint = "OpenSCManagerW", ExactSpelling = true, SetLastError = true)]
        public static extern SC_HANDLE OpenSCManager(
            PCWSTR lpMachineName,
            PCWSTR lpDatabaseName,
            uint dwDesiredAccess);

        /// <summary>
        /// hSCManager comes from OpenSCManager. dwDesiredAccess must cover what later calls on the
        /// handle need, such as delete access for DeleteService or change-config access for
        /// ChangeServiceConfig.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", EntryPoint = "OpenServiceW", ExactSpelling = true, SetLastError = true)]
        public static extern SC_HANDLE OpenService(
            SC_HANDLE hSCManager,
            PCWSTR lpServiceName,
            uint dwDesiredAccess);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL CloseServiceHandle(SC_HANDLE hSCObject);

        /// <summary>
        /// Marks the service for removal; it goes away once every open handle to it is closed.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL DeleteService(SC_HANDLE hService);

        /// <summary>
        /// On success the new token is written through phToken and belongs to the caller, who
        /// closes it with CloseHandle.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", EntryPoint = "LogonUserW", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL LogonUser(
            PCWSTR lpszUsername,
            PCWSTR lpszDomain,
            PCWSTR lpszPassword,
            LOGON32_LOGON dwLogonType,
            LOGON32_PROVIDER dwLogonProvider,
            HANDLE* phToken);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL DuplicateToken(
            HANDLE ExistingTokenHandle,
            SECURITY_IMPERSONATION_LEVEL ImpersonationLevel,
            HANDLE* DuplicateTokenHandle);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL ImpersonateLoggedOnUser(HANDLE hToken);

        /// <summary>
        /// Adapts the raw DuplicateToken for SafeHandle callers. The input handle is add-ref'd so
        /// it cannot be closed while native code uses its raw value, and the new token comes back
        /// in a SafeFileHandle that owns it.
        /// </summary>
        public static unsafe BOOL DuplicateToken(
            SafeHandle ExistingTokenHandle,
            SECURITY_IMPERSONATION_LEVEL ImpersonationLevel,
            out SafeFileHandle DuplicateTokenHandle)
        {
            // DangerousAddRef sets this only when the reference is taken, so the finally block
            // releases exactly what was acquired, even if AddRef itself throws.
            bool ExistingTokenHandle_addRef = false;
            try
            {
                HANDLE __ExistingTokenHandle;
                if (ExistingTokenHandle is not null)
                {
                    ExistingTokenHandle.DangerousAddRef(ref ExistingTokenHandle_addRef);
                    __ExistingTokenHandle = (HANDLE)ExistingTokenHandle.DangerousGetHandle();
                }
                else
                {
                    // A null SafeHandle reaches native code as a zero handle instead of throwing
                    // here.
                    __ExistingTokenHandle = default;
                }

                HANDLE __DuplicateTokenHandle;
                BOOL __result = DuplicateToken(__ExistingTokenHandle, ImpersonationLevel, &__DuplicateTokenHandle);
                // The handle is wrapped whatever the result, so callers check the returned BOOL
                // before using it. Disposing the wrapper closes the token.
                DuplicateTokenHandle = new SafeFileHandle((nint)__DuplicateTokenHandle, true);
                return __result;
            }
            finally
            {
                if (ExistingTokenHandle_addRef)
                    ExistingTokenHandle.DangerousRelease();
            }
        }

        /// <summary>
        /// Uses the same pattern as the DuplicateToken overload: the token is kept alive for the
        /// call and released in finally, and null maps to a zero handle.
        /// </summary>
        public static BOOL ImpersonateLoggedOnUser(SafeHandle hToken)
        {
            bool hToken_addRef = false;
            try
            {
                HANDLE __hToken;
                if (hToken is not null)
                {
                    hToken.DangerousAddRef(ref hToken_addRef);
                    __hToken = (HANDLE)hToken.DangerousGetHandle();
                }
                else
                {
                    __hToken = default;
                }

                return ImpersonateLoggedOnUser(__hToken);
            }
            finally
            {
                if (hToken_addRef)
                    hToken.DangerousRelease();
            }
        }

        /// <summary>
        /// Without SetLastError, failure shows only in the returned NTSTATUS. The policy handle is
        /// written through PolicyHandle and closed with LsaClose, and a null SystemName targets the
        /// local machine.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true)]
        public static extern unsafe NTSTATUS LsaOpenPolicy(
            [Optional] UNICODE_STRING* SystemName,
            OBJECT_ATTRIBUTES* ObjectAttributes,
            uint DesiredAccess,
            void** PolicyHandle);

        /// <summary>
        /// UserRights points to CountOfRights consecutive UNICODE_STRING entries, so granting one
        /// right means a pointer to a single element and a count of 1.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true)]
        public static extern unsafe NTSTATUS LsaAddAccountRights(
            void* PolicyHandle,
            PSID AccountSid,
            UNICODE_STRING* UserRights,
            uint CountOfRights);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true)]
        public static extern unsafe void* FreeSid(PSID pSid);

        /// <summary>
        /// Usually called twice. The first call passes null buffers and zero sizes so that cbSid
        /// (bytes) and cchReferencedDomainName (chars) receive the required sizes; the second
        /// passes buffers of those sizes.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", EntryPoint = "LookupAccountNameW", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL LookupAccountName(
            PCWSTR lpSystemName,
            PCWSTR lpAccountName,
            PSID Sid,
            uint* cbSid,
            PWSTR ReferencedDomainName,
            uint* cchReferencedDomainName,
            SID_NAME_USE* peUse);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true)]
        public static extern BOOL IsValidSid(PSID pSid);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true)]
        public static extern unsafe NTSTATUS LsaClose(void* ObjectHandle);

        /// <summary>
        /// Maps an NTSTATUS from the Lsa calls to a Win32 error code, for example to build a
        /// Win32Exception.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", ExactSpelling = true)]
        public static extern uint LsaNtStatusToWinError(NTSTATUS Status);

        /// <summary>
        /// cbBufSize is in bytes. When the buffer is too small, pcbBytesNeeded reports the bytes
        /// still needed, and the resume handle, starting at 0, lets the next call continue where
        /// this one stopped.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("AdvApi32", EntryPoint = "EnumServicesStatusW", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL EnumServicesStatus(
            SC_HANDLE hSCManager,
            ENUM_SERVICE_TYPE dwServiceType,
            ENUM_SERVICE_STATE dwServiceState,
            [Optional] ENUM_SERVICE_STATUSW* lpServices,
            uint cbBufSize,
            uint* pcbBytesNeeded,
            uint* lpServicesReturned,
            [Optional] uint* lpResumeHandle);

        /// <summary>
        /// Returns its error code directly rather than through the last error. pdwSize is read and
        /// written: a call with a null table reports the needed byte size, so the table can be
        /// allocated at that size. Reserved is 0.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("IPHlpApi", ExactSpelling = true)]
        public static extern unsafe uint GetExtendedTcpTable(
            [Optional] void* pTcpTable,
            uint* pdwSize,
            BOOL bOrder,
            uint ulAf,
            TCP_TABLE_CLASS TableClass,
            uint Reserved);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL CloseHandle(HANDLE hObject);

        /// <summary>
        /// The answer is written through Wow64Process; the returned BOOL only says whether the
        /// query itself succeeded.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL IsWow64Process(HANDLE hProcess, BOOL* Wow64Process);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL WritePrivateProfileString(
            PCWSTR lpAppName,
            PCWSTR lpKeyName,
            PCWSTR lpString,
            PCWSTR lpFileName);

        /// <summary>
        /// nSize counts chars including the terminator. The return value is the number of chars
        /// copied without it, and lpDefault is copied when the key is absent.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, SetLastError = true)]
        public static extern uint GetPrivateProfileString(
            PCWSTR lpAppName,
            PCWSTR lpKeyName,
            PCWSTR lpDefault,
            PWSTR lpReturnedString,
            uint nSize,
            PCWSTR lpFileName);

        /// <summary>
        /// Returns a pseudo-handle that stands for the current process without being a separately
        /// opened handle.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true)]
        public static extern HANDLE GetCurrentProcess();

        /// <summary>
        /// Wraps the pseudo-handle as an owning SafeFileHandle so it fits the overloads that take
        /// SafeHandle.
        /// </summary>
        public static SafeFileHandle GetCurrentProcess_SafeHandle() => new((nint)GetCurrentProcess(), true);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL FreeLibrary(HINSTANCE hLibModule);

        /// <summary>
        /// Does not add a reference to the module, so the handle is valid only while the module
        /// stays loaded.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", EntryPoint = "GetModuleHandleW", ExactSpelling = true, SetLastError = true)]
        public static extern HINSTANCE GetModuleHandle(PCWSTR lpModuleName);

        /// <summary>
        /// Takes a narrow PCSTR because export names are byte strings. A null FARPROC means the
        /// export was not found.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true, SetLastError = true)]
        public static extern FARPROC GetProcAddress(
            HINSTANCE hModule,
            PCSTR lpProcName);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true)]
        public static extern uint GetThreadLocale();

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Kernel32", ExactSpelling = true)]
        public static extern unsafe void GetNativeSystemInfo(SYSTEM_INFO* lpSystemInfo);

        /// <summary>
        /// Pins the caller's out variable so the native call fills the struct in place.
        /// </summary>
        public static unsafe void GetNativeSystemInfo(out SYSTEM_INFO lpSystemInfo)
        {
            fixed (SYSTEM_INFO* lpSystemInfo_local = &lpSystemInfo)
                GetNativeSystemInfo(lpSystemInfo_local);
        }

        /// <summary>
        /// The status is returned rather than set as the last error. ProcessInformation must point
        /// to ProcessInformationLength bytes, and ReturnLength, when non-null, receives the size
        /// the class uses.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("NTDll", ExactSpelling = true)]
        public static extern unsafe NTSTATUS NtQueryInformationProcess(
            HANDLE ProcessHandle,
            PROCESSINFOCLASS ProcessInformationClass,
            void* ProcessInformation,
            uint ProcessInformationLength,
            uint* ReturnLength);

        /// <summary>
        /// The high bit of the result is set while the key is down, which makes the short negative;
        /// the low bit holds the toggle state.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32", ExactSpelling = true)]
        public static extern short GetKeyState(int nVirtKey);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32", ExactSpelling = true)]
        public static extern BOOL SetForegroundWindow(HWND hWnd);
    }
}
