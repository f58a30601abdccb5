/*
 * Holds a SID pointer as a native-sized integer. The LSA, account lookup and FreeSid calls in
 * PInvoke take it.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct PSID : IEquatable<PSID>
    {
        public PSID(nint value)
        {
            Value = value;
        }

        public readonly nint Value;

        public static implicit operator nint(PSID value) => value.Value;

        public static explicit operator PSID(nint value) => new PSID(value);

        /// <summary>
        /// Equality compares addresses only, so two pointers to SIDs with identical contents are
        /// unequal.
        /// </summary>
        public static bool operator ==(PSID left, PSID right) => left.Value == right.Value;

        public static bool operator !=(PSID left, PSID right) => !(left == right);

        public bool Equals(PSID other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is PSID other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();
    }
}
