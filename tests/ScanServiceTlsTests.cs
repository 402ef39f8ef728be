using System.Text;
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

                public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
                {
                    return null;
                }
            }
        }

        [Fact]
        public void CommandsOverTlsWithTheChosenCertificate()
        {
            Scanners.Install();
            using (TestCertificate certificate = new TestCertificate())
            {
                FenveVo.Properties.Settings.Default.SSLStatus = true;
                FenveVo.Properties.Settings.Default.SSLPortNumber = SslPort;
                FenveVo.Properties.Settings.Default.CertificateThumbPrint = certificate.Certificate.Thumbprint;
                FenveVo.Properties.Settings.Default.Save();
                SSMgrTcpServer server = new SSMgrTcpServer();
                server.StartListen();
                try
                {
                    using (Station station = new Station("127.0.0.1", SslPort))
                    {
                        TlsClientProtocol tls = new TlsClientProtocol(station.Stream);
                        Client client = new Client();
                        tls.Connect(client);
                        station.Stream = tls.Stream;
                        Assert.Equal(certificate.Certificate.Thumbprint, client.ServerThumbprint);

                        Assert.Equal("ACKSUC\t" + Scanners.First.PadLeft(22), station.Command("SETDEV\t" + Scanners.First));
                        Assert.StartsWith("ACKSUC\t", station.Command("LCKDEV\t"));
                        byte[] data = Encoding.ASCII.GetBytes("encrypted page data");
                        Assert.Equal("ESCRET\t" + "19".PadLeft(22), station.Command("ESCAPE\t19", data));
                        Assert.Equal(data, station.Read(data.Length));
                        Assert.StartsWith("ACKSUC\t", station.Command("UNLCKD\t"));
                    }
                }
                finally
                {
                    server.StopListen();
                    FenveVo.Properties.Settings.Default.SSLStatus = false;
                    FenveVo.Properties.Settings.Default.Save();
                }
            }
        }
    }
}
