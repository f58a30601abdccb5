/*
 * Keeps the list of web applications set up for the server's schema and reads listening ports from
 * connection names. The single shared instance's constructor makes sure a web XML file exists,
 * removes two INI flags and then loads that file into WebAppList. Each loaded entry is matched
 * against a built-in catalogue of known applications per schema, which supplies its application
 * type and enabled flag. Static helpers pull ports out of "address:port" connection names, and a
 * set of INI helpers moves old WebOptions values into WebApp objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Serilog;
using BrasaTec.Common.Extension;
using BrasaTec.Common.FileIO;
using BrasaTec.Common.Util;

namespace BrasaTec.Common.Settings.JADE
{
    public class WebApplications
    {
        /// <summary>
        /// Created eagerly, so every caller of Instance shares one object and one WebAppList.
        /// </summary>
        internal static readonly WebApplications _instance = new WebApplications();

        /// <summary>
        /// An explicit static constructor, even an empty one, tells the C# compiler not to mark the
        /// type beforefieldinit, so _instance is built on first use of the class.
        /// </summary>
        static WebApplications()
        {
        }

        public static WebApplications Instance => _instance;

        internal List<WebApp> WebAppList { get; } = new List<WebApp>();

        /// <summary>
        /// If the web XML is missing, a blank file is generated at the default path before loading
        /// is tried.
        /// </summary>
        public WebApplications()
        {
            if (!IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerWebXmlPath))
                SettingFileDefault.GenerateWebConfigBlank(
                    JadeServerIO.GetJadeServerWebXmlDefaultPath, Server.Instance.Schema);

            // Both INI flags are removed on every construction, whether or not the XML exists.
            IniStatic.IniDeleteValue("WebOptions", "XMLBlank", JadeServerIO.GetJadeServerIniPath);
            IniStatic.IniDeleteValue("WebOptions", "SettingsConverted", JadeServerIO.GetJadeServerIniPath);
            // The second existence check matters: generating the blank file may not have produced
            // a file at the path being loaded.
            if (IoUtil.CheckExistsFile(JadeServerIO.GetJadeServerWebXmlPath)) LoadWebApps();
        }

        public void LoadWebApps()
        {
            var xmlPath = JadeServerIO.GetJadeServerWebXmlPath;
            if (!IoUtil.CheckExistsFile(xmlPath))
                return;

            try
            {
                // The list is cleared first, so a parse failure leaves it empty rather than
                // holding stale entries.
                WebAppList.Clear();
                dynamic xmlSettings = null;
                try
                {
                    xmlSettings = DynamicXml.Parse(File.ReadAllText(xmlPath));
                }
                catch (Exception e)
                {
                    // A parse failure is only logged, and xmlSettings stays null, so nothing is
                    // loaded.
                    Log.Logger.Warning($"WebXml Exception: {e}");
                }

                if (xmlSettings != null)
                {
                    var applications = xmlSettings.application;
                    // A single application element parses as one object: it is read as a list of one.
                    if (applications != null && !(applications is object list && list.IsGenericList()))
                        applications = new List<object> { applications };
                    if (applications != null)
                        foreach (var webApp in applications)
                        {
                            // Unknown schema and name pairs get no catalogue entry, so they load
                            // with an empty application type and disabled by default.
                            var details = GetWebAppDetails(webApp.schema, webApp.name);
                            var applicationType = details?.ApplicationType ?? "";
                            var application = new WebApp(webApp.schema, webApp.name, applicationType,
                                details?.EnableByDefault == true);
                            application.ApplicationCopies = webApp.web_config.application_copies;
                            application.ConnectionName = webApp.web_config.connection_name;
                            WebAppList.Add(application);
                        }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warning($"WebXml Exception: {ex}");
            }
        }

        public List<int> GetExternallyBoundPorts()
        {
            return GetExternallyBoundPorts(WebAppList.Select(webApp => webApp.ConnectionName));
        }

        public static List<int> GetConfiguredPorts(string xmlPath)
        {
            // A blank or missing path gives an empty list, not an exception.
            if (string.IsNullOrWhiteSpace(xmlPath) || !File.Exists(xmlPath))
                return new List<int>();

            try
            {
                // Every element named connection_name at any depth is read, with the name matched
                // ignoring case.
                return GetConfiguredPorts(from element in XDocument.Load(xmlPath).Descendants()
                    where element.Name.LocalName.Equals("connection_name", StringComparison.OrdinalIgnoreCase)
                    select element.Value);
            }
            catch (Exception e)
            {
                Log.Logger.Warning($"WebXml Exception: {e}");
                return new List<int>();
            }
        }

        internal static List<int> GetConfiguredPorts(IEnumerable<string> connectionNames)
        {
            var ports = new List<int>();
            foreach (var connectionName in connectionNames)
            {
                if (string.IsNullOrWhiteSpace(connectionName))
                    continue;

                var normalized = connectionName.Trim();
                var separator = normalized.LastIndexOf(':');
                if (separator <= 0 || separator == normalized.Length - 1)
                    continue;

                // Only ports from 1 to 65535 are kept, and the result has no duplicates and is
                // sorted ascending.
                if (int.TryParse(normalized.Substring(separator + 1), out var port) && port > 0 && port <= 65535)
                    ports.Add(port);
            }

            return ports.Distinct().OrderBy(port => port).ToList();
        }

        /// <summary>
        /// Unlike GetConfiguredPorts, the name is not trimmed, so surrounding spaces make the
        /// address fail to parse.
        /// </summary>
        internal static List<int> GetExternallyBoundPorts(IEnumerable<string> connectionNames)
        {
            var ports = new List<int>();
            foreach (var connectionName in connectionNames)
            {
                if (string.IsNullOrWhiteSpace(connectionName))
                    continue;

                var separator = connectionName.LastIndexOf(':');
                if (separator <= 0 || separator == connectionName.Length - 1)
                    continue;

                var address = connectionName.Substring(0, separator);
                var portText = connectionName.Substring(separator + 1);
                if (System.Net.IPAddress.TryParse(address, out var parsedAddress) &&
                    parsedAddress.Equals(System.Net.IPAddress.Any) &&
                    int.TryParse(portText, out var port) &&
                    port > 0 &&
                    port <= 65535)
                    ports.Add(port);
            }

            return ports.Distinct().OrderBy(port => port).ToList();
        }

        /// <summary>
        /// A new list and new WebApp objects are built on each call, so callers can change what
        /// they get back without changing the catalogue.
        /// </summary>
        internal static ArrayList PopulateWebAppsArray()
        {
            return new ArrayList
            {
                new WebApp("Baker", "RestServiceBK", "RestServices", true) { ApplicationCopies = "3" },
                new WebApp("Baker", "RestfulJsonServiceBK", "WebServices", true) { ApplicationCopies = "3" },
                new WebApp("Baker", "WebServices", "WebServices", true) { ApplicationCopies = "1" },
                new WebApp("Baker", "WebOrder", "WebEnabledForms", false),
                new WebApp("Baker", "WebNIP", "WebEnabledForms", false),
                new WebApp("Baker", "BakerServices", "WebServices", false),

                new WebApp("Charolais", "SireSelector", "WebEnabledForms", true),
                new WebApp("StockAgent", "WebSale", "WebEnabledForms", true),

                new WebApp("SSIlive", "RestfulJsonServiceLV", "WebServices", true) { ApplicationCopies = "3" },
                new WebApp("SSIlive", "RestServiceLV", "RestServices", true) { ApplicationCopies = "3" },
                new WebApp("SSIlive", "LiveUpdateWebService", "WebServices", true) { ApplicationCopies = "3" },
                new WebApp("SSIlive", "LiveUpdate", "WebEnabledForms", true) { ApplicationCopies = "3" },
                new WebApp("SSIlive", "LivePDF", "WebEnabledForms", true) { ApplicationCopies = "3" },

                new WebApp("GWTS", "GWTSWebServices", "WebServices", true),
                new WebApp("GWTS", "RestfulJsonServiceGW", "WebServices", true) { ApplicationCopies = "3" },

                new WebApp("GeoTech", "GeoTechWeb", "WebEnabledForms", true),
                new WebApp("GeoTech", "RestfulJsonServiceGO", "WebServices", true),

                new WebApp("OKgiftShop", "WebServices", "WebServices", true) { ApplicationCopies = "3" },

                new WebApp("TLsystem", "WebServices", "WebServices", true) { ApplicationCopies = "3" },

                new WebApp("WorkShop", "RestfulJsonServiceWS", "WebServices", true) { ApplicationCopies = "3" },
                new WebApp("WorkShop", "WorkshopServices", "WebServices", true) { ApplicationCopies = "3" },

                new WebApp("Warehouse", "RestfulJsonServiceWH", "WebServices", true) { ApplicationCopies = "3" }
            };
        }

        /// <summary>
        /// Returns every catalogue entry whose schema matches by EqualsI, or an empty list if none
        /// does.
        /// </summary>
        public static ArrayList GetWebApps(string schema)
        {
            var arrayList = new ArrayList();
            var webApps = PopulateWebAppsArray();
            foreach (WebApp application in webApps)
                if (application.Schema.EqualsI(schema))
                    arrayList.Add(application);
            return arrayList;
        }

        /// <summary>
        /// Returns the first catalogue match, or null, which LoadWebApps handles with its
        /// null-conditional reads.
        /// </summary>
        internal static WebApp GetWebAppDetails(string schema, string application)
        {
            var webApps = PopulateWebAppsArray();
            foreach (WebApp webApp in webApps)
                if (webApp.Schema.EqualsI(schema) && webApp.Application.EqualsI(application))
                    return webApp;
            return null;
        }

        /// <summary>
        /// Never returns null: unknown applications get an enabled placeholder.
        /// </summary>
        internal static WebApp GetWebApp(string schema, string application)
        {
            var webApps = PopulateWebAppsArray();
            foreach (WebApp webApp in webApps)
                if (webApp.Schema.EqualsI(schema) && webApp.Application.EqualsI(application))
                    return webApp;

            // The type is guessed from the name, so "MyRestApi" becomes RestServices and "Orders"
            // becomes WebServices.
            if (application.ContainsI("Rest"))
                return new WebApp(schema, application, "RestServices", true);

            return new WebApp(schema, application, "WebServices", true);
        }

        internal ArrayList GetWebOptionsEntries(string sectionContents)
        {
            // Splitting on '\r' and '\n' separately turns each CRLF into an empty piece, which the
            // '=' test then skips.
            var webOptions = sectionContents.Split("\r\n".ToCharArray());
            var entriesList = new ArrayList();
            foreach (var webOptionStr in webOptions)
                if (!webOptionStr.Trim().StartsWith("[") && webOptionStr.Trim().Contains("="))
                {
                    // The key is the untrimmed text before the first '=', so "Port=80" gives
                    // "Port".
                    var entry = webOptionStr.Split("=".ToCharArray())[0];
                    entriesList.Add(entry);
                }

            return entriesList;
        }

        /// <summary>
        /// The key is app_type, or app alone when type is empty, so "WebOrder" with "Port" reads
        /// "WebOrder_Port".
        /// </summary>
        internal string GetAndDisableEntry(string app, string type, string defaultStr)
        {
            string entry;
            if (!string.IsNullOrEmpty(type))
                entry = app + "_" + type;
            else
                entry = app ?? "";

            // "<default>" is the sentinel read back when the key is absent.
            var value = IniStatic.IniReadValue("WebOptions", entry, "<default>", JadeServerIO.GetJadeServerIniPath);
            if (value.IsDefault())
            {
                value = defaultStr;
            }
            else
            {
                // disable entry
                IniStatic.IniWriteValue("WebOptions", "//" + entry, value, JadeServerIO.GetJadeServerIniPath);
                // After the value is copied under a "//" key and the original is deleted, a second
                // call for the same entry returns defaultStr.
                IniStatic.IniDeleteValue("WebOptions", entry, JadeServerIO.GetJadeServerIniPath);
            }

            return value;
        }

        internal WebApp AppendWebApp(ref ArrayList apps, string application, string connectionName,
            string applicationCopies, string virtualDirectory)
        {
            // The lookup uses ==, so it is exact and case-sensitive, unlike the EqualsI matching
            // in the catalogue lookups.
            var webApp = apps.Cast<WebApp>().FirstOrDefault(app => app.Application == application);
            if (webApp is null)
            {
                // The catalogue object is passed to WebApp's copy constructor, and that copy is
                // what gets added to apps.
                webApp = new WebApp(GetWebApp(Server.Instance.Schema, application));
                apps.Add(webApp);
            }

            // Only non-empty arguments overwrite, so repeated calls can fill in fields a piece at
            // a time without clearing earlier values.
            if (!string.IsNullOrEmpty(connectionName))
                webApp.ConnectionName = connectionName;
            if (!string.IsNullOrEmpty(applicationCopies))
                webApp.ApplicationCopies = applicationCopies;
            if (!string.IsNullOrEmpty(virtualDirectory))
                webApp.VirtualDirectory = virtualDirectory;

            return webApp;
        }
    }
}
