/*
 * Exercises the scan service against the two scanners the constructor writes for the Still Image
 * stub before every test. One test runs the service as its own process, with a lock file and ports
 * given as arguments. The others build SSMgrDiscServer or SSMgrTcpServer in process after saving
 * the settings they listen with, and stop them in finally. Each in-process server takes a base
 * port plus its own offset. Parallel tests are off for the assembly, so the shared settings and
 * scanner file change for one test at a time.
 */
using System.Configuration.Install;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Text;
using FenveVo;
using Xunit;

namespace Tests
{
    public class ScanServiceTests
    {
        private const int DiscoveryPort = 50123;
        private const int NonSslPort = 50080;

        public ScanServiceTests()
        {
            Scanners.Install();
        }

        [Fact]
        public void StartedByMonoServiceWithArgumentsAnswersDiscoveryAndCommandsOnTheNamedPorts()
        {
            string lockFile = Path.Combine(Path.GetTempPath(), "scan-service-test.lock");
            // The first three numbers are the ports that the announcement below reports back as
            // fields 2 to 4, in the same order.
            Station.StartService(lockFile, DiscoveryPort, DiscoveryPort + " 50443 " + NonSslPort + " False True False -1");
            try
            {
                // Field 0 of the announcement is this machine's host name, and field 5 is 0, as is
                // the last field of a code 0 reply in the next test.
                string[] hello = Station.AwaitDiscovery(DiscoveryPort).Split('\t');
                Assert.Equal(Dns.GetHostName(), hello[0]);
                Assert.Equal(new[] { "50123", "50443", "50080", "0" }, new[] { hello[2], hello[3], hello[4], hello[5] });
                // Code 1 asks for the scanner names, which come back joined by tabs in the order
                // sti-scanners.txt lists them.
                Assert.Equal(Scanners.First + "\t" + Scanners.Second, Station.Discover(DiscoveryPort, 1));
                using (Station station = new Station("127.0.0.1", NonSslPort))
                {
                    Assert.StartsWith("ACKSUC\t", station.Command("SETDEV\t" + Scanners.First));
                }
            }
            finally
            {
                Station.StopService(lockFile);
            }
            // Status in the ServiceController stub is only whether this file exists, so its
            // absence means the service no longer reads as running.
            Assert.False(File.Exists(lockFile));
        }

        [Fact]
        public void DiscoveryGoesOnAnsweringAfterAnUnknownCommandOrAShortDatagram()
        {
            FenveVo.Properties.Settings.Default.DiscoveryPortNumber = DiscoveryPort + 1;
            FenveVo.Properties.Settings.Default.SSLStatus = false;
            FenveVo.Properties.Settings.Default.Save();
            SSMgrDiscServer server = new SSMgrDiscServer();
            server.StartListen();
            try
            {
                // An unknown code 7 and a code 0 carrying one stray byte both get no answer, yet
                // the server keeps listening, as the next two replies show.
                Assert.Null(Station.Discover(DiscoveryPort + 1, 7));
                Assert.Null(Station.Discover(DiscoveryPort + 1, 0, new byte[] { 9 }));
                Assert.Equal(Scanners.First + "\t" + Scanners.Second, Station.Discover(DiscoveryPort + 1, 1));
                Assert.EndsWith("\t0", Station.Discover(DiscoveryPort + 1, 0));
            }
            finally
            {
                server.StopListen();
            }
        }

        /// <summary>Starts the TCP server with SSL off on this port.</summary>
        private static SSMgrTcpServer ListenPlain(int port)
        {
            FenveVo.Properties.Settings.Default.NonSSLPortNumber = port;
            FenveVo.Properties.Settings.Default.SSLStatus = false;
            FenveVo.Properties.Settings.Default.Save();
            SSMgrTcpServer server = new SSMgrTcpServer();
            server.StartListen();
            return server;
        }

        [Fact]
        public void CommandsDriveTheScannerAndLockItAgainstOtherStations()
        {
            SSMgrTcpServer server = ListenPlain(NonSslPort + 1);
            try
            {
                using (Station first = new Station("127.0.0.1", NonSslPort + 1))
                using (Station second = new Station("127.0.0.2", NonSslPort + 1))
                using (Station third = new Station("127.0.0.3", NonSslPort + 1))
                {
                    // The reply's second field is right-aligned in 22 characters, so the
                    // 14-character name gets 8 leading spaces.
                    Assert.Equal("ACKSUC\t" + Scanners.First.PadLeft(22), first.Command("SETDEV\t" + Scanners.First));
                    Assert.StartsWith("ACKSUC\t", first.Command("LCKDEV\t"));
                    Assert.StartsWith("ACKSUC\t", second.Command("SETDEV\t" + Scanners.First));
                    // The first station holds the scanner's lock, so the stub's LockDevice refuses
                    // the second station's handle.
                    Assert.StartsWith("ACKFAI\t", second.Command("LCKDEV\t"));

                    byte[] data = Encoding.ASCII.GetBytes("page data");
                    // ESCAPE announces 9 data bytes, the length of "page data". The loopback
                    // escape answers with the same count, and the bytes themselves follow on the
                    // stream.
                    Assert.Equal("ESCRET\t" + "9".PadLeft(22), first.Command("ESCAPE\t9", data));
                    Assert.Equal(data, first.Read(data.Length));

                    Assert.StartsWith("ACKSUC\t", first.Command("UNLCKD\t"));
                    Assert.StartsWith("ACKSUC\t", second.Command("LCKDEV\t"));
                    // A name missing from sti-scanners.txt fails in the stub's CreateDevice, and
                    // the station gets that failure as an STI error code in hexadecimal.
                    Assert.StartsWith("ACKFAI\t  STI error 0x", third.Command("SETDEV\tNo Such Scanner"));
                }
            }
            finally
            {
                server.StopListen();
            }
        }

        [Fact]
        public void StationsThatStallLoseTheirSessionAndTheirLock()
        {
            SSMgrTcpServer server = ListenPlain(NonSslPort + 2);
            try
            {
                using (Station idle = new Station("127.0.0.1", NonSslPort + 2))
                using (Station stalled = new Station("127.0.0.2", NonSslPort + 2))
                {
                    // Forty seconds outlasts both the 20 s and the 30 s limits below, so each Read
                    // ends when the server closes, not on the client's own timeout.
                    idle.Stream.ReadTimeout = stalled.Stream.ReadTimeout = 40000;
                    Assert.StartsWith("ACKSUC\t", idle.Command("SETDEV\t" + Scanners.First));
                    Assert.StartsWith("ACKSUC\t", idle.Command("LCKDEV\t"));
                    Assert.StartsWith("ACKSUC\t", stalled.Command("SETDEV\t" + Scanners.Second));
                    Assert.StartsWith("ACKSUC\t", stalled.Command("LCKDEV\t"));

                    // Half of an escape's data: the server stops waiting after 20 s and ends the session.
                    stalled.Stream.Write(Station.Frame("ESCAPE\t10"), 0, Station.CommandLength);
                    // Only 4 of the 10 announced bytes are sent.
                    stalled.Stream.Write(new byte[4], 0, 4);
                    Assert.Equal("closed after 0 bytes", Assert.Throws<IOException>(() => stalled.Read(1)).Message);

                    // A station silent for 30 s loses its lock and its connection.
                    Assert.Equal("closed after 0 bytes", Assert.Throws<IOException>(() => idle.Read(1)).Message);
                    // A new station can lock the first scanner, which the idle station held, so
                    // that lock went with the dropped session.
                    using (Station next = new Station("127.0.0.3", NonSslPort + 2))
                    {
                        Assert.StartsWith("ACKSUC\t", next.Command("SETDEV\t" + Scanners.First));
                        Assert.StartsWith("ACKSUC\t", next.Command("LCKDEV\t"));
                    }
                }
            }
            finally
            {
                server.StopListen();
            }
        }

        [Fact]
        public void InstallerInstallsTheServiceFromTheSettingsForManualStartAsLocalSystem()
        {
            PnSecMgrUtilInstaller installer = new PnSecMgrUtilInstaller();
            // The first installer is the service itself; the second holds the account it runs
            // under.
            ServiceInstaller service = (ServiceInstaller)installer.Installers[0];
            Assert.Equal(FenveVo.Properties.Settings.Default.ServiceName, service.ServiceName);
            Assert.Equal(FenveVo.Properties.Settings.Default.ServiceDesc, service.Description);
            Assert.Equal(ServiceStartMode.Manual, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, ((ServiceProcessInstaller)installer.Installers[1]).Account);
        }
    }
}
