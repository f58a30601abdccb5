/*
 * Turns one interface's IP properties into text lists of DNS, unicast and gateway addresses, split
 * by family. Every list goes through Texts, which filters by family, cleans the IPv6 text, and
 * drops reserved IPv6 addresses when asked. The combined lists put IPv4 entries before IPv6 ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common.Network
{
	/// <summary>
	/// The DNS, unicast and gateway addresses of one network interface, as text, split by family.
	/// With skipReservedIPv6 the reserved IPv6 addresses are left out.
	/// </summary>
	public class NetworkInterfaceDetails
	{
		public readonly List<string> DnsAddresses;
		public readonly List<string> DnsAddresses4;
		public readonly List<string> DnsAddresses6;
		public readonly List<string> UniCastAddresses4;
		public readonly List<string> UniCastAddresses6;
		public readonly List<string> GatewayIPAddresses;

		public NetworkInterfaceDetails(NetworkInterface nic, bool skipReservedIPv6)
		{
			var properties = nic.GetIPProperties();
			DnsAddresses4 = Texts(properties.DnsAddresses, AddressFamily.InterNetwork, skipReservedIPv6);
			DnsAddresses6 = Texts(properties.DnsAddresses, AddressFamily.InterNetworkV6, skipReservedIPv6);
			// The order is by family rather than as reported, so an IPv6 server listed before an
			// IPv4 one ends up after it.
			DnsAddresses = DnsAddresses4.Concat(DnsAddresses6).ToList();
			UniCastAddresses4 = Texts(properties.UnicastAddresses.Select(address => address.Address), AddressFamily.InterNetwork, skipReservedIPv6);
			UniCastAddresses6 = Texts(properties.UnicastAddresses.Select(address => address.Address), AddressFamily.InterNetworkV6, skipReservedIPv6);
			// The list is materialised because it is enumerated once for each family.
			var gateways = properties.GatewayAddresses.Select(gateway => gateway.Address).ToList();
			GatewayIPAddresses = Texts(gateways, AddressFamily.InterNetwork, skipReservedIPv6)
				.Concat(Texts(gateways, AddressFamily.InterNetworkV6, skipReservedIPv6)).ToList();
		}

		/// <summary>
		/// The reserved check runs on the cleaned text, and only for IPv6 when skipReservedIPv6 is
		/// set; IPv4 addresses are never dropped.
		/// </summary>
		static List<string> Texts(IEnumerable<IPAddress> addresses, AddressFamily family, bool skipReservedIPv6)
			=> addresses.Where(address => address.AddressFamily == family)
				.Select(address => address.ToString().GetCleanIPv6())
				.Where(text => family != AddressFamily.InterNetworkV6 || !skipReservedIPv6 || !text.IsIPv6Reserved())
				.ToList();
	}
}
