/*
 * Tests the server utility's tray form and its command-line entry, run in-process and through
 * mono, checking menus, saved settings, the registry Run value and the service it starts. xUnit
 * builds a new instance for each test, so the constructor's saved settings (ports
 * 50160/50443/50161, no certificate) are the baseline that every test and OpenPortSetting rely on.
 * Dispose closes leftover forms and stops any service recorded in the lock file. Station covers
 * the network side: discovery answers, whose tab-separated fifth field is the non-SSL port, and
 * starting or stopping the service. Ui reaches private controls by reflection and collects
 * message-box texts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using PnSecMgrUtil;
using Xunit;
using UtilSettings = PnSecMgrUtil.Properties.Settings;

namespace Tests
{
    public class ServerUtilTests : IDisposable
    {
        /// <summary>
        /// Lock file in the temp folder, named after the service. Station.StopService reads a
        /// process id from it, and the tests compare its text to tell one service process from
        /// another.
        /// </summary>
        private readonly string lockFile = Path.Combine(Path.GetTempPath(), UtilSettings.Default.ServiceName + ".lock");
        private SSMgrForm tray;

        /// <summary>
        /// Saves a fixed settings state before the tray is built, so the form reads known values.
        /// Certificates is null here, which is what the first test checks the tray replaces.
        /// </summary>
        public ServerUtilTests()
        {
            Scanners.Install();
            UtilSettings.Default.Certificates = null;
            UtilSettings.Default.CertificateThumbPrint = "-1";
            UtilSettings.Default.DiscoveryPortNumber = 50160;
            UtilSettings.Default.SSLPortNumber = 50443;
            UtilSettings.Default.NonSSLPortNumber = 50161;
            UtilSettings.Default.SSLStatus = false;
            UtilSettings.Default.Save();
            tray = new SSMgrForm();
            tray.Show();
        }

        public void Dispose()
        {
            // Closes forms such as About or Port Setting left open by a failed assertion, before
            // the tray itself goes.
            Ui.CloseAllBut(tray);
            tray.Dispose();
            // Returns at once when no lock file exists, so tests that start no service pay nothing
            // here.
            Station.StopService(lockFile);
        }

        private MenuItem Menu(string name)
        {
            // Ui.Field reads a private instance field. A misspelt name makes GetField return null,
            // and the call then fails with a NullReferenceException rather than an assertion
            // message.
            return Ui.Field<MenuItem>(tray, name);
        }

        [Fact]
        public void TrayShowsItsMenuSavesTheFirstRunCertificatesAndALogonStartExitsWhenTheSettingIsOff()
        {
            NotifyIcon icon = Ui.Field<NotifyIcon>(tray, "SScanSSMgrNotifyIcon");
            Assert.True(icon.Visible);
            Assert.Equal(new[] { "About", "-", "Options", "-", "Start at Logon", "-", "Exit" }, icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
            Assert.Equal(new[] { "Port Setting", "Select Certificate" }, Menu("optionsMenu").MenuItems.Cast<MenuItem>().Select(item => item.Text));
            // Reload reads the saved values back. The constructor saved Certificates as null, so
            // "-1" here shows the tray wrote its own first-run value.
            UtilSettings.Default.Reload();
            Assert.Equal(new[] { "-1" }, UtilSettings.Default.Certificates.Cast<string>());

            UtilSettings.Default.StartAtLogon = false;
            UtilSettings.Default.Save();
            // Main is private and static, so it is fetched by reflection and run on a pool thread.
            // Wait returning true within 5000 ms shows Main returned on its own when StartAtLogon
            // is off, instead of running the tray.
            MethodInfo main = typeof(SSMgrForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.True(Task.Run(() => main.Invoke(null, new object[] { new[] { "STARTATLOGON" } })).Wait(5000));
        }

        private void RunUtil(string command, string arguments)
        {
            // Runs the utility's assembly under mono with the command and its '|'-separated
            // arguments as two words.
            using (Process util = Process.Start("mono", typeof(SSMgrForm).Assembly.Location + " " + command + " " + arguments))
            {
                // The first field is the discovery port; for "50170|50443|50171|..." that is
                // 50170. AwaitDiscovery makes up to five tries of two seconds each, so this waits
                // about ten seconds at most.
                Station.AwaitDiscovery(int.Parse(arguments.Split('|')[0]));
                // Killing the utility after discovery answers lets the next assertions show the
                // service keeps running without it.
                util.Kill();
            }
        }

        [Fact]
        public void StartSvcStartsTheServiceAndStopStartSvcRestartsItWithTheNewValues()
        {
            RunUtil("STARTSVC", "50170|50443|50171|False|True|False|-1");
            Assert.Equal("50171", Station.Discover(50170, 0).Split('\t')[4]);
            string firstPid = File.ReadAllText(lockFile);

            // The lowercase command checks that the command word is matched without regard to
            // case.
            RunUtil("stopstartsvc", "50172|50443|50173|False|True|False|-1");
            Assert.Equal("50173", Station.Discover(50172, 0).Split('\t')[4]);
            // A different process id in the lock file shows the old service was stopped and a new
            // one started, not reconfigured in place.
            Assert.NotEqual(firstPid, File.ReadAllText(lockFile));
            // Discover returns null after its two-second receive timeout, so the old port 50170
            // must no longer answer.
            Assert.Null(Station.Discover(50170, 0));
        }

        [Fact]
        public void AboutOpensAndClosingItEnablesTheMenuItemAgain()
        {
            Menu("aboutMenu").PerformClick();
            // The About item stays disabled while the box is open, which stops a second box from
            // opening.
            Assert.False(Menu("aboutMenu").Enabled);
            Assert.Equal("Share Scan Server", Ui.Field<Label>(Ui.Open<AboutBox>(), "productLbl").Text);
            Ui.Field<Button>(Ui.Open<AboutBox>(), "okBtn").PerformClick();
            Assert.True(Menu("aboutMenu").Enabled);
        }

        [Fact]
        public void StartAtLogonTogglesTheCheckTheSavedSettingAndTheRunValue()
        {
            bool before = Menu("startAtLogonMenu").Checked;
            Menu("startAtLogonMenu").PerformClick();
            Assert.Equal(!before, Menu("startAtLogonMenu").Checked);
            UtilSettings.Default.Reload();
            Assert.Equal(!before, UtilSettings.Default.StartAtLogon);
            // Each pass checks the Run value against the expected state, then clicks again. The
            // first pass checks the toggled state and the second checks the state after toggling
            // back.
            foreach (bool on in new[] { !before, before })
            {
                using (RegistryKey run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    Assert.Equal(on, run.GetValue("PnSecMgrUtil") != null);
                }
                Menu("startAtLogonMenu").PerformClick();
            }
        }

        /// <summary>
        /// Also asserts that the form opens showing the constructor's saved ports before typing new
        /// values. OK is left for the caller to press.
        /// </summary>
        private SSMgrPortSettingForm OpenPortSetting(string discoveryPort, string nonSslPort)
        {
            Menu("settingsSubMenu").PerformClick();
            SSMgrPortSettingForm form = Ui.Open<SSMgrPortSettingForm>();
            Assert.Equal("50160", Ui.Field<MaskedTextBox>(form, "ssdpMskdTxtBox").Text);
            Assert.Equal("50161", Ui.Field<MaskedTextBox>(form, "nonSslMskdTxtBox").Text);
            Ui.Field<MaskedTextBox>(form, "ssdpMskdTxtBox").Text = discoveryPort;
            Ui.Field<MaskedTextBox>(form, "nonSslMskdTxtBox").Text = nonSslPort;
            return form;
        }

        [Fact]
        public void PortSettingRestartsTheRunningServiceWithTheNewPorts()
        {
            // Arguments here are space-separated, unlike RunUtil's '|' form. StartService waits
            // for discovery on 50160 before returning.
            Station.StartService(lockFile, 50160, "50160 50443 50161 False True False -1");
            SSMgrPortSettingForm form = OpenPortSetting("50180", "50181");
            // With done always true Ui.Run pumps no extra loop. Any message box shown modally by
            // the click runs its own loop, where the closer timer records and closes it, so an
            // empty list means OK showed no message.
            Assert.Empty(Ui.Run(Ui.Field<Button>(form, "OkBtn").PerformClick, () => true));
            Assert.Equal("50181", Station.AwaitDiscovery(50180).Split('\t')[4]);
            // The TcpClient constructor throws if the connection is refused, so reaching Close
            // proves the new non-SSL port listens.
            new TcpClient("127.0.0.1", 50181).Close();
            Assert.Null(Station.Discover(50160, 0));
            Assert.True(Menu("settingsSubMenu").Enabled);
        }

        /// <summary>
        /// Rows cover an empty discovery field, an empty non-SSL field, a port below 49152, and "50
        /// 80", whose space makes it count as an empty discovery port.
        /// </summary>
        [Theory]
        [InlineData("", "50181", "Enter the discovery port.")]
        [InlineData("50180", "", "Enter the non-SSL port.")]
        [InlineData("1024", "50181", "Enter a discovery port number from 49152 to 65535.")]
        [InlineData("50 80", "50181", "Enter the discovery port.")]
        public void PortSettingRefusesAnEmptyFieldOrABadDiscoveryPortAndChangesNothing(string discoveryPort, string nonSslPort, string message)
        {
            SSMgrPortSettingForm form = OpenPortSetting(discoveryPort, nonSslPort);
            Assert.Equal(new[] { message }, Ui.Run(Ui.Field<Button>(form, "OkBtn").PerformClick, () => true));
            UtilSettings.Default.Reload();
            // Reloading shows nothing was saved after the refused input.
            Assert.Equal(50160, UtilSettings.Default.DiscoveryPortNumber);
            Assert.Equal(50161, UtilSettings.Default.NonSSLPortNumber);
            // No lock file means the refused input started no service.
            Assert.False(File.Exists(lockFile));
        }

        [Fact]
        public void SelectCertificateListsRootCertificatesWithAKeyAndOkMarksAndSavesTheChosenOne()
        {
            // The certificate is created in the current user's Root store with its private key for
            // the length of this block only.
            using (TestCertificate certificate = new TestCertificate())
            {
                Menu("selectCertSubMenu").PerformClick();
                SSMgrCertificateForm form = Ui.Open<SSMgrCertificateForm>();
                ListView list = Ui.Field<ListView>(form, "certificateListView");
                // Rows carry the thumbprint in Tag. Single throws if the new certificate is listed
                // zero times or more than once.
                ListViewItem row = list.Items.Cast<ListViewItem>().Single(item => (string)item.Tag == certificate.Certificate.Thumbprint);
                row.Selected = true;
                Ui.Field<Button>(form, "OkBtn").PerformClick();
                Assert.StartsWith("*   ", row.Text);
                UtilSettings.Default.Reload();
                Assert.Equal(certificate.Certificate.Thumbprint, UtilSettings.Default.CertificateThumbPrint);
                // The saved entry is the row's cells joined by '#' without the four-character
                // mark. For cells "*   ShareScanTest" and "X", the join is "*   ShareScanTest#X"
                // and Substring(4) gives "ShareScanTest#X".
                Assert.Equal(string.Join("#", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text)).Substring(4),
                    UtilSettings.Default.Certificates[0]);
            }
        }

        [Fact]
        public void SelectCertificateWithNoCertificatesSaysSo()
        {
            // No TestCertificate is made here, so the list is expected to be empty and the click
            // shows exactly this one message.
            Assert.Equal(new[] { "No root certificate with a private key was found." },
                Ui.Run(Menu("selectCertSubMenu").PerformClick, () => true));
            Assert.True(Menu("selectCertSubMenu").Enabled);
        }
    }
}
