using System.Collections.Generic;
using BrasaTec.Common.FileIO;

namespace BrasaTec.Common.Settings
{
	// IMPORTANT! Update this version number when adding or subtracting
	//	ini settings
	public class JADESslDefaults : JadeDefaultsAbstract
	{

		public const int MyIniVersion = 1;

		public JADESslDefaults(string jadeIniPath) : base(jadeIniPath, MyIniVersion)
		{
			this.WriteDefaults();
		}

		// builds a new list of class iniUpdates to invoke
		public override List<IniEntry> GetUpdatedValues()
		{

			var working = new List<IniEntry>();

			return working;
		}

	

		// writes the non-SSL configuration to the ini
		//
		public void WriteDefaults()
		{
			IniStatic.IniWriteValue<bool>("NoSslConfiguration",
				"UseEncryption",
				false,
				this._iniPath);
			IniStatic.IniWriteValue<bool>("NoSslConfiguration",
				"RequireClientAuthentication",
				false,
				this._iniPath);
			IniStatic.IniDeleteValue("NoSslConfiguration",
				"ServerCertificateToSendName",
				this._iniPath);
			IniStatic.IniDeleteValue("NoSslConfiguration",
				"AcceptableClientCertificateToReceiveNames",
				this._iniPath);
			IniStatic.IniDeleteValue("NoSslConfiguration",
				"ClientCertificateToSendName",
				this._iniPath);
			IniStatic.IniDeleteValue("NoSslConfiguration",
				"BrasaTec.ServerCertificateThumbprint",
				this._iniPath);
			IniStatic.IniDeleteValue("NoSslConfiguration",
				"BrasaTec.ClientCertificateThumbprint",
				this._iniPath);
		}

	}
}
