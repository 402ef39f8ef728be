using System;
using System.Net;
using System.Net.Sockets;



using System.ServiceProcess;
using System.Text;

using System.Security.Principal;
using System.Management;
using System.Resources;

using PNIMGXFERDLLINTF;
using LanveVo;


namespace FenveVo
{
    /// <summary>
    /// This class provides methods for exchanging the server (UTIL32V2.EXE) discovery related messages with the clients.
    /// </summary>

    internal class ServerData
    {
        /// <summary>
        /// This member contains the name of the host, which will be send as part of the Hello Message  from the util
        /// </summary>
        public string hostName;

        /// <summary>
        /// This member contains the IP address of the host, which will be send as part of the Hello Message  from the util
        /// </summary>
        public string hostIp;


        /// <summary>
        /// This method retrieves the server name and the IP Address and stores them in the ServerData object.
        /// </summary>
        public void SetRequiredData(string ipProtocol)
        {
            // Set the name of the machine

            hostName = Dns.GetHostName();

            // Set the server IP Address

            hostIp = "";

            // Looks up the host's own name again rather than reusing hostName; the first suitable
            // address in resolver order wins.
            IPAddress[] addrList = Dns.GetHostAddresses(Dns.GetHostName());

            foreach (IPAddress Addr in addrList)
            {
                string strAddr = Addr.ToString();

                // Only the exact strings "IPv4" and "IPv6" pick an address; any other value leaves
                // hostIp empty.
                if(ipProtocol.Equals("IPv4"))
                {
                    // Skips link-local 169.254.x.x and loopback so the client gets an address it
                    // can reach over the network.
                    if ((Addr.AddressFamily == AddressFamily.InterNetwork) && 
                        (!strAddr.StartsWith("169.254.")) && 
                        (!strAddr.StartsWith("127.0.0.1")))
                    {
                        // Found it; convert to string and get outta here
                        hostIp = Addr.ToString();
                        // Stops at the first match; if no address qualifies, hostIp stays empty
                        // and the reply carries an empty field.
                        return;
                    }
                }
                else if (ipProtocol.Equals("IPv6"))
                {
                    // Only loopback is excluded for IPv6, so a link-local fe80:: address may still
                    // be returned.
                    if (Addr.AddressFamily == AddressFamily.InterNetworkV6 &&                         
                        (!strAddr.Equals("::1")))
                    {
                        // Found it; convert to string and get outta here
                        hostIp = Addr.ToString();
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is the Data class, which contains various properties used in the communication between the
    /// client (UTIL32.EXE) and the server (UTIL32V2.EXE)
    /// </summary>

    class Data
    {
        /// <summary>
        /// This member contains the name of the client machine  
        /// </summary>

        public string strName;

        /// <summary>
        /// This member contains any additional information that needs to be send
        /// </summary>

        public string strMessage;

        /// <summary>
        /// This member contains a command to be sent
        /// </summary>

        public Command cmdCommand;


        /// <summary>
        /// This constructor extracts the data from the byte and initialize the object
        /// </summary>

        /// <param name="data">byte array received from the client machine</param>

        unsafe public Data(byte[] data)
        {
            // Layout is command, name length, message length as three 32-bit ints in machine byte
            // order (little-endian on Windows), followed by the UTF-8 name and then the message.
            // Fewer than 12 bytes makes BitConverter throw.
            cmdCommand = (Command)BitConverter.ToInt32(data, 0);

            int nameLen = BitConverter.ToInt32(data, 4);

            int msgLen = BitConverter.ToInt32(data, 8);

            // Uses long arithmetic so a large nameLen cannot overflow int and pass the bounds
            // check. For example, nameLen 5 in a 1024-byte buffer reads bytes 12 to 16.
            if (nameLen > 0 && 12L + nameLen <= data.Length)

                strName = Encoding.UTF8.GetString(data, 12, nameLen);

            else

                strName = null;

            // A negative nameLen can put msgStart below 12, or below zero, and the next check
            // rejects that case.
            long msgStart = 12L + nameLen;

            // The message is read only when it fits entirely inside the buffer; otherwise
            // strMessage is null rather than truncated.
            if (msgLen > 0 && msgStart >= 0 && msgStart + msgLen <= data.Length)

                strMessage = Encoding.UTF8.GetString(data, 12 + nameLen, msgLen);

            else

                strMessage = null;

        }
    }
    /// <summary>
    /// Answers UDP discovery requests on the configured port over IPv4 and IPv6 and replies to the
    /// sender's endpoint.
    /// </summary>
    public class SSMgrDiscServer
    {
        /// <summary>
        /// Not referenced by the code shown.
        /// </summary>
        private const int SOCKET_TIMEOUT = 1000;
        
        private Socket _ipv4Socket = null;
        private Socket _ipv6Socket = null;

        private int ssdPortNumber;
        private int sslPortNumber;
        private int nsslPortNumber;
        private int sslEncryptBits;

        /// <summary>
        /// This is the byte array used to initiate the asynchronous read on the IPv4 socket, with a size of 1024
        /// </summary>
        private byte[] byteData = new byte[1024];

        /// <summary>
        /// The IPv6 socket's own receive buffer, so that the two sockets never parse each other's bytes
        /// </summary>
        private byte[] byteDataV6 = new byte[1024];

        /// <summary>
        /// This methods starts the process of listening on the socket.
        /// </summary>

        unsafe public void StartListen()
        {
            // Any failure here, such as the port already being in use, is swallowed and the
            // service keeps running without listening.
            try
            {
                // GEtting from Program config file.
                FenveVo.Properties.Settings.Default.Reload();
                this.ssdPortNumber = FenveVo.Properties.Settings.Default.DiscoveryPortNumber;
                this.sslPortNumber = FenveVo.Properties.Settings.Default.SSLPortNumber;
                this.nsslPortNumber = FenveVo.Properties.Settings.Default.NonSSLPortNumber;
                // 0 is reported when SSL is off or neither bit width is set; 128 takes precedence
                // over 256 when both are set.
                this.sslEncryptBits = 0;

                if (FenveVo.Properties.Settings.Default.SSLStatus == true)
                {
                    if (FenveVo.Properties.Settings.Default.SSL128Bits == true)
                    {
                        this.sslEncryptBits = 128;
                    }
                    else if (FenveVo.Properties.Settings.Default.SSL256Bits == true)
                    {
                        this.sslEncryptBits = 256;
                    }
                }

                

                // Starting IPv4 socket listening.

                if(Socket.SupportsIPv4)
                {
                    this._ipv4Socket = new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);

                    IPEndPoint ipeSender = new IPEndPoint(IPAddress.Any, this.ssdPortNumber);

                    // ReuseAddress is set before Bind so the port can be bound even when another
                    // socket already holds it.
                    this._ipv4Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress,1);

                    //Associate the socket with the local endpoint

                    this._ipv4Socket.Bind(ipeSender);
                }



                // Starting IPv6 socket listening.
                if (Socket.OSSupportsIPv6)
                {
                    this._ipv6Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);

                    IPEndPoint ipeSender = new IPEndPoint(IPAddress.IPv6Any, this.ssdPortNumber);

                    this._ipv6Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                    //Associate the socket with the local endpoint

                    this._ipv6Socket.Bind(ipeSender);


                    
                }

                //Start an asynchronous read from any source
                //This call will receive the first datagram on the network addressed to the server machine


                //Create an endpoint of the sender so we can use this to 
                //filter packets of the sender
                IPEndPoint ipepLocal = null;
                if (Socket.SupportsIPv4)
                {
                    ipepLocal = new IPEndPoint(IPAddress.Any, 0);
                }

                EndPoint epSender = ipepLocal;

                if (Socket.SupportsIPv4)
                {
                    // Only one receive is pending per socket; each callback re-arms its socket
                    // after handling a request.
                    this._ipv4Socket.BeginReceiveFrom(this.byteData, 0, this.byteData.Length, SocketFlags.None, ref epSender,
                    new AsyncCallback(OnIPv4Receive), epSender);
                }

                if (Socket.OSSupportsIPv6)
                {
                    epSender = new IPEndPoint(IPAddress.IPv6Any, 0);
                    this._ipv6Socket.BeginReceiveFrom(this.byteDataV6, 0, this.byteDataV6.Length, SocketFlags.None, ref epSender,
                    new AsyncCallback(OnIPv6Receive), epSender);
                }

            }

            catch (Exception objException)
            {
            }
        }

        /// <summary>
        /// This method stops the current asynchronous read alone the socket. It checks for the socket state before doing this.
        /// </summary>

        public void StopListen()
        {
            // Close completes any pending receive with an ObjectDisposedException, which the
            // callbacks swallow.
            if (Socket.SupportsIPv4)
            {
                if (_ipv4Socket != null)
                {
                    _ipv4Socket.Close();
                }

                _ipv4Socket = null;
            }

            if (Socket.OSSupportsIPv6)
            {
                if (this._ipv6Socket != null)
                {
                    this._ipv6Socket.Close();
                }

                this._ipv6Socket = null;
            }
        }

        /// <summary>
        /// This call back method is called when the socket receives a data
        /// </summary>

        unsafe private void OnIPv4Receive(IAsyncResult ar)
        {
            try
            {
                // Creating the receiving end of the data based on the sender

                EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);

                // End the IPv4 receive process

                _ipv4Socket.EndReceiveFrom(ar, ref epSender);

                // Parsed from the socket's buffer regardless of how many bytes arrived, so stale
                // bytes from an earlier datagram can be read.
                Data inData = new Data(byteData);

                if (inData.cmdCommand == Command.SScanDiscovery)
                {
                    ServerData sd = new ServerData();

                    sd.SetRequiredData("IPv4");

                    String strHelloResponse = sd.hostName + "\t" + sd.hostIp + "\t" + this.ssdPortNumber + "\t" + 
                                              this.sslPortNumber + "\t" + this.nsslPortNumber + "\t" + this.sslEncryptBits;

                    // ASCII encoding turns non-ASCII characters in the host name into '?'.
                    byte[] bufferBytes = Encoding.ASCII.GetBytes(strHelloResponse);

                    // Sending a response message back to sender
                    _ipv4Socket.BeginSendTo(bufferBytes, 0, bufferBytes.Length, SocketFlags.None, epSender,
                        new AsyncCallback(this.OnIPv4Send), epSender);
                }

                if (inData.cmdCommand == Command.STIDeviceDiscovery)
                {
                    CPSNSTIDevices stiDevices = new CPSNSTIDevices();

                    // A one-byte zero buffer is the fallback, so a failed enumeration still sends
                    // one byte to the client.
                    byte[] bufferBytes = new byte[1];

                    uint bytes = 0;

                    byte* pBytes = null;

                    // A zero return means success; pBytes and bytes then describe the device list
                    // produced by the native call.
                    uint iRetValue = stiDevices.EnumPSNSTIDevices(&pBytes, &bytes);

                    if (iRetValue == 0)
                    {
                        bufferBytes = new byte[bytes];

                        // Copies the unmanaged buffer byte by byte. The pointer itself is not
                        // released here.
                        for (uint i = 0; i < bytes; i++)
                        {
                            bufferBytes[i] = pBytes[i];
                        }
                    }

                    // Always true unless enumeration succeeded with zero bytes, in which case
                    // nothing is sent.
                    if (bufferBytes.Length > 0)
                    {
                        _ipv4Socket.BeginSendTo(bufferBytes, 0, bufferBytes.Length, SocketFlags.None, epSender,
                                            new AsyncCallback(this.OnIPv4Send), epSender);
                    }
                }

                this._ipv4Socket.BeginReceiveFrom(this.byteData, 0, this.byteData.Length,
                    SocketFlags.None, ref epSender, new AsyncCallback(this.OnIPv4Receive), epSender);
            }
            // A failed receive or send leaves the socket open: receiving goes on.
            catch (SocketException ex)
            {
                EndPoint epAny = new IPEndPoint(IPAddress.Any, 0);
                this._ipv4Socket.BeginReceiveFrom(this.byteData, 0, this.byteData.Length,
                    SocketFlags.None, ref epAny, new AsyncCallback(this.OnIPv4Receive), epAny);
            }
            // ObjectDisposedException					-Socket was closed.
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// This call back method is called when the socket receives a data
        /// </summary>

        unsafe private void OnIPv6Receive(IAsyncResult ar)
        {
            try
            {
                // Creating the receiving end of the data based on the sender

                EndPoint epSender = new IPEndPoint(IPAddress.IPv6Any, 0);

                // End the IPv6 receive process

                _ipv6Socket.EndReceiveFrom(ar, ref epSender);

                // Same buffer parsing as the IPv4 handler applies here, on this socket's own buffer.
                Data inData = new Data(byteDataV6);

                if (inData.cmdCommand == Command.SScanDiscovery)
                {
                    ServerData sd = new ServerData();

                    // Reports an IPv6 address of this host, or an empty field when none other than
                    // loopback exists.
                    sd.SetRequiredData("IPv6");

                    String strHelloResponse = sd.hostName + "\t" + sd.hostIp + "\t" + this.ssdPortNumber + "\t" +
                                              this.sslPortNumber + "\t" + this.nsslPortNumber + "\t" + this.sslEncryptBits;

                    byte[] bufferBytes = Encoding.ASCII.GetBytes(strHelloResponse);

                    // Sending a response message back to sender
                    _ipv6Socket.BeginSendTo(bufferBytes, 0, bufferBytes.Length, SocketFlags.None, epSender,
                        new AsyncCallback(this.OnIPv6Send), epSender);
                }

                if (inData.cmdCommand == Command.STIDeviceDiscovery)
                {
                    CPSNSTIDevices stiDevices = new CPSNSTIDevices();

                    byte[] bufferBytes = new byte[1];

                    uint bytes = 0;

                    byte* pBytes = null;

                    uint iRetValue = stiDevices.EnumPSNSTIDevices(&pBytes, &bytes);

                    if (iRetValue == 0)
                    {
                        bufferBytes = new byte[bytes];

                        for (uint i = 0; i < bytes; i++)
                        {
                            bufferBytes[i] = pBytes[i];
                        }
                    }

                    if (bufferBytes.Length > 0)
                    {
                        _ipv6Socket.BeginSendTo(bufferBytes, 0, bufferBytes.Length, SocketFlags.None, epSender,
                                            new AsyncCallback(this.OnIPv6Send), epSender);
                    }
                }

                this._ipv6Socket.BeginReceiveFrom(this.byteDataV6, 0, this.byteDataV6.Length,
                    SocketFlags.None, ref epSender, new AsyncCallback(this.OnIPv6Receive), epSender);
            }
            // A failed receive or send leaves the socket open: receiving goes on.
            catch (SocketException ex)
            {
                EndPoint epAny = new IPEndPoint(IPAddress.IPv6Any, 0);
                this._ipv6Socket.BeginReceiveFrom(this.byteDataV6, 0, this.byteDataV6.Length,
                    SocketFlags.None, ref epAny, new AsyncCallback(this.OnIPv6Receive), epAny);
            }
            // ObjectDisposedException					-Socket was closed.
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// This call-back method is called when the socket sends a data
        /// </summary>

        private void OnIPv4Send(IAsyncResult ar)
        {
            // Errors from a completed send are ignored; a reply lost this way is not retried.
            try
            {
                this._ipv4Socket.EndSendTo(ar);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This call-back method is called when the socket sends a data
        /// </summary>

        private void OnIPv6Send(IAsyncResult ar)
        {
            try
            {
               this._ipv6Socket.EndSendTo(ar);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
