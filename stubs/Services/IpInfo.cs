// Stand-in for IpInfo (the ipinfo.io client): instead of asking the service where this machine
// is, it works it out from the machine itself, with no network call: the address is this
// machine's first non-loopback IPv4 address, the country comes from the current culture's region
// (or, when the culture names none, from the local time zone through the system's zone.tab), and
// the city is the city part of the local time zone id ("Europe/Paris" -> "Paris"). What it cannot
// know (Region, Loc, Org) stays null.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IpInfo
{
    /// <summary>Where the machine is.</summary>
    public class IpInfoResponse
    {
        public string Ip { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Country { get; set; }

        public string Loc { get; set; }

        public string Org { get; set; }
    }

    public class IpInfoApi
    {
        public IpInfoApi(string token, HttpClient client)
        {
            Token = token;
            Client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public string Token { get; }

        public HttpClient Client { get; }

        /// <summary>Where this machine is, worked out from its own address, culture and time zone.</summary>
        public Task<IpInfoResponse> GetCurrentInformationAsync()
        {
            string zone = TimeZoneInfo.Local.Id;
            return Task.FromResult(new IpInfoResponse
            {
                Ip = LocalAddress(),
                Country = CultureCountry() ?? ZoneCountry(zone),
                City = ZoneCity(zone),
            });
        }

        private static string LocalAddress()
        {
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    var address = nic.GetIPProperties().UnicastAddresses
                        .Select(u => u.Address)
                        .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                    if (address != null)
                        return address.ToString();
                }
            }
            catch (NetworkInformationException)
            {
            }
            catch (PlatformNotSupportedException)
            {
            }
            return IPAddress.Loopback.ToString();
        }

        // The two-letter region of the current culture; null when the culture names no region.
        private static string CultureCountry()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                var region = culture.Equals(CultureInfo.InvariantCulture) ? null
                    : culture.IsNeutralCulture ? RegionInfo.CurrentRegion
                    : new RegionInfo(culture.Name);
                string code = region?.TwoLetterISORegionName;
                if (code != null && code.Length == 2 && code != "IV" && code != "ZZ")
                    return code;
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        // The country of a zone id such as "Europe/Paris", from the system's zone table.
        private static string ZoneCountry(string zone)
        {
            foreach (var table in new[] { "/usr/share/zoneinfo/zone.tab", "/usr/share/zoneinfo/zone1970.tab" })
            {
                if (!File.Exists(table))
                    continue;
                foreach (var line in File.ReadLines(table))
                {
                    if (line.StartsWith("#"))
                        continue;
                    var columns = line.Split('\t');
                    if (columns.Length >= 3 && columns[2] == zone)
                        return columns[0].Split(',')[0];
                }
            }
            return null;
        }

        // "Europe/Paris" -> "Paris", "America/Argentina/Buenos_Aires" -> "Buenos Aires"; none for
        // "UTC", "Etc/GMT+1" or a Windows zone name.
        private static string ZoneCity(string zone)
        {
            int slash = zone.LastIndexOf('/');
            if (slash <= 0 || slash == zone.Length - 1 || zone.StartsWith("Etc/", StringComparison.OrdinalIgnoreCase))
                return null;
            return zone.Substring(slash + 1).Replace('_', ' ');
        }
    }
}
