using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>A user station's end of the service's protocols, from its own loopback address.</summary>
    class Station : IDisposable
    {
        public const int CommandLength = 29;
        public const string TestHost = "10.77.0.2";
        private readonly TcpClient client;
        public Stream Stream;

        public Station(string address, int port)
        {
            client = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
            client.Connect(IPAddress.Loopback, port);
            Stream = client.GetStream();
            Stream.ReadTimeout = 5000;
        }

        public static byte[] Frame(string command)
        {
            byte[] frame = new byte[CommandLength];
            Encoding.ASCII.GetBytes(command, 0, command.Length, frame, 0);
            return frame;
        }

        /// <summary>Sends a command, then any data, and reads the 29-byte answer.</summary>
        public string Command(string command, byte[] data = null)
        {
            Stream.Write(Frame(command), 0, CommandLength);
            if (data != null) Stream.Write(data, 0, data.Length);
            return Encoding.ASCII.GetString(Read(CommandLength));
        }

        public byte[] Read(int count)
        {
            byte[] answer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = Stream.Read(answer, read, count - read);
                if (n <= 0) throw new IOException("closed after " + read + " bytes");
                read += n;
            }
            return answer;
        }

        /// <summary>A discovery request laid out as the client's Data.ToByte writes it; the answer or null.</summary>
        public static string Discover(int port, int command, byte[] datagram = null, string host = "127.0.0.1")
        {
            if (datagram == null)
            {
                byte[] name = Encoding.UTF8.GetBytes("station");
                datagram = new byte[12 + name.Length];
                BitConverter.GetBytes(command).CopyTo(datagram, 0);
                BitConverter.GetBytes(name.Length).CopyTo(datagram, 4);
                name.CopyTo(datagram, 12);
            }
            using (UdpClient udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 2000;
                IPEndPoint from = new IPEndPoint(IPAddress.Parse(host), port);
                udp.Send(datagram, datagram.Length, from);
                try { return Encoding.ASCII.GetString(udp.Receive(ref from)); }
                catch (SocketException) { return null; }
            }
        }

        /// <summary>Waits until the discovery port answers, up to ten seconds.</summary>
        public static string AwaitDiscovery(int port, string host = "127.0.0.1")
        {
            for (int i = 0; i < 5; i++)
            {
                string answer = Discover(port, 0, null, host);
                if (answer != null) return answer;
            }
            return null;
        }

        /// <summary>
        /// Starts the service built beside the tests with mono-service, with these start
        /// arguments, in the test host's namespace when one is named, and waits for discovery.
        /// </summary>
        public static void StartService(string lockFile, int discoveryPort, string arguments, string netns = null)
        {
            string exe = typeof(FenveVo.SSMgrService).Assembly.Location;
            string tool = "mono-service";
            string command = "-l:" + lockFile + " -d:" + Path.GetDirectoryName(exe) + " " + exe + " " + arguments;
            if (netns != null)
            {
                Process.Start(Path.Combine(Path.GetDirectoryName(exe), "testhost.sh")).WaitForExit();
                command = "netns exec " + netns + " " + tool + " " + command;
                tool = "ip";
            }
            Process.Start(tool, command).WaitForExit();
            AwaitDiscovery(discoveryPort, netns != null ? TestHost : "127.0.0.1");
        }

        /// <summary>Stops the service that mono-service runs under this lock file, as SIGTERM does.</summary>
        public static void StopService(string lockFile)
        {
            if (!File.Exists(lockFile)) return;
            Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
            for (int i = 0; i < 50 && File.Exists(lockFile); i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
