/*
 * Holds a service control manager or service handle as a native-sized integer. OpenSCManager and
 * OpenService return it, the service calls in PInvoke take it, and CloseServiceHandle releases it,
 * since this struct frees nothing itself.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Windows.Win32.Security
{
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct SC_HANDLE : IEquatable<SC_HANDLE>
    {
        public SC_HANDLE(nint value)
        {
            Value = value;
        }

        public readonly nint Value;

        public static implicit operator nint(SC_HANDLE value) => value.Value;

        public static explicit operator SC_HANDLE(nint value) => new SC_HANDLE(value);

        /// <summary>
        /// The open calls report failure with a zero Value, so comparing with default detects it.
        /// </summary>
        public static bool operator ==(SC_HANDLE left, SC_HANDLE right) => left.Value == right.Value;

        public static bool operator !=(SC_HANDLE left, SC_HANDLE right) => !(left == right);

        public bool Equals(SC_HANDLE other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is SC_HANDLE other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();
    }
}
