/*
 * Wraps a pointer to a writable null-terminated byte string. It converts implicitly to and from
 * byte*, and converts implicitly into PCSTR where a read-only string is expected.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly unsafe struct PSTR : IEquatable<PSTR>
    {
        public PSTR(byte* value)
        {
            Value = value;
        }

        public readonly byte* Value;

        public static implicit operator byte*(PSTR value) => value.Value;

        public static implicit operator PSTR(byte* value) => new PSTR(value);

        /// <summary>
        /// Compares pointer values, never the bytes they point to.
        /// </summary>
        public static bool operator ==(PSTR left, PSTR right) => left.Value == right.Value;

        public static bool operator !=(PSTR left, PSTR right) => !(left == right);

        public bool Equals(PSTR other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is PSTR other && Equals(other);

        public override int GetHashCode() => unchecked((int)Value);
    }
}
