/*
 * Builds a self-signed certificate, imports it with its key into the current user's Root store,
 * and removes both again on Dispose. A default lifetime uses openssl req, with two days' validity;
 * a positive lifetime uses BouncyCastle to write the same PEM files. Each attempt runs openssl
 * pkcs12 and certmgr in a private temp folder, then repeats until InStoreWithKey finds the
 * certificate with its key. Remove deletes the store entry and only the Mono key-pair files that
 * appeared after construction began.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Tests
{
    /// <summary>
    /// A self-signed certificate with its private key in the current user's Root store, put
    /// there as Mono needs it (openssl, certmgr) and removed again on Dispose. Given a lifetime in
    /// seconds, it expires that long after it is made.
    /// </summary>
    class TestCertificate : IDisposable
    {
        /// <summary>
        /// Folder where Mono keeps imported private keys as files.
        /// </summary>
        private static readonly string keyPairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sharescan-cert-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Snapshot taken before any import, so Remove deletes only key files this instance added.
        /// </summary>
        private readonly string[] keyPairsBefore;
        public X509Certificate2 Certificate;

        public TestCertificate(int lifetime = 0)
        {
            Directory.CreateDirectory(dir);
            keyPairsBefore = Directory.Exists(keyPairs) ? Directory.GetFiles(keyPairs) : new string[0];
            // Mono's store shows no private key when one of the key's numbers has a leading zero
            // byte (a few keys in a hundred); such a key is made again.
            do
            {
                // On a retry, the previous attempt's store entry and key files are removed before
                // new ones are made.
                if (Certificate != null) Remove();
                if (lifetime > 0) WriteShortLived(lifetime);
                else Run("openssl", "req -x509 -newkey rsa:2048 -nodes -subj /CN=ShareScanTest -days 2 -keyout k.pem -out c.pem");
                // The password "test" is shared by this export, the certmgr import and the
                // X509Certificate2 load below.
                Run("openssl", "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:test -in c.pem -inkey k.pem -out t.pfx");
                Run("certmgr", "-importKey -c -p test Trust t.pfx");
                Certificate = new X509Certificate2(Path.Combine(dir, "t.pfx"), "test");
                X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                // Adds a copy built from RawData, which carries no private key. The key's presence
                // is checked afterwards through the store.
                store.Add(new X509Certificate2(Certificate.RawData));
                store.Close();
            }
            while (!InStoreWithKey());
        }

        private bool InStoreWithKey()
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Matches by thumbprint and requires HasPrivateKey, so a certificate stored without
            // its key triggers another attempt.
            bool found = store.Certificates.Cast<X509Certificate2>().Any(c => c.Thumbprint == Certificate.Thumbprint && c.HasPrivateKey);
            store.Close();
            return found;
        }

        /// <summary>Writes k.pem and c.pem as openssl req does, valid for lifetime seconds from now.</summary>
        private void WriteShortLived(int lifetime)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            X509Name name = new X509Name("CN=ShareScanTest");
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Starting a minute in the past makes the certificate valid as soon as it is made.
            // With lifetime 30, it expires 30 seconds after creation.
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddSeconds(lifetime));
            generator.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            using (StreamWriter key = new StreamWriter(Path.Combine(dir, "k.pem"))) new PemWriter(key).WriteObject(pair.Private);
            using (StreamWriter cert = new StreamWriter(Path.Combine(dir, "c.pem"))) new PemWriter(cert).WriteObject(certificate);
        }

        private void Run(string tool, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                // Standard output is drained before WaitForExit so a full pipe cannot block the
                // tool. Standard error is read only when the exit code is nonzero.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException(tool + " " + arguments + ": " + process.StandardError.ReadToEnd());
            }
        }

        private void Remove()
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Certificate);
            store.Close();
            // Comparing against the earlier snapshot deletes key files from this instance's
            // attempts and leaves all others.
            foreach (string file in Directory.GetFiles(keyPairs).Except(keyPairsBefore)) File.Delete(file);
        }

        public void Dispose()
        {
            Remove();
            // Deletes the temp folder with the PEM and PFX files recursively.
            Directory.Delete(dir, true);
        }
    }
}
