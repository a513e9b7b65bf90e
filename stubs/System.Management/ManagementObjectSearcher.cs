// Stand-in for System.Management (WMI), which throws under Mono: only the members 009's
// get_local_if calls. Queries "SELECT * FROM Win32_NetworkAdapterConfiguration [WHERE Prop = 'value']"
// and answers from this machine's own interfaces (System.Net.NetworkInformation).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Only "SELECT * FROM" one class, with at most one "Prop = 'value'" test, is accepted; the
    /// real searcher takes fuller WQL (AND, OR, other operators and property lists), which this
    /// stub rejects with ManagementException.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ManagementException("Invalid query: " + query);
            if (!string.Equals(m.Groups[1].Value, "Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid class: " + m.Groups[1].Value);

            var found = new List<ManagementObject>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                ManagementObject mo = AdapterConfiguration(ni);
                if (m.Groups[2].Success)
                {
                    object v = mo[m.Groups[2].Value];
                    if (v == null || !string.Equals(v.ToString(), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                        continue;
                }
                found.Add(mo);
            }
            return new ManagementObjectCollection(found);
        }

        // One Win32_NetworkAdapterConfiguration instance: IPv4 addresses first, as Windows lists them.
        private static ManagementObject AdapterConfiguration(NetworkInterface ni)
        {
            string[] addresses = ni.GetIPProperties().UnicastAddresses
                .Select(u => u.Address)
                .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                .Select(a => a.ToString())
                .ToArray();
            var props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            props["Description"] = ni.Description;
            props["DNSHostName"] = Dns.GetHostName();
            props["IPEnabled"] = ni.OperationalStatus == OperationalStatus.Up && addresses.Length > 0;
            props["IPAddress"] = addresses.Length > 0 ? addresses : null;
            return new ManagementObject(props);
        }
    }

    /// <summary>
    /// The real collection also has Count, CopyTo and Dispose; this stub can only be enumerated.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object v;
                if (!properties.TryGetValue(propertyName, out v))
                    throw new ManagementException("Not found: " + propertyName);
                return v;
            }
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }
}
