/*
 * Finds shared scan stations on the network, lists the scanners each one offers, and makes a
 * chosen station and scanner the current device. Each network step runs in the Elapsed handler of
 * a new one-second System.Timers.Timer that is marshalled to the UI thread. The click or selection
 * handler first disables controls and shows the wait cursor, and the timer callback then does the
 * blocking UDP or DNS work and restores the controls. Every step shares one UDPDiscClient and
 * reads its UdpResponseList, whose tab-separated replies become "name (address)" entries in
 * serversList, while the raw replies are kept in scanStationList for Connect.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using PSN_STI_INSTALLER;

namespace CalriBex
{
    public class UStnServersListForm : Form
    {
        /// <summary>
        /// One-shot timer for the first station discovery after the form loads; UdpDiscovery stops
        /// and closes it on its first tick.
        /// </summary>
        private System.Timers.Timer discoveryTimer;
        /// <summary>
        /// Replaced by a new timer on each Discover click; RefreshDiscovery stops and closes
        /// whichever one the field holds.
        /// </summary>
        private System.Timers.Timer refreshTimer;
        /// <summary>
        /// Replaced by a new timer on each Add click and closed by AddHost on its first tick.
        /// </summary>
        private System.Timers.Timer addTimer;
        /// <summary>
        /// Holds only the latest selection timer; SelectChanged closes the timer through its source
        /// argument, not through this field.
        /// </summary>
        private System.Timers.Timer selectServerTimer;
        /// <summary>
        /// Delay before each deferred callback, so the handler that started it can return and the
        /// form can show its disabled state before the blocking work runs.
        /// </summary>
        private const Int32 timerInterval = 1000; // In milliseconds
        /// <summary>
        /// Raw discovery replies for the listed stations, sorted like serversList so that Connect
        /// can find the reply for the selected row by its index.
        /// </summary>
        ArrayList scanStationList;
        /// <summary>
        /// Shared by all discovery steps; each callback reads UdpResponseList straight after
        /// BroadCastToHosts returns and treats it as that call's replies.
        /// </summary>
        private UDPDiscClient _udpDiscClient;
        /// <summary>
        /// Menu item that is enabled again when this form closes.
        /// </summary>
        private MenuItem mi;        

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button discoverBtn;
        private System.Windows.Forms.TextBox dnsIpTxtBox;
        private System.Windows.Forms.Button addBtn;
        private System.Windows.Forms.GroupBox sssGrpBox;
        private System.Windows.Forms.Label dnsIpLbl;
        private System.Windows.Forms.GroupBox discGrpBox;
        private System.Windows.Forms.Button connectBtn;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Label discPanDevLbl;
        private System.Windows.Forms.ListBox serversList;
        private System.Windows.Forms.ListBox deviceList;
        private System.Windows.Forms.Label discoverigLbl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UStnServersListForm));
            this.discoverBtn = new System.Windows.Forms.Button();
            this.dnsIpTxtBox = new System.Windows.Forms.TextBox();
            this.addBtn = new System.Windows.Forms.Button();
            this.sssGrpBox = new System.Windows.Forms.GroupBox();
            this.discoverigLbl = new System.Windows.Forms.Label();
            this.serversList = new System.Windows.Forms.ListBox();
            this.dnsIpLbl = new System.Windows.Forms.Label();
            this.discGrpBox = new System.Windows.Forms.GroupBox();
            this.deviceList = new System.Windows.Forms.ListBox();
            this.discPanDevLbl = new System.Windows.Forms.Label();
            this.connectBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            this.sssGrpBox.SuspendLayout();
            this.discGrpBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // discoverBtn
            // 
            this.discoverBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.discoverBtn.Location = new System.Drawing.Point(316, 172);
            this.discoverBtn.Name = "discoverBtn";
            this.discoverBtn.Size = new System.Drawing.Size(75, 23);
            this.discoverBtn.TabIndex = 1;
            this.discoverBtn.Text = "Discover";
            this.discoverBtn.UseVisualStyleBackColor = true;
            this.discoverBtn.Click += new System.EventHandler(this.refreshBtn_Click);
            // 
            // dnsIpTxtBox
            // 
            this.dnsIpTxtBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.dnsIpTxtBox.Location = new System.Drawing.Point(132, 203);
            this.dnsIpTxtBox.Name = "dnsIpTxtBox";
            this.dnsIpTxtBox.Size = new System.Drawing.Size(175, 20);
            this.dnsIpTxtBox.TabIndex = 2;
            // 
            // addBtn
            // 
            this.addBtn.Location = new System.Drawing.Point(315, 201);
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new System.Drawing.Size(75, 23);
            this.addBtn.TabIndex = 3;
            this.addBtn.Text = "Add";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // sssGrpBox
            // 
            this.sssGrpBox.Controls.Add(this.discoverigLbl);
            this.sssGrpBox.Controls.Add(this.serversList);
            this.sssGrpBox.Controls.Add(this.dnsIpLbl);
            this.sssGrpBox.Controls.Add(this.addBtn);
            this.sssGrpBox.Controls.Add(this.discoverBtn);
            this.sssGrpBox.Controls.Add(this.dnsIpTxtBox);
            this.sssGrpBox.Location = new System.Drawing.Point(8, 7);
            this.sssGrpBox.Name = "sssGrpBox";
            this.sssGrpBox.Size = new System.Drawing.Size(399, 232);
            this.sssGrpBox.TabIndex = 8;
            this.sssGrpBox.TabStop = false;
            this.sssGrpBox.Text = "Shared Scan Stations";
            // 
            // discoverigLbl
            // 
            this.discoverigLbl.AutoSize = true;
            this.discoverigLbl.Location = new System.Drawing.Point(6, 174);
            this.discoverigLbl.Name = "discoverigLbl";
            this.discoverigLbl.Size = new System.Drawing.Size(163, 13);
            this.discoverigLbl.TabIndex = 9;
            this.discoverigLbl.Text = "Discovering Scanner Terminals...";
            // 
            // serversList
            // 
            this.serversList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.serversList.FormattingEnabled = true;
            this.serversList.HorizontalScrollbar = true;
            this.serversList.Location = new System.Drawing.Point(6, 22);
            this.serversList.Name = "serversList";
            this.serversList.Size = new System.Drawing.Size(385, 145);
            this.serversList.Sorted = true;
            this.serversList.TabIndex = 6;
            this.serversList.SelectedIndexChanged += new System.EventHandler(this.serversList_SelectedIndexChanged);
            // 
            // dnsIpLbl
            // 
            this.dnsIpLbl.AutoSize = true;
            this.dnsIpLbl.Location = new System.Drawing.Point(6, 206);
            this.dnsIpLbl.Name = "dnsIpLbl";
            this.dnsIpLbl.Size = new System.Drawing.Size(122, 13);
            this.dnsIpLbl.TabIndex = 10;
            this.dnsIpLbl.Text = "Host Name/IP Address: ";
            // 
            // discGrpBox
            // 
            this.discGrpBox.Controls.Add(this.deviceList);
            this.discGrpBox.Controls.Add(this.discPanDevLbl);
            this.discGrpBox.Controls.Add(this.connectBtn);
            this.discGrpBox.Location = new System.Drawing.Point(9, 250);
            this.discGrpBox.Name = "discGrpBox";
            this.discGrpBox.Size = new System.Drawing.Size(398, 224);
            this.discGrpBox.TabIndex = 11;
            this.discGrpBox.TabStop = false;
            this.discGrpBox.Text = "Scanners";
            // 
            // deviceList
            // 
            this.deviceList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.deviceList.FormattingEnabled = true;
            this.deviceList.HorizontalScrollbar = true;
            this.deviceList.Location = new System.Drawing.Point(6, 42);
            this.deviceList.Name = "deviceList";
            this.deviceList.Size = new System.Drawing.Size(384, 145);
            this.deviceList.Sorted = true;
            this.deviceList.TabIndex = 7;
            this.deviceList.SelectedIndexChanged += new System.EventHandler(this.deviceList_SelectedIndexChanged);
            // 
            // discPanDevLbl
            // 
            this.discPanDevLbl.Location = new System.Drawing.Point(6, 16);
            this.discPanDevLbl.Name = "discPanDevLbl";
            this.discPanDevLbl.Size = new System.Drawing.Size(384, 31);
            this.discPanDevLbl.TabIndex = 6;
            this.discPanDevLbl.Text = "Discoverd Scanners for ";
            // 
            // connectBtn
            // 
            this.connectBtn.Location = new System.Drawing.Point(314, 195);
            this.connectBtn.Name = "connectBtn";
            this.connectBtn.Size = new System.Drawing.Size(75, 23);
            this.connectBtn.TabIndex = 4;
            this.connectBtn.Text = "Connect";
            this.connectBtn.UseVisualStyleBackColor = true;
            this.connectBtn.Click += new System.EventHandler(this.connectBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(323, 482);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(75, 23);
            this.closeBtn.TabIndex = 5;
            this.closeBtn.Text = "Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // UStnServersListForm
            // 
            this.AcceptButton = this.discoverBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 514);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.discGrpBox);
            this.Controls.Add(this.sssGrpBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UStnServersListForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.UStnServersListForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UStnServersListForm_FormClosing);
            this.sssGrpBox.ResumeLayout(false);
            this.sssGrpBox.PerformLayout();
            this.discGrpBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Replaces the designer's button and label texts with localized resource strings and
        /// blanks both status labels until a step fills them.
        /// </summary>
        public UStnServersListForm(MenuItem mi)
        {
            InitializeComponent();
            this.mi = mi;
            this.Text = UStnResourceMgr.GetResouceString("DiscoveredScanServersFormName");
            this.discoverBtn.Text = UStnResourceMgr.GetResouceString("RefreshListBtnStr");
            this.addBtn.Text = UStnResourceMgr.GetResouceString("AddBtnStr");
            this.connectBtn.Text = UStnResourceMgr.GetResouceString("ConnectBtnStr");
            this.closeBtn.Text = UStnResourceMgr.GetResouceString("Close");
            this.sssGrpBox.Text = UStnResourceMgr.GetResouceString("SSSGrpBoxStr");
            this.discGrpBox.Text = UStnResourceMgr.GetResouceString("devGrpBoxStr");
            this.dnsIpLbl.Text = UStnResourceMgr.GetResouceString("DnsIpLblStr");
            this.discoverigLbl.Text = "";
            this.discPanDevLbl.Text = "";
            this.scanStationList = new ArrayList();
            _udpDiscClient = new UDPDiscClient();
        }

        /// <summary>
        /// Connect stays disabled until a station is listed and a scanner picked; the first
        /// discovery is deferred by one tick so the form is shown before the broadcast blocks.
        /// </summary>
        private void UStnServersListForm_Load(object sender, EventArgs e)
        {
            this.connectBtn.Enabled = false;
            discoveryTimer = new System.Timers.Timer();
            // Marshals Elapsed onto the form's thread, which the callbacks need because they
            // change controls directly.
            discoveryTimer.SynchronizingObject = this;
            discoveryTimer.Elapsed += new ElapsedEventHandler(UdpDiscovery);
            discoveryTimer.Interval = timerInterval;
            discoveryTimer.Start();
        }
        //Timer callback for discovery a premade SSS station list
        private void UdpDiscovery(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Stopping and closing first makes the timer fire just once.
            discoveryTimer.Stop();
            discoveryTimer.Close();

            bool v6 = false;
            bool isSTIDiscovery = false;
            deviceList.Items.Clear();

            // First argument false selects IPv4, and false for the last argument asks for stations
            // rather than scanners, sent to the broadcast address from the settings.
            _udpDiscClient.BroadCastToHosts(v6, Properties.Settings.Default.BroadcastAddress, isSTIDiscovery);

            ShowServersList();

            discoverBtn.Enabled = true;
            addBtn.Enabled = true;
            dnsIpTxtBox.Enabled = true;

            Application.UseWaitCursor = false;
            discoverigLbl.Enabled = true;
            discoverigLbl.Text = "";
                        
            // With no stations there is nothing to look up scanners for, so the scanner side is
            // reset; otherwise focus moves to the station list ready for a pick.
            if (serversList.Items.Count == 0)
            {
                deviceList.Items.Clear();
                discPanDevLbl.Text = "";
                connectBtn.Enabled = false;
            }

            else
            {
                serversList.Refresh();
                serversList.Select();
                serversList.Focus();
            }
        }
        //discovery button event handler
        private void refreshBtn_Click(object sender, EventArgs e)
        {
            // Both the display list and the raw list are cleared together so their indexes cannot
            // drift apart before the new results arrive.
            this.scanStationList.Clear();
            this.serversList.Items.Clear();
            this.serversList.Refresh();
            this.deviceList.Items.Clear();
            this.deviceList.Refresh();
            this.discPanDevLbl.Text = "";
            this.discPanDevLbl.Refresh();
            this.discoverBtn.Enabled = false;
            this.addBtn.Enabled = false;
            this.dnsIpTxtBox.Enabled = false;
            // The wait cursor and disabled controls stay until RefreshDiscovery restores them
            // after the broadcast.
            Application.UseWaitCursor = true;
            this.discoverigLbl.Text = UStnResourceMgr.GetResouceString("DiscoverLblStr");
            this.discoverigLbl.Enabled = false;
            this.connectBtn.Enabled = false;

            // Create a timer and set a one second interval.
            refreshTimer = new System.Timers.Timer();
            refreshTimer.SynchronizingObject = this;
            refreshTimer.Elapsed += new ElapsedEventHandler(RefreshDiscovery);
            refreshTimer.Interval = timerInterval;
            refreshTimer.Start();
        }
        //discover premade station timer callback
        private void RefreshDiscovery(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Same broadcast as UdpDiscovery; the device list was already cleared by the click
            // handler, so only the empty-result reset is repeated here.
            refreshTimer.Stop();
            refreshTimer.Close();

            bool v6 = false;
            bool isSTIDiscovery = false;
            _udpDiscClient.BroadCastToHosts(v6, Properties.Settings.Default.BroadcastAddress, isSTIDiscovery);

            ShowServersList();

            this.discoverBtn.Enabled = true;
            this.addBtn.Enabled = true;
            this.dnsIpTxtBox.Enabled = true;
            Application.UseWaitCursor = false;
            this.discoverigLbl.Enabled = true;
            this.discoverigLbl.Text = "";
            this.serversList.Refresh();
            if (serversList.Items.Count == 0)
            {
                deviceList.Items.Clear();
                discPanDevLbl.Text = "";
                connectBtn.Enabled = false;
            }
            this.deviceList.Refresh();
            this.serversList.Select();
            this.serversList.Focus();
        }
        //SelectedIndexChanged event in the host list
        private void serversList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the list leaves no station selected, and no scanners to look up.
            if (serversList.SelectedItem == null) return;
            // Locks out Discover, Add and the address box while the scanner lookup for the chosen
            // station is pending; SelectChanged turns them back on.
            this.discoverBtn.Enabled = false;
            this.addBtn.Enabled = false;
            this.dnsIpTxtBox.Enabled = false;
            Application.UseWaitCursor = true;
            this.discoverigLbl.Text = UStnResourceMgr.GetResouceString("DiscoveringScannersLblStr");
            this.discoverigLbl.Enabled = false;
            this.deviceList.Items.Clear();
            this.deviceList.Refresh();
            this.discPanDevLbl.Text = "";
            this.discPanDevLbl.Refresh();
            this.connectBtn.Enabled = false;

            // A new one-shot timer is made for each selection change. SelectChanged stops and
            // closes the timer that ticked, on its first tick.
            selectServerTimer = new System.Timers.Timer();
            selectServerTimer.SynchronizingObject = this;

            // Hook up the Elapsed event for the timer. 
            selectServerTimer.Elapsed += new ElapsedEventHandler(SelectChanged);

            // Set the Interval to 1 second (1000 milliseconds).
            selectServerTimer.Interval = timerInterval;
            selectServerTimer.Start();            
        }
        //serversList_SelectedIndexChanged timer callback
        private void SelectChanged(Object source, System.Timers.ElapsedEventArgs e)
        {
            ((System.Timers.Timer)source).Stop();
            ((System.Timers.Timer)source).Close();

            String selectedServerIpStr = serversList.SelectedItem.ToString();
            String[] strArrary;
            strArrary = selectedServerIpStr.Split('(');
            strArrary = strArrary[1].Split(')');
            String ipStr = strArrary[0].Trim();

            bool isIPv6 = true;
            bool isSTIDiscovery = true;

            // The IPv6 flag follows the parsed address family, and true for the last argument
            // sends a scanner (STI) discovery to that one station.
            if (IPAddress.Parse(ipStr).AddressFamily == AddressFamily.InterNetwork)
            {
                _udpDiscClient.BroadCastToHosts(!isIPv6, ipStr, isSTIDiscovery);
            }
            else if (IPAddress.Parse(ipStr).AddressFamily == AddressFamily.InterNetworkV6)
            {
                _udpDiscClient.BroadCastToHosts(isIPv6, ipStr, isSTIDiscovery);
            }
            // Only the first reply is used; its tab-separated fields are the scanner names.
            if (_udpDiscClient.UdpResponseList.Count > 0)
            {
                this.discPanDevLbl.Text = UStnResourceMgr.GetResouceString("DiscoverPanDevicesLblStr") + serversList.SelectedItem;
                deviceList.Items.Clear();

                // Each name is trimmed of newline, NUL and tab characters, and fields left empty
                // are skipped, so trailing separators add no blank rows.
                foreach (String scannerName in _udpDiscClient.UdpResponseList[0].ToString().Split(new char[] { '\t' }))
                {
                    String scannerNameStr = scannerName.Trim(new char[] { '\n', '\0', '\t' });
                    if (scannerNameStr.Length > 0)
                    {
                        deviceList.Items.Add(scannerNameStr);
                    }
                }
            }

            discoverBtn.Enabled = true;
            addBtn.Enabled = true;
            dnsIpTxtBox.Enabled = true;

            Application.UseWaitCursor = false;
            discoverigLbl.Enabled = true;
            discoverigLbl.Text = "";

            // A freshly filled list has no selection yet, so Connect usually stays off until
            // deviceList_SelectedIndexChanged enables it.
            if(deviceList.Items.Count == 0 || deviceList.SelectedItem == null)
            {             
                connectBtn.Enabled = false;
            }

            else
            {
                connectBtn.Enabled = true;
            }
        }
        //connect button event handler
        private unsafe void connectBtn_Click(object sender, EventArgs e)
        {
            CPSNStiProxy sti = new CPSNStiProxy();
            // Used only when no scanner row is selected.
            String scannerName = "KV-S1025C";
            if (deviceList.SelectedItem != null)
            {
                scannerName = deviceList.SelectedItem.ToString();
            }
            Int32 result = 0;
            Int32 sendPort = Properties.Settings.Default.SSDPort;
            
            ASCIIEncoding enc = new ASCIIEncoding();
            // Sends the raw discovery reply, not the displayed "name (address)" text, so the
            // lookup relies on both lists sharing one sort order.
            string scanStation = scanStationList[serversList.SelectedIndex].ToString();
            // Both strings are passed as NUL-terminated ASCII bytes for the native call.
            byte[] byteArray = enc.GetBytes(scanStation + "\0");
            byte[] deviceArray = enc.GetBytes(scannerName + "\0");
            
            // fixed pins both arrays so their addresses stay valid for the length of the pointer
            // call.
            fixed (Byte* pServer = byteArray, pScanner = deviceArray) 
            {
                result = sti.CurrentDeviceForShareScan(pServer, pScanner);                    
            }
            // Only a result of 1 counts as success; any other value shows the failure message and
            // leaves the settings unchanged.
            if (result == 1)
            {
                // The display text of the station is stored, together with the scanner name, then
                // saved and reloaded so later reads see the new values.
                Properties.Settings.Default.ScanStation = serversList.SelectedItem.ToString();
                Properties.Settings.Default.STIScanner = scannerName;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
                MessageBox.Show(UStnResourceMgr.GetResouceString("ConnectSuccess"), UStnResourceMgr.GetResouceString("AppName"));
            }
            else
            {
                MessageBox.Show(UStnResourceMgr.GetResouceString("ConnectFailure"), UStnResourceMgr.GetResouceString("AppName"));
            }
        }
        //"Add" button event handler
        private void addBtn_Click(object sender, EventArgs e)
        {
            // Both lists are disabled too, so a selection change cannot start a scanner lookup
            // while the host is being probed.
            this.discoverBtn.Enabled = false;
            this.addBtn.Enabled = false;
            this.dnsIpTxtBox.Enabled = false;
            this.serversList.Enabled = false;
            this.deviceList.Enabled = false;

            Application.UseWaitCursor = true;

            addTimer = new System.Timers.Timer();
            addTimer.SynchronizingObject = this;

            // Hook up the Elapsed event for the timer. 
            addTimer.Elapsed += new ElapsedEventHandler(AddHost);

            // Set the Interval to 1 second (1000 milliseconds).
            addTimer.Interval = timerInterval;
            addTimer.Start();            
        }
        //addbtn event timer handler
        private void AddHost(Object source, System.Timers.ElapsedEventArgs e)
        {
            addTimer.Stop();
            addTimer.Close();

            // Whitespace-only input counts as empty and restores every control without any network
            // call.
            String hostNameIpStr = dnsIpTxtBox.Text.Trim();
            if (hostNameIpStr.Length == 0)
            {
                this.discoverigLbl.Enabled = true;
                this.discoverigLbl.Text = "";
                Application.UseWaitCursor = false;
                MessageBox.Show(UStnResourceMgr.GetResouceString("IpDnsEmpty"), UStnResourceMgr.GetResouceString("AppName"));
                dnsIpTxtBox.Text = "";
                dnsIpTxtBox.Focus();
                this.discoverBtn.Enabled = true;
                this.addBtn.Enabled = true;
                this.dnsIpTxtBox.Enabled = true;
                this.serversList.Enabled = true;
                this.deviceList.Enabled = true;
            }
            else
            {
                try
                {
                    this.discoverigLbl.Enabled = false;
                    this.discoverigLbl.Text = UStnResourceMgr.GetResouceString("DiscoveringTerminal");
                    IPAddress ipAddr;
                    String ipAddrStr = "";
                    bool isIPv6 = true;
                    bool isSTIDiscovery = false;
                    // A literal address is used as typed; anything else is resolved through DNS.
                    bool isValidIPAddress = IPAddress.TryParse(hostNameIpStr, out ipAddr);
                    if (!isValidIPAddress)
                    {
                        IPHostEntry hostEntry = Dns.GetHostEntry(hostNameIpStr);
                        // Takes the first resolved address whose text is not empty; if none
                        // qualifies, ipAddrStr stays empty and the parse below throws into the
                        // outer catch.
                        foreach (IPAddress ip in hostEntry.AddressList)
                        {
                            if (ip.ToString().Trim().Length != 0)
                            {
                                ipAddrStr = ip.ToString();
                                break;
                            }
                        }
                    }
                    else
                    {
                        ipAddrStr = ipAddr.ToString();                        
                    }
                    // Probes only this one address, as a station discovery rather than a scanner
                    // discovery.
                    if (IPAddress.Parse(ipAddrStr).AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        _udpDiscClient.BroadCastToHosts(isIPv6, ipAddrStr, isSTIDiscovery);
                    }
                    else if (IPAddress.Parse(ipAddrStr).AddressFamily == AddressFamily.InterNetwork)
                    {
                        _udpDiscClient.BroadCastToHosts(!isIPv6, ipAddrStr, isSTIDiscovery);
                    }
                    // With no reply the message is shown and execution falls through to the common
                    // restore block further down.
                    if (_udpDiscClient.UdpResponseList.Count == 0)
                    {
                        //Check for response
                        Application.UseWaitCursor = false;
                        MessageBox.Show(UStnResourceMgr.GetResouceString("HostNotFound") + hostNameIpStr, UStnResourceMgr.GetResouceString("AppName"));
                        this.discoverigLbl.Enabled = true;
                        this.discoverigLbl.Text = "";                       
                        this.dnsIpTxtBox.Enabled = true;
                        this.serversList.Enabled = true;
                        this.deviceList.Enabled = true;
                    }
                    else
                    {
                        this.discoverigLbl.Enabled = true;
                        this.discoverigLbl.Text = "";
                        this.dnsIpTxtBox.Enabled = true;
                        this.serversList.Enabled = true;
                        this.deviceList.Enabled = true;
                        
                        // Field 0 of the reply is the station name and field 1 its address; a
                        // reply with fewer fields makes the later indexing throw into the outer
                        // catch.
                        String hostStr = _udpDiscClient.UdpResponseList[0].ToString();
                        String[] strings = hostStr.Split(new char[] { '\t' });

                        try
                        {
                            // A typed IPv6 literal replaces the reported address; a host name
                            // fails to parse here and is silently ignored.
                            if (IPAddress.Parse(hostNameIpStr).AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                strings[1] = hostNameIpStr;
                            }
                        }
                        catch(Exception)
                        {
                        }
                        
                        try
                        {
                            // A resolved IPv6 address then takes precedence, replacing field 1
                            // again.
                            if (IPAddress.Parse(ipAddrStr).AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                strings[1] = ipAddrStr;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (strings[0].Length > 0)
                        {
                            if (IPAddress.Parse(ipAddrStr).AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                // The stored reply is rebuilt from the fields joined by tabs, so
                                // the raw entry that Connect sends carries the substituted IPv6
                                // address.
                                _udpDiscClient.UdpResponseList[0] = "";
                                for (int i = 0; i < strings.Length; i++)
                                {
                                    if (i == strings.Length - 1)
                                    {
                                        _udpDiscClient.UdpResponseList[0] += strings[i];
                                    }
                                    else
                                    {
                                        _udpDiscClient.UdpResponseList[0] += strings[i] + "\t";
                                    }
                                }
                            }
                            //Get local ip address;
                            else if (strings[1].Length == 0)
                            {
                                // An empty address field is filled from this machine's own
                                // addresses; the loop overwrites it each time, so the last address
                                // returned wins.
                                IPAddress[] hostAddrList = Dns.GetHostAddresses(Dns.GetHostName());
                                foreach (IPAddress ip in hostAddrList)
                                {
                                    strings[1] = ip.ToString();
                                }
                            }
                        }
                        
                        IPAddress ipAddrTemp = IPAddress.Parse(strings[1]);
                        if (ipAddrTemp.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            // A link-local reply may carry the responder's scope; when the local
                            // scope is known and differs it is swapped in, e.g. fe80::10%7 becomes
                            // fe80::10%3 if GetScopeId returns 3.
                            long respondedScopeId = IPAddress.Parse(strings[1]).ScopeId;
                            if (respondedScopeId != 0)
                            {
                                long myScopeId = GetScopeId();
                                if (myScopeId != 0 && myScopeId != respondedScopeId)
                                {
                                    ipAddrTemp.ScopeId = myScopeId;
                                    strings[1] = ipAddrTemp.ToString();
                                }
                            }
                        }

                        // Uses the same "name (address)" form as ShowServersList, so duplicates
                        // are found by text and SelectChanged can parse the address back out.
                        hostStr = strings[0] + " (" + strings[1] + ")";

                        // A duplicate only shows a message, and the code then falls through to the
                        // restore block with the list unchanged.
                        if (serversList.Items.Contains(hostStr))
                        {
                            //Duplicate
                            Application.UseWaitCursor = false;
                            MessageBox.Show(hostNameIpStr + UStnResourceMgr.GetResouceString("DuplicateHost") + "\n" + UStnResourceMgr.GetResouceString("DiscoverdStationIs") + hostStr, UStnResourceMgr.GetResouceString("AppName"));
                        }
                        else
                        {
                            //add host                            
                            serversList.Items.Add(hostStr);
                            scanStationList.Add(_udpDiscClient.UdpResponseList[0]);
                            scanStationList.Sort();
                            serversList.Refresh();
                            // Selecting the new entry raises serversList_SelectedIndexChanged,
                            // which starts the scanner lookup for it.
                            serversList.SelectedItem = hostStr;
                            serversList.Select();
                            serversList.Focus();
                            
                            // Returning here skips the restore block; the buttons are left to the
                            // scanner lookup that the selection started.
                            return;
                        }
                    }
                    
                    // Reached after a missing reply or a duplicate, and re-enables every control
                    // that addBtn_Click disabled.
                    Application.UseWaitCursor = false;
                    this.discoverigLbl.Enabled = true;
                    this.discoverigLbl.Text = "";
                    this.discoverBtn.Enabled = true;
                    this.addBtn.Enabled = true;
                    this.dnsIpTxtBox.Enabled = true;
                    this.serversList.Enabled = true;
                    this.deviceList.Enabled = true;
                }
                catch (Exception)
                {
                    // Covers DNS failure, unparsable addresses and short replies alike with one
                    // "host not found" message.
                    MessageBox.Show(UStnResourceMgr.GetResouceString("HostNotFound") + hostNameIpStr, UStnResourceMgr.GetResouceString("AppName"));
                    this.discoverBtn.Enabled = true;
                    this.discoverigLbl.Text = "";
                    this.addBtn.Enabled = true;
                    Application.UseWaitCursor = false;
                    this.dnsIpTxtBox.Enabled = true;
                    this.serversList.Enabled = true;
                    this.deviceList.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Returns the scope ID of the first local IPv6 address that has a non-zero one, or 0 when
        /// there is none or any lookup throws; AddHost reads 0 as unknown and keeps the reported
        /// scope.
        /// </summary>
        private long GetScopeId()
        {
            try
            {
                String strHostName = Dns.GetHostName();                
                IPHostEntry host = Dns.GetHostEntry(strHostName);
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetworkV6 && ip.ScopeId != 0)
                    {
                        return ip.ScopeId;
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
            
        }

        /// <summary>
        /// Rebuilds both lists from the latest replies, so it replaces rather than appends to
        /// whatever was listed.
        /// </summary>
        private void ShowServersList()
        {
            serversList.Items.Clear();
            scanStationList.Clear();
            if (_udpDiscClient.UdpResponseList.Count > 0)
            {
                for (int c = 0; c < _udpDiscClient.UdpResponseList.Count; c++)
                {
                    string responsedata = _udpDiscClient.UdpResponseList[c].ToString();
                    string[] strings;
                    strings = responsedata.Split(new char[] { '\t' });
                    // A reply needs at least a name and an address field; shorter replies are left
                    // out of both lists, keeping them the same length.
                    if (strings.Length >= 2)
                    {
                        string server = strings[0] + " (" + strings[1] + ")";
                        serversList.Items.Add(server);
                        scanStationList.Add(_udpDiscClient.UdpResponseList[c]);
                    }
                }
                // Sorted to match serversList, which sorts its own items because its Sorted
                // property is set.
                scanStationList.Sort();
            }
        }

        private void UStnServersListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including closeBtn_Click and the window's close box.
            this.mi.Enabled = true;
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosing, which re-enables the menu item.
            this.Close();
        }

        private void deviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any change of scanner selection enables Connect; connectBtn_Click falls back to a
            // fixed scanner name if nothing is selected.
            connectBtn.Enabled = true;
        }

    }
}
