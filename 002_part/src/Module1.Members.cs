using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
  /// <summary>
  /// The library that exports the JADE runtime functions (XHeap*, DllDesc*, JomLog*, jom*, jos*).
  /// </summary>
  internal const string JadeRuntimeLibrary = "jomutil";

  /// <summary>
  /// Writes a resolved CLR value into the JADE return parameter through the setters above and
  /// returns their code, 0 for success. A type that no setter takes gives the getters'
  /// type-mismatch code 1000 and writes nothing.
  /// </summary>
  internal static unsafe int ReturnValue(object value, DskParam* pRetn)
  {
    switch (value)
    {
      case bool flag: return paramSetBoolean(pRetn, flag, 0);
      case int number: return paramSetInteger(pRetn, number, 0);
      case short number: return paramSetInteger(pRetn, number, 0);
      case ushort number: return paramSetInteger(pRetn, number, 0);
      case uint number: return paramSetInteger(pRetn, (int)number, 0);
      case long number: return paramSetInteger64(pRetn, number, 0);
      case ulong number: return paramSetInteger64(pRetn, (long)number, 0);
      case double number: return paramSetReal(pRetn, number, 0);
      case float number: return paramSetReal(pRetn, number, 0);
      case byte number: return paramSetByte(pRetn, number, 0);
      case sbyte number: return paramSetByte(pRetn, (byte)number, 0);
      case char character: return paramSetCharacter(pRetn, (sbyte)character, 0);
      case string text:
        IntPtr ansi = Marshal.StringToHGlobalAnsi(text);
        try
        {
          return paramCreateJadeString(pRetn, (sbyte*)ansi, (uint)lstrlenA((sbyte*)ansi), 0, 0);
        }
        finally
        {
          Marshal.FreeHGlobal(ansi);
        }
      default: return 1000;
    }
  }

  /// <summary>
  /// One line of the logical or visual tree listing, indented two spaces a level.
  /// </summary>
  internal static void ListEntry(string text, int indent)
  {
    Trace.WriteLine(new string(' ', indent * 2) + text);
  }

  // Module start-up state, used only by the start-up code in Module1.cs.

  /// <summary>The default app domain has been initialised.</summary>
  internal static bool DefaultDomainInitialized;
  /// <summary>The native part has been started in this process.</summary>
  internal static bool NativeStarted;
  /// <summary>The C runtime was started here, so _cexit runs at process exit.</summary>
  internal static bool CRuntimeStarted;
  /// <summary>The at-exit list of this app domain can be set up.</summary>
  internal static bool AppDomainReady;
  /// <summary>App domains using the module.</summary>
  internal static int AppDomainCount;
  /// <summary>The process at-exit table (encoded), its end and its capacity.</summary>
  internal static unsafe delegate*<void>* __onexitbegin_m;
  internal static unsafe delegate*<void>* __onexitend_m;
  internal static uint __exit_list_size_m;

  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static uint __native_vcclrit_reason = uint.MaxValue;
  internal static __enative_startup_state __native_startup_state;

  /// <summary>
  /// The address of the memory space id that the JADE runtime exports, as an import slot holds it.
  /// </summary>
  internal static unsafe void* __imp_jomutilMemorySpaceId
    => (void*)GetProcAddress(LoadLibraryA(JadeRuntimeLibrary), "jomutilMemorySpaceId");

  [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
  static extern IntPtr LoadLibraryA(string name);

  [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
  static extern IntPtr GetProcAddress(IntPtr module, string name);

  /// <summary>Running in the default app domain.</summary>
  internal static bool IsDefaultDomain() => AppDomain.CurrentDomain.IsDefaultAppDomain();

  /// <summary>The at-exit list of this app domain can now be set up.</summary>
  internal static void MarkAppDomainReady()
  {
    AppDomainReady = true;
  }

  /// <summary>Initialises the default app domain.</summary>
  internal static void InitializeDefaultDomain()
  {
    DefaultDomainInitialized = true;
  }

  /// <summary>The last app domain has let go of the module: run the process exit.</summary>
  internal static unsafe void OnLastAppDomainExit()
  {
    RunProcessExit(null);
  }

  /// <summary>
  /// Initialises the module for this app domain: the default domain first when it is pending, then
  /// the unload registration.
  /// </summary>
  internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* languageSupport)
  {
    if (IsStartupPending())
    {
      ReportDefaultDomainInitFailure(languageSupport);
    }
    ReportUnloadRegistrationFailure(languageSupport);
    ExitRegistered = 1;
  }

  /// <summary>Registered for app domain exit: frees the module's object handle.</summary>
  internal static unsafe void FreeModuleHandle()
  {
    fixed (GcHandleSlot* slot = &GcHandleSlot)
    {
      if (*(int*)slot != 0)
      {
        GCHandle.FromIntPtr(new IntPtr(*(int*)slot)).Free();
        *(int*)slot = 0;
      }
    }
  }

  /// <summary>Stores the object in a new GC handle whose value LoadObjectFromHandle reads back.</summary>
  internal static unsafe void AllocObjectHandle(GcHandleSlot* slot, object value)
  {
    *(int*)slot = (int)GCHandle.ToIntPtr(GCHandle.Alloc(value));
  }

  /// <summary>A heap block holds nothing to release before its memory is freed.</summary>
  internal static unsafe void DestroyHeapBlock(HeapBlock* block)
  {
  }

  /// <summary>Frees memory that the module allocated.</summary>
  internal static unsafe void @delete(void* p)
  {
    Marshal.FreeHGlobal((IntPtr)p);
  }

  /// <summary>Runs this app domain's at-exit list, last registered first, and frees it.</summary>
  internal static unsafe void _app_exit_callback()
  {
    RunAtExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
  }

  /// <summary>Runs the process at-exit list, last registered first, and frees it.</summary>
  internal static unsafe void _exit_callback()
  {
    RunAtExitList(ref __onexitbegin_m, ref __onexitend_m);
  }

  static unsafe void RunAtExitList(ref delegate*<void>* begin, ref delegate*<void>* end)
  {
    if (begin == null)
      return;
    var first = (delegate*<void>*)_decode_pointer(begin);
    for (var entry = (delegate*<void>*)_decode_pointer(end) - 1; entry >= first; entry--)
      ((delegate*<void>)_decode_pointer(*entry))();
    @delete(first);
    begin = end = null;
  }

  /// <summary>
  /// Adds a function to this app domain's at-exit list; -1 when the list is full or not set up.
  /// </summary>
  internal static unsafe int _atexit_m_appdomain(delegate*<void> function)
  {
    if (__onexitbegin_app_domain == null)
      return -1;
    var first = (delegate*<void>*)_decode_pointer(__onexitbegin_app_domain);
    var end = (delegate*<void>*)_decode_pointer(__onexitend_app_domain);
    if (end - first >= __exit_list_size_app_domain)
      return -1;
    *end = (delegate*<void>)_encode_pointer(function);
    __onexitend_app_domain = (delegate*<void>*)_encode_pointer(end + 1);
    return 0;
  }
}
