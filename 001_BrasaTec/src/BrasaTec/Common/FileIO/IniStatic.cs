using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common.FileIO
{
	/// <summary>
	/// Reads and writes ini files in managed code with the rules of Windows' profile-string calls:
	/// sections and keys match ignoring case, a missing file, section or key gives the default, and a
	/// write keeps every other line of the file as it was.
	/// </summary>
	public static class IniStatic
	{
		public static T IniReadValue<T>(string section, string key, T defaultValue, string iniPath)
		{
			var value = ReadValue(section, key, iniPath);
			if (value == null)
				return defaultValue;
			if (typeof(T) == typeof(string))
				return (T)(object)value;
			try
			{
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
			{
				return defaultValue;
			}
		}

		public static void IniWriteValue<T>(string section, string key, T value, string iniPath)
		{
			var text = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
			Update(iniPath, section, key, text ?? string.Empty, false);
		}

		public static void IniDeleteValue(string section, string key, string iniPath)
			=> Update(iniPath, section, key, null, false);

		public static bool IniIsEmptyValue(string section, string key, string iniPath)
			=> string.IsNullOrEmpty(ReadValue(section, key, iniPath));

		internal static void IniDeleteSectionContents(string section, string iniPath)
			=> Update(iniPath, section, null, null, true);

		/// <summary>
		/// The trimmed value, "" for a key present with no value, or null when the file, section or
		/// key is missing.
		/// </summary>
		internal static string ReadValue(string section, string key, string iniPath)
		{
			if (!iniPath.CheckExistsFile())
				return null;
			var lines = ReadLines(iniPath, out _, out _);
			var start = FindSection(lines, section);
			if (start < 0)
				return null;
			var index = FindKey(lines, start, key);
			return index < 0 ? null : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// Sets the key to value, deletes it when value is null, or with clearSection deletes every
		/// key of the section. Only a write of a value creates the file (and its folder).
		/// </summary>
		static void Update(string iniPath, string section, string key, string value, bool clearSection)
		{
			var exists = iniPath.CheckExistsFile();
			if (!exists && value == null)
				return;
			Encoding encoding = new UTF8Encoding(false);
			var newLine = "\r\n";
			var lines = exists ? ReadLines(iniPath, out encoding, out newLine) : new List<string>();
			var start = FindSection(lines, section);
			if (clearSection)
			{
				if (start < 0)
					return;
				while (start + 1 < lines.Count && !IsSectionLine(lines[start + 1]))
					lines.RemoveAt(start + 1);
			}
			else if (start < 0)
			{
				if (value == null)
					return;
				lines.Add("[" + section + "]");
				lines.Add(key + "=" + value);
			}
			else
			{
				var index = FindKey(lines, start, key);
				if (index >= 0 && value == null)
					lines.RemoveAt(index);
				else if (index >= 0)
					lines[index] = lines[index].Substring(0, lines[index].IndexOf('=')).Trim() + "=" + value;
				else if (value != null)
					lines.Insert(LastLineOfSection(lines, start) + 1, key + "=" + value);
				else
					return;
			}

			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(iniPath)));
			File.WriteAllText(iniPath, string.Join(newLine, lines) + newLine, encoding);
		}

		static List<string> ReadLines(string iniPath, out Encoding encoding, out string newLine)
		{
			using var reader = new StreamReader(iniPath, new UTF8Encoding(false), true);
			var text = reader.ReadToEnd();
			encoding = reader.CurrentEncoding;
			newLine = text.Contains("\r\n") || !text.Contains("\n") ? "\r\n" : "\n";
			var lines = new List<string>(text.Replace("\r\n", "\n").Split('\n'));
			if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
				lines.RemoveAt(lines.Count - 1);
			return lines;
		}

		static bool IsSectionLine(string line)
		{
			var trimmed = line.Trim();
			return trimmed.StartsWith("[") && trimmed.EndsWith("]");
		}

		static int FindSection(List<string> lines, string section)
		{
			for (var i = 0; i < lines.Count; i++)
				if (IsSectionLine(lines[i]) && lines[i].Trim().Trim('[', ']').Trim().EqualsI(section))
					return i;
			return -1;
		}

		static int FindKey(List<string> lines, int sectionStart, string key)
		{
			for (var i = sectionStart + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
			{
				var separator = lines[i].IndexOf('=');
				if (separator > 0 && !lines[i].TrimStart().StartsWith(";") && lines[i].Substring(0, separator).Trim().EqualsI(key))
					return i;
			}
			return -1;
		}

		static int LastLineOfSection(List<string> lines, int sectionStart)
		{
			var last = sectionStart;
			for (var i = sectionStart + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
				if (lines[i].Trim().Length > 0)
					last = i;
			return last;
		}
	}

	/// <summary>
	/// One ini file, read and written through IniStatic.
	/// </summary>
	public class IniFile
	{
		readonly string _iniPath;

		public IniFile(string iniPath)
		{
			_iniPath = iniPath;
		}

		public T IniReadValue<T>(string section, string key, T defaultValue)
			=> IniStatic.IniReadValue(section, key, defaultValue, _iniPath);

		public void IniWriteValue<T>(string section, string key, T value)
			=> IniStatic.IniWriteValue(section, key, value, _iniPath);

		public void IniDeleteValue(string section, string key)
			=> IniStatic.IniDeleteValue(section, key, _iniPath);

		public void IniDeleteSectionContents(string section)
			=> IniStatic.IniDeleteSectionContents(section, _iniPath);

		public bool IniIsEmptyValue(string section, string key)
			=> IniStatic.IniIsEmptyValue(section, key, _iniPath);

		/// <summary>
		/// True for a key that is missing, empty or set to "&lt;default&gt;".
		/// </summary>
		public bool IniIsDefaultOrEmptyValue(string section, string key)
			=> IniIsEmptyValue(section, key) || IniReadValue(section, key, string.Empty).IsDefault();
	}
}
