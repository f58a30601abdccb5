using System;
using System.Collections.Generic;
using System.Linq;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings
{
	public abstract class JadeDefaultsAbstract
	{

		#region Class Defaults

		/// <summary>
		/// A derived class overrides these tables, and GetUpdatedBaseValues reads its entries.
		/// </summary>
		internal virtual DefaultBooleanIniEntry[] DefaultBooleans { get; } = new DefaultBooleanIniEntry[] { };

		internal virtual DefaultNumberMaximumIniEntry[] DefaultMaximums { get; } = new DefaultNumberMaximumIniEntry[] { };

		internal virtual DefaultMemoryMinimumIniEntry[] DefaultMemoryMinimums { get; } = new DefaultMemoryMinimumIniEntry[] { };

		internal virtual DefaultNumberMinimumIniEntry[] DefaultMinimums { get; } = new DefaultNumberMinimumIniEntry[] { };

		internal virtual DefaultStringIniEntry[] DefaultStringValues { get; } = new DefaultStringIniEntry[] { };

		internal virtual DeleteIniEntry[] DeleteKeys { get; } = new DeleteIniEntry[] { };



		#endregion // Class defaults

		public readonly int FileIniVersion;
		public readonly int IniVersion;
		internal readonly string _iniPath;

		public abstract List<IniEntry> GetUpdatedValues();

		protected JadeDefaultsAbstract(string jadeIniPath, int iniVersion)
		{
			this._iniPath = jadeIniPath;
			this.IniVersion = iniVersion;
			// A file with no BrasaTec/IniVersion reads as 0 and is therefore always behind any
			// positive class version.
			this.FileIniVersion = IniStatic.IniReadValue<int>("BrasaTec", "IniVersion", 0, this._iniPath);
		}

		public bool NeedsIniUpdate
		{
			get
			{
				// The update count will be >0 if a class wants to enter updates
				return GetUpdatedValues().Count > 0;
			}
		}

		public List<IniEntry> GetUpdatedBaseValues()
		{
			var working = new List<IniEntry>();

			// if no version increment, there is nothing to update
			if (this.FileIniVersion >= this.IniVersion)
			{
				return working;
			}

			working.AddRange(GetUpdatedValues());

			// delete keys
			working.AddRange(DeleteKeys
				.Where(entry => entry.Version > this.FileIniVersion || entry.Version == -1)
				.Select(entry => new IniEntry(entry.Version, entry.Section, entry.Key, this._iniPath) { ToDelete = true })
				.Where(line => !line.ExistingValue.EqualsI("<unset>")));

			// set string values
			working.AddRange(DefaultStringValues
				.Select(entry => new IniEntry(entry.Version, entry.Section, entry.Key, this._iniPath) { NewValue = entry.DefaultValue.ToString() })
				.Where(update => !update.IsSetValue()));

			// Booleans are always written back.  If never set, it's always default.
			//	But also treat it like any other variable because previous users
			//	may have set them.
			working.AddRange(DefaultBooleans
				.Select(entry => new IniEntry(
					entry.Version,
					entry.Section,
					entry.Key,
					this._iniPath)
				{ NewValue = entry.DefaultValue.ToString().ToLowerInvariant() })
				.Where(update => !update.IsSetValue() || update.Different()));


			foreach (var entry in DefaultMinimums)
			{
				var update = new IniEntry(entry.Version, entry.Section, entry.Key, _iniPath);
				long minValue = entry.MinimumValue;
				long defaultValue = entry.DefaultValue;

				if (!update.IsSetValue() || update.BelowMin(minValue))
				{
					// Below the default, the default is used; otherwise the minimum is used. With
					// min 5 and default 10, a value of 3 becomes 10.
					long newMinValue = (update.BelowMin(defaultValue) ? defaultValue : minValue);
					update.NewValue = string.Format("{0}", newMinValue);

					working.Add(update);
				}
			}

			foreach (var entry in DefaultMaximums)
			{
				var update = new IniEntry(entry.Version, entry.Section, entry.Key, this._iniPath);
				long maxValue = entry.MaximumValue;
				long defaultValue = entry.DefaultValue;

				if (!update.IsSetValue() || update.AboveMax(maxValue))
				{
					long newMaxValue = (update.AboveMax(defaultValue) ? defaultValue : maxValue);
					update.NewValue = string.Format("{0}", newMaxValue);

					working.Add(update);
				}
			}


			foreach (var entry in DefaultMemoryMinimums)
			{
				var update = new IniEntry(entry.Version, entry.Section, entry.Key, this._iniPath);
				string minValue = entry.MinimumValue;
				string defaultValue = entry.DefaultValue;

				if (!update.IsSetValue() || update.MemoryValueNeedsUpdated(minValue, defaultValue))
				{
					update.NewValue = update.GetUpdatedMemoryValue(minValue, defaultValue);
					working.Add(update);
				}
			}

			return working;
		}



		// Determines if there's an ini update to be made
		public bool RequiresUpdates()
		{
			if (this.FileIniVersion < this.IniVersion)
			{
				return true;
			}
			return this.GetUpdatedValues().Count > 0;
		}

	}
}
