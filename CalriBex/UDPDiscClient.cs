using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using FenveVo;
namespace CalriBex
{
    /// <summary>
    /// DeviceDiscUDPClient class to handle to Device Discovery
    /// </summary>
    public class UDPDiscClient
    {
        #region Private Member Variables

        private const int RECEIVEBYTES_SIZE = 1024; // 1K
        private ArrayList list;

        #endregion
        #region Constructor and Destructor
        public UDPDiscClient()
        {
            list = new ArrayList();
        }
        #endregion
        /// <summary>
        /// Results from the last discovery, stored as strings.
        /// </summary>
        public ArrayList UdpResponseList
        {
            get
            {
                if (list != null)
                {
                    return list;
                }
                return new ArrayList();
            }

        }
        public void BroadCastToHosts(bool isIPv6, string ipAddress, bool isSTIDiscovery)
        {
            Data data = new Data();
            //if it is STI Discovery
            if (isSTIDiscovery)
            {
                data.cmdCommand = Command.STIDeviceDiscovery;
            }
            else
            {
                data.cmdCommand = Command.SScanDiscovery;
            }
            data.strMessage = null;
            data.strName = Dns.GetHostName();
            //actually serialize the object for sending over to the network.
            byte[] b = data.ToByte();
            UdpClient udpSocket = null;
            try
            {
                // Cleared first, so that a failed discovery leaves no earlier results behind.
                list.Clear();
                //get the SS port from the config file
                int nSSPort = Properties.Settings.Default.SSDPort;
                //get the discovery time from the config file
                int nDiscoveryTime = Properties.Settings.Default.DiscoveryTime;
                //if it is discovery for IPV6, create an UDP client which supports IPV6
                if (isIPv6)
                {
                    udpSocket = new UdpClient(AddressFamily.InterNetworkV6);
                }
                else
                {
                    udpSocket = new UdpClient();
                }
                // IPAddress.Parse throws on text that is not an address. That exception is caught
                // below, and the list stays empty.
                IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Parse(ipAddress), nSSPort);
                //sending a UDP datagram over to the network
                udpSocket.Send(b, b.Length, remoteEndpoint);
                //wait for the configured discovery time for the responses to come in.
                Thread.Sleep(nDiscoveryTime * 1000);
                // Available counts only bytes already queued, so the loop ends as soon as the
                // queue is empty and never blocks waiting for more replies.
                while (udpSocket.Available > 0)
                {
                    //receives the requested bytes from the remote host
                    byte[] receiveBytes = udpSocket.Receive(ref remoteEndpoint);
                    //Recieve message and Update Devicelist
                    string strMesg = Encoding.ASCII.GetString(receiveBytes);
                    // Each datagram becomes one list entry, read as ASCII text.
                    list.Add(strMesg);
                }

            }
            catch (Exception ex)
            {
                UStnLogs.LogMessage(ex, "BroadCastToHosts", "UDPDiscClient");
            }
            finally
            {
                if (udpSocket != null) udpSocket.Close();
            }
        }
    }
}
