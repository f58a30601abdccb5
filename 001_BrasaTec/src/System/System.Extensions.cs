/*
 * Collects string, number, stream, version and sequence helpers as extension methods. Many string
 * helpers compare with the invariant culture ignoring case, and many return a fixed answer for
 * null input instead of throwing. The size helpers chain together: SizeStringToLong finds its
 * suffix with EndsWithI and parses the digits with ToLong, and SizeStringToMLong divides that
 * result by a million. The version helpers compare FileVersionInfo parts in major, minor, build,
 * private order, and the longer integer overloads build on the shorter ones. The methods share no
 * state, so they can be called in any order.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace System
{
    internal static class Extensions
    {
        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the string, so the same text hashed as UTF-8
        /// bytes gives a different digest.
        /// </summary>
        public static string SHA1(this string data)
        {
            return Encoding.Unicode.GetBytes(data.ToCharArray()).SHA1();
        }

        public static string SHA1(this byte[] data)
        {
            // The using declaration disposes the provider when the method returns.
            using var sha = new SHA1CryptoServiceProvider();
            var hash = sha.ComputeHash(data);

            // A SHA-1 digest is 20 bytes, and each byte becomes two lowercase hex digits, so the
            // result is always 40 characters.
            var s = new StringBuilder(40);
            foreach (var b in hash)
                s.Append(b.ToString("x2"));
            return s.ToString();
        }

        public static string GetHumanSize(this int len, int decimalplaces = 2, bool showAll = false)
        {
            return GetHumanSize((double)len, decimalplaces, showAll);
        }

        public static string GetHumanSize(this long len, int decimalplaces = 2, bool showAll = false)
        {
            return GetHumanSize((double)len, decimalplaces, showAll);
        }

        public static string GetHumanSize(this ulong len, int decimalplaces = 2, bool showAll = false)
        {
            return GetHumanSize((double)len, decimalplaces, showAll);
        }

        /// <summary>
        /// The integer overloads forward here as doubles. Example: 1536 is divided once to 1.5 with
        /// order 1, and with the default format it gives "1.5 KB".
        /// </summary>
        public static string GetHumanSize(this double len, int decimalplaces = 2, bool showAll = false)
        {
            //Convert file size to either B, KB, MB, GB or TB
            string[] sizes = { "B ", "KB", "MB", "GB", "TB" };
            int order = 0;
            // Division stops at TB, so a very large value stays in TB with a number above 1024.
            // Values below 1024, including negative ones, stay in bytes.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            // With decimalplaces 2, the format is "0.##", which drops trailing zeros, or "0.00"
            // when showAll is true, which keeps them. For example, 1.5 gives "1.5" or "1.50". Zero
            // or fewer places gives "0", which rounds to a whole number.
            var decimalformatter = decimalplaces > 0 ? "0." + "".PadRight(decimalplaces, showAll ? '0' : '#') : "0";
            return len.ToString(decimalformatter) + " " + sizes[order];
        }

        /// <summary>
        /// Integer division truncates toward zero, so 2,500,000 becomes 2 and -1,500,000 becomes
        /// -1.
        /// </summary>
        public static long LongToMLong(this long value)
        {
            return value / 1000000;
        }

        /// <summary>
        /// The suffixes use decimal powers of 1000, not 1024. The checks run in order, and only the
        /// last suffix that matches sets the multiplier. Example: "10M" matches only "M" and gives
        /// 10 * 1,000,000 = 10,000,000.
        /// </summary>
        public static long SizeStringToLong(this string sizeString)
        {
            long mul = 1;
            if (sizeString.EndsWithI("K"))
            {
                mul = 1000;
            }
            if (sizeString.EndsWithI("M"))
            {
                mul = 1000 * 1000;
            }
            if (sizeString.EndsWithI("G"))
            {
                mul = 1000 * 1000 * 1000;
            }
            if (sizeString.EndsWithI("T"))
            {
                mul = 1000L * 1000 * 1000 * 1000;
            }

            // Only the first run of digits, with an optional leading minus, is parsed. If no
            // digits are found, ToLong gets an empty string, which returns 0.
            return Regex.Match(sizeString, @"-?\d+").Value.ToLong() * mul;
        }

        public static long SizeStringToMLong(this string sizeString)
        {
            return SizeStringToLong(sizeString).LongToMLong();
        }

        /// <summary>
        /// Rewinding to position 0 makes the reader see the whole buffer, whatever the last write
        /// position was.
        /// </summary>
        public static string[] MemoryStreamToStringArray(this MemoryStream ms)
        {
            ms.Flush();
            ms.Position = 0;

            var list = new List<string>();
            // Disposing the StreamReader also closes the MemoryStream it wraps, so the caller
            // cannot read the stream again afterwards.
            using (StreamReader sr = new StreamReader(ms))
            {
                while (true)
                {
                    // ReadLine splits on \r, \n and \r\n, and returns null only at the end of the
                    // stream. A final line terminator therefore does not add an empty entry.
                    var str = sr.ReadLine();
                    if (str == null) break;
                    list.Add(str);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Rewinds the stream and reads all of it as one string. As in the array version, the
        /// stream is closed when the reader is disposed.
        /// </summary>
        public static string MemoryStreamToString(this MemoryStream ms)
        {
            ms.Flush();
            ms.Position = 0;

            using (StreamReader sr = new StreamReader(ms))
            {
                return sr.ReadToEnd();
            }

        }

        public static bool SameVersionMajorMinorBuild(this FileVersionInfo file, FileVersionInfo compareTo)
        {
            if (file.FileMajorPart == compareTo.FileMajorPart && file.FileMinorPart == compareTo.FileMinorPart && file.FileBuildPart == compareTo.FileBuildPart)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the versions part by part. A later part decides only when all earlier parts are
        /// equal, and equal versions return false.
        /// </summary>
        public static bool NewerThan(this FileVersionInfo file, FileVersionInfo compareTo)
        {
            if (file.FileMajorPart > compareTo.FileMajorPart) return true;
            if (file.FileMajorPart == compareTo.FileMajorPart && file.FileMinorPart > compareTo.FileMinorPart) return true;
            if (file.FileMajorPart == compareTo.FileMajorPart && file.FileMinorPart == compareTo.FileMinorPart && file.FileBuildPart > compareTo.FileBuildPart) return true;
            if (file.FileMajorPart == compareTo.FileMajorPart && file.FileMinorPart == compareTo.FileMinorPart && file.FileBuildPart == compareTo.FileBuildPart && file.FilePrivatePart > compareTo.FilePrivatePart) return true;

            return false;

        }

        /// <summary>
        /// Compares only major and minor. Example: a file at 2.5 compared to 3.0 returns true at
        /// the first check, while 3.1 compared to 3.0 returns false.
        /// </summary>
        public static bool OlderThan(this FileVersionInfo file, int compareToMajor, int compareToMinor)
        {
            if (file.FileMajorPart < compareToMajor) return true;
            if (file.FileMajorPart > compareToMajor) return false;
            if (file.FileMinorPart < compareToMinor) return true;
            return false;
        }

        public static bool OlderThan(this FileVersionInfo file, int compareToMajor, int compareToMinor, int compareToBuild)
        {
            // Reuses the two-part check, then looks at the build only when major and minor match
            // exactly.
            if (file.OlderThan(compareToMajor, compareToMinor)) return true;
            if (file.FileMajorPart == compareToMajor && file.FileMinorPart == compareToMinor && file.FileBuildPart < compareToBuild) return true;
            return false;
        }

        /// <summary>
        /// This is the mirror of the two-part OlderThan. Equal major and minor return false.
        /// </summary>
        public static bool NewerThan(this FileVersionInfo file, int compareToMajor, int compareToMinor)
        {
            if (file.FileMajorPart > compareToMajor) return true;
            if (file.FileMajorPart < compareToMajor) return false;
            if (file.FileMinorPart > compareToMinor) return true;
            return false;
        }

        /// <summary>
        /// Each longer overload first tries the shorter one, then breaks a tie with the next part.
        /// </summary>
        public static bool NewerThan(this FileVersionInfo file, int compareToMajor, int compareToMinor, int compareToBuild)
        {
            if (file.NewerThan(compareToMajor, compareToMinor)) return true;
            if (file.FileMajorPart == compareToMajor && file.FileMinorPart == compareToMinor && file.FileBuildPart > compareToBuild) return true;
            return false;

        }

        public static bool NewerThan(this FileVersionInfo file, int compareToMajor, int compareToMinor, int compareToBuild, int compareToPrivate)
        {
            if (file.NewerThan(compareToMajor, compareToMinor, compareToBuild)) return true;
            if (file.FileMajorPart == compareToMajor && file.FileMinorPart == compareToMinor && file.FileBuildPart == compareToBuild && file.FilePrivatePart > compareToPrivate) return true;
            return false;
        }




        /// <summary>Excludes null references</summary>
        /// <typeparam name="T">Element type reference</typeparam>
        /// <param name="sequence">Source sequence</param>
        /// <returns>Sequence without null references</returns>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> sequence)
        {
            return sequence.Where(e => e != null);
        }

        /// <summary>Excludes null references</summary>
        /// <typeparam name="T">Element type value</typeparam>
        /// <param name="sequence">Source sequence</param>
        /// <returns>Sequence without null references</returns>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> sequence) where T : struct
        {
            return from e in sequence where e != null select e.Value;
        }

        /// <summary>
        /// Keeps only elements whose ToString() gives a non-empty string. This drops null elements
        /// and values that print as empty text.
        /// </summary>
        public static IEnumerable<T> WhereNotNullString<T>(this IEnumerable<T> sequence)
        {
            return sequence.Where(e => e != null && !String.IsNullOrEmpty(e.ToString()));
        }

        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward, writing a message
        /// and stack trace block for each. The do/while reads ex.Message before any null check, so
        /// a null ex throws NullReferenceException.
        /// </summary>
        public static string ExceptionTree(this Exception ex)
        {
            var sb = new StringBuilder();
            do
            {
                sb.AppendLine("Exception: " + ex.Message);
                sb.AppendLine("Stack Trace: " + ex.StackTrace);
                sb.AppendLine();
                ex = ex.InnerException;
            } while (ex != null);

            return sb.ToString();
        }

        public static string StripToDigits(this string str)
        {
            // Char.IsDigit also accepts decimal digits from other Unicode scripts. A null string
            // makes Where throw ArgumentNullException.
            return str.Where(Char.IsDigit).Aggregate(String.Empty, (current, c) => current + c);
        }



        public static int CompareToI( this string x, string y ) {
	        if ( x == null && y == null) {
		        return 0;
	        }
	        // Null sorts before any string, so swapping the sides swaps the sign.
	        if ( x == null || y == null) {
		        return x == null ? -1 : 1;
	        }

	        return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        /// A null on either side gives false instead of an exception. The same rule holds for
        /// EndsWithI and StartsWithI below.
        /// </summary>
        public static bool ContainsI( this string x, string y ) {
            if (x == null || y == null) {
                return false;
            }
            return x.IndexOf(y, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        public static bool EndsWithI( this string x, string y ) {
            if (x == null || y == null) {
                return false;
            }
            return x.EndsWith(y, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// EqualsI, EqualsStaticI and OpEqualsI give the same result. Two nulls are equal, and one
        /// null is not equal to a string.
        /// </summary>
        public static bool EqualsI( this string x, string y ) {
	        if ( x == null && y == null) {
		        return true;
	        }
	        if ( x == null || y == null) {
		        return false;
	        }
	        return x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool EqualsStaticI( this string x, string y ) {
	        if ( x == null && y == null) {
		        return true;
	        }
	        if ( x == null || y == null) {
		        return false;
	        }
	        return string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The IndexOfI overloads return -1 for null input. A startIndex or count outside the
        /// string still throws from string.IndexOf.
        /// </summary>
        public static int IndexOfI( this string x, string y, int startIndex ) {
            if (x == null || y == null) {
                return -1;
            }
            return x.IndexOf(y, startIndex, StringComparison.InvariantCultureIgnoreCase);
        }

        public static int IndexOfI( this string x, string y, int startIndex, int count ) {
	        if ( x == null || y == null) {
		        return -1;
	        }
	        return x.IndexOf(y, startIndex, count, StringComparison.InvariantCultureIgnoreCase);
        }

        public static int IndexOfI( this string x, string y ) {
            if (x == null || y == null) {
                return -1;
            }
            return x.IndexOf(y, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True only for the text "&lt;default&gt;" in any letter case, and false for null.
        /// </summary>
        public static bool IsDefault( this string value ) {
            if (value == null) {
                return false;
            }
            return value.EqualsI("<default>");
        }

        /// <summary>
        /// double.TryParse here uses the current culture, so "1.5" or "1,5" may parse, depending on
        /// the thread culture.
        /// </summary>
        public static bool IsDouble( this string str1 ) {
            if ( str1 == null ) {
                return false;
            }
            double d;
            return double.TryParse( str1, out d );
        }

        public static bool IsInteger( this string str1 ) {
	        if ( str1 == null ) {
		        return false;
	        }
	        int i;
	        return int.TryParse( str1, out i );
        }

        /// <summary>
        /// True when the string parses as either an int or a double under the current culture.
        /// </summary>
        public static bool IsNumber( this string str1 ) {
            if ( str1 == null ) {
                return false;
            }
            return IsInteger( str1 ) || IsDouble( str1 );
        }

        public static int LastIndexOfI( this string x, string y ) {
            if ( x == null || y == null ) {
                return -1;
            }
            return x.LastIndexOf( y, StringComparison.InvariantCultureIgnoreCase );
        }

        public static bool OpEqualsI( this string x, string y ) {
            if ( x == null && y == null ) {
                return true;
            }
            if ( x == null || y == null ) {
                return false;
            }
            return string.Equals( x, y, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// This is the exact negation of OpEqualsI, including the null cases.
        /// </summary>
        public static bool OpNotEqualsI( this string x, string y ) {
            if ( x == null && y == null ) {
                return false;
            }
            if ( x == null || y == null ) {
                return true;
            }
            return !string.Equals( x, y, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Keeps floor(maxLength/2) characters from each end and joins them with "..". Example:
        /// "abcdefghij" with maxLength 5 keeps 2 characters from each end and gives "ab..ij". A
        /// null str throws on the length check.
        /// </summary>
        public static string PartialString( this string str, int maxLength ) {
            if ( str.Length <= maxLength ) {
                return str;
            }
            var start = (int)Math.Floor( maxLength / (decimal)2 );
            var s1 = str.Substring( 0, start );
            var s2Start = str.Length - start;
            var s2 = str.Substring( s2Start, start );
            return s1.Trim() + ".." + s2.Trim();
        }


        public static string ReplaceI( this string x, string y, string z ) {
            if ( z == null || y == null || x == null) {
                return x;
            }
            // The search text is escaped, so it matches literally but without regard to case. In
            // the replacement, each $n reference is rewritten to $$$n. Example: "$1" becomes
            // "$$1", which the outer Replace writes out as the literal text "$1" instead of a
            // capture group.
            return Regex.Replace(x, Regex.Escape(y), Regex.Replace(z, @"\$[0-9]+", @"$$$0"), RegexOptions.IgnoreCase);
        }


        public static bool StartsWithI( this string x, string y ) {
	        if ( x == null || y == null) {
		        return false;
	        }
	        return x.StartsWith(y, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns "" for null. It trims every trailing backslash, not just one, so "C:\\dir\\\\"
        /// becomes "C:\\dir". Forward slashes are left alone.
        /// </summary>
        public static string StripEndSlash( this string path ) {
            if ( path == null ) {
                return "";
            }
            if ( !path.EndsWith( @"\", StringComparison.InvariantCultureIgnoreCase ) ) {
                return path;
            }
            char[] charsToTrim = { '\\' };
            return path.TrimEnd( charsToTrim );
        }

        /// <summary>
        /// Only returns Letters and Digits
        /// </summary>
        public static string StripToLetterOrDigit(this string str) {
	        // Null input gives "" instead of throwing.
	        return str?.Where(Char.IsLetterOrDigit).Aggregate(string.Empty, (current, c) => current + c) ?? "";
        }

        /// <summary>
        /// Invariant version of String.ToLower()
        /// </summary>
        /// <param name="str">The String. Can be Null.</param>
        /// <returns>Lowercased version of String, or String.Empty if String is Null.</returns>
        public static string ToLowerI( this string str ) {
	        return str?.ToLower(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>
        /// Invariant version of String.ToUpper()
        /// </summary>
        /// <param name="str">The String. Can be Null.</param>
        /// <returns>Uppercased version of String, or String.Empty if String is Null.</returns>
        public static string ToUpperI( this string str ) {
	        return str?.ToUpper(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>
        /// Only "true", in any letter case, gives true. "1", "yes" and surrounding spaces all give
        /// false.
        /// </summary>
        public static bool ToBoolean( this string value ) {
	        if ( value == null || value.Length == 0) {
		        return false;
	        }
	        return value.EqualsI( "true" );
        }

        /// <summary>
        /// An unparsable or out-of-range value gives defaultValue. For example, "2147483648" is one
        /// past int.MaxValue, so it returns defaultValue.
        /// </summary>
        public static int ToInt( this string value, int defaultValue = 0 ) {
	        if ( string.IsNullOrEmpty( value ) ) {
		        return defaultValue;
	        }
	        int i;
	        return !int.TryParse( value, out i ) ? defaultValue : i;
        }

        public static long ToLong( this string value, long defaultValue = 0 ) {
	        if ( string.IsNullOrEmpty( value ) ) {
		        return defaultValue;
	        }
	        long l;
	        return !long.TryParse( value, out l ) ? defaultValue : l;
        }

        public static double ToDouble( this string value, double defaultValue = 0 ) {
	        if ( string.IsNullOrEmpty( value ) ) {
		        return defaultValue;
	        }
	        double l;
	        return !double.TryParse( value, out l ) ? defaultValue : l;
        }

        /// <summary>
        /// Returns lowercase "true" or "false", unlike bool.ToString(), which gives "True" or
        /// "False".
        /// </summary>
        public static string ToStringI( this bool value ) {
	        return ( value ) ? "true" : "false";
        }

        public static string ToStringI( this int value ) {
	        return ToStringI((long)value);
        }

        public static string ToStringI( this long value ) {
	        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

		/// <summary>
		/// Removes the whole prefix again and again, ignoring case. For example, "abABx" with "ab"
		/// becomes "x". The guard for an empty trimString is needed because StartsWith("") is
		/// always true, and the loop would never end.
		/// </summary>
		public static string TrimStart(this String target, String trimString) {
			if (string.IsNullOrEmpty(trimString)) return target;

			var result = target;
			while (result.StartsWith(trimString, StringComparison.InvariantCultureIgnoreCase)) {
				result = result.Substring(trimString.Length);
			}

			return result;
		}

		/// <summary>
		/// This is the mirror of TrimStart for the end of the string. A null target throws on the
		/// first EndsWith.
		/// </summary>
		public static string TrimEnd(this String target, String trimString) {
			if (string.IsNullOrEmpty(trimString)) return target;

			var result = target;
			while (result.EndsWith(trimString, StringComparison.InvariantCultureIgnoreCase)) {
				result = result.Substring(0, result.Length - trimString.Length);
			}

			return result;
		}

		/// <summary>
		/// Each character in trimChars is trimmed on its own, not as a sequence. An empty trimChars
		/// gives an empty array, and TrimStart then removes leading whitespace instead.
		/// </summary>
		public static string TrimStartAny(this String target, String trimChars) {
			return target.TrimStart(trimChars.ToCharArray());
		}

		/// <summary>
		/// As in TrimStartAny, an empty trimChars makes TrimEnd remove trailing whitespace.
		/// </summary>
		public static string TrimEndAny(this String target, String trimChars) {
			return target.TrimEnd(trimChars.ToCharArray());
		}
    }
}
