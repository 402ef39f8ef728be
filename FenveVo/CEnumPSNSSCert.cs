/*
 * Collects the certificates in the current user's trusted root store that have a private key and
 * have not expired, and looks up a root certificate by thumbprint to check that its chain builds.
 * PSNSSEnumCertificates rebuilds _SSCertList from scratch on each call, keeping each certificate's
 * expiry, issuer, friendly name, public key and thumbprint. ValidateCertificate reads the store
 * again on its own and does not use the list.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;


namespace FenveVo
{
    public class CEnumPSNSSCert
    {

        /// <summary>
        /// Holds only the results of the latest PSNSSEnumCertificates call, because that method
        /// clears it first.
        /// </summary>
        public List<SSCertInfo> _SSCertList = new List<SSCertInfo>();

        public void PSNSSEnumCertificates()
        {
            _SSCertList.Clear();
            // With no location given, X509Store opens the current user's store, not the machine
            // store.
            X509Store store = new X509Store(StoreName.Root);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates;

            foreach (X509Certificate2 certificate in certificates)
            {
                if (certificate.HasPrivateKey == false) continue;
                // NotAfter is in local time, so it is compared with DateTime.Now rather than UTC.
                if (DateTime.Now > certificate.NotAfter) continue;
                SSCertInfo certinfo = new SSCertInfo();
                certinfo.expDate = certificate.GetExpirationDateString();
                certinfo.certIssuer = certificate.IssuerName.Decode(X500DistinguishedNameFlags.DoNotUseQuotes);
                certinfo.certHolder = certificate.FriendlyName;
                certinfo.pubKey = certificate.GetPublicKey();
                certinfo.thumbPrint = certificate.Thumbprint;
                _SSCertList.Add(certinfo);
            }
        }

        /// <summary>
        /// Returns false for a null thumbprint or when nothing matches. The comparison is exact and
        /// case-sensitive, so the caller must pass uppercase hex as Thumbprint gives it.
        /// </summary>
        public bool ValidateCertificate(String certThumbPrint)
        {
            bool bValidCert = false;
            if (certThumbPrint == null) return false;

            X509Store store = new X509Store(StoreName.Root);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates;

            foreach (X509Certificate2 certificate in certificates)
            {
                // If several certificates match, only the last one's chain result is kept.
                if (certificate.Thumbprint == certThumbPrint)
                {
                    X509Chain chain = new X509Chain();
                    // Allows up to one minute for online fetches of issuer or revocation data
                    // during Build.
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    // NoFlag ignores no chain errors, so any problem in the chain makes Build
                    // return false.
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;


                    bValidCert = chain.Build(certificate);
                }
            }

            return bValidCert;
        }
    }
}
