/*
 * Wraps a pointer to a null-terminated byte string that native code only reads. It measures the
 * string by scanning for the terminator and decodes it as UTF-8 on request. A PSTR converts to it
 * implicitly, and PInvoke passes it to GetProcAddress.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
    public readonly unsafe struct PCSTR : IEquatable<PCSTR>
    {
        public PCSTR(byte* value)
        {
            Value = value;
        }

        public readonly byte* Value;

        public static implicit operator byte*(PCSTR value) => value.Value;

        public static explicit operator PCSTR(byte* value) => new PCSTR(value);

        public static implicit operator PCSTR(PSTR value) => new PCSTR(value.Value);

        public bool Equals(PCSTR other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is PCSTR other && Equals(other);

        public override int GetHashCode() => unchecked((int)this.Value);

        /// <summary>
        /// Counts bytes before the first zero byte, so "abc" followed by a terminator gives 3. A
        /// null pointer gives 0, and a count above int.MaxValue throws OverflowException from the
        /// checked cast.
        /// </summary>
        public int Length
        {
            get
            {
                var span = Value;

                if (span != null)
                {
                    while (*span != '\0')
                    {
                        ++span;
                    }
                }

                return checked((int)(span - Value));
            }
        }

        public override string? ToString()
        {
            // A null pointer gives null rather than an empty string, so the two cases stay apart.
            return (this.Value != null) ? new string((sbyte*)this.Value, 0, Length, Encoding.UTF8) : null;
        }

        private string? DebuggerDisplay => ToString();

        public ReadOnlySpan<byte> AsSpan()
        {
            // The span excludes the terminator, and a null pointer yields an empty span.
            return (this.Value != null) ? new ReadOnlySpan<byte>(this.Value, Length) : default;
        }
    }
}
