/*
 * Handles one station connection and keeps two process-wide registries keyed by IP address plus
 * device name: STIDeviceMap stores the last access time per key, and STIDevLockManager records
 * which device is locked by which key. STIUStationHandler reads a short tab-separated command,
 * decrypting it first when TLS is on, and dispatches SETDEV, LCKDEV, UNLCKD and ESCAPE to
 * CStiClientHandler. After each command it replies, stores the access time the server's timer
 * reads, and starts the next read. A closed or failing connection ends with the device unlocked in
 * both the native handler and the registry and the socket closed.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using LanveVo;
using System.Runtime.InteropServices;

namespace FenveVo
{
	/// <summary>
	/// Sequential layout with 1-byte packing: three ANSI string pointers, a byte array, then the
	/// thumbprint as an inline 512-character buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)] 
	public unsafe struct SSCertInfo
	{
		[MarshalAs(UnmanagedType.LPStr)]   // this character array is an LPStr
        public string certIssuer;

        [MarshalAs(UnmanagedType.LPStr)]   // this character array is an LPStr
        public string certHolder;

        [MarshalAs(UnmanagedType.LPStr)]   // this character array is an LPStr
        public string expDate;
        
        public byte[] pubKey;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
        public string thumbPrint;
	}
	
	public sealed class STIDeviceMap
	{
		private static volatile STIDeviceMap _stiDeviceMap;
		private static object syncRoot = new Object();
		private Dictionary<string, CStiClientHandler> _deviceMap;
		private Dictionary<string, long> _deviceLockTime;
		
		private STIDeviceMap(){}
		
		/// <summary>
		/// Double-checked creation under syncRoot; both dictionaries are created inside the same
		/// locked block, so a caller never sees the instance without them.
		/// </summary>
		public static STIDeviceMap _stiDeviceMapInstance
		{
			 get 
		      {
		         if (_stiDeviceMap == null) 
		         {
		            lock (syncRoot)
		            {
		               if (_stiDeviceMap == null)
		                  _stiDeviceMap = new STIDeviceMap();
					   
					  if (_stiDeviceMap._deviceMap == null)
		                  _stiDeviceMap._deviceMap = new Dictionary<string, CStiClientHandler>();
		               
		               if (_stiDeviceMap._deviceLockTime == null)
		                  _stiDeviceMap._deviceLockTime = new Dictionary<string, long>();
		            }
		         }
				
		         return _stiDeviceMap;
			 }
		}
		
		public void AddDeviceAccessTime(string ipAddress, string _stiDevice)
		{						  
			string key = ipAddress + _stiDevice;
			long uStnTicks = DateTime.Now.Ticks;
			long oldTicks = 0;
			lock(syncRoot)
			{
				bool isAdded = _deviceLockTime.TryGetValue(key, out oldTicks);
				if(isAdded == true)
				{
					_deviceLockTime[key] = uStnTicks;
				}
				else
				{
					_deviceLockTime.Add(key, uStnTicks);
				}
			}
			SSMgrLogs.LogMessage("AddDeviceAccessTime:"+key+":"+oldTicks+"CurTime:"+uStnTicks);
			
		}
		
		/// <summary>
		/// Returns 0 when the key was never recorded; the server's timer treats 0 as never
		/// expiring.
		/// </summary>
		public  long GetDeviceAccessTime(string ipAddress, string _stiDevice)
		{
			
			string key = ipAddress + _stiDevice;
			long oldTicks = 0;
			bool isAdded;
			lock(syncRoot) isAdded = _deviceLockTime.TryGetValue(key, out oldTicks);
			SSMgrLogs.LogMessage("GetDeviceAccessTime:"+key+":"+oldTicks);
			if(isAdded == true)
			{
				
				return oldTicks;
			}
			return 0;
		}
	}
	   
	public sealed class STIDevLockManager
	{
		private static volatile STIDevLockManager _lockManager;
		private static object syncRoot = new Object();
		private StringCollection _deviceLockList;
		
		private STIDevLockManager(){}
		
		public static STIDevLockManager _lockMgrInstance
		{
			 get 
		      {
		         if (_lockManager == null) 
		         {
		            lock (syncRoot)
		            {
		               if (_lockManager == null)
		                  _lockManager = new STIDevLockManager();
					   
		              if (_lockManager._deviceLockList == null)
		                  _lockManager._deviceLockList = new StringCollection();
		
		            }
		         }
				
		         return _lockManager;
			 }
		}
		
		public bool AcquireLockForDevice(string ipAddress, string _stiDevice)
	    {
		    lock(syncRoot)
		    {
				string key = ipAddress + _stiDevice;
				bool devLocked = false;

				if(_deviceLockList.Contains(key) == true)
				{
					devLocked = true;
				}
				else if (_deviceLockList.Contains(_stiDevice) != true)
				{
			        
					_deviceLockList.Add(_stiDevice);
					_deviceLockList.Add(key);
				        
			        devLocked =  true;
				}
				else
				{
			        devLocked = false;
				}
				SSMgrLogs.LogMessage("Acquire Lock: "+key+":"+devLocked+ "ListCount:"+_deviceLockList.Count);
			    return devLocked;
		    }
	    }
		
		/// <summary>
		/// Releases only when the caller's own key is present, so one IP cannot free another's
		/// lock; otherwise nothing changes and false is returned.
		/// </summary>
		public bool ReleaseLockForDevice(string ipAddress, string _stiDevice)
	    {
		    lock(syncRoot)
		    {
			    bool devLocked = false;
				string key = ipAddress + _stiDevice;

				if(_deviceLockList.Contains(key) == true)
				{
			        _deviceLockList.Remove(_stiDevice);
			        _deviceLockList.Remove(key);
					
			        devLocked =  true;
				}
				
				SSMgrLogs.LogMessage("Release Lock: "+key+":"+devLocked+ "ListCount:"+_deviceLockList.Count);
			    return devLocked;
		    }
	    }
	}
	
	internal unsafe class STIUStationHandler
	{
		private CStiClientHandler _stiHandler =
							         new CStiClientHandler();
		public Socket _uStnConnSock;
		private Stream _uStnStream;
		/// <summary>
		/// Command reads use 30 bytes; ESCAPE payload buffers get 10 spare bytes; error streams are
		/// 20 bytes.
		/// </summary>
		private const int PSNSTI_COMMAND_LEN = 30;
		private const int EXT_BUF = 10;
		private const int PSN_ERR_STREAM_LEN = 20;
		/// <summary>
		/// Defaults of 25 bytes and 16384 bytes, replaced by SetEncrDataSizes when the connection
		/// is accepted.
		/// </summary>
		private int PSN_ENCR_METADATA =25;
		private int PSN_ENCR_MAXPACKET_SIZE = 0x00004000;
		public byte[] _dataBuffer;
		/// <summary>
		/// Captured once from settings when the handler is constructed.
		/// </summary>
		private bool _isTLSEnabled = Properties.Settings.Default.SSLStatus;
        public SSL.CSChannelSvr sChannelSvr = new SSL.CSChannelSvr();
        public string _stiDevice;
        public string _uStnIPAddress;
		public int m_sslMaxDataSize;
        public long _dtLastActivity = DateTime.Now.Ticks;
        
		public void WaitForUserStationData()
		{
			try
			{	
				IPEndPoint remoteClient = (IPEndPoint)_uStnConnSock.RemoteEndPoint;
				_uStnIPAddress = remoteClient.Address.ToString();
				
				// The certificate is checked only on the first call, before a stream exists; later
				// calls from the read loop skip it.
				if(_uStnStream == null)
				{
		    	    	//Check certificate
				     CEnumPSNSSCert pCertEnum = new CEnumPSNSSCert();
		    	     Boolean bIsValid = pCertEnum.ValidateCertificate(Properties.Settings.Default.CertificateThumbPrint);
	        	     if(_isTLSEnabled && !bIsValid)
		    	     {
	        		    SSMgrLogs.LogMessage("Certificate validation failed");
		    	    	ObjectCleanup();
		    	    	return;
		             }
				}
				
				if(_uStnStream == null)
				{
					_uStnStream = new NetworkStream(_uStnConnSock);
					// 20-second limits on the synchronous Read and Write calls used by ESCAPE and
					// SendData.
					_uStnStream.ReadTimeout = 20000;
					_uStnStream.WriteTimeout = 20000;
				}
				//Expected INcoming Data Size
				if(_isTLSEnabled == true)
				{
				_dataBuffer = new byte[PSNSTI_COMMAND_LEN + PSN_ENCR_METADATA];
				
				// Asks for at most 29 bytes plus metadata; whatever one read returns is treated as
				// the whole command.
				_uStnStream.BeginRead(_dataBuffer, 0, PSNSTI_COMMAND_LEN-1 + PSN_ENCR_METADATA, 
				                      new AsyncCallback(OnDataReceived), this);
				}
				else
				{
					_dataBuffer = new byte[PSNSTI_COMMAND_LEN];
					
					_uStnStream.BeginRead(_dataBuffer, 0, PSNSTI_COMMAND_LEN-1, 
					                      new AsyncCallback(OnDataReceived), this);
				}
			}
			catch (SocketException exc)
			{
				SSMgrLogs.LogMessage(exc,"WaitforData","SSMgrTcpServer");
				ObjectCleanup();
			}
		}
		
		public void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				// AsyncState is the handler passed to BeginRead, so uStnObj is this same object.
				STIUStationHandler uStnObj =(STIUStationHandler)asyn.AsyncState;
				int bytesReceived=0;
				
				bytesReceived = uStnObj._uStnStream.EndRead(asyn);
				if(bytesReceived > 0)
				{
					byte[] recvBuffer = new byte[bytesReceived];
					Buffer.BlockCopy(uStnObj._dataBuffer,
					                 0,
					                 recvBuffer,
					                 0,
					                 bytesReceived); 
					string commandAndParam = "";
					if(_isTLSEnabled == true)
					{
						int dataSize = bytesReceived;
						// Decrypts in place and shrinks dataSize to the plaintext length.
						DecryptData(ref recvBuffer, ref dataSize);
						commandAndParam = System.Text.Encoding.ASCII.GetString(recvBuffer, 0,dataSize);
					}
					else
					{
						commandAndParam = System.Text.Encoding.ASCII.GetString(recvBuffer, 0, bytesReceived);
					}
					// Expected form "CMD\tPARAM", e.g. "SETDEV\tscan1" then NUL padding gives
					// "SETDEV" and "scan1". Without a tab, index 1 throws and the catch below
					// cleans up.
					string[] splitCommand = commandAndParam.Split('\t');

					string stiCmd = splitCommand[0];
					string stiCmdParam = splitCommand[1].TrimStart(' ');
					ProcessUStationCommand(stiCmd, stiCmdParam.TrimEnd('\0'),uStnObj._dataBuffer);
					
					//Update the last Activity time 
					_dtLastActivity = DateTime.Now.Ticks;
					// This access time is what the server's timer compares against its 30-second
					// limit.
					STIDeviceMap._stiDeviceMapInstance.AddDeviceAccessTime(_uStnIPAddress, _stiDevice);
						
					// Starts the next read, so each completed read drives the following one.
					WaitForUserStationData();
				}
				else
				{
					// Zero bytes means the peer closed; the connection is shut and the device
					// unlocked in the native handler and in the registry.
					SSMgrLogs.LogMessage("Data Received is Zero: "+_stiDevice+";"+_uStnIPAddress);
					//Send a FIN to the Client.
					_uStnConnSock.Disconnect(true);
					_uStnConnSock.Close();
					_stiHandler.UnlockDevice();
					STIDevLockManager._lockMgrInstance.ReleaseLockForDevice(_uStnIPAddress, _stiDevice);

				}
				
			}
			catch (Exception exc)
			{
				SSMgrLogs.LogMessage(exc,"OnDataReceived","SSMgrTcpServer");
				ObjectCleanup();
			}
		}
		
		/// <summary>
		/// Errors are logged and rethrown so OnDataReceived runs ObjectCleanup.
		/// </summary>
		private void ProcessUStationCommand(string stiCmd,
											string stiCmdParam,
											byte[] uStnCommand)
		{
			try
			{
				if (stiCmd.Equals("ESCAPE"))
				{
				    SSMgrLogs.LogMessage("ESCAPE Entry: "+stiCmdParam+":"+DateTime.Now.ToLongTimeString()+":"+DateTime.Now.Millisecond);
				    int argSize = 0;
				    
				    // A non-numeric, negative or oversize length returns without any reply; the
				    // upper bound keeps argSize + EXT_BUF from overflowing.
				    if(int.TryParse(stiCmdParam, out argSize) == false)
				    	return;
				    
				    if(argSize < 0 || argSize > int.MaxValue - EXT_BUF)
				    	return;
				    	
				    byte[] dataBuffer = new byte[argSize+EXT_BUF];
				    
				    byte[] encrDataBuffer = new byte[PSN_ENCR_MAXPACKET_SIZE + PSN_ENCR_METADATA];
				    int totalDataRead=0;
				    int dataRead = 0;
				    if(_isTLSEnabled == true)
				    {
				    	encrDataBuffer.Initialize();
				    	
				    	// Example with 16384-byte packets and 25 bytes of metadata: argSize 40000
				    	// gives 2 full segments and a last packet of 7232 + 25 = 7257 bytes, so 3
				    	// reads. lastPacketSize includes the metadata, so the test below passes
				    	// whenever the metadata size is positive.
				    	int segments = argSize/PSN_ENCR_MAXPACKET_SIZE;
						int packetSize = PSN_ENCR_MAXPACKET_SIZE + PSN_ENCR_METADATA;
						int lastPacketSize = (argSize % PSN_ENCR_MAXPACKET_SIZE) + PSN_ENCR_METADATA;
						
						if( lastPacketSize > 0)
						{
							segments++;
						}
						
						int encrPtr = 0;
						
						for(int iSegItr=0; iSegItr < segments; iSegItr++)
				    	{
							totalDataRead = 0;
							dataRead = 0;
							if(iSegItr == (segments-1))
							{
								packetSize = lastPacketSize;
							}
							// Loops because Read can return fewer bytes than asked; a return of 0
							// means the peer closed.
							while((packetSize-totalDataRead) > 0)
						    {
						    	dataRead = _uStnStream.Read(encrDataBuffer, totalDataRead, packetSize-totalDataRead);
						    	if(dataRead <= 0)
						    		throw new IOException("Connection closed while reading ESCAPE data");
						    	totalDataRead += dataRead;
						    }
							int decryptedSize = totalDataRead;
							DecryptData(ref encrDataBuffer, ref decryptedSize);
							
							// Checks the plaintext fits the remaining space in dataBuffer before
							// copying.
							if(decryptedSize < 0 || decryptedSize > encrDataBuffer.Length ||
							   decryptedSize > dataBuffer.Length - encrPtr)
								throw new IOException("ESCAPE data exceeds announced size");
							
							SSMgrLogs.LogMessage("ProcessUStationCommand: Read Encr data:"+totalDataRead);

							// Appends each segment's plaintext at encrPtr so the segments join in
							// order.
							Array.Copy(encrDataBuffer, 0, dataBuffer,encrPtr, decryptedSize);
							encrPtr+=decryptedSize;
				    	}
						
				    }
				    else
				    {
					    while((argSize-totalDataRead) > 0)
					    {
					    	dataRead = _uStnStream.Read(dataBuffer, totalDataRead, argSize-totalDataRead);
					    	if(dataRead <= 0)
					    		throw new IOException("Connection closed while reading ESCAPE data");
					    	totalDataRead += dataRead;
					    }
				    	
				    }
				    
					SSMgrLogs.LogMessage("ProcessUStationCommand: Read data:"+totalDataRead);
				    
				    
					int stiErr=0;
				    //Call STI Escape
					uint stiDataLen = (uint)argSize;
					uint sti_out_len = 0;
				    // Filled by the native call and freed through FreeUnmanagedMemory once it has
				    // been sent.
				    byte* sti_out_buf = null;
					
					fixed(byte* pinDataBuffer = dataBuffer)
				    {
					    stiErr = _stiHandler.MakeSTIEscapeCall(pinDataBuffer,
					                                       stiDataLen,
					                                       &sti_out_buf,
					                                       &sti_out_len);
				    }
				   	//Send data to UStation
					StringBuilder ackStrBuilder = new StringBuilder();
					
					// The length is right-aligned in 22 characters: 512 gives "ESCRET", a tab, 19
					// spaces and "512", 29 bytes in all.
					ackStrBuilder.AppendFormat("ESCRET{0}{1,22}", '\t', sti_out_len);
					
					// Without TLS, header and output go out in one write; with TLS they are two
					// SendData calls, each encrypted separately.
					if(_isTLSEnabled == false)
					{
						int headerLen = Encoding.ASCII.GetBytes(
						                     ackStrBuilder.ToString()).Length;
						
						byte[] bCombinedData = new byte[headerLen + sti_out_len];
						
						for(int iIterator=0; iIterator < headerLen; iIterator++)
						{
							bCombinedData[iIterator] = Encoding.ASCII.GetBytes(ackStrBuilder.ToString())[iIterator];
						}
					
					    for(int iIterator=0; iIterator < sti_out_len; iIterator++)
						{
							bCombinedData[headerLen+iIterator] = (sti_out_buf[iIterator]);
						}
						
						SendData(bCombinedData); 
					}
					else
					{
						SendData(Encoding.ASCII.GetBytes(ackStrBuilder.ToString()));
						
						byte[] bDataBuffer = new byte[sti_out_len];
						
						for(int iIterator=0; iIterator < sti_out_len; iIterator++)
						{
							bDataBuffer[iIterator] = (sti_out_buf[iIterator]);
						}
						SendData(bDataBuffer);
					}
					
					//Free  memory
					_stiHandler.FreeUnmanagedMemory(sti_out_buf);
					
					SSMgrLogs.LogMessage(ackStrBuilder.ToString()+
					                     "; stiErr: "+stiErr.ToString()+" "+
					                     _uStnIPAddress);
				}
				else if (stiCmd.Equals("SETDEV"))
				{
					// The device name set here forms part of every later lock and access-time key
					// for this connection.
					_stiDevice = stiCmdParam;
					
					int stiErr = 0;
				    
				    stiErr = _stiHandler.InitializeSTIClient(_stiDevice);
					
					SSMgrLogs.LogMessage("SETDEV"+_stiDevice+" "+
					                     _uStnIPAddress);
					
					SendAckToUStation(stiErr);
				}
				else if (stiCmd.Equals("LCKDEV"))
				{
					long stiErr = 0;
					// The registry lock is taken before the native lock; a negative native result
					// releases the registry entry again so it is not left held.
					bool bLocked = STIDevLockManager._lockMgrInstance.AcquireLockForDevice(_uStnIPAddress, _stiDevice);
					if (bLocked == true)
					{
						stiErr = _stiHandler.LockDevice();
						if (stiErr < 0)
						{
							STIDevLockManager._lockMgrInstance.ReleaseLockForDevice(_uStnIPAddress, _stiDevice);
						}
					}
					else
					{
						stiErr = (long)LanveVo.CStiClientHandler.iStiErrors.mePSNERR_STI_DEVICE_LOCKED;
					}
					
					SendAckToUStation((int)stiErr);
				}
				else if (stiCmd.Equals("UNLCKD"))
				{
					// Releases the registry entry first and calls the native unlock whether or not
					// this connection held the lock.
					STIDevLockManager._lockMgrInstance.ReleaseLockForDevice(_uStnIPAddress, _stiDevice);
					int stiErr =_stiHandler.UnlockDevice();
					SendAckToUStation(stiErr);
				}
				else
				{
					// Unknown commands are only logged; no reply is sent.
					SSMgrLogs.LogMessage("Bad Command:"+stiCmd);	
				}
			}
			catch (Exception exc)
			{
					SSMgrLogs.LogMessage(exc,"ProcessUStationCommand","SSMgrTcpServer");
					throw;
			}
		}
		
		/// <summary>
		/// Success replies "ACKSUC", a tab and the device name right-aligned in 22 characters.
		/// Failure replies "ACKFAI", a tab and the 20-byte error stream, whose unfilled bytes
		/// remain NUL. The error stream is fetched only for a nonzero code.
		/// </summary>
		public bool SendAckToUStation(int stiErr)
		{
			byte[] bErrorStream = new byte[PSN_ERR_STREAM_LEN];
			uint l_uiErrLen = 0;
			
			if (stiErr != 0)
            {
				fixed(byte *pinnedErrStream = bErrorStream)
				{
					_stiHandler.GetErrorStream(pinnedErrStream, &l_uiErrLen);
				}
            }
						
            StringBuilder ackStrBuilder = new StringBuilder();
			
			if (stiErr == 0)
			{
				ackStrBuilder.AppendFormat("ACKSUC{0}{1,22}", '\t', _stiDevice);
			}
			else
			{
				ackStrBuilder.AppendFormat("ACKFAI{0}{1,22}", '\t', Encoding.ASCII.GetString(bErrorStream));
			}
			SendData(Encoding.ASCII.GetBytes(ackStrBuilder.ToString()));

			return true;
		}
		
		/// <summary>
		/// With TLS, data is sent in chunks of the channel's maximum size: 40000 bytes at 16384
		/// gives 2 full chunks and a final 7232. The pointer advances only by what each call
		/// reports, and a -1 result leaves both pointer and count unchanged. The final call runs
		/// even when the remainder is 0. Returns the bytes counted as sent.
		/// </summary>
		private int SendData(byte[] data)
		{
			int iBytesSent = 0;
			
			int numberOfPackets = 0;
			int lastPacketSize = 0;
			int dataSize = data.Length;
			
			try
			{
				if(_isTLSEnabled == true)
				{
					m_sslMaxDataSize = (int)sChannelSvr.GetMaxSecurityDataSize();
					numberOfPackets =  dataSize / m_sslMaxDataSize;
					lastPacketSize =  dataSize % m_sslMaxDataSize;
					
					
					fixed (byte* pinnedByte = data) 
					{
	            		sbyte* pData = (sbyte*)pinnedByte;
	                    for (int i = 0; i < numberOfPackets; i++)
	                    {
	                    	int resultBytes = sChannelSvr.EncryptDataAndSend(_uStnConnSock, pData, m_sslMaxDataSize);
	                    	if(resultBytes != -1)
	                    	{
	                    		pData = pData+resultBytes;
	                        	iBytesSent+=resultBytes;
	                    	}
	                    }
						
	                    int resultBytesLast = sChannelSvr.EncryptDataAndSend(_uStnConnSock, pData, lastPacketSize);
	                    if(resultBytesLast != -1)
	                    {
	                    	iBytesSent+=resultBytesLast;
	                    }
	                    
					}
				}
				else	
				{
					_uStnStream.Write(data, 0, data.Length);
					iBytesSent = data.Length;
				}
			}
			catch (Exception exc)
			{
				SSMgrLogs.LogMessage(exc,"ProcessUStationCommand","SendData");
				ObjectCleanup();
			}
			
			return iBytesSent;
		}
		
		/// <summary>
		/// Pins the buffer's first element, so an empty buffer throws, and pins the size, which the
		/// native call updates to the plaintext length.
		/// </summary>
		private long DecryptData(ref byte[] buf, ref int decryptedDataSize)
        {
			long iRetVal=0;
            fixed (byte* pinnedByte = &buf[0])
            {
	            fixed (int* pEncSize = &decryptedDataSize)
	            {
		            sbyte* sData = (sbyte*)pinnedByte;
		            iRetVal = sChannelSvr.DecryptData(sData, pEncSize);
	            }
            }
            return iRetVal;
        }
		
		public void SetEncrDataSizes(uint metaDataSize, uint maxSecPktSize)
		{
			PSN_ENCR_METADATA = (int)metaDataSize;
			PSN_ENCR_MAXPACKET_SIZE = (int)maxSecPktSize;
		}
		
		/// <summary>
		/// Unlocks the native device, releases the registry entry, then closes the socket; if a
		/// step throws, the rest are skipped and the error is logged.
		/// </summary>
		public void ObjectCleanup()
		{
			SSMgrLogs.LogMessage("Connection Object cleanup" + _stiDevice);
			try
			{
				_stiHandler.UnlockDevice();
				STIDevLockManager._lockMgrInstance.ReleaseLockForDevice(_uStnIPAddress, _stiDevice);
				_uStnConnSock.Close();
				SSMgrLogs.LogMessage("Connection Object cleanup, ReleaseLockForDevice" + _stiDevice+" "+
					                     _uStnIPAddress);
				
			}
			catch (Exception exc)
			{
				SSMgrLogs.LogMessage(exc,"Connection Object cleanup" + _stiDevice,ToString());
			}
		}
	}
}
