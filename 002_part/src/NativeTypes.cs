using System.Runtime.InteropServices;

// Native structures of the JADE runtime and the C++ runtime that Module1 reaches through pointers.
// They are opaque here: where the code writes at fixed offsets the size covers those offsets.

/// <summary>
/// A JADE parameter block: type code at 0, usage at 2, the value from 8 (a list count at 8 and
/// 4-byte entry pointers from 16).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
public struct DskParam { }

/// <summary>
/// The short parameter block: type code at 0, usage at 2, the value from 8 to 27.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct ShortDskParam { }

/// <summary>
/// An address (a long at 0) and its memory space id (an int at 8).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DskMemoryAddress { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DskTimeStamp { }

internal struct DskDecimal { }

internal struct XHeap { }

internal struct StdStringBase { }

internal struct NativeValueOps { }

internal struct NativeRefOps { }

internal struct DllDesc { }

internal struct JomLog { }

internal struct HWND__ { }

internal struct HeapBlock { }

/// <summary>
/// The module version structure; ReadModuleVersionField reads the int at 92.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 96)]
internal struct JModuleVersion { }

/// <summary>
/// A cell holding a 32-bit GC handle at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleCell { }

/// <summary>
/// A slot holding a 32-bit GC handle at 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleSlot { }

/// <summary>
/// Windows' EXCEPTION_POINTERS.
/// </summary>
internal unsafe struct _EXCEPTION_POINTERS
{
  public void* ExceptionRecord;
  public void* ContextRecord;
}

internal enum __enative_startup_state
{
  __uninitialized = 0,
  __initializing = 1,
  __initialized = 2,
}

namespace std
{
  internal struct exception { }

  /// <summary>
  /// The message string object sits at +12.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 36)]
  internal struct logic_error { }

  [StructLayout(LayoutKind.Sequential, Size = 36)]
  internal struct runtime_error { }
}

namespace CrtImplementationDetails
{
  internal static class Progress
  {
    internal enum State
    {
      NotStarted = 0,
    }
  }

  /// <summary>
  /// The module's load state; its first 4 bytes are the GC handle cell of the load message.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct LanguageSupport { }

  /// <summary>
  /// Names this module, for GetThisModuleHandle.
  /// </summary>
  internal static class ThisModule { }
}
