// Stands in for Microsoft SQL Server: a small TDS 7.4 server on 127.0.0.1 whose databases are the
// SQLite files <name>.db of one data folder, with one SQL login and an optional SQL Browser answer.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public sealed class StandInServer : IDisposable
    {
        private readonly string dataFolder;
        private readonly int requestedPort, requestedBrowserPort;
        private readonly string instanceName;
        private readonly List<TdsSession> sessions = new List<TdsSession>();
        private TcpListener listener;
        private UdpClient browser;

        public StandInServer(string dataFolder, string login, string password, int port = 0, int browserPort = -1, string instanceName = "SQLEXPRESS")
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            Login = login;
            Password = password;
            requestedPort = port;
            requestedBrowserPort = browserPort;
            this.instanceName = instanceName;
            Name = Environment.MachineName + "\\" + instanceName;
        }

        public int Port { get; private set; }

        public int BrowserPort { get; private set; }

        internal string Login { get; }

        internal string Password { get; }

        /// <summary>What @@SERVERNAME returns and errors name as their server.</summary>
        internal string Name { get; }

        public void Start()
        {
            Directory.CreateDirectory(dataFolder);
            // A new master database is an empty SQLite file, without the system tables that SQL
            // Server's master database holds.
            if (FindDatabase("master") == null) File.WriteAllBytes(Path.Combine(dataFolder, "master.db"), new byte[0]);
            // Listens only on the loopback address, whereas SQL Server can also accept TCP
            // connections on the machine's other addresses.
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "TDS listener" }.Start();
            if (requestedBrowserPort >= 0)
            {
                browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, requestedBrowserPort));
                BrowserPort = ((IPEndPoint)browser.Client.LocalEndPoint).Port;
                new Thread(Browse) { IsBackground = true, Name = "SQL Browser" }.Start();
            }
        }

        public void Dispose()
        {
            if (listener != null) listener.Stop();
            if (browser != null) browser.Close();
            lock (sessions)
            {
                foreach (TdsSession session in sessions.ToArray()) session.Close();
            }
        }

        internal IEnumerable<string> DatabaseNames()
        {
            foreach (string file in Directory.GetFiles(dataFolder, "*.db"))
            {
                yield return Path.GetFileNameWithoutExtension(file);
            }
        }

        /// <summary>The database's name as its file spells it, found without regard to case; null when there is none.</summary>
        internal string FindDatabase(string name)
        {
            foreach (string known in DatabaseNames())
            {
                if (string.Equals(known, name, StringComparison.OrdinalIgnoreCase)) return known;
            }
            return null;
        }

        internal SQLiteConnection Open(string name)
        {
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(dataFolder, name + ".db") + ";Pooling=False;Default Timeout=30");
            connection.Open();
            return connection;
        }

        internal void Forget(TdsSession session)
        {
            lock (sessions) sessions.Remove(session);
        }

        private void Accept()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                TdsSession session = new TdsSession(this, socket);
                lock (sessions) sessions.Add(session);
                new Thread(session.Run) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        /// <summary>SQL Browser: 02/03 asks for every instance, 04 + name for one; the answer is 05 + u16 length + the list.</summary>
        private void Browse()
        {
            while (true)
            {
                IPEndPoint client = null;
                byte[] request;
                try
                {
                    request = browser.Receive(ref client);
                }
                catch (Exception)
                {
                    return;
                }
                bool all = request.Length > 0 && (request[0] == 2 || request[0] == 3);
                bool one = request.Length > 1 && request[0] == 4
                    && string.Equals(Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0'), instanceName, StringComparison.OrdinalIgnoreCase);
                if (!all && !one) continue;
                // The Browser answer always gives ServerName as localhost and the fixed version
                // 15.0.2000.5, where SQL Server Browser reports the machine's name and the running
                // instance's real version.
                byte[] text = Encoding.ASCII.GetBytes("ServerName;localhost;InstanceName;" + instanceName + ";IsClustered;No;Version;15.0.2000.5;tcp;" + Port + ";;");
                byte[] answer = new byte[text.Length + 3];
                answer[0] = 5;
                answer[1] = (byte)text.Length;
                answer[2] = (byte)(text.Length >> 8);
                text.CopyTo(answer, 3);
                browser.Send(answer, answer.Length, client);
            }
        }

        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
            string data, login, password, port, browserPort, instance;
            if (!options.TryGetValue("--data", out data) || !options.TryGetValue("--login", out login) || !options.TryGetValue("--password", out password))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe --port 14330 --data DIR --login sa --password PASS [--browser-port 1434] [--instance SQLEXPRESS]");
                return 2;
            }
            StandInServer server = new StandInServer(data, login, password,
                options.TryGetValue("--port", out port) ? int.Parse(port) : 0,
                options.TryGetValue("--browser-port", out browserPort) ? int.Parse(browserPort) : -1,
                options.TryGetValue("--instance", out instance) ? instance : "SQLEXPRESS");
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,{0} (data {1}{2})", server.Port, server.dataFolder,
                server.BrowserPort > 0 ? ", SQL Browser on UDP " + server.BrowserPort : "");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
