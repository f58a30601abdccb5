using System.Diagnostics;

namespace Windows.Win32.Foundation
{
    /// <summary>
    /// Kernel object handle. Zero is a failed call; the owner closes it with CloseHandle.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct HANDLE
    {
        public HANDLE(nint value)
        {
            Value = value;
        }

        public readonly nint Value;

        public static implicit operator nint(HANDLE value) => value.Value;

        public static explicit operator HANDLE(nint value) => new HANDLE(value);
    }

    /// <summary>
    /// Module handle, the base address of a loaded DLL or executable.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct HINSTANCE
    {
        public HINSTANCE(nint value)
        {
            Value = value;
        }

        public readonly nint Value;

        public static implicit operator nint(HINSTANCE value) => value.Value;

        public static explicit operator HINSTANCE(nint value) => new HINSTANCE(value);
    }

    /// <summary>
    /// Window handle.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct HWND
    {
        public HWND(nint value)
        {
            Value = value;
        }

        public readonly nint Value;

        public static implicit operator nint(HWND value) => value.Value;

        public static explicit operator HWND(nint value) => new HWND(value);
    }

    /// <summary>
    /// Address of an exported function, zero when GetProcAddress found none.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct FARPROC
    {
        public FARPROC(nint value)
        {
            Value = value;
        }

        public readonly nint Value;

        public static implicit operator nint(FARPROC value) => value.Value;
    }

    /// <summary>
    /// Writable pointer to a null-terminated UTF-16 string; converts implicitly to PCWSTR.
    /// </summary>
    public readonly unsafe struct PWSTR
    {
        public PWSTR(char* value)
        {
            Value = value;
        }

        public readonly char* Value;

        public static implicit operator char*(PWSTR value) => value.Value;

        public static implicit operator PWSTR(char* value) => new PWSTR(value);
    }

    /// <summary>
    /// Counted UTF-16 string; the lengths are in bytes and Buffer need not be null-terminated.
    /// </summary>
    public struct UNICODE_STRING
    {
        public ushort Length;
        public ushort MaximumLength;
        public PWSTR Buffer;
    }
}
