/*
 * Accepts TCP connections on IPv4 and IPv6 at a configured port, optionally sets up a TLS channel
 * per connection from a configured certificate thumbprint, and hands each socket to a handler that
 * runs its own read loop. StartListen reloads settings, switches TLS off when the certificate
 * fails validation, picks the port, starts a one-second timer and begins asynchronous accepts.
 * Each accept callback re-arms the accept, sets the handler's encryption sizes, adds it to a list
 * shared with the timer and starts its reads. The timer cleans up handlers whose recorded device
 * access is over 30 seconds old.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace FenveVo
{
	public unsafe class SSMgrTcpServer
	{
		private Socket _mainSocket;
		private Socket _mainSocketV6;
		private List<STIUStationHandler> _uStationList =
		                         new List<STIUStationHandler>();
		private bool _isTLSEnabled = false;
		private System.Timers.Timer _GCTimer = new System.Timers.Timer();
		/// <summary>
		/// Inactivity limit in seconds; the timer compares it in ticks, so 30 means 300,000,000
		/// ticks.
		/// </summary>
		private int PSN_USTN_MAXLIFE = 30;
		public SSMgrTcpServer()
		{
			_GCTimer.Elapsed += new ElapsedEventHandler(UStnConnectionGCTimer);
			// Fires every 1000 ms, but only once StartListen has started it.
			_GCTimer.Interval = 1000;
		}
	
		public void StartListen()
		{
			try
			{
				int port = 0;
				// Read the configuration settings.
				Properties.Settings.Default.Reload();
				_isTLSEnabled = Properties.Settings.Default.SSLStatus;

					//Check certificate
				if(_isTLSEnabled == true)
				{
					CEnumPSNSSCert pCertEnum = new CEnumPSNSSCert();
					Boolean bIsValid = pCertEnum.ValidateCertificate(Properties.Settings.Default.CertificateThumbPrint);
					// On a failed validation TLS is switched off and saved, so handlers created
					// later, which read SSLStatus when constructed, also run without TLS.
					if(!bIsValid)
					{
						_isTLSEnabled = false;
						Properties.Settings.Default.SSLStatus = false;
						Properties.Settings.Default.SSL128Bits = true;
						Properties.Settings.Default.SSL256Bits = false;
						Properties.Settings.Default.Save();
						Properties.Settings.Default.Reload();
					}
				}

				// Chosen after the fallback above, so a rejected certificate means listening on
				// the non-SSL port.
				if (_isTLSEnabled == true)
				{
					port = Properties.Settings.Default.SSLPortNumber;
				}
				else
				{
					port = Properties.Settings.Default.NonSSLPortNumber;
				}
				_GCTimer.Start();
				
				//Create V4 Socket
				if (Socket.SupportsIPv4)
				{
					_mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					IPEndPoint endPointV4 = new IPEndPoint(IPAddress.Any, port);
					_mainSocket.Bind(endPointV4);
					_mainSocket.Listen(10);
					_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), this);
				}
				
				//Create V6 Socket
				if (Socket.OSSupportsIPv6)
				{
					_mainSocketV6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
					IPEndPoint endPointV6 = new IPEndPoint(IPAddress.IPv6Any, port);
					// Restricts this socket to IPv6 so it can share the port number with the IPv4
					// socket bound above.
					_mainSocketV6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
					_mainSocketV6.Bind(endPointV6);
					_mainSocketV6.Listen(10);
					_mainSocketV6.BeginAccept(new AsyncCallback(OnClientConnectV6), this);
				
				}
			}
			catch (SocketException exc)
			{
				// Only socket errors are caught here; other exceptions reach the caller.
				SSMgrLogs.LogMessage(exc,"StartListen","SSMgrTcpServer");
			}
		}
		
		public void StopListen()
		{
			_GCTimer.Stop();
			CloseSockets();
		}

		unsafe void OnClientConnectV6(IAsyncResult asyn)
		{
			try
			{
				STIUStationHandler uStnHandlerObj = new STIUStationHandler();
				  uStnHandlerObj._uStnConnSock = _mainSocketV6.EndAccept (asyn);
				// Re-armed right after EndAccept so further clients can connect while this one is
				// being set up.
				_mainSocketV6.BeginAccept(new AsyncCallback(OnClientConnectV6), asyn);
				
				uint hdrSize=0;
				uint trailerSize=0;
				if(_isTLSEnabled)
				{
					// Parses the thumbprint's first 40 hex characters, two per byte, into 20
					// bytes; a shorter string makes Substring throw, which the catch below logs.
					// Convert.ToSByte in base 16 reads "FF" as -1, and the cast to byte* gives
					// 0xFF back.
					Int16 hashLength=20;
					string thumbPrint = Properties.Settings.Default.CertificateThumbPrint;
					
					sbyte[] a_sbThumbPrint = new sbyte[hashLength];
					for(Int16 iIterator=0;iIterator<hashLength;iIterator++)
					{
						string hexValString = thumbPrint.Substring(iIterator*2,2);
						a_sbThumbPrint[iIterator] = System.Convert.ToSByte(hexValString, 16);
					}
					
					// Pins the array so the native InitializeServer sees a fixed address; it fills
					// hdrSize and trailerSize through the pointers.
					fixed(sbyte *pinnedByte = a_sbThumbPrint)
					{
						
						uStnHandlerObj.sChannelSvr.InitializeServer(
						     uStnHandlerObj._uStnConnSock,
						     (byte *)pinnedByte,
						     (uint)(a_sbThumbPrint.Length),
						   	 &hdrSize,
						   	 &trailerSize);
					}
				}
				
				// Without TLS both sizes stay 0; the first value becomes the handler's metadata
				// size and the second its maximum packet size.
				uStnHandlerObj.SetEncrDataSizes(hdrSize, trailerSize);
				// Locked because the timer thread walks and edits the same list.
				lock(_uStationList) _uStationList.Add(uStnHandlerObj);
							
				uStnHandlerObj.WaitForUserStationData();
			}
			catch (Exception exc)
			{
				SSMgrLogs.LogMessage(exc,"OnClientConnectV6","SSMgrTcpServer");
			}

		}
		
		unsafe void OnClientConnect(IAsyncResult asyn)
		{
			try
			{
				STIUStationHandler uStnHandlerObj = new STIUStationHandler();
				uStnHandlerObj._uStnConnSock = _mainSocket.EndAccept (asyn);
				_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), asyn);
				// Read without the lock and before this connection is added, so the count excludes
				// it.
				SSMgrLogs.LogMessage("V4 Connected. Connection count:"+_uStationList.Count);
				
				uint hdrSize=0;
				uint trailerSize=0;
				if(_isTLSEnabled)
				{
					Int16 hashLength=20;
					string thumbPrint = Properties.Settings.Default.CertificateThumbPrint;
					SSMgrLogs.LogMessage("Thumbprint: "+thumbPrint);
					sbyte[] a_sbThumbPrint = new sbyte[hashLength];
					for(Int16 iIterator=0;iIterator<hashLength;iIterator++)
					{
						string hexValString = thumbPrint.Substring(iIterator*2,2);
						a_sbThumbPrint[iIterator] = System.Convert.ToSByte(hexValString, 16);
					}
					
					fixed(sbyte *pinnedByte = a_sbThumbPrint)
					{
						
						uStnHandlerObj.sChannelSvr.InitializeServer(
						     uStnHandlerObj._uStnConnSock,
						     (byte *)pinnedByte,
						     (uint)(a_sbThumbPrint.Length),
						   	 &hdrSize,
						   	 &trailerSize);
					}
				}
				
				uStnHandlerObj.SetEncrDataSizes(hdrSize, trailerSize);
				SSMgrLogs.LogMessage("SetEncr - hdrTrailerSize:"+hdrSize);
				lock(_uStationList) _uStationList.Add(uStnHandlerObj);
			
				uStnHandlerObj.WaitForUserStationData();
			}
			catch (Exception exc)
			{
				SSMgrLogs.LogMessage(exc,"OnClientConnect","SSMgrTcpServer");
			}

		}
		
		private void CloseSockets()
		{
			try
			{	
				// Emptied under the same lock the timer takes.
				lock(_uStationList) _uStationList.Clear();
				
				if (_mainSocket != null)
				{
					_mainSocket.Close();
				}
				if (_mainSocketV6 != null)
				{
					_mainSocketV6.Close();
				}
				
			}	
			catch (Exception exc)
			{
					SSMgrLogs.LogMessage(exc,"CloseSockets","SSMgrTcpServer");
			}
		}
		/// <summary>
		/// Runs on a timer thread each second. A handler expires when the access time stored for
		/// its IP and device is over 30 seconds old; a time of 0, meaning none recorded, never
		/// expires. Example: now 1,000,000,000 ticks, last access 600,000,000, difference
		/// 400,000,000 exceeds 300,000,000, so the handler is cleaned up and removed.
		/// </summary>
		private void UStnConnectionGCTimer(Object tcpSvrObj, ElapsedEventArgs e)
		{	
			long gcWatchStart = DateTime.Now.Ticks;
			lock(_uStationList)
			{
				List<STIUStationHandler>.Enumerator iterator = _uStationList.GetEnumerator();
			
				STIUStationHandler uStn;
				// Iterate through the STI Device Handles and check if PS OVer is not done.
				while (iterator.MoveNext()) 
				{
					uStn = iterator.Current;
				
					long uStnTicks = STIDeviceMap._stiDeviceMapInstance
													.GetDeviceAccessTime(uStn._uStnIPAddress,
																		 uStn._stiDevice);
					long ticksDiff = gcWatchStart - uStnTicks;
				
					SSMgrLogs.LogMessage("GCTicks :"+gcWatchStart+" uStnTicks: "+uStnTicks);
					if(ticksDiff > (PSN_USTN_MAXLIFE * TimeSpan.TicksPerSecond) && (uStnTicks > 0))
					{
						uStn.ObjectCleanup();
						_uStationList.Remove(uStn);
						SSMgrLogs.LogMessage("GCTimer: STI unlocked, Connection count:"+Convert.ToString(_uStationList.Count));
						// Removing invalidates the enumerator, so a new one restarts from the
						// first entry and already checked handlers are checked again.
						iterator = _uStationList.GetEnumerator();
					}
				}
				iterator.Dispose();
			}
		}
	}
}
