/*
 * Writes a default web configuration XML file that lists the web applications found for a schema,
 * wrapped in a jade_config root element.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BrasaTec.Common.Settings.JADE;
using Serilog;

namespace BrasaTec.Common.Settings
{
	public class SettingFileDefault
	{
		public static void GenerateSslConfigBlank(string xmlPath, string schema)
		{
		}

		public static void GenerateWebConfigBlank(string xmlPath, string schema)
		{
			try
			{
				ArrayList arrayList = WebApplications.GetWebApps(schema);
				string def;
				if (arrayList.Count > 0)
				{
					// Aggregate starts from the XML declaration and opening tag and appends each
					// app's fragment in list order.
					def = arrayList.Cast<WebApp>().Aggregate("<?xml version=\"1.0\"?>" + Environment.NewLine + "<jade_config>" + Environment.NewLine, (current, app) => current + app.GetConfigXml());
					def += "</jade_config>" + Environment.NewLine;
				}
				else
				{
					// With no apps found, two placeholder entries for REST and web services are
					// written instead.
					WebApp restApp = new WebApp(schema, "RestServiceXX", "RestServices", true);
					WebApp webApp = new WebApp(schema, "RestfulJsonServiceXX", "WebServices", true);
					def = "<?xml version=\"1.0\"?>" + Environment.NewLine + "<jade_config>" + Environment.NewLine;
					def += restApp.GetConfigXml();
					def += webApp.GetConfigXml();
					def += "</jade_config>" + Environment.NewLine;
				}
				// This StreamWriter constructor replaces any existing file at the path.
				StreamWriter outfile = new StreamWriter(xmlPath);
				outfile.Write(def);
				// A failure, including a write error, is logged and can leave no file or a partial
				// one.
				outfile.Close();
			}
			catch (Exception e)
			{
				Log.Logger.Warning($"WebXml Exception: {e}");
			}
		}
	}

}
