// Stand-in for the maker's shared library ZalriLio.SQL.Shared: lists the SQL Server instances a
// SQL Browser reports. The browser is asked directly (UDP request 0x03, "all instances") at the
// host:port held in the SQL_BROWSER_ADDRESS environment variable; with no such setting nothing is
// asked and no instance is listed. No broadcast is ever sent.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZalriLio.SQL.Shared
{
    public static class SQLServerInstances
    {
        /// <summary>The setting naming the SQL Browser to ask, as host:port.</summary>
        private const string BrowserAddressVariable = "SQL_BROWSER_ADDRESS";

        private const int ReplyTimeoutMilliseconds = 2000;
        private const string DefaultInstanceName = "MSSQLSERVER";

        /// <summary>
        /// The names of the instances the SQL Browser reports: "machine" for a default instance,
        /// "machine\instance" for a named one. With useOnlyFirstInstance only the first instance
        /// of each machine is given.
        /// </summary>
        public static string[] GetAvailable(bool useOnlyFirstInstance)
        {
            string address = Environment.GetEnvironmentVariable(BrowserAddressVariable);
            if (String.IsNullOrEmpty(address))
                return new string[0];

            byte[] reply = AskBrowser(ParseEndPoint(address));
            if (reply == null)
                return new string[0];
            return ParseReply(reply, useOnlyFirstInstance);
        }

        private static IPEndPoint ParseEndPoint(string address)
        {
            int colon = address.LastIndexOf(':');
            int port;
            if (colon <= 0 || !Int32.TryParse(address.Substring(colon + 1), out port) || port <= 0 || port > 65535)
                throw new FormatException(BrowserAddressVariable + " must be host:port, not '" + address + "'.");

            string host = address.Substring(0, colon);
            IPAddress ip;
            if (!IPAddress.TryParse(host, out ip))
                ip = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork)
                     ?? Dns.GetHostAddresses(host)[0];
            return new IPEndPoint(ip, port);
        }

        /// <summary>Sends the "all instances" request and returns the reply, or null when none came.</summary>
        private static byte[] AskBrowser(IPEndPoint browser)
        {
            using (UdpClient client = new UdpClient(browser.AddressFamily))
            {
                client.Client.ReceiveTimeout = ReplyTimeoutMilliseconds;
                client.Send(new byte[] { 0x03 }, 1, browser);
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    return client.Receive(ref from);
                }
                catch (SocketException)
                {
                    // No reply in time, or nothing listening there.
                    return null;
                }
            }
        }

        /// <summary>
        /// The reply is 0x05, a little-endian u16 length, then records
        /// "ServerName;M;InstanceName;I;IsClustered;No;Version;V;tcp;P;;" one after another.
        /// </summary>
        private static string[] ParseReply(byte[] reply, bool useOnlyFirstInstance)
        {
            if (reply.Length < 3 || reply[0] != 0x05)
                return new string[0];
            int length = Math.Min(reply[1] | (reply[2] << 8), reply.Length - 3);
            string text = Encoding.Default.GetString(reply, 3, length);

            List<string> names = new List<string>();
            List<string> machines = new List<string>();
            foreach (string record in text.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = record.Split(';');
                string machine = null, instance = null;
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    if (parts[i].Equals("ServerName", StringComparison.OrdinalIgnoreCase))
                        machine = parts[i + 1];
                    else if (parts[i].Equals("InstanceName", StringComparison.OrdinalIgnoreCase))
                        instance = parts[i + 1];
                }
                if (String.IsNullOrEmpty(machine))
                    continue;

                if (useOnlyFirstInstance)
                {
                    if (machines.Exists(m => m.Equals(machine, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    machines.Add(machine);
                }

                string name = String.IsNullOrEmpty(instance) || instance.Equals(DefaultInstanceName, StringComparison.OrdinalIgnoreCase)
                    ? machine
                    : machine + "\\" + instance;
                if (!names.Contains(name))
                    names.Add(name);
            }
            return names.ToArray();
        }
    }
}
