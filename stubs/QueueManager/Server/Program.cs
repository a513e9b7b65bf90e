// Stand-in for a queue manager (outside code that can't be had here), written from what the callers need.
// mono bin/QueueManager.exe [-m QM1] [-p 1414] [-f definitions]   (listens on 127.0.0.1 only)
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IBM.WMQ;

namespace QueueManager
{
    /// <summary>
    /// Main reads option pairs, loads the definitions (by default QM1.definitions beside the
    /// executable), lets -m override the name from the file, starts the broker, then accepts
    /// loopback TCP connections forever, serving each on its own background thread.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string name = null, file = null;
            int port = 1414;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "-m": name = args[i + 1]; break;
                    case "-p": port = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                    case "-f": file = args[i + 1]; break;
                    default: return Usage();
                }
            }
            if (args.Length % 2 != 0) return Usage();
            if (file == null) file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QM1.definitions");
            var qm = new QMgr();
            try
            {
                Definitions.Load(qm, file);
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
                Console.Error.WriteLine("QueueManager: cannot read " + file + ": " + e.Message);
                return 1;
            }
            if (name != null) qm.Name = name;
            qm.StartBroker();
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("QueueManager: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("Queue manager " + qm.Name + " (stand-in) listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new Session(qm, client);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: QueueManager [-m QMgrName] [-p port] [-f definitions]");
            return 2;
        }
    }
}
