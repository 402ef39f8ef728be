/*
 * Tests the user-station tray form, its port and discovery dialogs, resource lookup and the
 * discovery request encoding. Each test gets a fresh instance whose constructor saves loopback
 * broadcast, discovery port 50130, a discovery time of 1 and "-1" for the stored station and
 * scanner, so every dialog opens showing those values. Forms are reached through Ui's reflection
 * helpers, and message boxes raised by OK are collected by Ui.Run. Dispose closes any forms a test
 * left open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalriBex;
using Xunit;
using ClientSettings = CalriBex.Properties.Settings;

namespace Tests
{
    public class UserStationTests : IDisposable
    {
        /// <summary>
        /// Baseline port that the refusal tests expect to find still saved after bad input.
        /// </summary>
        private const int DiscoveryPort = 50130;
        private readonly UStnMgrForm tray;

        public UserStationTests()
        {
            ClientSettings.Default.BroadcastAddress = "127.0.0.1";
            ClientSettings.Default.SSDPort = DiscoveryPort;
            ClientSettings.Default.DiscoveryTime = 1;
            // "-1" stands for no stored station or scanner; Show Servers then shows an empty
            // station label.
            ClientSettings.Default.ScanStation = "-1";
            ClientSettings.Default.STIScanner = "-1";
            ClientSettings.Default.Save();
            tray = new UStnMgrForm();
        }

        public void Dispose()
        {
            Ui.CloseAllBut(tray);
            tray.Dispose();
        }

        private MenuItem Menu(string name)
        {
            return Ui.Field<MenuItem>(tray, name);
        }

        [Fact]
        public void TrayShowsItsIconAndMenuAndALogonStartExitsWhenTheSettingIsOff()
        {
            NotifyIcon icon = Ui.Field<NotifyIcon>(tray, "SScanUSMgrNotifyIcon");
            Assert.True(icon.Visible);
            Assert.NotNull(icon.Icon);
            Assert.Equal(new[] { "About", "-", "Show Servers", "-", "Port Setting", "-", "Start at Logon", "-", "Exit" },
                icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));

            ClientSettings.Default.StartAtLogon = false;
            ClientSettings.Default.Save();
            MethodInfo main = typeof(UStnMgrForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The lowercase argument checks that Main matches the logon flag without regard to
            // case and returns within five seconds when StartAtLogon is off.
            Assert.True(Task.Run(() => main.Invoke(null, new object[] { new[] { "startatlogon" } })).Wait(5000));
        }

        [Fact]
        public void AboutOpensAndClosingItEnablesTheMenuItemAgain()
        {
            Menu("aboutMenu").PerformClick();
            AboutBox about = Ui.Open<AboutBox>();
            Assert.False(Menu("aboutMenu").Enabled);
            Assert.Equal("About", about.Text);
            Ui.Field<Button>(about, "okBtn").PerformClick();
            Assert.True(Menu("aboutMenu").Enabled);
            // Open returns LastOrDefault, so null here means OK closed the box rather than hiding
            // it under another.
            Assert.Null(Ui.Open<AboutBox>());
        }

        [Fact]
        public void StartAtLogonTogglesTheCheckAndTheSavedSetting()
        {
            bool before = Menu("startAtLogonMenu").Checked;
            Menu("startAtLogonMenu").PerformClick();
            Assert.Equal(!before, Menu("startAtLogonMenu").Checked);
            ClientSettings.Default.Reload();
            Assert.Equal(!before, ClientSettings.Default.StartAtLogon);
        }

        private UStnPortSettingForm OpenPortSetting()
        {
            Menu("portSettingsMenu").PerformClick();
            // Open finds the dialog among Application.OpenForms and returns null if the click
            // opened none.
            UStnPortSettingForm form = Ui.Open<UStnPortSettingForm>();
            form.Show();
            return form;
        }

        [Fact]
        public void PortSettingShowsTheSavedValuesAndOkSavesNewOnes()
        {
            UStnPortSettingForm form = OpenPortSetting();
            Assert.Equal(DiscoveryPort.ToString(), Ui.Field<MaskedTextBox>(form, "ssdpMskdTxtBox").Text);
            // The time field shows the discovery time of 1 saved by the constructor.
            Assert.Equal("1", Ui.Field<MaskedTextBox>(form, "discMskdTxtBox").Text);
            Ui.Field<MaskedTextBox>(form, "ssdpMskdTxtBox").Text = "50200";
            Ui.Field<MaskedTextBox>(form, "discMskdTxtBox").Text = "3";
            // An empty message list means OK accepted both values before they are reloaded and
            // checked.
            Assert.Empty(Ui.Run(() => Ui.Field<Button>(form, "OkBtn").PerformClick(), () => true));
            ClientSettings.Default.Reload();
            Assert.Equal(50200, ClientSettings.Default.SSDPort);
            Assert.Equal(3, ClientSettings.Default.DiscoveryTime);
            Assert.True(Menu("portSettingsMenu").Enabled);
        }

        /// <summary>
        /// Rows cover an empty port, a port below 49152, an empty time, and "5 200" or "1 5", whose
        /// spaces make the field count as empty.
        /// </summary>
        [Theory]
        [InlineData("", "1", "Enter the discovery port.")]
        [InlineData("40000", "1", "Enter a port number from 49152 to 65535.")]
        [InlineData("50200", "", "Enter the discovery time.")]
        [InlineData("5 200", "1", "Enter the discovery port.")]
        [InlineData("50200", "1 5", "Enter the discovery time.")]
        public void PortSettingRefusesAnEmptyFieldOrAPortOutsideTheRangeAndKeepsTheSettings(string port, string time, string message)
        {
            UStnPortSettingForm form = OpenPortSetting();
            Ui.Field<MaskedTextBox>(form, "ssdpMskdTxtBox").Text = port;
            Ui.Field<MaskedTextBox>(form, "discMskdTxtBox").Text = time;
            Assert.Equal(new[] { message }, Ui.Run(() => Ui.Field<Button>(form, "OkBtn").PerformClick(), () => true));
            ClientSettings.Default.Reload();
            // After a refusal the reloaded settings still hold the constructor's values.
            Assert.Equal(DiscoveryPort, ClientSettings.Default.SSDPort);
            Assert.Equal(1, ClientSettings.Default.DiscoveryTime);
        }

        [Fact]
        public void ATranslationThatLacksAStringFallsBackToTheBuiltInText()
        {
            string dir = Path.Combine(Environment.CurrentDirectory, ".\\Resources");
            Directory.CreateDirectory(dir);
            try
            {
                // Disposing the writer writes the resource file. It holds only "About", so "Ok"
                // must come from the built-in resources.
                using (ResourceWriter translation = new ResourceWriter(Path.Combine(dir, "Resources." + CultureInfo.CurrentCulture.Name + ".resources")))
                {
                    translation.AddResource("About", "A propos");
                }
                Assert.Equal("A propos", UStnResourceMgr.GetResouceString("About"));
                Assert.Equal("OK", UStnResourceMgr.GetResouceString("Ok"));
            }
            finally
            {
                // The translation folder is deleted even when an assertion fails, so later lookups
                // do not see it.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DiscoveryRequestCarriesANonAsciiNameAndMessageWhole()
        {
            // The accented name and message check that ToByte keeps non-ASCII characters whole
            // when the service's Data decodes them.
            CalriBex.Data request = new CalriBex.Data { strName = "Scann\u00e9r-PC", strMessage = "Gr\u00fc\u00dfe" };
            FenveVo.Data received = new FenveVo.Data(request.ToByte());
            Assert.Equal(request.strName, received.strName);
            Assert.Equal(request.strMessage, received.strMessage);
        }

        [Fact]
        public void ShowServersShowsTheStoredStationAndScannerAndDiscoverOpensTheList()
        {
            Menu("showServersMenu").PerformClick();
            // With "-1" stored, the station label is empty.
            Assert.Equal("", Ui.Field<Label>(Ui.Open<UStnDiscoverForm>(), "scanStationNameLbl").Text);
            Ui.Open<UStnDiscoverForm>().Close();

            ClientSettings.Default.ScanStation = "vm (10.77.0.2)";
            ClientSettings.Default.STIScanner = Scanners.First;
            ClientSettings.Default.Save();
            Menu("showServersMenu").PerformClick();
            UStnDiscoverForm form = Ui.Open<UStnDiscoverForm>();
            Assert.Equal("vm (10.77.0.2)", Ui.Field<Label>(form, "scanStationNameLbl").Text);
            Assert.Equal(Scanners.First, Ui.Field<Label>(form, "STIScannerNameLbl").Text);
            Ui.Field<Button>(form, "discoverBtn").PerformClick();
            // Discover opens the servers list, and Show Servers stays disabled while the dialogs
            // are open.
            Assert.NotNull(Ui.Open<UStnServersListForm>());
            Assert.False(Menu("showServersMenu").Enabled);
        }
    }
}
