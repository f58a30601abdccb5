/*
 * Describes single settings in an ini file: a base entry holding section, key, an optional value
 * read from a file and a pending new value or delete flag, plus subclasses that add a default and
 * a minimum, a maximum or nothing. Callers get the existing value through the constructor, then
 * use the range and memory checks to decide what NewValue to set.
 */
using System;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings
{
	public class DefaultStringIniEntry : IniEntry
	{
		public readonly string DefaultValue;

		public DefaultStringIniEntry(
			int version,
			string section,
			string key,
			string defaultValue) : base(version, section, key)
		{
			this.DefaultValue = defaultValue;
		}

		public DefaultStringIniEntry(
			int version,
			string section,
			string key,
			string defaultValue,
			string jadeIniPath) : base(version, section, key, jadeIniPath)
		{
			this.DefaultValue = defaultValue;
		}

	}

	public class DefaultBooleanIniEntry : IniEntry
	{
		public readonly bool DefaultValue;

		public DefaultBooleanIniEntry(
			int version,
			string section,
			string key,
			bool defaultValue) : base(version, section, key)
		{
			this.DefaultValue = defaultValue;
		}
	}

	public class DefaultNumberMinimumIniEntry : IniEntry
	{
		public readonly long DefaultValue;
		public readonly long MinimumValue;

		public DefaultNumberMinimumIniEntry(
			int version,
			string section,
			string key,
			long minimumValue,
			long defaultValue) : base(version, section, key)
		{
			MinimumValue = minimumValue;
			this.DefaultValue = defaultValue;
		}
	}

	public class DefaultNumberMaximumIniEntry : IniEntry
	{
		public readonly long DefaultValue;
		public readonly long MaximumValue;


		public DefaultNumberMaximumIniEntry(
			int version,
			string section,
			string key,
			long maximumValue,
			long defaultValue) : base(version, section, key)
		{
			MaximumValue = maximumValue;
			this.DefaultValue = defaultValue;
		}

	}

	public class DefaultMemoryMinimumIniEntry : IniEntry
	{
		public readonly string DefaultValue;
		/// <summary>
		/// Minimum and default stay as strings such as "16M" and are converted only when compared.
		/// </summary>
		public readonly string MinimumValue;

		public DefaultMemoryMinimumIniEntry(
			int version,
			string section,
			string key,
			string minimumValue,
			string defaultValue) : base(version, section, key)
		{
			MinimumValue = minimumValue;
			this.DefaultValue = defaultValue;
		}
	}

	public class DeleteIniEntry : IniEntry
	{
		public DeleteIniEntry(
			int version,
			string section,
			string key) : base(version, section, key)
		{
			this.ToDelete = true;
		}
	}

	public class IniEntry
	{

		public readonly int Version;
		public readonly string Section;
		public readonly string Key;
		public readonly string ExistingValue;

		public bool ToDelete;
		public string NewValue;

		public IniEntry(
			int version,
			string section,
			string key,
			string jadeIniPath = null)
		{
			this.Version = version;
			this.Section = section;
			this.Key = key;
			// Without a path ExistingValue stays null; with one, a missing key reads back as the
			// "<unset>" marker passed as the fallback.
			if (jadeIniPath != null)
			{
				ExistingValue = IniStatic.IniReadValue(this.Section, this.Key, "<unset>", jadeIniPath);
			}
		}

		public bool IsSetValue()
		{
			return ExistingValue != null && !ExistingValue.EqualsI("<unset>");
		}

		public bool Different()
		{
			// A null ExistingValue never counts as different; the comparison is exact, so "True"
			// differs from "true".
			return ExistingValue != null && ExistingValue != NewValue;
		}

		internal static string GetUpdatedMemoryValueFn(string readValue, string minValue, string defaultValue)
		{
			// if missing or too low, update to the new default. Otherwise keep the read value.
			var readMemory = readValue.ConvertMemoryStringToLong();
			var minMemory = minValue.ConvertMemoryStringToLong();
			// Example: a read value of "8M" with minimum "16M" and default "64M" converts below
			// the minimum and returns "64M", while "128M" is returned unchanged.
			return (readMemory >= minMemory) ? readValue : defaultValue;
		}

		public string GetUpdatedMemoryValue(string minValue, string defaultValue)
		{
			return GetUpdatedMemoryValueFn((ExistingValue ?? string.Empty), minValue, defaultValue);
		}

		public bool MemoryValueNeedsUpdated(string minValue, string defaultValue)
		{
			// An unset key always needs the default written, whatever the range.
			if (!IsSetValue())
				return true;

			var newValue = GetUpdatedMemoryValueFn((ExistingValue ?? string.Empty), minValue, defaultValue);
			// True only when the helper would replace the read value, so an in-range value gives
			// false.
			return !Equals(ExistingValue, newValue);
		}

		public bool BelowMin(long minValue)
		{

			// Unset counts as out of range, so callers that pair this with the default write the
			// default for a missing key.
			if (!IsSetValue())
				return true;

			var readMemory = (ExistingValue ?? string.Empty).ConvertMemoryStringToLong();
			return (readMemory < minValue);
		}


		public bool AboveMax(long maxValue)
		{

			if (!IsSetValue())
				return true;

			var readMemory = (ExistingValue ?? string.Empty).ConvertMemoryStringToLong();
			return (readMemory > maxValue);
		}

	}
}
