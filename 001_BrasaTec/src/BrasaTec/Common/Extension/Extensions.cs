/*
 * Collects extension helpers for gzip compression, number and size-string parsing, hex hashing,
 * case-insensitive string tests, file and path access, file-version comparison and XML loading.
 * Most helpers are independent. Shared state is limited to the hex lookup table used by
 * GetChecksum and the bounded regex cache used by ReplaceI. Several helpers build on one another:
 * size parsing chains SizeStringToLong into SizeLongToLong, GetMemoryMinimum relies on
 * ConvertMemoryStringToLong and ToInt, and both file and Base64 XML loading go through
 * LoadXmlStream, which probes the declared encoding with GetXmlDocumentEncoding before the real
 * parse. File helpers mostly catch errors and report null or false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using File = System.IO.File;

namespace BrasaTec.Common.Extension
{
	public static class Extensions
	{
		/// <summary>
		/// Lookup table indexed by a 4-bit value from 0 to 15, so GetChecksum can emit each hash
		/// byte as two lowercase hex characters without any formatting calls.
		/// </summary>
		internal static readonly char[] HexLowerChars = "0123456789abcdef".ToCharArray();
		/// <summary>
		/// Upper bound on cached regexes in ReplaceI. Once the cache holds this many patterns, each
		/// new pattern is built per call and not stored, so memory stays bounded however many
		/// distinct search strings are used.
		/// </summary>
		internal const int MaxReplaceIRegexCacheSize = 256;
		/// <summary>
		/// Keyed by the exact search string, so the key is case-sensitive, and holds a
		/// case-insensitive compiled regex for that literal. It is shared across threads and read
		/// without a lock on the fast path.
		/// </summary>
		internal static readonly ConcurrentDictionary<string, Regex> ReplaceIRegexCache = new ConcurrentDictionary<string, Regex>();
		/// <summary>
		/// Serialises the count check and the add in ReplaceI, so two threads cannot both pass the
		/// size test and overshoot the limit, and a pattern is compiled only once.
		/// </summary>
		internal static readonly object ReplaceIRegexCacheLock = new object();

		/// <summary>
		/// Wraps the array in a MemoryStream and delegates to the Stream overload, so both entry
		/// points give identical output.
		/// </summary>
		public static byte[] DoGzip( this byte[] data, CompressionLevel compressionLevel )
		{
			using (var ms = new MemoryStream(data))
				return ms.DoGzip(compressionLevel);
		}

		/// <summary>
		/// Compresses from the stream's current position to its end. A caller that has already read
		/// the stream must rewind it first.
		/// </summary>
		public static byte[] DoGzip( this Stream msi, CompressionLevel compressionLevel )
		{
			using (var msResult = new MemoryStream())
			{
				// The GZipStream is disposed before msResult is read because disposal writes the
				// final compressed block and trailer. Disposing it also closes msResult, but
				// MemoryStream.ToArray still works on a closed stream.
				using (var gZipStream = new GZipStream(msResult, compressionLevel))
				{
					msi.CopyTo(gZipStream);
					gZipStream.Flush();
				}

				// Goes through ToGzipArray so that a zero-length result is replaced by a fixed
				// payload rather than returned empty.
				return ToGzipArray(msResult);
			}
		}

		/// <summary>
		/// ToArray returns the whole buffer regardless of Position. Only a zero-length buffer is
		/// swapped for CreateEmptyGzipPayload.
		/// </summary>
		internal static byte[] ToGzipArray( MemoryStream stream )
		{
			var data = stream.ToArray();
			return 0 == data.Length ? CreateEmptyGzipPayload() : data;
		}

		/// <summary>
		/// Builds a new array on every call, so a caller may modify the returned bytes without
		/// affecting later calls.
		/// </summary>
		internal static byte[] CreateEmptyGzipPayload()
		{
			return new byte[] { 0x1F, 0x8B, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03, 0x03, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		}

		/// <summary>
		/// Decompresses the whole array. Malformed input surfaces as an exception from GZipStream,
		/// because nothing here catches it.
		/// </summary>
		public static byte[] DoUnGzip( this byte[] bytes )
		{
			using (var ms = new MemoryStream(bytes))
				return ms.DoUnGzip();
		}

		/// <summary>
		/// Reads compressed data from the stream's current position. The GZipStream is not created
		/// with leaveOpen, so disposing it also closes msi and the caller's stream cannot be used
		/// afterwards.
		/// </summary>
		public static byte[] DoUnGzip( this Stream msi )
		{
			using (var msResult = new MemoryStream())
			{
				using (var gZipStream = new GZipStream(msi, CompressionMode.Decompress))
					gZipStream.CopyTo(msResult);

				return msResult.ToArray();
			}
		}

		/// <summary>
		/// Uses the TypeDescriptor converter for the static type T, not for the runtime type.
		/// Formatting is invariant, so a double 1.5 becomes "1.5" on any machine.
		/// </summary>
		public static string ConvertToInvariantString<T>( this T value )
		{
			return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
		}

		/// <summary>
		/// Inverse of ConvertToInvariantString. Parse failures from the converter are not caught.
		/// </summary>
		public static T ConvertFromInvariantString<T>( this string value )
		{
			return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
		}

		/// <summary>
		/// Converts through IConvertible with the invariant culture, so "3.5" becomes 3.5 for
		/// double whatever the current culture is.
		/// </summary>
		public static T ChangeType<T>( this string value )
		{
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Round-trips the text through a US-ASCII encoding whose encoder fallback is an empty
		/// string, so non-ASCII characters are dropped rather than replaced: "café" becomes "caf".
		/// Any failure returns the input unchanged, including the exception that a null input
		/// raises.
		/// </summary>
		public static string ToAscii( this string dirty )
		{
			try
			{
				// The decoder fallback throws, but it only ever sees bytes that this encoder just
				// produced, and those are all 7-bit ASCII.
				var asciiEncoding = Encoding.GetEncoding("us-ascii", new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback());
				return asciiEncoding.GetString(asciiEncoding.GetBytes(dirty));
			}
			catch
			{
				return dirty;
			}
		}

		/// <summary>
		/// Writes one "key, value" entry per line, ending each with '\n' and not
		/// Environment.NewLine. Entries come out in Hashtable enumeration order, which is not
		/// insertion order.
		/// </summary>
		public static string HashtableToString( this Hashtable table )
		{
			var stringBuilder = new StringBuilder();
			var tableEnumerator = table.GetEnumerator();
			while (tableEnumerator.MoveNext())
			{
				stringBuilder.Append(tableEnumerator.Key);
				stringBuilder.Append(", ");
				stringBuilder.Append(tableEnumerator.Value);
				stringBuilder.Append('\n');
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Widens to double and defers to the double overload, so all the integer overloads share
		/// one formatting path.
		/// </summary>
		public static string GetHumanSize( this int len, int decimalPlaces = 2, bool showAll = false )
		{
			return GetHumanSize((double)len, decimalPlaces, showAll);
		}

		public static string GetHumanSize( this long len, int decimalPlaces = 2, bool showAll = false )
		{
			return GetHumanSize((double)len, decimalPlaces, showAll);
		}

		public static string GetHumanSize( this ulong len, int decimalPlaces = 2, bool showAll = false )
		{
			return GetHumanSize((double)len, decimalPlaces, showAll);
		}

		/// <summary>
		/// Divides by 1024 until the value drops below 1024 or reaches TB. For example, 1536 gives
		/// order 1 and the value 1.5, which prints as "1.5 KB".
		/// </summary>
		public static string GetHumanSize( this double len, int decimalPlaces = 2, bool showAll = false )
		{
			// The byte unit carries a trailing space so that it is two characters wide like the
			// other units.
			string[] sizes = { "B ", "KB", "MB", "GB", "TB" };
			int order = 0;
			// Values of 1024 TB or more stay in TB, so 2^50 bytes prints as "1024 TB".
			while (len >= 1024 && order + 1 < sizes.Length)
			{
				++order;
				len = len / 1024;
			}

			// With decimalPlaces 2 the format is "0.##", which drops trailing zeros, or "0.00"
			// when showAll is set. A zero or negative count gives whole numbers. ToString uses the
			// current culture, so the decimal separator varies.
			string formatString = ( decimalPlaces > 0 ) ? "0." + "".PadRight(decimalPlaces, showAll ? '0' : '#') : "0";
			return len.ToString(formatString) + " " + sizes[order];
		}

		/// <summary>
		/// Converts a byte count into whole units named by target, with K, M, G or T matched
		/// case-insensitively. Integer division truncates, so 1600000 with "M" gives 1. Any other
		/// target, including null, keeps the divisor at 1.
		/// </summary>
		public static long SizeLongToLong( this long value, string target )
		{
			long size = 1;
			if (EqualsI(target, "K"))
				size = 1024;

			if (EqualsI(target, "M"))
				size = 1048576;

			if (EqualsI(target, "G"))
				size = 1073741824;

			if (EqualsI(target, "T"))
				size = 1099511627776;

			return value / size;
		}

		/// <summary>
		/// Binary multiples: the suffix picks the multiplier, and the first run of digits, with an
		/// optional leading minus, is the number. "2G" gives 2 × 1073741824 = 2147483648. Null is
		/// treated as empty, and text without digits gives 0.
		/// </summary>
		public static long SizeStringToLong( this string sizeString )
		{
			sizeString = sizeString?.Trim() ?? string.Empty;
			long size = 1;
			if (EndsWithI(sizeString, "K"))
				size = 1024;

			if (EndsWithI(sizeString, "M"))
				size = 1048576;

			if (EndsWithI(sizeString, "G"))
				size = 1073741824;

			if (EndsWithI(sizeString, "T"))
				size = 1099511627776;

			// Only the first digit run counts, so "1.5G" reads as 1 and gives 1073741824. A digit
			// run too long for a long makes ToLong return 0.
			return ToLong(Regex.Match(sizeString, @"-?\d+").Value, default(long)) * size;
		}

		/// <summary>
		/// Same parsing as SizeStringToLong but with decimal multiples, so "2G" gives 2000000000.
		/// </summary>
		public static long SizeString1000ToLong( this string sizeString )
		{
			sizeString = sizeString?.Trim() ?? string.Empty;
			long size = 1;
			if (EndsWithI(sizeString, "K"))
				size = 1000;

			if (EndsWithI(sizeString, "M"))
				size = 1000000;

			if (EndsWithI(sizeString, "G"))
				size = 1000000000;

			if (EndsWithI(sizeString, "T"))
				size = 1000000000000;

			return ToLong(Regex.Match(sizeString, @"-?\d+").Value, default(long)) * size;
		}

		/// <summary>
		/// Normalises to whole binary megabytes. "1536K" becomes 1572864 bytes, and truncating
		/// division by 1048576 then gives 1.
		/// </summary>
		public static long SizeStringToMLong( this string sizeString )
		{
			long size = SizeStringToLong(sizeString);
			return size.SizeLongToLong("M");
		}

		/// <summary>
		/// Splits on commas and returns the third field as an integer when there are at least three
		/// fields, so "a,b,8080" gives 8080. A non-integer third field gives 0 through ToInt, fewer
		/// fields give defaultValue, and a null value throws in Split.
		/// </summary>
		public static int ConvertNetworkStringToPort( this string value, int defaultValue )
		{
			int port = defaultValue;
			string[] parts = value.Split(',');
			if (3 <= parts.Length)
				return parts[ 2 ].ToInt();

			return port;
		}

		/// <summary>
		/// Returns the fourth comma-separated field, or an empty string when there are fewer than
		/// four.
		/// </summary>
		public static string ConvertNetworkStringExtra( this string value )
		{
			string[] parts = value.Split(',');
			return (parts.Length < 4) ? "" : parts[ 3 ];
		}

		/// <summary>
		/// Clamps from below: 5 with defaultValue 10 gives 10, and 15 gives 15.
		/// </summary>
		public static int IntMinimum( this int value, int defaultValue )
		{
			return (value < defaultValue) ? defaultValue : value;
		}

		/// <summary>
		/// Both strings are parsed with decimal suffixes. value is kept only when it parses to a
		/// positive amount at least as large as the minimum, so "512M" against "1G" returns "1G".
		/// Unparsable text parses to -1 and also falls back to minimumValue.
		/// </summary>
		public static string GetMemoryMinimum( this string value, string minimumValue )
		{
			double intValue = value.ConvertMemoryStringToLong(-1);
			double intMinimumValue = minimumValue.ConvertMemoryStringToLong(-1);
			if ((intValue < intMinimumValue) || (0 >= intValue))
				return minimumValue;

			return value;
		}

		/// <summary>
		/// Accepts an integer with an optional K, M or G suffix in decimal multiples, so "4G" gives
		/// 4000000000. Null, blank and unparsable strings return defaultValue.
		/// </summary>
		public static long ConvertMemoryStringToLong( this string value, int defaultValue = -1 )
		{
			long size = 1;
			string workingValue = value?.Trim();
			if (string.IsNullOrEmpty(workingValue))
				return defaultValue;

			// A string ends with only one character, so at most one of the three suffix tests can
			// match and their order does not matter.
			if (workingValue.EndsWith("G", StringComparison.InvariantCultureIgnoreCase))
				size = 1000000000;

			if (workingValue.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
				size = 1000000;

			if (workingValue.EndsWith("K", StringComparison.InvariantCultureIgnoreCase))
				size = 1000;

			// Drops the one-character suffix so the remaining text can be parsed as an int.
			string numericValue = workingValue;
			if (workingValue.EndsWith("G", StringComparison.InvariantCultureIgnoreCase)
			    || workingValue.EndsWith("M", StringComparison.InvariantCultureIgnoreCase)
			    || workingValue.EndsWith("K", StringComparison.InvariantCultureIgnoreCase))
				numericValue = workingValue.Substring(0, workingValue.Length - 1);

			// The number must fit in an int before scaling. Because size is long, the product is
			// computed as a long, so "3G" gives 3000000000. A literal "-1" cannot be told apart
			// from a parse failure and maps to defaultValue.
			int intValue = ToInt(numericValue, -1);
			return (-1 == intValue) ? defaultValue : intValue * size;
		}

		/// <summary>
		/// Hashes the UTF-16 little-endian bytes of the string (Encoding.Unicode), so the digest
		/// differs from a hash of its UTF-8 bytes. The result is lowercase hex.
		/// </summary>
		[Obsolete("SHA-1 is cryptographically weak. Use SHA256String() or SHA512String() for security-sensitive applications.")]
		public static string SHA1String( this string data )
		{
			byte[] dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
			return dataBytes.SHA1();
		}

		/// <summary>
		/// Uses the same UTF-16 encoding as SHA1String and yields 64 lowercase hex characters.
		/// </summary>
		public static string SHA256String( this string data )
		{
			byte[] dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
			return dataBytes.SHA256();
		}

		/// <summary>
		/// Yields 128 hex characters from the 64-byte SHA-512 digest of the UTF-16 bytes.
		/// </summary>
		public static string SHA512String( this string data )
		{
			byte[] dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
			return dataBytes.SHA512();
		}

		/// <summary>
		/// Each call creates and disposes its own algorithm instance, so concurrent calls share no
		/// hash state. The whole array is hashed.
		/// </summary>
		[Obsolete("SHA-1 is cryptographically weak. Use SHA256() or SHA512() for security-sensitive applications.")]
		public static string SHA1( this byte[] data )
		{
			using (var sha1 = System.Security.Cryptography.SHA1.Create())
			{
				return sha1.GetChecksum(data, 0, data.Length);
			}
		}

		public static string SHA256( this byte[] data )
		{
			using (var sha256 = System.Security.Cryptography.SHA256.Create())
			{
				return sha256.GetChecksum(data, 0, data.Length);
			}
		}

		public static string SHA512( this byte[] data )
		{
			using (var sha512 = System.Security.Cryptography.SHA512.Create())
			{
				return sha512.GetChecksum(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Resets the algorithm, hashes count bytes from offset as one final block, and then
		/// hex-encodes the digest. Each byte b becomes HexLowerChars[b &gt;&gt; 4] followed by
		/// HexLowerChars[b &amp; 0xF], so 0xA7 gives "a7". The caller owns hashAlgorithm and
		/// disposes it.
		/// </summary>
		public static string GetChecksum( this System.Security.Cryptography.HashAlgorithm hashAlgorithm, byte[] data, int offset, int count )
		{
			// Initialize makes a reused instance start a fresh digest instead of continuing from
			// earlier state.
			hashAlgorithm.Initialize();
			hashAlgorithm.TransformFinalBlock(data, offset, count);
			// Hash is read only after TransformFinalBlock. The empty-array fallback gives an empty
			// string instead of throwing.
			byte[] hash = hashAlgorithm.Hash ?? new byte[0];
			var chars = new char[ hash.Length * 2 ];
			for (int i = 0; i < hash.Length; i++)
			{
				byte b = hash[ i ];
				chars[ i * 2 ] = HexLowerChars[ b >> 4 ];
				chars[ i * 2 + 1 ] = HexLowerChars[ b & 0xF ];
			}

			return new string(chars);
		}

		// list.Contains replacement with string.Equals overload for when different casing is ok
		[Obsolete("Use list.Contains(match, StringComparer.OrdinalIgnoreCase)")]
		public static bool ContainsX( this List<string> list, string value, bool ignoreCase = false )
		{
			// With ignoreCase, an ordinal case-insensitive scan lets "ABC" match "abc". That
			// branch calls Equals on each element, so the list must not contain null entries.
			return
				ignoreCase
				        ? list.Any(s => s.Equals(value, StringComparison.OrdinalIgnoreCase)) // ignore case
				        : list.Contains(value); // honor case
		}

		/// <summary>
		/// Each element is boxed for the null test, so reference types and nullable value types are
		/// both filtered, while non-nullable structs always pass.
		/// </summary>
		public static IEnumerable<T> WhereNotNull<T>( this IEnumerable<T> sequence )
		{
			return sequence.Where(e => (null != (object)e));
		}

		/// <summary>
		/// Unwraps nullable values, so {1, null, 3} yields the plain ints 1 and 3.
		/// </summary>
		public static IEnumerable<T> WhereNotNull<T>( this IEnumerable<T?> sequence ) where T : struct => sequence.Where(e => e.HasValue).Select(e => e.GetValueOrDefault());

		/// <summary>
		/// An element is kept only when it is non-null and its ToString text is non-empty.
		/// </summary>
		public static IEnumerable<T> WhereNotNullString<T>( this IEnumerable<T> sequence )
		{
			// for strings like NULL or ''
			return sequence.Where(e => (null != (object)e) && !string.IsNullOrEmpty(e.ToString()));
		}

		/// <summary>
		/// Walks the InnerException chain from the outermost exception inward, writing each one's
		/// message, throw location and stack trace, with a blank line between them. A null
		/// exception gives an empty string.
		/// </summary>
		public static string ExceptionTree( this Exception ex )
		{
			if (null == ex)
				return "";

			var result = new StringBuilder(256);
			do
			{
				result.AppendLine("Exception: " + ex.Message);
				result.AppendLine("At: " + GetStackTraceInfo(ex));
				result.AppendLine("Stack Trace: " + ex.StackTrace);
				result.AppendLine();
				ex = ex.InnerException;
			}
			while (null != ex);

			return result.ToString();
		}

		/// <summary>
		/// Reports file, declaring type, line and column from the exception's first stack frame,
		/// with file information requested. The result is empty when there is no frame or no type.
		/// Line and column are 0 when debug symbols are missing.
		/// </summary>
		public static string GetStackTraceInfo( Exception exception )
		{
			string result = "";
			// Frame 0 is where the exception was thrown. An exception that was never thrown has no
			// frames, and the null-conditional chain then leaves stackFrame null.
			var stackFrame = new StackTrace(exception, true)?.GetFrame(0);
			var type = stackFrame?.GetMethod()?.ReflectedType;
			if ((null != stackFrame) && (null != type))
			{
				int columnNumber = stackFrame.GetFileColumnNumber();
				int lineNumber = stackFrame.GetFileLineNumber();
				// The reported "method" is the full name of the type that declares the method, not
				// the method's own name.
				string methodName = type.FullName;
				string fileName = stackFrame.GetFileName() ?? string.Empty;
				// A file path under this fixed prefix is cut to its remainder, with leading
				// separators removed.
				const string KnownPrefix = @"S:\GitLab\CSharp";
				if (fileName.StartsWith(KnownPrefix, StringComparison.OrdinalIgnoreCase))
				{
					fileName = fileName.Substring(KnownPrefix.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				}

				result = $"{fileName} {methodName} line: {lineNumber} col: {columnNumber}";
			}

			return result;
		}

		/// <summary>
		/// Splits only on "\r\n", so a lone "\n" stays inside the pieces. Empty entries are dropped
		/// by default, and null or empty input gives an empty array.
		/// </summary>
		public static string[] SplitLines( this string input, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries )
		{
			return string.IsNullOrEmpty(input) ? new string[ 0 ] : input.Split(new[] { "\r\n" }, options);
		}

		public static string[] SplitPipes( this string input, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries )
		{
			return string.IsNullOrEmpty(input) ? new string[ 0 ] : input.Split(new[] { "|" }, options);
		}

		/// <summary>
		/// Generalises SplitLines and SplitPipes to any set of separators, with the same rules for
		/// empty input and empty entries.
		/// </summary>
		public static string[] SplitSeparator( this string input, string[] separator, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries )
		{
			// splitting config file lines
			return string.IsNullOrEmpty(input) ? new string[ 0 ] : input.Split(separator, options);
		}

		/// <summary>
		/// True only when every bit of flag is set, so ReadOnly|Hidden needs both bits. A zero flag
		/// is always true.
		/// </summary>
		public static bool HasFileAttribute( this FileAttributes fa, FileAttributes flag )
		{
			return (fa & flag) == flag;
		}

		/// <summary>
		/// Lists each public property of the exception's runtime type as "Name = value", one per
		/// line, using "\r\n". A getter that throws propagates out of this method.
		/// </summary>
		public static string GetExceptionDetails( this Exception exception )
		{
			var properties = from property in exception.GetType().GetProperties()
			                 let value = property.GetValue(exception, null)
			                 select new { Name = property.Name, Value = value };
			var details = from x in properties select x.Name + " = " + ( x.Value?.ToString() ?? string.Empty );
			return string.Join("\r\n", details.ToArray());
		}

		/// <summary>
		/// Returns the member's DescriptionAttribute text. It returns null when the value matches
		/// no named member, such as a combined flags value, or when the member has no attribute.
		/// </summary>
		public static string GetDescription( this Enum value )
		{
			var type = value.GetType();
			string name = Enum.GetName(type, value);
			if (null == name)
				return null;

			var field = type.GetField(name);
			if (null == field)
				return null;

			var attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
			return attribute?.Description;
		}

		/// <summary>
		/// Writes a header row of column names, then one line per DataRow. Every field is quoted
		/// and embedded quotes are doubled, so a"b becomes "a""b". A table with no columns returns
		/// an empty string.
		/// </summary>
		public static string ToCsv( this DataTable dataTable )
		{
			var sb = new StringBuilder();
			if (0 == dataTable.Columns.Count)
				return string.Empty;

			foreach (var column in dataTable.Columns)
			{
				if (null == column)
					sb.Append(",");
				else
					sb.Append("\"" + ( column.ToString() ?? string.Empty ).Replace("\"", "\"\"") + "\",");
			}

			// Turns the header's trailing comma into a newline. The Columns.Count check guarantees
			// that at least one field, and so a comma, was written.
			sb.Replace(",", Environment.NewLine, sb.Length - 1, 1);
			foreach (var row in dataTable.Rows)
			{
				// DBNull values are not null, so they are written as quoted empty strings through
				// DBNull's ToString.
				foreach (var item in ((DataRow)row).ItemArray)
				{
					if (null == item)
						sb.Append(",");
					else
						sb.Append("\"" + ( item.ToString() ?? string.Empty ).Replace("\"", "\"\"") + "\",");
				}

				// Every row ends in a comma, because the table has columns and both branches
				// append one, so this replaces that comma with the line break.
				sb.Replace(",", Environment.NewLine, sb.Length - 1, 1);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns null both for a null value and for a value that matches no named member of T. A
		/// non-enum T makes Enum.GetName throw.
		/// </summary>
		public static string ToEnumName<T>( this T e )
		{
			return (null != (object)e) ? Enum.GetName(typeof(T), e) : null;
		}

		/// <summary>
		/// Scans the member names linearly and case-insensitively. A null name never matches,
		/// because EqualsI is false when only one side is null.
		/// </summary>
		public static bool EnumContainsName<T>( this string name )
		{
			var names = Enum.GetNames(typeof(T));
			foreach (string n in names)
			{
				if (n.EqualsI(name))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Maps between enum types by member name, not by numeric value. The T1 value's text is
		/// parsed case-insensitively as T2, so the members must share names. A name that T2 lacks
		/// makes Enum.Parse throw.
		/// </summary>
		public static T2 ConvertEnumToEnum<T1, T2>( this T1 obj )
		{
			// NOTE: Return type def can't be inferred by parameters, must be manually specified
			var t1Type = typeof(T1);
			var t2Type = typeof(T2);
			if (!t1Type.IsEnum)
				throw new ArgumentException("T1 must be an enumerated type");

			if (!t2Type.IsEnum)
				throw new ArgumentException("T2 must be an enumerated type");

			return (T2)Enum.Parse(t2Type, string.Format("{0}", obj).Trim(), true);
		}

		/// <summary>
		/// Like ConvertEnumToEnum, but T1 may be any type whose text names a T2 member or is
		/// numeric, such as the string "Red" or the int 2.
		/// </summary>
		public static T2 ConvertToStringToEnum<T1, T2>( this T1 obj )
		{
			var t2Type = typeof(T2);
			if (!t2Type.IsEnum)
				throw new ArgumentException("T2 must be an enumerated type");

			return (T2)Enum.Parse(t2Type, string.Format("{0}", obj).Trim(), true);
		}

		/// <summary>
		/// Null becomes empty text, which Enum.Parse rejects with an exception.
		/// </summary>
		public static T ConvertStringToEnum<T>( this string obj )
		{
			var t1Type = typeof(T);
			if (!t1Type.IsEnum)
				throw new ArgumentException("T2 must be an enumerated type");

			return (T)Enum.Parse(t1Type, ( obj ?? "" ).Trim(), true);
		}

		/// <summary>
		/// Resolves both paths against the current directory and compares them case-insensitively,
		/// so a relative and an absolute spelling of the same path match. Any path error gives
		/// false.
		/// </summary>
		public static bool FilePathIsDefault( this string filePath, string defaultFilePath )
		{
			try
			{
				// NOTE: for relative paths
				string fileAbsolutePath = System.IO.Path.GetFullPath(filePath);
				string defaultAbsolutePath = System.IO.Path.GetFullPath(defaultFilePath);
				return string.Equals(fileAbsolutePath, defaultAbsolutePath, StringComparison.InvariantCultureIgnoreCase);
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Keeps only the file name with its new extension and drops the directory, so "dir/a.txt"
		/// with ".log" gives "a.log". Errors give null.
		/// </summary>
		public static string ChangeFileNameExtension( this string path, string newExtension )
		{
			try
			{
				return Path.ChangeExtension(Path.GetFileName(path), newExtension);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Keeps the directory part. A null newExtension removes the extension.
		/// </summary>
		public static string ChangeFilePathExtension( this string path, string newExtension )
		{
			try
			{
				return Path.ChangeExtension(path, newExtension);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// The extension includes its leading dot, as in ".txt". Errors from invalid input give
		/// null.
		/// </summary>
		public static string GetExtension( this string path )
		{
			try
			{
				return Path.GetExtension(path);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// True when the path names an existing file or an existing directory.
		/// </summary>
		public static bool Exists( this string path )
		{
			return path.CheckExistsFile() || path.CheckExistsDirectory();
		}

		public static bool CheckExistsFile( this string path )
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path);
		}

		/// <summary>
		/// Building a DirectoryInfo can throw for a malformed path, which is why this check needs a
		/// catch.
		/// </summary>
		public static bool CheckExistsDirectory( this string path )
		{
			try
			{
				if (!string.IsNullOrEmpty(path))
					return new DirectoryInfo(path).Exists;
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Errors from Path on invalid input become null, so callers must handle null as well as an
		/// empty string.
		/// </summary>
		public static string GetFileName( this string path )
		{
			try
			{
				return Path.GetFileName(path);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		public static string GetFileNameWithoutExtension( this string path )
		{
			try
			{
				return Path.GetFileNameWithoutExtension(path);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Returns true when the file is absent or was deleted. A read-only attribute is cleared
		/// first, because File.Delete refuses read-only files. Only IO and access errors become
		/// false.
		/// </summary>
		public static bool DeleteFile( this string path )
		{
			if (!File.Exists(path))
				return true;

			try
			{
				var attributes = File.GetAttributes(path);
				if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					attributes = attributes & ~FileAttributes.ReadOnly;
					File.SetAttributes(path, attributes);
				}

				File.Delete(path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Combines the two parts, then passes the result to CleanPath, which expands it only if it
		/// exists on disk.
		/// </summary>
		public static string GetChildPath( this string directoryPath, string childFilename )
		{
			return Path.Combine(directoryPath, childFilename).CleanPath();
		}

		/// <summary>
		/// Returns the absolute path for an existing file or directory and the input unchanged
		/// otherwise, so a relative path that names nothing stays relative.
		/// </summary>
		public static string CleanPath( this string path )
		{
			if (path.CheckExistsFile())
				return new FileInfo(path).FullName;

			if (path.CheckExistsDirectory())
				return new DirectoryInfo(path).FullName;

			return path;
		}

		/// <summary>
		/// Works on the path text without touching disk. A root path has no parent and gives an
		/// empty string.
		/// </summary>
		public static string GetParentDirectory( this string path )
		{
			var info = new DirectoryInfo(path);
			return info.Parent?.FullName ?? string.Empty;
		}

		/// <summary>
		/// Creates an empty file only when none exists. An existing file, or any error, gives
		/// false. The handle from File.Create is closed before the method returns.
		/// </summary>
		public static bool CreateFile( this string path )
		{
			try
			{
				if (!File.Exists(path))
				{
					using (File.Create(path))
						if (File.Exists(path))
							return true;
				}
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Directory.CreateDirectory also creates missing parents and succeeds when the directory
		/// already exists, so an existing directory returns true.
		/// </summary>
		public static bool CreateDirectory( this string path )
		{
			try
			{
				if (Directory.CreateDirectory(path).Exists)
					return true;
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// FileShare.ReadWrite lets the file be read while another handle has it open for writing.
		/// A missing file or any failure gives null.
		/// </summary>
		public static byte[] FileContentsAsBytes( this string path )
		{
			try
			{
				if (!File.Exists(path))
					return null;

				using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					return file.ToBytes();
				}
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// In UTF-8 mode a byte order mark, if present, overrides the default, and invalid bytes
		/// are replaced rather than rejected. Otherwise the file is read as ASCII, where bytes
		/// above 127 decode as '?'.
		/// </summary>
		public static string FileContentsAsString( this string path, bool utf8 = true )
		{
			try
			{
				if (!File.Exists(path))
					return null;

				if (utf8)
				{
					using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (var tr = new StreamReader(file, new UTF8Encoding(false, false), true))
						return tr.ReadToEnd();
				}

				return File.ReadAllText(path, Encoding.ASCII);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Reads line by line while Peek reports more data, so a final line ending adds no empty
		/// entry. UTF-8 mode returns a List and ASCII mode an array. A missing file or an error
		/// gives null.
		/// </summary>
		public static IEnumerable<string> FileContentsAsStrings( this string path, bool utf8 = true )
		{
			try
			{
				if (!File.Exists(path))
					return null;

				if (utf8)
				{
					using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (var tr = new StreamReader(file, new UTF8Encoding(false, false), true))
					{
						var list = new List<string>();
						while (0 <= tr.Peek())
						{
							list.Add(tr.ReadLine());
						}

						return list;
					}
				}

				return File.ReadAllLines(path, Encoding.ASCII);
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Creates or overwrites the file. Any failure, including null contents, returns false.
		/// </summary>
		public static bool FileWriteBytes( this string path, byte[] contents )
		{
			try
			{
				File.WriteAllBytes(path, contents);
				return true;
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Each line, including the last, is followed by a newline, and File.WriteAllLines' default
		/// UTF-8 encoding is used.
		/// </summary>
		public static bool FileWriteLines( this string path, string[] contents )
		{
			try
			{
				File.WriteAllLines(path, contents);
				return true;
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Null contents are rejected up front, so the method returns false instead of writing an
		/// empty file.
		/// </summary>
		public static bool FileWriteText( this string path, string contents )
		{
			if (null == contents)
				return false;

			try
			{
				File.WriteAllText(path, contents);
				return true;
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return false;
		}

		// http://stackoverflow.com/questions/489258/linq-distinct-on-a-particular-property?rq=1
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>
			(
				this IEnumerable<TSource> source,
				Func<TSource, TKey> keySelector
			)
		{
			// A null comparer makes the HashSet use the default equality comparer for TKey.
			return DistinctBy(source, keySelector, null);
		}

		// http://stackoverflow.com/questions/489258/linq-distinct-on-a-particular-property?rq=1
		public static IEnumerable<TSource> DistinctBy<TSource, TKey>
			(
				this IEnumerable<TSource> source,
				Func<TSource, TKey> keySelector,
				IEqualityComparer<TKey> comparer
			)
		{
			// The arguments are checked here, outside the iterator, so a null argument throws at
			// the call rather than on first enumeration.
			if (null == source) throw new ArgumentNullException("source");

			if (null == keySelector) throw new ArgumentNullException("keySelector");

			return DistinctByIterator(source, keySelector, comparer);
		}

		/// <summary>
		/// Lazily yields each element whose key is seen for the first time, keeping source order
		/// and the earliest duplicate. Every enumeration starts with a fresh key set.
		/// </summary>
		internal static IEnumerable<TSource> DistinctByIterator<TSource, TKey>
			(
				IEnumerable<TSource> source,
				Func<TSource, TKey> keySelector,
				IEqualityComparer<TKey> comparer
			)
		{
			var knownKeys = new HashSet<TKey>(comparer);
			foreach (TSource element in source)
			{
				if (knownKeys.Add(keySelector(element)))
					yield return element;
			}
		}

		/// <summary>
		/// True for generic types that implement non-generic IList, such as List&lt;T&gt;. Arrays
		/// implement IList but are not generic types, so they give false.
		/// </summary>
		public static bool IsGenericList( this Object o )
		{
			return ( o is IList ) && o.GetType().IsGenericType;
		}

		// http://en.wikipedia.org/wiki/IPv6_address#Special_addresses
		public static bool IsIPv6Reserved( this string address )
		{
			// Null raises NoNullAllowedException from System.Data rather than
			// ArgumentNullException.
			if (null == address)
				throw new NoNullAllowedException("address");

			// Only the text of the first group is compared, case-insensitively, so the address
			// must begin with a full four-digit group: "fe80::1" matches, while compressed forms
			// such as "::1" start with a colon and match none of the prefixes.
			return address.StartsWithI("0000")
			       || address.StartsWithI("0100")
			       || address.StartsWithI("0200")
			       || address.StartsWithI("0400")
			       || address.StartsWithI("0800")
			       || address.StartsWithI("1000")
			       || address.StartsWithI("2000")
			       || address.StartsWithI("4000")
			       || address.StartsWithI("6000")
			       || address.StartsWithI("8000")
			       || address.StartsWithI("a000")
			       || address.StartsWithI("c000")
			       || address.StartsWithI("e000")
			       || address.StartsWithI("f000")
			       || address.StartsWithI("f800")
			       || address.StartsWithI("fc00")
			       || address.StartsWithI("fe00")
			       || address.StartsWithI("fe80")
			       || address.StartsWithI("fec0")
			       || address.StartsWithI("ff00");
		}

		// Clean up scoping
		public static string GetCleanIPv6( this string address )
		{
			if (null == address)
				throw new NoNullAllowedException("address");

			string result = address;
			// Cuts everything from the last '%' onward, so "fe80::1%12" becomes "fe80::1". A '%'
			// at index 0 is left in place, so the result is never empty.
			if (address.Contains("%"))
			{
				int startIndex = address.LastIndexOfI("%");
				if (( 0 < startIndex ) && ( startIndex < address.Length ))
				{
					// clean up ( ipaddr%* )
					result = address.Substring(0, startIndex);
				}
			}

			return result;
		}

		/// <summary>
		/// Rewinds ms and reads all of its lines as UTF-8, where a byte order mark can override the
		/// encoding. leaveOpen keeps ms open, but it is left positioned at its end.
		/// </summary>
		public static string[] MemoryStreamToStringArray( this MemoryStream ms )
		{
			ms.Flush();
			ms.Position = 0;
			var list = new List<string>();

			using (TextReader textReader = new StreamReader(ms, Encoding.UTF8, true, 1024, true))
			{
				string line;
				while (null != (line = textReader.ReadLine()))
				{
					list.Add(line);
				}

				return list.ToArray();
			}
		}

		/// <summary>
		/// Same rewind-and-read as MemoryStreamToStringArray, but returns the whole text as one
		/// string.
		/// </summary>
		public static string MemoryStreamToString( this MemoryStream ms )
		{
			ms.Flush();
			ms.Position = 0;
			using (TextReader textReader = new StreamReader(ms, Encoding.UTF8, true, 1024, true))
			{
				return textReader.ReadToEnd();
			}
		}

		// For streams where .Length is not supported
		public static byte[] ToBytes( this Stream input )
		{
			// Copies in 16 KB chunks until Read returns 0, so it reads from the current position
			// to the end without needing Length or Seek.
			var buffer = new byte[ 16 * 1024 ];
			using (var ms = new MemoryStream())
			{
				int read;
				while (0 < (read = input.Read(buffer, 0, buffer.Length)))
				{
					ms.Write(buffer, 0, read);
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Decodes the whole stream with sourceEncoding and re-encodes it into a new MemoryStream,
		/// UTF-8 by default. BOM detection is off, so the given encoding is always used. The
		/// default Encoding.UTF8 makes StreamWriter write a byte order mark first. The caller owns
		/// the returned stream, and the source stays open.
		/// </summary>
		public static Stream ConvertTextEncoding( this Stream from, Encoding sourceEncoding, Encoding destinationEncoding = null )
		{
			var returnEncoding = destinationEncoding ?? Encoding.UTF8;
			var ms = new MemoryStream();

			using (var sr = new StreamReader(from, sourceEncoding, /* detectEncodingFromByteOrderMarks: */ false, 1024, true))
			using (var sw = new StreamWriter(ms, returnEncoding, 1024, true))
			{
				sw.Write(sr.ReadToEnd());
				sw.Flush();
				// Flush moves buffered characters into ms before the rewind. Without it the
				// returned stream could be short or empty. Both readers use leaveOpen, so ms stays
				// usable after the using block.
				ms.Position = 0;
				return ms;
			}
		}

		/// <summary>
		/// Case-insensitive removal of the first firstN occurrences, one by default.
		/// </summary>
		public static string RemoveI( this string source, string remove, int firstN = 1 )
		{
			return source.Remove(remove, true, firstN);
		}

		/// <summary>
		/// Each pass searches from the start of the shortened string, so a match formed by a
		/// removal is found too: removing "ab" twice from "aabb" goes "aabb" → "ab" → "". A zero or
		/// negative firstN, or empty inputs, return source unchanged.
		/// </summary>
		public static string Remove( this string source, string remove, bool caseInsensitive, int firstN = 1 )
		{
			if (( 0 >= firstN ) || string.IsNullOrEmpty(source) || string.IsNullOrEmpty(remove))
				return source;

			var comparison = caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			int removed = firstN;
			string result = source;
			while (0 < removed)
			{
				int indexRemove = result.IndexOf(remove, comparison);
				if (-1 == indexRemove)
					break;

				result = result.Remove(indexRemove, remove.Length);
				--removed;
			}

			return result;
		}

		/// <summary>
		/// Parses pairs of hex digits in either case, so "0aFF" gives {0x0A, 0xFF}. Null or empty
		/// input gives an empty array. An odd length, or a non-hex character, throws
		/// FormatException with the character's position.
		/// </summary>
		public static byte[] StringToByteArray( this string hex )
		{
			if (null == hex) return new byte[ 0 ];

			if (0 == hex.Length) return new byte[ 0 ];

			if (0 != (hex.Length % 2))
				throw new FormatException("Hex string must have an even number of characters.");

			var bytes = new byte[ hex.Length / 2 ];
			for (int i = 0; i < bytes.Length; i++)
			{
				int hi = HexVal(hex[ i * 2 ]);
				int lo = HexVal(hex[ i * 2 + 1 ]);
				if ((hi < 0) || (lo < 0))
					throw new FormatException($"Invalid hex character at position {i * 2}.");

				// hi supplies the upper four bits, so 'A' then '7' gives (10 << 4) | 7 = 167.
				bytes[ i ] = (byte)( ( hi << 4 ) | lo );
			}

			return bytes;
		}

		/// <summary>
		/// Returns 0 to 15 for a hex digit and -1 for anything else, so the caller can report the
		/// bad position.
		/// </summary>
		internal static int HexVal( char c )
		{
			if ((c >= '0') && (c <= '9')) return c - '0';

			if ((c >= 'A') && (c <= 'F')) return c - 'A' + 10;

			if ((c >= 'a') && (c <= 'f')) return c - 'a' + 10;

			return -1;
		}

		/// <summary>
		/// Uses the current culture to upper-case the first character and lower-case the rest, so
		/// "hELLO" gives "Hello". Null gives an empty string.
		/// </summary>
		public static string UppercaseFirst( this string str )
		{
			if (string.IsNullOrEmpty(str))
				return string.Empty;

			// Return char and concat substring.
			return char.ToUpper(str[ 0 ]) + str.Substring(1).ToLower();
		}

		public static bool IsNullOrEmpty( this string x )
		{
			return string.IsNullOrEmpty(x);
		}

		public static bool IsNullOrWhiteSpace( this string x )
		{
			return string.IsNullOrWhiteSpace(x);
		}

		/// <summary>
		/// char.IsDigit accepts any Unicode decimal digit, not only '0' to '9'.
		/// </summary>
		public static string StripToDigits( this string str )
		{
			if (null == str)
				return string.Empty;

			var sb = new StringBuilder(str.Length);
			foreach (char c in str)
			{
				if (char.IsDigit(c))
					sb.Append(c);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Orders null before any non-null string and treats two nulls as equal. Non-null strings
		/// compare case-insensitively under invariant culture rules.
		/// </summary>
		public static int CompareToI( this string x, string y )
		{
			if (null == x && null == y)
				return 0;

			if (null == x)
				return -1;

			if (null == y)
				return 1;

			return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// False whenever either side is null. An empty y is found at index 0, so any non-null x
		/// contains it.
		/// </summary>
		public static bool ContainsI( this string x, string y )
		{
			return ( null != x ) && ( null != y ) && ( -1 < x.IndexOf(y, StringComparison.InvariantCultureIgnoreCase) );
		}

		public static bool EndsWithI( this string x, string y )
		{
			return ( null != x ) && ( null != y ) && x.EndsWith(y, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Two nulls count as equal, a single null does not. The comparison is case-insensitive
		/// under the invariant culture. EqualsStaticI and OpEqualsI give the same results.
		/// </summary>
		public static bool EqualsI( this string x, string y )
		{
			if (null == x && null == y)
				return true;

			return ( null != x ) && ( null != y ) && x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool EqualsStaticI( this string x, string y )
		{
			if (null == x && null == y)
				return true;

			return ( null != x ) && ( null != y ) && string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// An out-of-range startIndex returns -1 instead of throwing. startIndex equal to x.Length
		/// is allowed.
		/// </summary>
		public static int IndexOfI( this string x, string y, int startIndex )
		{
			return ( null != x ) && ( null != y ) && ( 0 <= startIndex ) && ( startIndex <= x.Length )
				       ? x.IndexOf(y, startIndex, StringComparison.InvariantCultureIgnoreCase)
				       : -1;
		}

		/// <summary>
		/// The window must lie inside x: with length 10 and startIndex 8, count can be at most 2.
		/// </summary>
		public static int IndexOfI( this string x, string y, int startIndex, int count )
		{
			return ( null != x ) && ( null != y ) && ( 0 <= startIndex ) && ( 0 <= count ) && ( startIndex <= x.Length ) && ( count <= x.Length - startIndex )
				       ? x.IndexOf(y, startIndex, count, StringComparison.InvariantCultureIgnoreCase)
				       : -1;
		}

		public static int IndexOfI( this string x, string y )
		{
			return ( null != x ) && ( null != y ) ? x.IndexOf(y, StringComparison.InvariantCultureIgnoreCase) : -1;
		}

		/// <summary>
		/// Matches the literal marker "&lt;default&gt;" in any casing.
		/// </summary>
		public static bool IsDefault( this string value )
		{
			return ( null != value ) && value.EqualsI("<default>");
		}

		/// <summary>
		/// Parses with the invariant culture, allowing a sign, a decimal point, thousands
		/// separators and an exponent, so "1,234.5" and "1e3" both pass.
		/// </summary>
		public static bool IsDouble( this string str1 )
		{
			if (null == str1)
				return false;

			return double.TryParse(str1, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
				CultureInfo.InvariantCulture, out var doubleTest);
		}

		/// <summary>
		/// int.TryParse here uses the current culture, unlike IsDouble.
		/// </summary>
		public static bool IsInteger( this string str1 )
		{
			return ( null != str1 ) && int.TryParse(str1, out var intTest);
		}

		public static bool IsNumber( this string str1 )
		{
			return ( null != str1 ) && ( str1.IsInteger() || str1.IsDouble() );
		}

		/// <summary>
		/// GetCleanIPv6 uses this to find the last '%'.
		/// </summary>
		public static int LastIndexOfI( this string x, string y )
		{
			return ( null != x ) && ( null != y ) ? x.LastIndexOf(y, StringComparison.InvariantCultureIgnoreCase) : -1;
		}

		public static bool OpEqualsI( this string x, string y )
		{
			if (null == x && null == y)
				return true;

			return ( null != x ) && ( null != y ) && string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Exact negation of OpEqualsI: two nulls are not unequal, but a single null is.
		/// </summary>
		public static bool OpNotEqualsI( this string x, string y )
		{
			if (null == x && null == y)
				return false;

			return ( null == x ) || ( null == y ) || !string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Fits str into maxLength characters by keeping its start and end joined by "..", with the
		/// head taking the smaller half of the space. For "abcdefghij" and 7, middleDot = 2, head
		/// is "ab", the tail is 3 characters from index 7, "hij", and the result is "ab..hij".
		/// </summary>
		public static string PartialString( this string str, int maxLength )
		{
			if (null == str)
				return string.Empty;

			if (str.Length <= maxLength)
				return str;

			// Below 3 there is no room for both dots and text, so the string is cut to maxLength
			// characters.
			if (3 > maxLength)
			{
				return ( str.Length <= maxLength ) ? str : str.Substring(0, maxLength);
			}

			int middleDot = ( maxLength - 2 ) / 2;
			string head = str.Substring(0, middleDot);
			int startMiddleDot = str.Length - ( maxLength - 2 - middleDot );
			string tail = str.Substring(startMiddleDot, maxLength - 2 - middleDot);
			return $"{head}..{tail}";
		}

		// http://stackoverflow.com/questions/244531/is-there-an-alternative-to-string-replace-that-is-case-insensitive
		public static string ReplaceI( this string x, string y, string z )
		{
			// Replaces every case-insensitive occurrence of the literal y with z. Escaping y makes
			// regex metacharacters match themselves, and returning z from an evaluator keeps "$"
			// sequences in z literal. An empty y matches at every position, so ReplaceI("ab", "",
			// "-") gives "-a-b-".
			if (null == z || null == y || null == x)
				return x;

			// Lock-free fast path for patterns that are already cached.
			if (ReplaceIRegexCache.TryGetValue(y, out var rx))
			{
				return rx.Replace(x, _ => z);
			}

			lock (ReplaceIRegexCacheLock)
			{
				// Checks again under the lock, since another thread may have added the same
				// pattern in the meantime.
				if (ReplaceIRegexCache.TryGetValue(y, out rx))
				{
					return rx.Replace(x, _ => z);
				}

				if (ReplaceIRegexCache.Count < MaxReplaceIRegexCacheSize)
				{
					// RegexOptions.Compiled costs time once, and that cost is spread over later
					// calls that reuse the cached regex.
					rx = new Regex(Regex.Escape(y), RegexOptions.IgnoreCase | RegexOptions.Compiled);
					ReplaceIRegexCache.TryAdd(y, rx);
					return rx.Replace(x, _ => z);
				}
			}

			// The cache is full, so an uncompiled regex is built and used for this call only.
			var regex = new Regex(Regex.Escape(y), RegexOptions.IgnoreCase);
			return regex.Replace(x, _ => z);
		}

		public static bool StartsWithI( this string x, string y )
		{
			return ( null != x ) && ( null != y ) && x.StartsWith(y, StringComparison.InvariantCultureIgnoreCase);
		}

		// http://stackoverflow.com/questions/2774121/how-to-remove-trailing-slash-in-my-string-using-c-sharp
		public static string StripEndSlash( this string path )
		{
			// Null becomes an empty string. All trailing backslashes are removed, while trailing
			// forward slashes stay.
			if (null == path)
				return "";

			return ( path.EndsWith("\\") ? path.TrimEnd('\\') : path );
		}

		/// <summary>
		/// char.IsLetterOrDigit accepts Unicode letters, so accented letters survive while spaces
		/// and punctuation are removed.
		/// </summary>
		public static string StripToLetterOrDigit( this string str )
		{
			if (null == str)
				return string.Empty;

			var sb = new StringBuilder(str.Length);
			foreach (char c in str)
			{
				if (char.IsLetterOrDigit(c))
					sb.Append(c);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Null becomes an empty string. Lowering with the invariant culture avoids
		/// culture-specific mappings.
		/// </summary>
		public static string ToLowerI( this string str )
		{
			return str?.ToLower(CultureInfo.InvariantCulture) ?? "";
		}

		public static string ToUpperI( this string str )
		{
			return str?.ToUpper(CultureInfo.InvariantCulture) ?? "";
		}

		/// <summary>
		/// True only for "true" in any casing. "1", "yes" and null all give false.
		/// </summary>
		public static bool ToBoolean( this string value )
		{
			return ( null != value ) && ( "" != value ) && value.EqualsI("true");
		}

		/// <summary>
		/// Parses with the current culture. Null, empty, out-of-range and non-numeric text give
		/// defaultValue, so "12x" gives 0 by default.
		/// </summary>
		public static int ToInt( this string value, int defaultValue = 0 )
		{
			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return !int.TryParse(value, out var i) ? defaultValue : i;
		}

		public static long ToLong( this string value, long defaultValue = 0L )
		{
			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return !long.TryParse(value, out var i) ? defaultValue : i;
		}

		/// <summary>
		/// The result depends on the current culture's decimal and group separators.
		/// </summary>
		public static double ToDouble( this string value, double defaultValue = 0 )
		{
			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return !double.TryParse(value, out var i) ? defaultValue : i;
		}

		/// <summary>
		/// Lowercase, unlike bool.ToString, which gives "True" and "False".
		/// </summary>
		public static string ToStringI( this bool value )
		{
			return value ? "true" : "false";
		}

		/// <summary>
		/// Widens to long so that both integer overloads share the invariant formatting.
		/// </summary>
		public static string ToStringI( this int value )
		{
			return ( (long)value ).ToStringI();
		}

		public static string ToStringI( this long value )
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Removes repeated leading copies of trimString, so ("ababc", "ab") gives "c". It uses
		/// string.StartsWith's default culture-sensitive comparison.
		/// </summary>
		public static string TrimStart( this string target, string trimString )
		{
			if (string.IsNullOrEmpty(trimString))
				return target;

			string result = target;
			while (result.StartsWith(trimString))
				result = result.Substring(trimString.Length);

			return result;
		}

		/// <summary>
		/// Mirror of TrimStart for the end of the string: ("x..", ".") gives "x".
		/// </summary>
		public static string TrimEnd( this string target, string trimString )
		{
			if (string.IsNullOrEmpty(trimString))
				return target;

			string result = target;
			while (result.EndsWith(trimString))
				result = result.Substring(0, result.Length - trimString.Length);

			return result;
		}

		/// <summary>
		/// Treats trimChars as a set of characters, not a substring, so "-_a" with "_-" gives "a".
		/// </summary>
		public static string TrimStartAny( this string target, string trimChars )
		{
			return target.TrimStart(trimChars.ToCharArray());
		}

		public static string TrimEndAny( this string target, string trimChars )
		{
			return target.TrimEnd(trimChars.ToCharArray());
		}

		/// <summary>
		/// Ignores the fourth, private part of the version.
		/// </summary>
		public static bool SameVersionMajorMinorBuild( this FileVersionInfo file, FileVersionInfo compareTo )
		{
			return ( file.FileMajorPart == compareTo.FileMajorPart )
			       && ( file.FileMinorPart == compareTo.FileMinorPart )
			       && ( file.FileBuildPart == compareTo.FileBuildPart );
		}

		public static bool NewerThan( this FileVersionInfo file, FileVersionInfo compareTo )
		{
			if (file.FileMajorPart > compareTo.FileMajorPart)
				return true;

			if ((file.FileMajorPart == compareTo.FileMajorPart) && (file.FileMinorPart > compareTo.FileMinorPart))
				return true;

			if ((file.FileMajorPart == compareTo.FileMajorPart)
			    && (file.FileMinorPart == compareTo.FileMinorPart)
			    && (file.FileBuildPart > compareTo.FileBuildPart))
				return true;

			if ((file.FileMajorPart == compareTo.FileMajorPart)
			    && (file.FileMinorPart == compareTo.FileMinorPart)
			    && (file.FileBuildPart == compareTo.FileBuildPart)
			    && (file.FilePrivatePart > compareTo.FilePrivatePart))
				return true;

			return false;
		}

		/// <summary>
		/// Compares only major and minor: 1.4 is older than 1.5 and than 2.0, while an equal major
		/// and minor give false.
		/// </summary>
		public static bool OlderThan( this FileVersionInfo file, int compareToMajor, int compareToMinor )
		{
			if (file.FileMajorPart < compareToMajor)
				return true;

			if (file.FileMajorPart > compareToMajor)
				return false;

			if (file.FileMinorPart < compareToMinor)
				return true;

			if (file.FileMinorPart >= compareToMinor)
				return false;

			return false;
		}

		/// <summary>
		/// Looks at the build number only when major and minor are equal, so file 3.1.7 against
		/// 3.1.9 returns true.
		/// </summary>
		public static bool OlderThan( this FileVersionInfo file, int compareToMajor, int compareToMinor, int compareToBuild )
		{
			if (OlderThan(file, compareToMajor, compareToMinor))
				return true;

			if ((file.FileMajorPart != compareToMajor) || (file.FileMinorPart != compareToMinor))
				return false;

			if (file.FileBuildPart < compareToBuild)
				return true;

			if (file.FileBuildPart >= compareToBuild)
				return false;

			return false;
		}

		/// <summary>
		/// Strict greater-than on major, then minor. Equal pairs give false, which lets the longer
		/// overloads go on to the build part.
		/// </summary>
		public static bool NewerThan( this FileVersionInfo file, int compareToMajor, int compareToMinor )
		{
			if (file.FileMajorPart > compareToMajor)
				return true;

			if (file.FileMajorPart < compareToMajor)
				return false;

			if (file.FileMinorPart > compareToMinor)
				return true;

			if (file.FileMinorPart <= compareToMinor)
				return false;

			return false;
		}

		/// <summary>
		/// File 3.2.5 against 3.2.4 returns true through the build comparison. Against 3.1.x it
		/// already returns true from the two-part check.
		/// </summary>
		public static bool NewerThan( this FileVersionInfo file, int compareToMajor, int compareToMinor, int compareToBuild )
		{
			if (NewerThan(file, compareToMajor, compareToMinor))
				return true;

			if ((file.FileMajorPart != compareToMajor) || (file.FileMinorPart != compareToMinor))
				return false;

			if (file.FileBuildPart > compareToBuild)
				return true;

			if (file.FileBuildPart <= compareToBuild)
				return false;

			return false;
		}

		public static bool NewerThan( this FileVersionInfo file, int compareToMajor, int compareToMinor, int compareToBuild, int compareToPrivate )
		{
			if (NewerThan(file, compareToMajor, compareToMinor, compareToBuild))
				return true;

			if ((file.FileMajorPart != compareToMajor) || (file.FileMinorPart != compareToMinor) || (file.FileBuildPart != compareToBuild))
				return false;

			if (file.FilePrivatePart > compareToPrivate)
				return true;

			if (file.FilePrivatePart <= compareToPrivate)
				return false;

			return false;
		}

		// XElement ( ie XDocument.Root )

		// XElement insensitive-attribute methods necessary
		// because all attribute names are Case-Sensitive in XElement class...
		public static XAttribute GetAttributeIgnoreCase( this XElement element, string name )
		{
			// Matches LocalName only, so namespaces are ignored. Returns the first attribute in
			// document order whose name matches case-insensitively, or null.
			return element.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
		}

		// ReSharper disable once UnusedMember.Global
		public static bool HasAttributeIgnoreCase( this XElement element, string name )
		{
			return null != element.GetAttributeIgnoreCase(name);
		}

		// XmlElement ( System Configuration/XML Section Handler )

		// XmlElement insensitive-attribute methods necessary
		// because all attribute names are Case-Sensitive in XmlElement class...
		public static XmlAttribute GetAttributeIgnoreCase( this XmlElement element, string name )
		{
			// Same first-match rule as the XElement version. The Cast is needed because
			// element.Attributes is a non-generic collection.
			return element.Attributes.Cast<XmlAttribute>().FirstOrDefault(elementAttribute =>
				string.Equals(elementAttribute.LocalName, name, StringComparison.OrdinalIgnoreCase));
		}

		public static bool HasAttributeIgnoreCase( this XmlElement element, string name )
		{
			return null != element.GetAttributeIgnoreCase(name);
		}

		/// <summary>
		/// Parses the whole reader with LINQ to XML just to read the declared encoding, and leaves
		/// the reader consumed. It returns "" when there is no declaration, no encoding attribute,
		/// or any parse error.
		/// </summary>
		public static string GetXDocumentEncoding( this TextReader testReader )
		{
			try
			{
				var doc = XDocument.Load(testReader);
				return doc.Declaration?.Encoding ?? "";
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return "";
		}

		/// <summary>
		/// Same contract as GetXDocumentEncoding, but uses XmlDocument with external resolution off
		/// and DTDs prohibited, so a document with a DOCTYPE yields "".
		/// </summary>
		public static string GetXmlDocumentEncoding( this TextReader testReader )
		{
			try
			{
				// ReSharper disable once UseObjectOrCollectionInitializer
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				var readerSettings = new XmlReaderSettings();
				readerSettings.XmlResolver = null;
				readerSettings.DtdProcessing = DtdProcessing.Prohibit;

				using (var fileStreamReader = XmlReader.Create(testReader, readerSettings))
					doc.Load(fileStreamReader);

				if (null != doc && doc.HasChildNodes)
				{
					// A declaration, when present, is the first child node. Otherwise the result
					// is "".
					var dec = doc.FirstChild as XmlDeclaration;
					if (null != dec)
						return dec.Encoding ?? "";
				}
			}

			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}

			return "";
		}

		/// <summary>
		/// Loads XML file using encoding specified in <see cref="XmlDocument"/> or UTF8 if not specified.
		/// </summary>
		public static XmlDocument LoadXmlFile( this string xmlFilePath, out string LoadException )
		{
			// On failure the out parameter carries the full exception text and null is returned.
			// On success it stays empty.
			LoadException = "";
			try
			{
				using (var fileStream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					return LoadXmlStream(fileStream);
			}
			catch (Exception ex)
			{
				LoadException = string.Format("{0}", ex);
				return null;
			}
		}

		/// <summary>
		/// Loads XML file from Base64 data using encoding specified in <see cref="XmlDocument"/> or UTF8 if not specified.
		/// </summary>
		public static XmlDocument LoadXmlBase64( this string base64Data, out string LoadException )
		{
			// Invalid Base64 throws inside the try and is reported the same way as a parse error.
			LoadException = "";
			try
			{
				using (var fileStream = new MemoryStream(Convert.FromBase64String(base64Data)))
					return LoadXmlStream(fileStream);
			}
			catch (Exception ex)
			{
				LoadException = string.Format("{0}", ex);
				return null;
			}
		}

		/// <summary>
		/// Loads XML from Stream using encoding specified in <see cref="XmlDocument"/> or UTF8 if not specified.
		/// </summary>
		public static XmlDocument LoadXmlStream( this Stream fileStream )
		{
			// Up to two probe passes run before the real parse, and each consumes the stream, so
			// the stream must support seeking. The first pass reads as UTF-8 with BOM detection.
			// If no encoding was found, the second reads as windows-1252 from the start. A
			// declared name that Encoding.GetEncoding rejects is written to the console, and UTF-8
			// is kept.
			using (TextReader testReader = new StreamReader(fileStream, Encoding.UTF8, true, 1024, true))
			{
				var enc = Encoding.UTF8;
				string testEnc = testReader.GetXmlDocumentEncoding();
				bool success = !testEnc.IsNullOrEmpty();

				if (success)
				{
					// file / data is valid XML, assume detection worked
					try
					{
						enc = Encoding.GetEncoding(testEnc);
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
					}
				}
				else
				{
					// fallback to most common XML encoding, read again from the start
					fileStream.Position = 0;
					// Rewinds first, because the UTF-8 probe has already read to the end.
					using (TextReader fileReader = new StreamReader(fileStream, Encoding.GetEncoding("windows-1252"), true, 1024, true))
					{
						testEnc = fileReader.GetXmlDocumentEncoding();
						success = !testEnc.IsNullOrEmpty();

						if (success)
						{
							// file / data is valid XML, assume detection worked
							try
							{
								enc = Encoding.GetEncoding(testEnc);
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex);
							}
						}
					}
				}

				// Rewind back to beginning of the stream...
				fileStream.Position = 0;
				// Uses the detected encoding, or Encoding.Default when both probes failed.
				// StreamReader's BOM detection can still override either choice. This reader does
				// not use leaveOpen, so fileStream is closed when it is disposed.
				using (TextReader fileReader = success ? new StreamReader(fileStream, enc) : new StreamReader(fileStream, Encoding.Default))
				{
					var doc = new XmlDocument();
					doc.XmlResolver = null;
					var readerSettings = new XmlReaderSettings();
					readerSettings.XmlResolver = null;
					readerSettings.DtdProcessing = DtdProcessing.Prohibit;

					// XmlReader is given already-decoded characters, so the declared encoding does
					// not change how bytes are read. Parse errors propagate to the caller.
					var reader = XmlReader.Create(fileReader, readerSettings);
					doc.Load(reader);
					return doc;
				}
			}
		}
	}
}
