/*
 * Drives the client's station-list form against the scan service, which runs on the test host for
 * the whole class with its discovery port saved in the client settings. The constructor also
 * builds the entry the form should show: the host name from field 0 of a discovery reply, then the
 * host in parentheses. OpenList, Add and Pump hand Ui.Run an action and the condition that ends
 * the wait. Controls are read from private fields by name. Dispose stops the service and turns the
 * cross-thread check back off.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CalriBex;
using Xunit;
using ClientSettings = CalriBex.Properties.Settings;

namespace Tests
{
    /// <summary>The server list against the service running on the test host, 10.77.0.2.</summary>
    public class ServerListTests : IDisposable
    {
        private const int DiscoveryPort = 50140;
        private readonly string lockFile = Path.Combine(Path.GetTempPath(), "scan-service-testhost.lock");
        private readonly string station;

        public ServerListTests()
        {
            // Controls touched off the thread that made them throw, as under a debugger.
            Control.CheckForIllegalCrossThreadCalls = true;
            Scanners.Install();
            Station.StartService(lockFile, DiscoveryPort, DiscoveryPort + " 50443 50141 False True False -1", "sshost");
            ClientSettings.Default.SSDPort = DiscoveryPort;
            ClientSettings.Default.DiscoveryTime = 1;
            ClientSettings.Default.Save();
            station = Station.Discover(DiscoveryPort, 0, null, Station.TestHost).Split('\t')[0] + " (" + Station.TestHost + ")";
        }

        public void Dispose()
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            Station.StopService(lockFile);
        }

        private static UStnServersListForm OpenList(string broadcastAddress)
        {
            ClientSettings.Default.BroadcastAddress = broadcastAddress;
            ClientSettings.Default.Save();
            UStnServersListForm list = new UStnServersListForm(new MenuItem());
            // Three seconds caps the wait, so a broadcast that finds nobody still returns a form
            // with an empty list.
            DateTime discovered = DateTime.Now.AddSeconds(3);
            Ui.Run(list.Show, () => Ui.Field<ListBox>(list, "serversList").Items.Count > 0 || DateTime.Now > discovered);
            return list;
        }

        private static void Pump(int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Ui.Run(() => { }, () => DateTime.Now > end);
        }

        private static string[] Add(UStnServersListForm list, string host)
        {
            Ui.Field<TextBox>(list, "dnsIpTxtBox").Text = host;
            Button add = Ui.Field<Button>(list, "addBtn");
            // An add that shows no message gives an empty array, as the next test expects.
            return Ui.Run(add.PerformClick, () => add.Enabled && Ui.Field<ListBox>(list, "serversList").Enabled).ToArray();
        }

        [Fact]
        public void DiscoveryFillsTheListAndAddRefusesAnEmptyFieldAHostThatDoesNotAnswerOrAListedStation()
        {
            UStnServersListForm list = OpenList(Station.TestHost);
            Assert.Equal(new object[] { station }, Ui.Field<ListBox>(list, "serversList").Items.Cast<object>());

            // A lone space counts as an empty field.
            Assert.Equal(new[] { "Enter a host name or an IP address." }, Add(list, " "));
            Assert.Equal(new[] { "No scanner terminal answered at 127.0.0.1" }, Add(list, "127.0.0.1"));
            // The station counts as a duplicate by its host, though only the host is typed and the
            // listed entry adds the name.
            Assert.Equal(new[] { Station.TestHost + " is already in the list.\nThe station already listed is: " + station }, Add(list, Station.TestHost));
            Assert.Single(Ui.Field<ListBox>(list, "serversList").Items);


            // Two selection changes within a second look the scanners up once each, then no more.
            using (UdpClient lookups = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoveryPort)))
            {
                ClientSettings.Default.DiscoveryTime = 0;
                ListBox servers = Ui.Field<ListBox>(list, "serversList");
                servers.Items.Add("other (127.0.0.1)");
                servers.SelectedItem = station;
                servers.SelectedItem = "other (127.0.0.1)";
                Pump(3);
                Assert.True(lookups.Available > 0);
                IPEndPoint from = null;
                while (lookups.Available > 0) lookups.Receive(ref from);
                // After draining, three more seconds bring no further datagram, so the lookup is
                // not repeated.
                Pump(3);
                Assert.Equal(0, lookups.Available);
            }
            list.Close();
        }

        [Fact]
        public void AddedStationListsItsScannersAndConnectRecordsAndSavesTheChoice()
        {
            UStnServersListForm list = OpenList("127.0.0.1");
            // A host that answers is added without any message.
            Assert.Empty(Add(list, Station.TestHost));
            ListBox scanners = Ui.Field<ListBox>(list, "deviceList");
            Ui.Run(() => { }, () => scanners.Items.Count > 0 && !Application.UseWaitCursor);
            Assert.Equal(new object[] { Scanners.First, Scanners.Second }, scanners.Items.Cast<object>());

            scanners.SelectedIndex = 1;
            // The condition is already true, so the wait ends straight after the click.
            Assert.Equal(new[] { "The scanner is connected." }, Ui.Run(Ui.Field<Button>(list, "connectBtn").PerformClick, () => true));
            // Reload reads the saved settings back, so the checks below see what was saved and not
            // only what is in memory.
            ClientSettings.Default.Reload();
            Assert.Equal(station, ClientSettings.Default.ScanStation);
            Assert.Equal(Scanners.Second, ClientSettings.Default.STIScanner);
            // The CPSNStiProxy stub writes this file: the station record first, the scanner name
            // second.
            string[] device = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(NativeMethods).Assembly.Location), "share-scan-device.txt"));
            Assert.Equal(Scanners.Second, device[1]);
            // Field 1 of the record is the test host, the field the stub requires to be present.
            Assert.StartsWith(device[0].Split('\t')[0] + "\t" + Station.TestHost + "\t", device[0]);
            list.Close();
        }
    }
}
