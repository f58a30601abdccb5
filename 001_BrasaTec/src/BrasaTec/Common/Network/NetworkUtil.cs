using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Serilog;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common.Network
{
    public static class NetworkUtil
    {
        /// <summary>
        /// Returns a free TCP port on the loopback interface; null if none could be obtained
        /// </summary>
        public static int? GetRandomUnusedPort()
        {
            Log.ForContext(typeof(NetworkUtil)).Debug("Probing for an unused loopback TCP port");
            try
            {
                // Port 0 lets the operating system pick a free port. Stop releases it again, so
                // the port is not held for the caller.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }
            catch { }
            // Reached only when creating, starting or reading the listener threw.
            return null;
        }

        /// <summary>
        /// Find out IF a local port is actively listening; null on error
        /// </summary>
        public static bool? PortListening(int port)
        {
            try
            {
                // Matches the port on any local address and family. Null means the listener table
                // could not be read, which is different from false.
                return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns the external IP address as reported by the web service; empty if unavailable
        /// </summary>
        public static string GetExternalIPAddress()
        {
            string url = "https://www.vendor.example/ip.php";
            string response = "";
            try
            {
                using (WebClient client = new WebClient())
                {
                    response = client.DownloadString(url);
                }
            }
            catch { }
            // Any download failure leaves the response empty, so an empty string comes back rather
            // than an exception.
            return (response ?? string.Empty).Trim().ReplaceI("IP=", "") ?? "";
        }

        public static bool IsValidPort(int portNumber)
        {
            // Valid range is 1 to 65535; 0 is excluded because binding to it means "let the system
            // choose".
            return portNumber > 0 && portNumber < 65536;
        }

        public static bool TestLocalhostAnyPort(string port)
        {
            // "localhost" may resolve to IPv4 or IPv6; the two methods below fix the address
            // family. All three wait at most 1000 ms.
            return new TestPort { Hostname = "localhost", Port = port, TimeoutMilliseconds = 1000 }.PortIsOpen;
        }

        public static bool TestLocalhost4Port(string port)
        {
            return new TestPort { Hostname = "127.0.0.1", Port = port, TimeoutMilliseconds = 1000 }.PortIsOpen;
        }

        public static bool TestLocalhost6Port(string port)
        {
            return new TestPort { Hostname = "::1", Port = port, TimeoutMilliseconds = 1000 }.PortIsOpen;
        }

        /// <summary>
        /// Find out what ports are actively listening
        /// </summary>
        /// <param name="basePort"></param>
        /// <param name="appservers"></param>
        /// <param name="isSDSPrimary"></param>
        /// <param name="sdsPort"></param>
        /// <returns></returns>
        public static bool CheckPortsAreInUse(int basePort, int appservers, bool isSDSPrimary, int sdsPort)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] listeners = properties.GetActiveTcpListeners();

            int portStart = basePort;
            // Checks basePort and every tenth port after it. Example: basePort 8000, appservers 3
            // gives 8000, 8010, 8020 and 8030; ports in between are not looked at, and appservers
            // 0 checks basePort alone.
            int portEnd = portStart + (appservers * 10);

            foreach (IPEndPoint connection in listeners)
            {
                for (int portToCheck = portStart; portToCheck <= portEnd; portToCheck += 10)
                {
                    if (connection.Port == portToCheck)
                    {
                        return true;
                    }
                }
                // The sdsPort only counts when this machine is the SDS primary; otherwise a
                // listener on it is ignored.
                if (isSDSPrimary && (connection.Port == sdsPort))
                {
                    return true;
                }
            }
            return false; // no ports used
        }

        public static bool CheckIfPortIsInUse(int port)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] listeners = properties.GetActiveTcpListeners();
            return listeners.Any(e => e.Port == port);
        }

        /// <summary>
        /// Tests if this is a valid host name.
        /// This does not check that the host actually exists.
        /// </summary>
        public static bool IsValidAddress(string hostname)
        {
            try // Basic sanity checks
            {
                if (string.IsNullOrWhiteSpace(hostname))
                return false;

                hostname = hostname.Trim();

                if (IPAddress.TryParse(hostname, out _))
                    return true;

                // Strings of only digits and dots that failed to parse as an IP address are
                // rejected here, so they cannot pass below as DNS names.
                if (hostname.All(ch => char.IsDigit(ch) || ch == '.'))
                    return false;

                // Only a DNS-style name is accepted here; IP literals were already accepted above,
                // and any other host name type gives false.
                return (Uri.CheckHostName(hostname) == UriHostNameType.Dns);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// returns multiple IPv4 and IPv6 address/addresses, newline seperated; null if none found or error
        /// </summary>
        public static string ResolveDNSAddress(string hostname)
        {
            var addresslist = ResolveDNSAddressList(hostname);
            if (addresslist?.Count > 0)
            {
                // Lines are joined with "\r\n" and no trailing newline. An empty list gives null
                // here, not an empty string.
                return string.Join("\r\n", addresslist);
            }
            return null;
        }

        /// <summary>
        /// returns single IPv4 or IPv6 address; null if none found or error
        /// </summary>
        public static string ResolveDNSAddressSingle(string hostname)
        {
            if (string.IsNullOrWhiteSpace(hostname))
                return null;
            try
            {
                // Returns the first IPv4 or IPv6 address in resolver order; addresses of other
                // families are skipped.
                IPAddress[] addresslist = Dns.GetHostAddresses(hostname);
                foreach (var addr in addresslist)
                    if (addr.AddressFamily == AddressFamily.InterNetwork || addr.AddressFamily == AddressFamily.InterNetworkV6)
                        try
                        {
                            string ip = addr.ToString();
                            if (!string.IsNullOrEmpty(ip))
                                return ip;
                        }
                        catch { }
            }
            catch { }
            return null;
        }

        public static System.Collections.Generic.List<string> ResolveDNSAddressList(string hostname)
        {
            var ret = new System.Collections.Generic.List<string>();
            if (string.IsNullOrWhiteSpace(hostname))
                return ret;
            try
            {
                IPAddress[] addresslist = Dns.GetHostAddresses(hostname);
                foreach (var addr in addresslist)
                    if (addr.AddressFamily == AddressFamily.InterNetwork || addr.AddressFamily == AddressFamily.InterNetworkV6)
                        try
                        {
                            string ip = addr.ToString ();
                            // Duplicates are dropped while the first-seen order is kept.
                            if (!ret.Contains (ip))
                                ret.Add (ip);
                        }
                        catch { }
            }
            catch { }
            return ret;
        }

        public static string GetFQDNs()
        {
            // Unlike the resolve methods, a failure to look up this host's own addresses is not
            // caught and propagates to the caller.
            var ret = new System.Collections.Generic.List<string>();

            // first get local IP address then lookup
            IPAddress[] addresslist = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (var addr in addresslist)
                if (addr.AddressFamily == AddressFamily.InterNetwork || addr.AddressFamily == AddressFamily.InterNetworkV6)
                    try
                    {
                        // Reverse lookup per local address; an address that fails to resolve is
                        // skipped rather than ending the loop.
                        string name = Dns.GetHostEntry(addr.ToString()).HostName;
                        if (!ret.Contains(name))
                            ret.Add(name);
                    }
                    catch { }

            // An empty string when nothing resolved, not null as in ResolveDNSAddress.
            if (ret.Count <= 0)
                return string.Empty;
            return string.Join("\r\n", ret);
        }

        public static string GetFQDN2()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();

            if (!string.IsNullOrEmpty(domainName))
            {
                string textToCheck = "." + domainName;
                // Appends the domain only when the host name does not already end with it.
                // Example: host "pc1" and domain "corp.local" give "pc1.corp.local".
                if (!hostName.EndsWith(textToCheck))
                {
                    hostName = hostName + "." + domainName;
                }
            }
            return hostName.TrimEnd(".");
        }

        public static string GetFQDN()
        {
            // An empty name resolves the local host; exceptions are not caught here.
            return Dns.GetHostEntry("").HostName;
        }

        /// <summary>
        /// Find out IF a single port is actively listening
        /// </summary>
        public static bool PortEstablishedDNS(string remoteAddress, int remotePort)
        {
            try
            {
                // A name may resolve to several addresses; a connection to any of them on
                // remotePort counts. A failed lookup ends up as false through the catch below.
                IPAddress[] addresslist = Dns.GetHostAddresses(remoteAddress);

                // use linq
                return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Where(e => e.RemoteEndPoint.Port == remotePort)
                    .SelectMany(e => addresslist, (e, theaddress) => new { e, theaddress })
                    .Where(a => a.e.RemoteEndPoint.Address.Equals(a.theaddress)).Select(a => a.e).Any();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Find out IF a single port is actively listening based on IP
        /// <para>Get the remote port being listened on the remote address; remoteAddress must be an IP address</para>
        /// </summary>
        /// <param name="remoteAddress">The IP for the remote address.</param>
        /// <param name="remotePort">The port on remoteAddress being listened on.</param>
        /// <returns></returns>
		public static bool PortEstablishedIP(string remoteAddress, int remotePort)
		{
			try
			{
				IPAddress address;
				// Input that is not an IP address gives false without any DNS lookup.
				if (IPAddress.TryParse(remoteAddress, out address))
				{   // use linq
					return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
						.Where(e => e.RemoteEndPoint.Port == remotePort && e.RemoteEndPoint.Address.Equals(address)).Any();
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

		public static string GetEnvUserDnsDomain()
        {
            // Null when the variable is not set for this process.
            return Environment.GetEnvironmentVariable("USERDNSDOMAIN");
        }

        public static string GetIPDomainName()
        {
            // Only NetworkInformationException is turned into an empty string; other exceptions
            // still propagate.
            try {
                return IPGlobalProperties.GetIPGlobalProperties().DomainName;
            } catch (NetworkInformationException) { }
            return "";
        }

        public static string GetIPHostName()
        {
            try {
                return IPGlobalProperties.GetIPGlobalProperties().HostName;
            } catch (NetworkInformationException) { }
            return "";
        }

        public static string GetIPDhcpScopeName()
        {
            try {
                return IPGlobalProperties.GetIPGlobalProperties().DhcpScopeName;
            } catch (NetworkInformationException) { }
            return "";
        }

        /// <summary>
        /// Returns the details of all network interfaces that are currently up.
        /// </summary>
        public static List<NetworkInterfaceDetails> GetAllUpNetworkInterfaces(bool skipReservedIPv6 = true)
        {
            return GetAllNetworkInterfaces(OperationalStatus.Up, skipReservedIPv6);
        }

        /// <summary>
        /// Returns the details of all network interfaces, optionally only those with the given operational status.
        /// </summary>
        public static List<NetworkInterfaceDetails> GetAllNetworkInterfaces(OperationalStatus? RequireOperationalStatus = default, bool skipReservedIPv6 = true)
        {
            var ret = new List<NetworkInterfaceDetails>();
            NetworkInterface[] ni = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nic in ni)
            {
                // Optional - extract a list of just those interfaces that are currently "Up";
                if (RequireOperationalStatus == null || nic.OperationalStatus == RequireOperationalStatus)
                    ret.Add(new NetworkInterfaceDetails(nic, skipReservedIPv6));
            }
            return ret;
        }

        // Returns the distinct DNS server addresses of all interfaces that are up.
        public static List<string> GetAllUpDnsServers(bool? ipv4 = null, bool? ipv6 = null)
        {
            var ret = new List<string>();
            foreach (var nd in GetAllUpNetworkInterfaces())
            {
                // With both flags null every DNS address is returned. Otherwise only families set
                // to true are added, so ipv4 false with ipv6 null returns an empty list.
                if (ipv4 == null && ipv6 == null)
                    ret.AddRange(nd.DnsAddresses);
                else
                {
                    if (ipv4 == true)
                        ret.AddRange(nd.DnsAddresses4);
                    if (ipv6 == true)
                        ret.AddRange(nd.DnsAddresses6);
                }
            }
            // Distinct keeps the first occurrence of each address in interface order.
            return ret.Distinct().ToList();
        }

        // Returns the distinct unicast addresses of up interfaces that have both a gateway and a DNS server.
        public static List<string> GetAllUpDnsGatewayUnicastAddresses(bool? ipv4 = null, bool? ipv6 = null)
        {
            var ret = new List<string>();
            foreach (var nd in GetAllUpNetworkInterfaces())
            {
                // Interfaces lacking either a gateway or a DNS server contribute nothing, whatever
                // the family flags.
                if (nd.GatewayIPAddresses.Any() && nd.DnsAddresses.Any())
                {
                    if (ipv4 == null && ipv6 == null)
                    {
                        ret.AddRange(nd.UniCastAddresses4);
                        ret.AddRange(nd.UniCastAddresses6);
                    }
                    if (ipv4 == true)
                        ret.AddRange(nd.UniCastAddresses4);
                    if (ipv6 == true)
                        ret.AddRange(nd.UniCastAddresses6);
                }
            }
            return ret.Distinct().ToList();
        }
    }
}
