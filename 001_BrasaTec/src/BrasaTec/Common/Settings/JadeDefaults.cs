/*
 * Supplies the ini defaults that the shared base class turns into update entries: tables of
 * booleans, string values, numeric minimums and maximums, memory-size minimums and keys to delete,
 * plus a check of the client's server node specification. Constructing an instance writes the
 * directory and method-cache settings straight to the file. The base applies the tables only when
 * the file's stored version is below MyIniVersion, and apart from DeleteKeys the entry version
 * numbers filter nothing and are only copied into the resulting entries.
 */
using System;
using System.Collections.Generic;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO.JadeServer;

namespace BrasaTec.Common.Settings
{
	public class JadeDefaults : JadeDefaultsAbstract
	{
		/// <summary>
		/// This is compared against BrasaTec/IniVersion in the file; raise it when entries are added
		/// here, or files already at this version get no base updates.
		/// </summary>
		public const int MyIniVersion = 10;

		/// <summary>
		/// Every construction rewrites the WriteDefaults keys, even when no update is later
		/// applied.
		/// </summary>
		public JadeDefaults(string jadeIniPath) : base(jadeIniPath, MyIniVersion)
		{
			WriteDefaults();
		}

		#region Class Defaults

		/// <summary>
		/// Each boolean is compared as lower-case text and queued when the key is unset or differs
		/// exactly, so a stored "false" or "True" for EnableArchivalRecovery is reset to "true".
		/// </summary>
		internal override DefaultBooleanIniEntry[] DefaultBooleans { get; } = new[] {
			new DefaultBooleanIniEntry(
				1,
				"PersistentDb",
				"EnableArchivalRecovery",
				true),
			new DefaultBooleanIniEntry(
				1,
				"PersistentDb",
				"UseJournalDescriptions",
				true),
			new DefaultBooleanIniEntry(
				1,
				"PersistentDb",
				"OpenAllFilesOnDbOpen",
				true),
			new DefaultBooleanIniEntry(
				1,
				"PersistentDb",
				"RetryResourceErrors",
				true),
			new DefaultBooleanIniEntry(
				2,
				"NonGuiClient",
				"ReadWriteStdio",
				true),

		};

		/// <summary>
		/// Example: a stored KeepAliveTime of "5" is above the maximum 1 and also above the default
		/// 1, so "1" is written; an unset key also gets "1".
		/// </summary>
		internal override DefaultNumberMaximumIniEntry[] DefaultMaximums { get; } = new[] {
			new DefaultNumberMaximumIniEntry(
				6,
				"JadeAppServer",
				"KeepAliveTime",
				1,
				1),

		};


		/// <summary>
		/// Values are memory strings compared after conversion: a JournalMaxSize of "8M" is below
		/// "16M" and becomes "64M", while "32M" is kept. Entries whose minimum equals the default
		/// only raise a low or missing value to that figure.
		/// </summary>
		internal override DefaultMemoryMinimumIniEntry[] DefaultMemoryMinimums { get; } = new[]
		{
			new DefaultMemoryMinimumIniEntry(
				1,
				"PersistentDb",
				"JournalMaxSize",
				"16M",
				"64M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"PersistentDb",
				"DefInitialFileSize",
				"1M",
				"10M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"PersistentDb",
				"DefFileGrowthIncrement",
				"1M",
				"10M"),
				new DefaultMemoryMinimumIniEntry(
				1,
				"TransientDb",
				"DefFileGrowthIncrement",
				"1M",
				"1M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"TransientDb",
				"DefInitialFileSize",
				"1M",
				"1M"),
			new DefaultMemoryMinimumIniEntry(
				4,
				"JadeInterpreter",
				"MethodCacheLimit",
				"4M",
				"10M"),
			new DefaultMemoryMinimumIniEntry(
				4,
				"JadeInterpreter",
				"StringPoolLimit",
				"10M",
				"20M"),
			new DefaultMemoryMinimumIniEntry(
				4,
				"PersistentDb",
				"BackupBlockSize",
				"512K",
				"512K"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"JadeClient",
				"ObjectCacheSizeLimit",
				"80M",
				"80M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"JadeClient",
				"TransientCacheSizeLimit",
				"80M",
				"80M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"JadeServer",
				"ObjectCacheSizeLimit",
				"80M",
				"80M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"JadeServer",
				"TransientCacheSizeLimit",
				"80M",
				"80M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"JadeServer",
				"RemoteTransientCacheSizeLimit",
				"40M",
				"40M"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"PersistentDb",
				"DiskCacheBlocksPerSegment",
				"8192",
				"8192"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"PersistentDb",
				"DiskCacheMinSegments",
				"1",
				"1"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"PersistentDb",
				"DiskCacheMaxSegments",
				"4",
				"4"),
			new DefaultMemoryMinimumIniEntry(
				1,
				"SyncDbService",
				"JournalXferBlocksize",
				"32K",
				"128K"),
			new DefaultMemoryMinimumIniEntry(
				3,
				"JadeLog",
				"MaxLogFileSize",
				"10M",
				"10M"),

		};

		/// <summary>
		/// Arguments are minimum then default. Example: a MaxWaitForQuietPoint of "0" is below 1
		/// and below 60, so "60" is written, and "5" is left alone; the minimum itself is written
		/// only when the stored value lies at or above the default but below the minimum.
		/// </summary>
		internal override DefaultNumberMinimumIniEntry[] DefaultMinimums { get; } = new[]
		{
			new DefaultNumberMinimumIniEntry(
				1,
				"PersistentDb",
				"JournalSwitchInterval",
				0,
				240),
			new DefaultNumberMinimumIniEntry(
				1,
				"PersistentDb",
				"MaxWaitForQuietPoint",
				1,
				60),
			new DefaultNumberMinimumIniEntry(
				1,
				"PersistentDb",
				"ResourceErrorRetryDelay",
				500,
				500),
			new DefaultNumberMinimumIniEntry(
				1,
				"PersistentDb",
				"ResourceErrorRetryLimit",
				30,
				30),
			new DefaultNumberMinimumIniEntry(
				4,
				"PersistentDb",
				"BackupBuffers",
				5,
				10),
			new DefaultNumberMinimumIniEntry(
				6,
				"JadeAppServer",
				"ReconnectWaitTime",
				30,
				30),


		};

		/// <summary>
		/// String defaults fill only unset keys, so an existing SSLMethod with another value is
		/// kept.
		/// </summary>
		internal override DefaultStringIniEntry[] DefaultStringValues { get; } = new[] {
			new DefaultStringIniEntry(
				1,
				"JadeInterpreter",
				"MethodCache",
				"Multiple"),
			new DefaultStringIniEntry(
				8,
				"JadeAppServer",
				"SSLMethod",
				"TLSv1.2"),
		};

		/// <summary>
		/// Version -1 deletes the key whatever the file's version; other entries delete only when
		/// their version is above FileIniVersion, so LogFile goes for files below 3. A delete is
		/// queued only when the key currently has a value.
		/// </summary>
		internal override DeleteIniEntry[] DeleteKeys { get; } = new[]
		{
			new DeleteIniEntry(-1,
				"JadeLog",
				"LogDirectory"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication1"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication2"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication3"),
			new DeleteIniEntry(-1,

				"JadeAppServer",
				"ServerApplication4"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication5"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication6"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication7"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication8"),
			new DeleteIniEntry(-1,
				"JadeAppServer",
				"ServerApplication9"),
			new DeleteIniEntry(3,
				"JadeLog",
				"LogFile"),
			new DeleteIniEntry(3,
				"JadeLog",
				"LogServer"),
			new DeleteIniEntry(3,
				"JadeLog",
				"DisplayApplicationMessages"),
			new DeleteIniEntry(3,
				"JadeLog",
				"UseLogServer"),
			new DeleteIniEntry(10,
				"PersistentDb",
				"SpaceReuseOption"),

		};


		#endregion // Class defaults

		// @since 3.1
		// builds a new list of class iniUpdates to invoke
		//
		public override List<IniEntry> GetUpdatedValues()
		{

			var working = new List<IniEntry>();


			// NodeName falls back to "JadeService"; with "Main" on a JADE 7+ server the expected
			// value is "HPSM,JadeMain", otherwise "JadeLocal,JadeMain".
			var nodeName = IniStatic.IniReadValue("JadeServer", "NodeName", "JadeService", this._iniPath);


			var jadeServer = ((JadeVersionUtil.IsJade7PlusServer) ? "HPSM" : "JadeLocal") + ",Jade" + nodeName;
			var jadeClient = IniStatic.IniReadValue("JadeClient", "ServerNodeSpecifications", "", _iniPath);
			if (string.IsNullOrEmpty(jadeClient) || !jadeClient.EqualsI(jadeServer))
			{
				// Built with the path so ExistingValue holds the current specification alongside
				// the new one.
				var update = new DefaultStringIniEntry(
					1,
					"JadeClient",
					"ServerNodeSpecifications",
					jadeServer,
					this._iniPath)
				{ NewValue = jadeServer };
				working.Add(update);

			}


			// install dates
			if (IniStatic.IniIsEmptyValue("JadeAppServer", "DownLoadVersion", this._iniPath) || IniStatic.IniIsEmptyValue("JadeAppServer", "PreDownLoadVersion", this._iniPath))
			{
				// Both keys are overwritten with the same timestamp when either is empty, and this
				// runs whenever GetUpdatedValues does, including from NeedsIniUpdate and
				// RequiresUpdates, so a check alone can write to the file.
				string newDate = DateTime.Now.ToString("dd_MM_yyyy__HH_mm_ss");
				IniStatic.IniWriteValue("JadeAppServer", "DownLoadVersion", newDate, this._iniPath);
				IniStatic.IniWriteValue("JadeAppServer", "PreDownLoadVersion", newDate, this._iniPath);
			}

			return working;
		}



		// writes directories to the ini
		//
		public void WriteDefaults()
		{
			IniStatic.IniWriteValue("JadeEnvironment",
				"ACLTemplateDirectory",
				JadeServerIO.GetJadeServerTempPath,
				this._iniPath);
			IniStatic.IniWriteValue("JadeHelp",
				"HelpDirectory",
				JadeServerIO.GetJadeServerBasePath,
				this._iniPath);

			// LogDirectory is written on every construction while DeleteKeys lists it with version
			// -1, so an update pass on a file behind MyIniVersion queues its deletion.
			IniStatic.IniWriteValue("JadeLog", "LogDirectory",
				JadeServerIO.GetJadeServerLogsPath,
				this._iniPath);
			// MethodCacheLifetime is set to "0" regardless of any existing value.
			IniStatic.IniWriteValue(
				"JadeInterpreter",
				"MethodCacheLifetime",
				"0",
				this._iniPath);

		}

		// writes the client server node specifications to the ini
		//
		public void WriteServerNodeSpecifications()
		{

			// Same expected value as in GetUpdatedValues but written immediately, so the two
			// compositions must stay in step.
			var nodeName = IniStatic.IniReadValue("JadeServer", "NodeName", "JadeService", this._iniPath);

			var jadeServer = ((JadeVersionUtil.IsJade7PlusServer) ? "HPSM" : "JadeLocal") + ",Jade" + nodeName;
			var jadeClient = IniStatic.IniReadValue("JadeClient", "ServerNodeSpecifications", "", _iniPath);
			if (string.IsNullOrEmpty(jadeClient) || !jadeClient.EqualsI(jadeServer))
			{
				IniStatic.IniWriteValue("JadeClient", "ServerNodeSpecifications", jadeServer, this._iniPath);
			}

		}

	}
}
