/*
 * Groups the static support code for a module that mixes native and managed code. It declares
 * P/Invoke entry points into the library named by JadeRuntimeLibrary and into kernel32, user32 and
 * msvcrt. It has helpers that fill and read parameter records at fixed byte offsets, and searches
 * over WPF logical and visual trees by type, name, focus and tab order. It also keeps the module's
 * load and unload bookkeeping: a GC handle stored in the language-support cell carries the current
 * failure message, AppDomainCount counts users, and the FixedAddressValueType statics below hold
 * the progress and exit-list state that the startup and shutdown methods read and reset.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

internal partial class Module1 
{
  /// <summary>
  /// Set to 1 by the Interlocked.Exchange in OnAppDomainUnload, so only the first unload call does
  /// any work. ResetExitGuard clears it again.
  /// </summary>
  [FixedAddressValueType]
  internal static int ExitGuardFlag;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State UnloadState;
  [FixedAddressValueType]
  internal static bool ModuleLoaded;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State InitState;
  /// <summary>
  /// OnAppDomainUnload does nothing while this is 0. ResetExitRegistered writes 0 back.
  /// </summary>
  [FixedAddressValueType]
  internal static int ExitRegistered;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State ExitState;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State RegistrationState;

  /// <summary>
  /// Filled by _initatexit_app_domain: the begin pointer is stored encoded by _encode_pointer, end
  /// starts equal to begin (an empty list) and the size starts at 32 entries.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  [FixedAddressValueType]
  internal static GcHandleSlot GcHandleSlot;

  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitbegin_app_domain;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitend_app_domain;
  
  /// <summary>
  /// The ThisCall imports take the native object they act on as their first pointer argument, and
  /// the remaining parameters follow it.
  /// </summary>
  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void XHeapFree(XHeap* p0,void* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe StdStringBase* StdStringCopy(StdStringBase* p0,StdStringBase* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void StdStringDestroy(StdStringBase* p0);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe sbyte* StdStringCStr(StdStringBase* p0);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe NativeValueOps* NativeValueOpsCopy(NativeValueOps* p0,NativeValueOps* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe NativeRefOps* NativeRefOpsCopy(NativeRefOps* p0,NativeRefOps* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe std.exception* StdExceptionCopy(std.exception* p0,std.exception* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void StdExceptionDestroy(std.exception* p0);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void* DllDescGetProc(DllDesc* p0,sbyte* p1,[MarshalAs(UnmanagedType.U1)]  bool p2);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  [return:MarshalAs(UnmanagedType.U1)]
  public extern static unsafe bool DllDescIsLoaded(DllDesc* p0);

  [DllImport("kernel32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe sbyte* lstrcpyA(sbyte* p0,sbyte* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static DskTimeStamp julianDayTime(int p0,int p1,int p2,int p3,int p4,int p5,int p6);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int paramCreateJadeString(DskParam* p0,sbyte* p1,uint p2,uint p3,byte p4);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void josDateTimeToGregorian(DskTimeStamp* p0,int* p1,int* p2,int* p3,int* p4,int* p5,int* p6,int* p7,int* p8);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  [return:MarshalAs(UnmanagedType.U1)]
  public extern static unsafe bool jomDecimalFromString(sbyte* p0,DskDecimal* p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe DllDesc* DllDescConstruct(DllDesc* p0,sbyte* p1,[MarshalAs(UnmanagedType.U1)]  bool p2);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void DllDescDestroy(DllDesc* p0);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe JomLog* JomLogConstruct(JomLog* p0,sbyte* p1,sbyte* p2,[MarshalAs(UnmanagedType.U1)]  bool p3,[MarshalAs(UnmanagedType.U1)]  bool p4);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void JomLogDestroy(JomLog* p0);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  [return:MarshalAs(UnmanagedType.U1)]
  public extern static unsafe bool jomDecimalToString(DskDecimal* p0,sbyte* p1,uint p2,uint p3);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void josAssertFail(sbyte* p0,sbyte* p1,sbyte* p2,sbyte* p3,int p4);

  [DllImport("kernel32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int lstrlenA(sbyte* p0);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void* XHeapAllocate(XHeap* p0,uint p1,[MarshalAs(UnmanagedType.U1)]  bool p2);

  [DllImport("user32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe HWND__* SetParent(HWND__* p0,HWND__* p1);

  [DllImport("user32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int SetWindowLongA(HWND__* p0,int p1,int p2);

  [DllImport("user32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int GetWindowLongA(HWND__* p0,int p1);

  [DllImport("user32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int SetWindowPos(HWND__* p0,HWND__* p1,int p2,int p3,int p4,int p5,uint p6);

  [DllImport("user32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int ShowWindow(HWND__* p0,int p1);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe XHeap* XHeapConstruct(XHeap* p0,sbyte* p1,uint p2,uint p3,uint p4);

  [DllImport(JadeRuntimeLibrary, CallingConvention=CallingConvention.ThisCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void XHeapDestroy(XHeap* p0);

  /// <summary>
  /// The third argument is a byte count. Source and destination are raw pointers, and no bounds are
  /// checked on the managed side.
  /// </summary>
  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void* memcpy(void* p0,void* p1,uint p2);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
  [MethodImplAttribute(MethodImplOptions.PreserveSig)]
  public extern static unsafe void * _getFiberPtrId ();

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void _amsg_exit (int p0);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
  [MethodImplAttribute(MethodImplOptions.PreserveSig)]
  public extern static  void __security_init_cookie ();

  [DllImport("kernel32", CallingConvention=CallingConvention.StdCall, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void Sleep (uint p0);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void ThrowModuleLoadException (String p0,Exception p1);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void ThrowModuleLoadException (String p0);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void RaiseModuleLoadError ();

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void ThrowNestedModuleLoadException (Exception p0,Exception p1);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void RegisterModuleUninitializer (EventHandler p0);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void _cexit ();

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static  void terminate ();

  /// <summary>
  /// Pointers passed through _encode_pointer must go through _decode_pointer before use.
  /// _initatexit_m and _initatexit_app_domain store their table pointers in encoded form.
  /// </summary>
  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void* _encode_pointer (void* p0);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void* _decode_pointer (void* p0);

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe void* _encoded_null ();

  [DllImport("msvcrt", CallingConvention=CallingConvention.Cdecl, SetLastError=true), System.Security.SuppressUnmanagedCodeSecurity]
  public extern static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

  /// <summary>
  /// Treats the bytes starting at offset 12 of the exception object as a string object and returns
  /// its character buffer through StdStringCStr. GetRuntimeErrorMessage uses the same offset for
  /// runtime_error.
  /// </summary>
  internal static unsafe sbyte* GetLogicErrorMessage(@std.logic_error* e)
  {
    return StdStringCStr((StdStringBase*)((nint)e + 12));
  }

  internal static unsafe sbyte* GetRuntimeErrorMessage(@std.runtime_error* e)
  {
    return StdStringCStr((StdStringBase*)((nint)e + 12));
  }

  /// <summary>
  /// Every param setter shares one layout: a 16-bit tag at offset 0, the usage byte at offset 2 and
  /// the value from offset 8. This one writes tag 7 and stores true as 1 and false as 0 in a single
  /// byte. Every setter returns 0.
  /// </summary>
  internal static unsafe int paramSetBoolean(ShortDskParam* param, [MarshalAs(UnmanagedType.U1)] bool value, byte usage)
  {
    *(short*)param = 7;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(sbyte*)((nint)param + 8) = (sbyte)(value ? 1 : 0);
    return 0;
  }

  /// <summary>
  /// Stores the pointer itself, cast to a 32-bit int, at offset 8. The characters are not copied,
  /// so the caller's buffer has to stay valid for as long as the record is used.
  /// </summary>
  internal static unsafe int paramSetCString(ShortDskParam* param, sbyte* pValue, byte usage)
  {
    *(short*)param = 1;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = (int)pValue;
    return 0;
  }

  internal static unsafe int paramSetInteger(ShortDskParam* param, int value, byte usage)
  {
    *(short*)param = 4;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = value;
    return 0;
  }

  /// <summary>
  /// The unsigned overload reinterprets the bits through the (int) cast. For example, 4294967295 is
  /// stored as -1, which has the same four bytes, and paramGetInteger would read it back as -1.
  /// </summary>
  internal static unsafe int paramSetInteger(ShortDskParam* param, uint value, byte usage)
  {
    *(short*)param = 4;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = (int)value;
    return 0;
  }

  /// <summary>
  /// Writes tag 30, puts index at offset 8 and stores pValue in a 4-byte slot numbered from 1 at
  /// offset 16. Index 1 lands at offset 16 and index 3 at 16 + 2*4 = 24. After a series of calls,
  /// offset 8 holds the index passed last.
  /// </summary>
  internal static unsafe int paramSetParameter(DskParam* param, ushort index, DskParam* pValue, byte usage)
  {
    *(short*)param = 30;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(ushort*)((nint)param + 8) = index;
    *(int*)((nint)param + 16 + (index - 1) * 4) = (int)pValue;
    return 0;
  }

  /// <summary>
  /// Builds the same tag-30 list shape in one step: a count of 2 at offset 8 and the two entry
  /// pointers at offsets 16 and 20. This matches two paramSetParameter calls with indices 1 and 2.
  /// </summary>
  internal static unsafe int paramSetParamList(DskParam* param, ShortDskParam* p1, ShortDskParam* p2, byte usage)
  {
    *(short*)param = 30;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(short*)((nint)param + 8) = 2;
    *(int*)((nint)param + 16) = (int)p1;
    *(int*)((nint)param + 20) = (int)p2;
    return 0;
  }

  /// <summary>
  /// Writes tag 29 and stores the handle value as a 32-bit int at offset 8. The DskParam overload
  /// further down writes the identical layout.
  /// </summary>
  internal static unsafe int paramSetHandle(ShortDskParam* param, void* value, byte usage)
  {
    *(short*)param = 29;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = (int)value;
    return 0;
  }

  /// <summary>
  /// Bit 0 of flags decides whether the memory is freed after DestroyHeapBlock() runs. Either way
  /// the original pointer is returned, even when it now refers to freed memory.
  /// </summary>
  internal static unsafe void* DestroyAndFree(HeapBlock* block, uint flags)
  {
    // The block is destroyed before its memory is released, because DestroyHeapBlock still reads
    // the block.
    DestroyHeapBlock(block);
    if ((flags & 1u) != 0u)
    {
      @delete(block);
    }
    return block;
  }

  /// <summary>
  /// Forwards straight to kernel32 lstrcpyA and returns its result unchanged. The copy does not
  /// check lengths, so str1 has to be large enough for str2 and its terminator.
  /// </summary>
  internal static unsafe sbyte* intlStrcpy(sbyte* str1, sbyte* str2)
  {
    return lstrcpyA(str1, str2);
  }

  /// <summary>
  /// The DskParam setters from here on write the same offsets as the ShortDskParam ones above. Only
  /// the parameter type differs.
  /// </summary>
  internal static unsafe int paramSetBoolean(DskParam* param, [MarshalAs(UnmanagedType.U1)] bool value, byte usage)
  {
    *(short*)param = 7;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(sbyte*)((nint)param + 8) = (sbyte)(value ? 1 : 0);
    return 0;
  }

  /// <summary>
  /// The byte is stored through an sbyte cast, so the bits are unchanged. For example, 200 is
  /// written as the single byte 0xC8.
  /// </summary>
  internal static unsafe int paramSetByte(DskParam* param, byte value, byte usage)
  {
    *(short*)param = 52;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(sbyte*)((nint)param + 8) = (sbyte)value;
    return 0;
  }

  internal static unsafe int paramSetCharacter(DskParam* param, sbyte value, byte usage)
  {
    *(short*)param = 6;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(sbyte*)((nint)param + 8) = value;
    return 0;
  }

  internal static unsafe int paramSetInteger(DskParam* param, int value, byte usage)
  {
    *(short*)param = 4;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = value;
    return 0;
  }

  /// <summary>
  /// An 8-byte value written at offset 8 fills bytes 8 to 15 of the record. paramSetReal uses the
  /// same span for its double.
  /// </summary>
  internal static unsafe int paramSetInteger64(DskParam* param, long value, byte usage)
  {
    *(short*)param = 42;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(long*)((nint)param + 8) = value;
    return 0;
  }

  internal static unsafe int paramSetReal(DskParam* param, double value, byte usage)
  {
    *(short*)param = 21;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(double*)((nint)param + 8) = value;
    return 0;
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool isTrue(sbyte value)
  {
    return value != 0;
  }

  /// <summary>
  /// Reads a 32-bit field at byte offset 92 of the version structure. No other field is touched.
  /// </summary>
  internal static unsafe int ReadModuleVersionField(JModuleVersion* version)
  {
    return *(int*)((nint)version + 92);
  }

  /// <summary>
  /// Decides whether a value of type2 may be taken where type1 is expected. The test is not
  /// symmetric: (Int32, Int16) gives true, while (Int16, Int32) falls to the last else and gives
  /// false.
  /// </summary>
  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool CanConvertFrom(Type type1, Type type2)
  {
    var code1 = System.Type.GetTypeCode(type1);
    bool result;
    if (type1 == type2)
    {
      result = true;
    }
    else
    {
      // Differing types that are not both primitive, such as decimal, string or two enums, are
      // rejected here even when their TypeCodes match.
      if (!(type1.IsPrimitive && type2.IsPrimitive))
      {
        result = false;
      }
      else
      {
        var code2 = System.Type.GetTypeCode(type2);
        if (code1 == code2)
        {
          result = true;
        }
        else if (code1 == TypeCode.Byte)
        {
          result = code2 == TypeCode.SByte;
        }
        else if (code1 == TypeCode.Int32)
        {
          // Codes below Int16 are rejected; above UInt16, only UInt32 is accepted, which means
          // Int32 itself is never reached here because equal codes returned true earlier.
          if (code2 < TypeCode.Int16)
          {
            result = false;
          }
          else if (code2 > TypeCode.UInt16)
          {
            result = code2 == TypeCode.UInt32;
          }
          else
          {
            result = true;
          }
        }
        else if (code1 == TypeCode.Int64)
        {
          // Only the unsigned partner is accepted. Int32 and smaller types are rejected for Int64,
          // and Single is accepted only for Double.
          result = code2 == TypeCode.UInt64;
        }
        else if (code1 == TypeCode.Double)
        {
          result = code2 == TypeCode.Single;
        }
        else
        {
          result = false;
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Reads up to the first zero byte using the system ANSI code page. A null pointer gives a null
  /// string.
  /// </summary>
  internal static unsafe string ConvertToString(sbyte* pStr)
  {
    return Marshal.PtrToStringAnsi((IntPtr)pStr);
  }

  /// <summary>
  /// Depth-first, pre-order search of the logical tree for the first element whose runtime type is
  /// exactly typ. A subclass of typ does not match.
  /// </summary>
  internal static System.Windows.FrameworkElement FindControlByType(Type typ, Object start)
  {
    System.Windows.FrameworkElement element = null;
    System.Windows.FrameworkElement parent = null;
    if (start == null)
    {
      return null;
    }
    // IsSubclassOf is false for FrameworkElement itself, so a plain FrameworkElement is never
    // matched here, although the `is` test below still searches its children.
    if (start.GetType().IsSubclassOf(typeof(System.Windows.FrameworkElement)))
    {
      element = (System.Windows.FrameworkElement)start;
      if (element.GetType() == typ)
      {
        return element;
      }
    }
    if (start is System.Windows.FrameworkElement)
    {
      parent = start as System.Windows.FrameworkElement;
      foreach (Object child in System.Windows.LogicalTreeHelper.GetChildren(parent))
      {
        // Logical children can be non-UI objects such as strings. Only UIElement children are
        // searched.
        if (child is System.Windows.UIElement)
        {
          element = FindControlByType(typ, child);
          if (element != null)
          {
            return element;
          }
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Returns the first Control with IsFocused set, in depth-first logical-tree order. Every child
  /// is visited, but children that are not DependencyObjects add nothing and return null.
  /// </summary>
  internal static System.Windows.Controls.Control FindFocus(Object obj)
  {
    System.Windows.Controls.Control control = null;
    System.Windows.Controls.Control found = null;
    System.Windows.DependencyObject parent = null;
    if (obj.GetType().IsSubclassOf(typeof(System.Windows.Controls.Control)))
    {
      control = (System.Windows.Controls.Control)obj;
      if (control.IsFocused)
      {
        return control;
      }
    }
    if (obj.GetType().IsSubclassOf(typeof(System.Windows.DependencyObject)))
    {
      parent = (System.Windows.DependencyObject)obj;
      foreach (Object child in System.Windows.LogicalTreeHelper.GetChildren(parent))
      {
        found = FindFocus(child);
        if (found != null)
        {
          return found;
        }
      }
    }
    return null;
  }
  /// <summary>
  /// Returns the control with a logical name of <paramref name="name"/>.
  /// </summary>
  /// <param name="name">The logical name.</param>
  /// <param name="visual">The visual node in the logical tree.</param>
  /// <returns>The control.</returns>
  internal static System.Windows.FrameworkElement FindLogicalName(string name, Object visual)
  {
    System.Windows.FrameworkElement element = null;
    Object named = null;
    if (visual == null)
    {
      return null;
    }
    if (visual.GetType().IsSubclassOf(typeof(System.Windows.FrameworkElement)))
    {
      element = (System.Windows.FrameworkElement)visual;
      if (element.Name == name)
      {
        return element;
      }
      // FindName searches the element's name scope, so a named descendant can be found without
      // walking the tree. A result that is not a FrameworkElement subclass is ignored and the
      // child walk runs instead.
      named = element.FindName(name);
      if (named != null && named.GetType().IsSubclassOf(typeof(System.Windows.FrameworkElement)))
      {
        element = (System.Windows.FrameworkElement)named;
        return element;
      }
      foreach (Object child in System.Windows.LogicalTreeHelper.GetChildren(element))
      {
        element = FindLogicalName(name, child);
        if (element != null)
        {
          return element;
        }
      }
    }
    return null;
  }
  /// <summary>
  /// This method searches the logical tree for a control.  The logical tree contains every
  /// control use in the Jade dialog tree.  But to find out the next control to attach the
  /// focus to, the Jade focus chain is used which only contains controls which support focus.
  /// That is why this method is used.
  /// </summary>
  /// <param name="focus">The current focus object.</param>
  /// <param name="bForward">If true go forward with the search otherwise go backward</param>
  /// <param name="obj">The control to check against the focus object.</param>
  /// <param name="startIndx">The tabindex of the current focus object.</param>
  /// <param name="endIndx">On input is set to (startIndx - 1) or (startIndx + 1) based on <paramref name="bForward"/>.  On output is set to the indx of <paramref name="nextFocus"/>.</param>
  /// <param name="nextFocus">On input is set to null.  On output is set with the next control to receive focus (may be null).</param>
  /// <param name="bPassedFocus">On input set to false.  On output if <paramref name="obj"/> is the focus object then will be set to true.
  /// This is used when <paramref name="bForward"/> = false.  Since we need to check if the focus control is also the control with the highest index.</param>
  /// <returns>If true stop the search otherwise continue the search.</returns>
  [return:MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool FindNextFocus(Object focus, Object obj, [MarshalAs(UnmanagedType.U1)] bool bForward, int startIndx, int* endIndx, System.Windows.Controls.Control* nextFocus, bool* bPassedFocus)
  {
    System.Windows.Controls.Control control = null;
    int tabIndex;
    System.Windows.DependencyObject parent = null;
    if (obj == focus)
    {
      *bPassedFocus = true;
      // Reached only when the walk comes back to the focus object during a backward search: an
      // equal-index candidate recorded earlier ends the search here.
      if ((*nextFocus != null) && (!bForward) && (startIndx == (*endIndx)))
      {
        return true;
      }
    }
    // The focus object itself is never a candidate. ListBoxItem and its subclasses are skipped
    // even when they can take focus.
    if ((obj != focus) && obj.GetType().IsSubclassOf(typeof(System.Windows.Controls.Control)))
    {
      control = (System.Windows.Controls.Control)obj;
      var controlType = control.GetType();
      if ((control.IsTabStop && control.Focusable) && (controlType != typeof(System.Windows.Controls.ListBoxItem)) && !control.GetType().IsSubclassOf(typeof(System.Windows.Controls.ListBoxItem)))
      {
        tabIndex = control.TabIndex;
        // WPF gives TabIndex a default of int.MaxValue, so controls without an explicit index are
        // ranked as 0. This places them first going forward and last going backward.
        if (tabIndex == int.MaxValue)
        {
          tabIndex = 0;
        }
        if (bForward)
        {
          // Narrows the window to the smallest index above startIndx. For example, with startIndx
          // 3 and *endIndx 10, a control at 5 sets *endIndx to 5 and a later control at 4 sets it
          // to 4.
          if ((tabIndex > startIndx) && (tabIndex < (*endIndx)))
          {
            *nextFocus = control;
            *endIndx = tabIndex;
          }
          // A control with the same tab index that comes after the focus object in tree order wins
          // at once and stops the whole recursion.
          if ((tabIndex == startIndx) && *bPassedFocus)
          {
            *nextFocus = control;
            *endIndx = tabIndex;
            return true;
          }
        }
        else
        {
          // The mirror of the forward case: it keeps the largest index below startIndx. For
          // example, with startIndx 6 and *endIndx 0, candidates at 2 and then 5 leave *endIndx at
          // 5.
          if ((tabIndex < startIndx) && (tabIndex > (*endIndx)))
          {
            *nextFocus = control;
            *endIndx = tabIndex;
          }
          // An equal-index control that comes before the focus object in tree order is recorded
          // but does not stop the search. The check at the focus object decides later.
          if ((tabIndex == startIndx) && !*bPassedFocus)
          {
            *nextFocus = control;
            *endIndx = tabIndex;
          }
        }
      }
    }
    if (obj.GetType().IsSubclassOf(typeof(System.Windows.DependencyObject)))
    {
      parent = (System.Windows.DependencyObject)obj;
      foreach (Object child in System.Windows.LogicalTreeHelper.GetChildren(parent))
      {
        if (FindNextFocus(focus, child, bForward, startIndx, endIndx, nextFocus, bPassedFocus))
        {
          return true;
        }
      }
    }
    return false;
  }
  /// <summary>
  /// Returns the control which has a logical name.
  /// </summary>
  /// <param name="source">The visual instance.</param>
  /// <returns>The control.</returns>
  internal static System.Windows.FrameworkElement FindLogicalWithName(Object source)
  {
    System.Windows.FrameworkElement element = null;
    if (source == null)
    {
      return null;
    }
    if (source.GetType().IsSubclassOf(typeof(System.Windows.Controls.Control)))
    {
      element = (System.Windows.FrameworkElement)source;
      if (element.Name.Length > 0 && element.Name != "PART_ContentHost")
      {
        return element;
      }
    }
    Object parent = null;
    if (source.GetType().IsSubclassOf(typeof(System.Windows.DependencyObject)))
    {
      // Only DependencyObjects have a logical parent. For any other object, parent stays null and
      // the walk ends.
      parent = System.Windows.LogicalTreeHelper.GetParent((System.Windows.DependencyObject)source);
    }
    if (parent == null)
    {
      return null;
    }
    return FindLogicalWithName(parent);
  }

  /// <summary>
  /// Sends one line per node to ListEntry with a depth one greater than its parent's. Nodes that
  /// are not FrameworkElement subclasses are listed but their children are not visited.
  /// </summary>
  internal static void ListLogicalTree(Object obj, int indent)
  {
    System.Windows.FrameworkElement element = null;
    if (obj.GetType().IsSubclassOf(typeof(System.Windows.FrameworkElement)))
    {
      element = (System.Windows.FrameworkElement)obj;
      ListEntry("Logical Type: " + element.GetType() + ", Name: " + element.Name, indent);
      foreach (Object child in System.Windows.LogicalTreeHelper.GetChildren(element))
      {
        ListLogicalTree(child, indent + 1);
      }
    }
    else
    {
      ListEntry("Logical Type: " + obj.GetType(), indent);
    }
  }

  internal static void ListVisualTree(System.Windows.Media.Visual v, int indent)
  {
    string name = null;
    if (v.GetType().IsSubclassOf(typeof(System.Windows.FrameworkElement)))
    {
      name = ((System.Windows.FrameworkElement)v).Name;
    }
    // An element with an empty Name still prints ", Name: " with nothing after it. Visuals that
    // are not FrameworkElement subclasses print no name part at all.
    string nameText = name != null ? ", Name: " + name : "";
    ListEntry("Visual Type: " + v.GetType() + nameText, indent);
    // Walks the visual tree rather than the logical tree, so template parts that the logical
    // listing never shows appear here.
    for (int index = 0; index < System.Windows.Media.VisualTreeHelper.GetChildrenCount(v); index++)
    {
      ListVisualTree((System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(v, index), indent + 1);
    }
  }

  /// <summary>
  /// Reads the 32-bit value stored at the address held in __imp_jomutilMemorySpaceId and returns it
  /// as unsigned.
  /// </summary>
  internal static unsafe uint jomGetMemorySpaceId()
  {
    return (uint)(*(int *)__imp_jomutilMemorySpaceId);
  }

  /// <summary>
  /// Writes the space id at offset 8. It then zeroes the 8-byte address field before writing the
  /// 32-bit pointer into its low half, so the upper four bytes are always 0. With the two writes in
  /// the other order, the pointer would be cleared.
  /// </summary>
  internal static unsafe int setDskMemoryAddress(DskMemoryAddress* memaddr, void* pAddrs, uint memSpaceId)
  {
    uint spaceId;
    // When memSpaceId equals 4294967294, the value read through __imp_jomutilMemorySpaceId is used
    // instead, the same value that jomGetMemorySpaceId returns.
    if (memSpaceId == 4294967294u)
    {
      spaceId = (uint)(*(int *)__imp_jomutilMemorySpaceId);
    }
    else
    {
      spaceId = memSpaceId;
    }
    *(int*)((nint)memaddr + 8) = (int)spaceId;
    *(long*)memaddr = 0L;
    *(int*)memaddr = (int)pAddrs;
    return 0;
  }

  /// <summary>
  /// Writes tag 34, the data pointer at offset 8, the offset at 16, the length at 20 and the
  /// capacity at 24. When maxLength is 0 the capacity falls back to length: length 10 with
  /// maxLength 0 stores 10 at offset 24.
  /// </summary>
  internal static unsafe int paramSetBinaryBlock(ShortDskParam* param, byte* pValue, uint length, uint offset, uint maxLength, byte usage)
  {
    *(short*)param = 34;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = (int)pValue;
    *(int*)((nint)param + 20) = (int)length;
    *(int*)((nint)param + 16) = (int)offset;
    *(int*)((nint)param + 24) = (int)(maxLength != 0u ? maxLength : length);
    return 0;
  }

  internal static unsafe int paramSetMemoryAddress(DskParam* param, void* value, uint memSpaceId, byte usage)
  {
    *(short*)param = 44;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    // The memory address is built inside the record from offset 8, using the same id choice and
    // write order as setDskMemoryAddress. The space id therefore lands at record offset 16.
    DskMemoryAddress* address = (DskMemoryAddress*)((nint)param + 8);
    uint spaceId;
    if (memSpaceId == 4294967294u)
    {
      spaceId = (uint)(*(int *)__imp_jomutilMemorySpaceId);
    }
    else
    {
      spaceId = memSpaceId;
    }
    *(int*)((nint)address + 8) = (int)spaceId;
    *(long*)address = 0L;
    *(int*)address = (int)value;
    return 0;
  }

  internal static unsafe int paramSetHandle(DskParam* param, void* value, byte usage)
  {
    *(short*)param = 29;
    *(sbyte*)((nint)param + 2) = (sbyte)usage;
    *(int*)((nint)param + 8) = (int)value;
    return 0;
  }

  /// <summary>
  /// Each getter checks the tag at offset 0 and returns 1000 without touching its output when the
  /// tag differs. On a match it copies the 32-bit value at offset 8 into the output and returns 0.
  /// </summary>
  internal static unsafe int paramGetCharBlock(DskParam* param, sbyte** pValue)
  {
    int result;
    if (*(ushort*)param != 14u)
    {
      result = 1000;
    }
    else
    {
      *(int*)pValue = *(int*)((nint)param + 8);
      result = 0;
    }
    return result;
  }

  internal static unsafe int paramGetCString(DskParam* param, sbyte** pValue)
  {
    int result;
    if (*(ushort*)param != 1u)
    {
      result = 1000;
    }
    else
    {
      *(int*)pValue = *(int*)((nint)param + 8);
      result = 0;
    }
    return result;
  }

  internal static unsafe int paramGetInteger(DskParam* param, int* value)
  {
    int result;
    if (*(ushort*)param != 4u)
    {
      result = 1000;
    }
    else
    {
      *value = *(int*)((nint)param + 8);
      result = 0;
    }
    return result;
  }

  /// <summary>
  /// Unlike the other getters, this returns the address param+12, so the string data is read in
  /// place inside the record. It does not follow a pointer stored there.
  /// </summary>
  internal static unsafe int paramGetPString(DskParam* param, sbyte** pValue)
  {
    int result;
    if (*(ushort*)param != 2u)
    {
      result = 1000;
    }
    else
    {
      *(int*)pValue = (int)((nint)param + 12);
      result = 0;
    }
    return result;
  }

  /// <summary>
  /// Returns whichever pointer refers to the smaller int. On a tie the comparison is false, so
  /// _Left is returned.
  /// </summary>
  internal static unsafe int* MinPointer(int* _Left, int* _Right)
  {
    return *_Right < *_Left ? _Right : _Left;
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool HasDllMainReason()
  {
    return __native_dllmain_reason != uint.MaxValue;
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool IsProcessAttach()
  {
    return __native_dllmain_reason == 1u;
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool IsProcessDetach()
  {
    return __native_dllmain_reason == 0u;
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool HasVcclritReason()
  {
    return __native_vcclrit_reason != uint.MaxValue;
  }

  /// <summary>
  /// Returns false only when no vcclrit reason is set and the DllMain reason is 0 or 1. A DllMain
  /// reason of 2, for example, returns true.
  /// </summary>
  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool ShouldSkipNativeInit()
  {
    if (__native_dllmain_reason == uint.MaxValue)
    {
      return true;
    }
    if (__native_vcclrit_reason != uint.MaxValue)
    {
      return true;
    }
    bool attachOrDetach = __native_dllmain_reason == 1u || __native_dllmain_reason == 0u;
    return !attachOrDetach;
  }

  /// <summary>
  /// The cookie is not read. The call always returns 0.
  /// </summary>
  internal static unsafe int KeepAliveCookie(void * cookie)
  {
    System.GC.KeepAlive(int.MaxValue);
    return 0;
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool IsStartupPending()
  {
    // && binds tighter than ||, so the startup-state test applies only to the HasDllMainReason()
    // branch.
    return IsDefaultDomain() && !DefaultDomainInitialized || HasDllMainReason() && !NativeStarted && (__native_startup_state == __enative_startup_state.__uninitialized);
  }

  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool IsAppDomainReady()
  {
    return AppDomainReady;
  }

  /// <summary>
  /// Clearing ExitRegistered makes OnAppDomainUnload a no-op until it is set again.
  /// </summary>
  internal static void ResetExitRegistered()
  {
    ExitRegistered = 0;
  }

  /// <summary>
  /// Clearing the guard lets the next OnAppDomainUnload call win the Interlocked.Exchange and run
  /// the exit callbacks again.
  /// </summary>
  internal static void ResetExitGuard()
  {
    ExitGuardFlag = 0;
  }

  internal static void ResetModuleLoaded()
  {
    ModuleLoaded = false;
  }

  internal static void ResetExitState()
  {
    ExitState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void ResetInitState()
  {
    InitState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void ResetRegistrationState()
  {
    RegistrationState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void ResetUnloadState()
  {
    UnloadState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static unsafe void ReportDefaultDomainInitFailure(CrtImplementationDetails.LanguageSupport* languageSupport)
  {
    // Stores the failure text in the handle cell before InitializeDefaultDomain() runs, so a later
    // load exception can read it back with GetGcHandleTarget.
    SetGcHandleTarget((GcHandleCell*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    InitializeDefaultDomain();
  }

  [DebuggerStepThrough]
  internal static unsafe void ReportUnloadRegistrationFailure(CrtImplementationDetails.LanguageSupport* languageSupport)
  {
    SetGcHandleTarget((GcHandleCell*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
    RegisterModuleUninitializer(new EventHandler(OnAppDomainUnload));
  }

  internal static void RunAppExitCallback()
  {
    _app_exit_callback();
  }

  /// <summary>
  /// Runs at process exit. _cexit and the reset of __native_startup_state happen only while
  /// CRuntimeStarted is set, and CRuntimeStarted is then cleared, so they run once.
  /// </summary>
  internal static unsafe int RunProcessExit(void * cookie)
  {
    _exit_callback();
    // Cleared on every call, which makes IsStartupPending report true again for the default domain
    // afterwards.
    DefaultDomainInitialized = false;
    if (CRuntimeStarted)
    {
      _cexit();
      __native_startup_state = __enative_startup_state.__uninitialized;
      CRuntimeStarted = false;
    }
    // Cleared whether or not CRuntimeStarted was set.
    NativeStarted = false;
    return 0;
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [PrePrepareMethod]
  internal static void OnAppDomainUnload(Object source, EventArgs arguments)
  {
    // The Exchange returns the old flag, so only the caller that changes it from 0 to 1 enters the
    // block. Concurrent or repeated unload events skip it until ResetExitGuard runs.
    if (ExitRegistered != 0 && System.Threading.Interlocked.Exchange(ref ExitGuardFlag, 1) == 0)
    {
      // The decrement and its test happen before the callback; OnLastAppDomainExit runs only for
      // the caller that brings AppDomainCount down to zero.
      bool lastUser = System.Threading.Interlocked.Decrement(ref AppDomainCount) == 0;
      _app_exit_callback();
      if (lastUser)
      {
        OnLastAppDomainExit();
      }
    }
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [DebuggerStepThrough]
  internal static unsafe void CleanupAfterFailure(CrtImplementationDetails.LanguageSupport* languageSupport, Exception innerException)
  {
    // Undoes the increment made by InitializeModuleSafely and runs the per-domain exit callbacks.
    // The last user also runs OnLastAppDomainExit.
    try
    {
      bool lastUser = System.Threading.Interlocked.Decrement(ref AppDomainCount) == 0;
      RunAppExitCallback();
      if (lastUser)
      {
        OnLastAppDomainExit();
      }
    }
    catch (Exception ex)
    {
      // A failure during cleanup is reported together with the original load failure, so neither
      // exception is lost. The bare catch below covers thrown objects that are not Exceptions.
      ThrowNestedModuleLoadException(innerException, ex);
    }
    catch
    {
      ThrowNestedModuleLoadException(innerException, null);
    }
  }

  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void InitializeModuleSafely(CrtImplementationDetails.LanguageSupport* languageSupport)
  {
    bool incremented = false;
    // The increment sits in the finally block of an empty try inside a constrained region. This
    // way the count change and the incremented flag cannot be separated by an asynchronous
    // exception such as a thread abort.
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      // The handle cell must already hold a GC handle from CreateHandleCell, because
      // SetGcHandleTarget reads the handle out of the cell.
      SetGcHandleTarget((GcHandleCell*)languageSupport, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        System.Threading.Interlocked.Increment(ref AppDomainCount);
        incremented = true;
      }
      InitializeModule(languageSupport);
    }
    catch (Exception ex)
    {
      // Cleanup runs only if AppDomainCount was incremented, so a failure before the increment
      // leaves the count unchanged.
      if (incremented)
      {
        CleanupAfterFailure(languageSupport, ex);
      }
      // Reads back the message stored last through SetGcHandleTarget, so the reported text names
      // the stage that was reached.
      ThrowModuleLoadException(GetGcHandleTarget((GcHandleCell*)languageSupport), ex);
    }
    catch
    {
      if (incremented)
      {
        CleanupAfterFailure(languageSupport, null);
      }
      ThrowModuleLoadException(GetGcHandleTarget((GcHandleCell*)languageSupport), null);
    }
  }

  /// <summary>
  /// Must run before any SetGcHandleTarget or GetGcHandleTarget call on the same cell.
  /// FreeHandleCell ends its use.
  /// </summary>
  internal static unsafe CrtImplementationDetails.LanguageSupport* CreateHandleCell(CrtImplementationDetails.LanguageSupport* languageSupport)
  {
    AllocGcHandle((GcHandleCell*)languageSupport);
    return languageSupport;
  }

  internal static unsafe void FreeHandleCell(CrtImplementationDetails.LanguageSupport* languageSupport)
  {
    FreeGcHandle((GcHandleCell*)languageSupport);
  }

  [DebuggerStepThrough]
  internal static unsafe GcHandleCell* AllocGcHandle(GcHandleCell* cell)
  {
    // The handle starts with a null target. Its value is stored as a 32-bit int in the first four
    // bytes of the cell.
    System.IntPtr handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
    *(int*)cell = (int)handle.ToPointer();
    return cell;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeGcHandle(GcHandleCell* cell)
  {
    // Rebuilds the GCHandle from the int in the cell, frees it and then writes 0 into the cell, so
    // the cell no longer holds the freed handle value.
    System.IntPtr pointer = new System.IntPtr(*(int*)cell);
    System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
    handle.Free();
    *(int*)cell = 0;
  }

  [DebuggerStepThrough]
  internal static unsafe GcHandleCell* SetGcHandleTarget(GcHandleCell* cell, String target)
  {
    // Replaces the handle's target in place, so GetGcHandleTarget on the same cell returns this
    // string until the next call.
    System.IntPtr pointer = new System.IntPtr(*(int*)cell);
    System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
    handle.Target = target;
    return cell;
  }

  internal static unsafe string GetGcHandleTarget(GcHandleCell* cell)
  {
    System.IntPtr pointer = new System.IntPtr(*(int*)cell);
    System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
    return (string)handle.Target;
  }

  internal static unsafe void RegisterAtExitAppDomain()
  {
    // Adds FreeModuleHandle to the per-domain exit list through _atexit_m_appdomain.
    _atexit_m_appdomain((delegate*<void>)(&FreeModuleHandle));
  }

  [DebuggerStepThrough]
  [return:MarshalAs(UnmanagedType.U1)]
  internal static bool EnsureAtExitInitialized()
  {
    // MarkAppDomainReady() is called only when IsAppDomainReady() reports false; the result of
    // IsAppDomainReady() after that decides success.
    if (!IsAppDomainReady())
    {
      MarkAppDomainReady();
    }
    return IsAppDomainReady();
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m()
  {
    int result = 0;
    if (EnsureAtExitInitialized())
    {
      // 128 bytes give room for 32 four-byte function pointers. Begin and end start equal, which
      // marks the list as empty. The result is 1 on success and 0 when the domain could not be
      // marked ready.
      System.IntPtr table = Marshal.AllocHGlobal(128);
      __onexitbegin_m = (delegate*<void>*)_encode_pointer(table.ToPointer());
      __onexitend_m = __onexitbegin_m;
      __exit_list_size_m = 32u;
      result = 1;
    }
    return result;
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    if (EnsureAtExitInitialized())
    {
      System.IntPtr table = Marshal.AllocHGlobal(128);
      __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(table.ToPointer());
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32u;
    }
    // Unlike _initatexit_m, this returns 1 even when EnsureAtExitInitialized fails and no table is
    // allocated.
    return 1;
  }

  [DebuggerStepThrough]
  internal static unsafe void StoreObjectInHandle(GcHandleSlot* slot, Object value)
  {
    *(int*)slot = 0;
    AllocObjectHandle(slot, value);
  }

  [DebuggerStepThrough]
  internal static unsafe System.ValueType LoadObjectFromHandle(GcHandleSlot* slot)
  {
    // A slot value of 0 means no handle and gives null.
    uint handleValue = (uint)(*(int *)slot);
    if (handleValue != 0u)
    {
      System.IntPtr pointer = new System.IntPtr(handleValue);
      // Returns the GCHandle itself, boxed as a ValueType, and not the object it refers to.
      // Callers read the object through the handle's Target.
      return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(pointer);
    }
    return null;
  }

  [DebuggerStepThrough]
  internal static System.ModuleHandle GetThisModuleHandle()
  {
    // The module that contains the ThisModule type, which is the module holding this code.
    return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
  }

  [DebuggerStepThrough]
  internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
  {
    System.ModuleHandle module = GetThisModuleHandle();
    // The pointer value is treated as a metadata token of this module. The token is resolved to a
    // method, and that method's native entry point is returned as a callable pointer.
    System.RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
    System.IntPtr pointer = method.GetFunctionPointer();
    return (delegate*<void*>)pointer.ToPointer();
  }
}
