using System;
using System.ServiceProcess;

namespace FenveVo
{
    /// <summary>
    /// The scan service: answers discovery over UDP and serves STI commands over TCP. Start
    /// arguments, when given, are the util's values, saved into the settings before listening.
    /// </summary>
    public class SSMgrService : ServiceBase
    {
        private SSMgrDiscServer discServer = new SSMgrDiscServer();
        private SSMgrTcpServer tcpServer = new SSMgrTcpServer();

        public SSMgrService()
        {
            ServiceName = Properties.Settings.Default.ServiceName;
        }

        static void Main()
        {
            ServiceBase.Run(new SSMgrService());
        }

        protected override void OnStart(string[] args)
        {
            if (args.Length > 0)
            {
                Properties.Settings.Default.DiscoveryPortNumber = int.Parse(args[0]);
                Properties.Settings.Default.SSLPortNumber = int.Parse(args[1]);
                Properties.Settings.Default.NonSSLPortNumber = int.Parse(args[2]);
                Properties.Settings.Default.SSLStatus = bool.Parse(args[3]);
                Properties.Settings.Default.SSL128Bits = bool.Parse(args[4]);
                Properties.Settings.Default.SSL256Bits = bool.Parse(args[5]);
                Properties.Settings.Default.CertificateThumbPrint = args[6];
                Properties.Settings.Default.Save();
            }
            // The TCP server first: it turns SSL off when the certificate fails, which the
            // discovery reply then reports.
            tcpServer.StartListen();
            discServer.StartListen();
        }

        protected override void OnStop()
        {
            discServer.StopListen();
            tcpServer.StopListen();
        }
    }
}
