/*
 * Runs SSMgrTcpServer with SSL on against the BouncyCastle TLS 1.2 server in CSChannelSvr, using a
 * BouncyCastle client of the same version. The server's certificate is chosen by thumbprint in the
 * settings. Listen saves the SSL port, the plain port and the thumbprint before building the
 * server, and Stop sets SSLStatus back to false after stopping it. The tests cover commands over
 * an encrypted session, a handshake dropped midway, a thumbprint that no certificate has (which
 * falls back to the plain port), and a certificate that has expired.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenveVo;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tls;
using Org.BouncyCastle.Tls.Crypto.Impl.BC;
using Xunit;

namespace Tests
{
    public class ScanServiceTlsTests
    {
        private const int SslPort = 50444;
        private const int NonSslPort = 50084;

        /// <summary>
        /// Offers only TLS 1.2, the one version the server side allows. It records the thumbprint
        /// of the first certificate the server presents and rejects none.
        /// </summary>
        private class Client : DefaultTlsClient
        {
            public string ServerThumbprint;

            public Client() : base(new BcTlsCrypto(new SecureRandom()))
            {
            }

            protected override ProtocolVersion[] GetSupportedVersions()
            {
                return ProtocolVersion.TLSv12.Only();
            }

            public override TlsAuthentication GetAuthentication()
            {
                return new ServerOnlyTlsAuthentication(this);
            }

            private class ServerOnlyTlsAuthentication : TlsAuthentication
            {
                private readonly Client client;

                public ServerOnlyTlsAuthentication(Client client)
                {
                    this.client = client;
                }

                public void NotifyServerCertificate(TlsServerCertificate serverCertificate)
                {
                    byte[] raw = serverCertificate.Certificate.GetCertificateAt(0).GetEncoded();
                    client.ServerThumbprint = new System.Security.Cryptography.X509Certificates.X509Certificate2(raw).Thumbprint;
                }

                /// <summary>
                /// Null sends no client certificate, so only the server proves who it is.
                /// </summary>
                public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
                {
                    return null;
                }
            }
        }

        /// <summary>Starts the TCP server with SSL on and this certificate thumbprint.</summary>
        private static SSMgrTcpServer Listen(string thumbprint)
        {
            FenveVo.Properties.Settings.Default.SSLStatus = true;
            FenveVo.Properties.Settings.Default.SSLPortNumber = SslPort;
            FenveVo.Properties.Settings.Default.NonSSLPortNumber = NonSslPort;
            FenveVo.Properties.Settings.Default.CertificateThumbPrint = thumbprint;
            FenveVo.Properties.Settings.Default.Save();
            SSMgrTcpServer server = new SSMgrTcpServer();
            server.StartListen();
            return server;
        }

        private static void Stop(SSMgrTcpServer server)
        {
            server.StopListen();
            FenveVo.Properties.Settings.Default.SSLStatus = false;
            FenveVo.Properties.Settings.Default.Save();
        }

        /// <summary>A station at this address that has made its TLS handshake with the SSL port.</summary>
        private static Station TlsStation(string address, Client client)
        {
            Station station = new Station(address, SslPort);
            // The handshake runs in blocking mode over the plain TCP stream. Replacing Stream
            // afterwards sends every later Command and Read through the encrypted session.
            TlsClientProtocol tls = new TlsClientProtocol(station.Stream);
            tls.Connect(client);
            station.Stream = tls.Stream;
            return station;
        }

        [Fact]
        public void CommandsOverTlsWithTheChosenCertificate()
        {
            Scanners.Install();
            using (TestCertificate certificate = new TestCertificate())
            {
                SSMgrTcpServer server = Listen(certificate.Certificate.Thumbprint);
                try
                {
                    // A station that resets its connection during the handshake leaves the server accepting.
                    Socket dropped = new TcpClient("127.0.0.1", SslPort).Client;
                    // A zero linger time makes Close reset the connection at once instead of
                    // ending it normally, so the server's handshake read fails on an aborted
                    // socket.
                    dropped.LingerState = new LingerOption(true, 0);
                    dropped.Close();
                    Client client = new Client();
                    using (Station station = TlsStation("127.0.0.1", client))
                    {
                        // The thumbprint the client saw is the one saved in the settings, so the
                        // server picked that certificate.
                        Assert.Equal(certificate.Certificate.Thumbprint, client.ServerThumbprint);

                        Assert.Equal("ACKSUC\t" + Scanners.First.PadLeft(22), station.Command("SETDEV\t" + Scanners.First));
                        Assert.StartsWith("ACKSUC\t", station.Command("LCKDEV\t"));
                        byte[] data = Encoding.ASCII.GetBytes("encrypted page data");
                        // "encrypted page data" is 19 bytes, the count the command announces and
                        // the escape echoes.
                        Assert.Equal("ESCRET\t" + "19".PadLeft(22), station.Command("ESCAPE\t19", data));
                        Assert.Equal(data, station.Read(data.Length));

                        Assert.StartsWith("ACKSUC\t", station.Command("UNLCKD\t"));

                        // An escape to a scanner that is not there answers no bytes, and the session goes on.
                        Assert.StartsWith("ACKFAI\t", station.Command("SETDEV\tNo Such Scanner"));
                        // The 5 bytes of "hello" match the announced count, so the stream stays
                        // aligned for the next command.
                        Assert.Equal("ESCRET\t" + "0".PadLeft(22), station.Command("ESCAPE\t5", Encoding.ASCII.GetBytes("hello")));
                        Assert.StartsWith("ACKSUC\t", station.Command("SETDEV\t" + Scanners.First));
                    }
                }
                finally
                {
                    Stop(server);
                }
            }
        }

        [Fact]
        public void WithoutAValidCertificateTheServerFallsBackToPlainCommands()
        {
            Scanners.Install();
            // Forty hex digits, the length of a SHA-1 thumbprint, that no certificate in the store
            // is expected to have.
            SSMgrTcpServer server = Listen("0123456789ABCDEF0123456789ABCDEF01234567");
            try
            {
                // Not finding the certificate leaves SSLStatus false in the settings, and the
                // plain port below still takes commands.
                Assert.False(FenveVo.Properties.Settings.Default.SSLStatus);
                using (Station station = new Station("127.0.0.1", NonSslPort))
                {
                    Assert.StartsWith("ACKSUC\t", station.Command("SETDEV\t" + Scanners.First));
                }
            }
            finally
            {
                Stop(server);
            }
        }

        [Fact]
        public void SessionIsRefusedOnceTheCertificateHasExpired()
        {
            Scanners.Install();
            using (TestCertificate certificate = new TestCertificate(8))
            {
                SSMgrTcpServer server = Listen(certificate.Certificate.Thumbprint);
                try
                {
                    // Sleeps until one second past NotAfter; a negative span here would make
                    // Thread.Sleep throw rather than wait.
                    Thread.Sleep(certificate.Certificate.NotAfter.AddSeconds(1) - DateTime.Now);
                    // The handshake still completes, since neither side checks the certificate's
                    // dates. ThrowsAny below also accepts types derived from EndOfStreamException.
                    using (Station station = TlsStation("127.0.0.1", new Client()))
                    {
                        // The server ends the session rather than read it as plain text.
                        Assert.ThrowsAny<EndOfStreamException>(() => station.Read(1));
                    }
                }
                finally
                {
                    Stop(server);
                }
            }
        }
    }
}
