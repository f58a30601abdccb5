/*
 * Wraps a 32-bit NT status code as its own type with value equality, lossless int and uint
 * conversions, and a severity taken from the top two bits. PInvoke returns it from the LSA calls
 * and NtQueryInformationProcess.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{" + nameof(Value) + "}")]
    public readonly struct NTSTATUS : IEquatable<NTSTATUS>
    {
        /// <summary>
        /// The numbers match the two-bit severity field, so SeverityCode can cast the shifted bits
        /// straight to this enum.
        /// </summary>
        public enum Severity
        {
            Success = 0,
            Informational = 1,
            Warning = 2,
            Error = 3,
        }

        public readonly int Value;

        public NTSTATUS(int value)
        {
            Value = value;
        }

        public static implicit operator int(NTSTATUS value) => value.Value;

        public static explicit operator NTSTATUS(int value) => new NTSTATUS(value);

        public static bool operator ==(NTSTATUS left, NTSTATUS right) => left.Value == right.Value;

        public static bool operator !=(NTSTATUS left, NTSTATUS right) => !(left == right);

        public bool Equals(NTSTATUS other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is NTSTATUS other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public static implicit operator uint(NTSTATUS value) => unchecked((uint)value.Value);

        public static explicit operator NTSTATUS(uint value) => new NTSTATUS(unchecked((int)value));

        /// <summary>
        /// The int is widened before masking, so only bits 30 and 31 survive. A value whose hex
        /// form begins with C yields 3, Error, and one beginning with 8 yields 2, Warning.
        /// </summary>
        public Severity SeverityCode => (Severity)((Value & 0xC0000000) >>> 30);
    }
}
