/*
 * Wraps a pointer to a null-terminated UTF-16 string that native code only reads. PInvoke takes it
 * for every wide-string input, and raw char pointers and PWSTR values convert to it implicitly.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{" + nameof(DebuggerDisplay) + "}")]
    public readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
    {
        public PCWSTR(char* value)
        {
            Value = value;
        }

        public readonly char* Value;

        public static explicit operator char*(PCWSTR value) => value.Value;

        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);

        public static implicit operator PCWSTR(PWSTR value) => new PCWSTR(value.Value);

        public bool Equals(PCWSTR other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is PCWSTR other && Equals(other);

        public override int GetHashCode() => unchecked((int)this.Value);

        /// <summary>
        /// Counts chars, not bytes, before the first '\0'. A null pointer gives 0, and a count past
        /// int.MaxValue throws from the checked cast.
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
            // The string(char*) constructor finds the terminator itself, so Length is not
            // consulted here; a null pointer stays null.
            return (this.Value != null) ? new string(this.Value) : null;
        }

        private string? DebuggerDisplay => ToString();

        public ReadOnlySpan<char> AsSpan()
        {
            return (this.Value != null) ? new ReadOnlySpan<char>(this.Value, Length) : default;
        }
    }
}
