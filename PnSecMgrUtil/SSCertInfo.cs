/*
 * Holds one certificate's issuer, holder, expiry, public key and thumbprint.
 */
namespace PnSecMgrUtil 
{
    struct SSCertInfo
    {
        public string certIssuer;
        public string certHolder;
        public string expDate;
        public byte[] pubKey;
        public string thumbPrint;
    }
}
