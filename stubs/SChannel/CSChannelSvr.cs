// Stand-in for the Windows Schannel TLS wrapper, which is not on this machine. It does real
// TLS 1.2 through BouncyCastle with one AEAD suite (ECDHE-RSA with AES-128-GCM), so every record
// adds the same 29 bytes (5 header, 8 nonce, 16 tag) to at most 16384 bytes of data.
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tls;
using Org.BouncyCastle.Tls.Crypto;
using Org.BouncyCastle.Tls.Crypto.Impl.BC;

namespace SSL
{
    public unsafe class CSChannelSvr
    {
        private const uint RECORD_OVERHEAD = 5 + 8 + 16;
        private const uint MAX_RECORD_DATA = 16384;
        private const int RECORD_HEADER = 5;

        private TlsServerProtocol protocol;

        /// <summary>
        /// The handshake on an accepted socket with the current user's Root certificate of that
        /// thumbprint. It reads the socket one record at a time, so nothing past the client's last
        /// handshake message. 0 on success; on failure -1, and the socket is shut down.
        /// </summary>
        public int InitializeServer(Socket socket, byte* thumbprint, uint length, uint* metaDataSize, uint* maxPacketSize)
        {
            *metaDataSize = RECORD_OVERHEAD;
            *maxPacketSize = MAX_RECORD_DATA;
            try
            {
                byte[] hash = new byte[length];
                Marshal.Copy((IntPtr)thumbprint, hash, 0, hash.Length);
                Server server = new Server(FindCertificate(BitConverter.ToString(hash).Replace("-", "")));
                protocol = new TlsServerProtocol();
                protocol.Accept(server);
                while (!server.Done)
                {
                    SendOutput(socket);
                    byte[] header = Receive(socket, RECORD_HEADER);
                    byte[] body = Receive(socket, (header[3] << 8) | header[4]);
                    protocol.OfferInput(header);
                    protocol.OfferInput(body);
                }
                SendOutput(socket);
                return 0;
            }
            catch (Exception)
            {
                protocol = null;
                socket.Shutdown(SocketShutdown.Both);
                return -1;
            }
        }

        public uint GetMaxSecurityDataSize()
        {
            return MAX_RECORD_DATA;
        }

        /// <summary>Sends length bytes as one record; the bytes taken, or -1.</summary>
        public int EncryptDataAndSend(Socket socket, sbyte* data, int length)
        {
            try
            {
                byte[] plain = new byte[length];
                Marshal.Copy((IntPtr)data, plain, 0, length);
                protocol.WriteApplicationData(plain, 0, length);
                SendOutput(socket);
                return length;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Decrypts the one record at the start of buffer in place; *size is the buffer's length
        /// in, the data's out. Bytes past the record are left alone.
        /// </summary>
        public int DecryptData(sbyte* buffer, int* size)
        {
            try
            {
                byte[] record = new byte[Math.Min(*size, RECORD_HEADER + (((byte)buffer[3] << 8) | (byte)buffer[4]))];
                Marshal.Copy((IntPtr)buffer, record, 0, record.Length);
                protocol.OfferInput(record);
                byte[] plain = new byte[protocol.GetAvailableInputBytes()];
                protocol.ReadInput(plain, 0, plain.Length);
                Marshal.Copy(plain, 0, (IntPtr)buffer, plain.Length);
                *size = plain.Length;
                return 0;
            }
            catch (Exception)
            {
                *size = 0;
                return -1;
            }
        }

        private void SendOutput(Socket socket)
        {
            int count = protocol.GetAvailableOutputBytes();
            if (count == 0) return;
            byte[] output = new byte[count];
            protocol.ReadOutput(output, 0, count);
            socket.Send(output);
        }

        private static byte[] Receive(Socket socket, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = socket.Receive(data, read, count - read, SocketFlags.None);
                if (n <= 0) throw new SocketException((int)SocketError.ConnectionReset);
                read += n;
            }
            return data;
        }

        private static X509Certificate2 FindCertificate(string thumbprint)
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 certificate in store.Certificates)
            {
                if (certificate.Thumbprint == thumbprint && certificate.HasPrivateKey) return certificate;
            }
            throw new System.Security.Cryptography.CryptographicException("No certificate with a private key has the thumbprint " + thumbprint);
        }

        private class Server : DefaultTlsServer
        {
            private readonly Certificate chain;
            private readonly AsymmetricKeyParameter key;
            public bool Done;

            public Server(X509Certificate2 certificate) : base(new BcTlsCrypto(new SecureRandom()))
            {
                chain = new Certificate(new TlsCertificate[] { Crypto.CreateCertificate(certificate.RawData) });
                key = DotNetUtilities.GetKeyPair(certificate.PrivateKey).Private;
            }

            protected override ProtocolVersion[] GetSupportedVersions()
            {
                return ProtocolVersion.TLSv12.Only();
            }

            protected override int[] GetSupportedCipherSuites()
            {
                return new int[] { CipherSuite.TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 };
            }

            protected override TlsCredentialedSigner GetRsaSignerCredentials()
            {
                return new BcDefaultTlsCredentialedSigner(new TlsCryptoParameters(m_context), (BcTlsCrypto)Crypto,
                    key, chain, new SignatureAndHashAlgorithm(HashAlgorithm.sha256, SignatureAlgorithm.rsa));
            }

            public override void NotifyHandshakeComplete()
            {
                base.NotifyHandshakeComplete();
                Done = true;
            }
        }
    }
}
