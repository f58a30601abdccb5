using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;


namespace Windows.Win32
{
    /// <summary>
    /// For use by managing Code.  If you use this class inside the Microsoft Native method code, you migth have wierd memory corruption in 64bit systems - don't use it!
    /// keep a close eye on this documentation:
    /// https://msdn.microsoft.com/en-us/library/system.runtime.interopservices.lcidconversionattribute.aspx
    /// 
    /// this class might fix when you get the error :Object reference not set to an instance of an object.
    /// </summary>
    public class FreeLibrarySafeHandle : SafeHandle
    {
        [SuppressMessage("Minor Code Smell", "S1905:Redundant casts should not be used", Justification="Legacy Code")]
#pragma warning disable 1591
        private static readonly IntPtr INVALID_HANDLE_VALUE = new((nint)(long)-1);
#pragma warning restore 1591

        /// <summary>
        /// Creates a new 'empty' SafeHandle wrapper around an handle, and
        /// specifies that the wrapper should NOT be considered as owner of the handle.
        /// (So it doesn't need to be disposed.)
        /// Normally you prefer to use SomeHandle.Zero instead of this constructor,
        /// because the intent is clearer.
        /// </summary>
        public FreeLibrarySafeHandle()
          : base(INVALID_HANDLE_VALUE, true)
        {

        }

        /// <summary>
        /// Creates a SafeHandle wrapper around a pre-existing HANDLE.
        /// Wrapper is considered to own the handle and will try to close it properly
        /// when the wrapper is disposed.  You can change ownership later if needed.
        /// </summary>
        public FreeLibrarySafeHandle(IntPtr preexistingHandle, bool ownsHandle = true)
          : base(INVALID_HANDLE_VALUE, ownsHandle)
        {
            // The base starts at the invalid value and the real handle is set afterwards, so an
            // ownsHandle of true makes ReleaseHandle free it on dispose.
            SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Read-only access to check if the handle is empty.
        /// </summary>
        [SuppressMessage("Smell", "S1905:Redundant casts should not be used", Justification = "Documented")]
        public override bool IsInvalid => handle == (nint)0 || handle == INVALID_HANDLE_VALUE;

        /// <summary>
        /// Frees the handle properly in case it was still owned when Disposed.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            // Called only for a valid, owned handle; the return value of FreeLibrary is reported
            // as the release result.
            return PInvoke.FreeLibrary(new HINSTANCE(handle));
        }
    }
}
