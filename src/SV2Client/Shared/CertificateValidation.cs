using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SV2Client.Shared
{
    /// <summary>
    /// TLS callback: chain errors pass only for self-signed certificates, and a name mismatch
    /// always passes.
    /// </summary>
    public class CertificateValidation
    {
        public CertificateValidation(bool remoteCertificateChainErrorsImplemented = true)
        {
            RemoteCertificateChainErrorsImplemented = remoteCertificateChainErrorsImplemented;
        }

        //_remoteCertificateChainErrors is only reset to false if the user has not implemented the chain.
        //if the user has implemented the chain then the Chain object will not be null and will contain the errors, otherwise .Chain will be null
        private bool RemoteCertificateChainErrorsImplemented { get; set; }

        /// <summary>
        /// Returns true to accept the certificate; false makes the handshake fail.
        /// </summary>
        public bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if (RemoteCertificateChainErrorsImplemented && sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                try
                {
                    // A null chain skips this block and ends in rejection unless the name also
                    // mismatches.
                    if (chain is object && chain.ChainStatus is object)
                    {
                        // Any status bit outside these two rejects: NotTimeValid|UntrustedRoot
                        // passes, Revoked fails.
                        var accAceptableChainStatusFlags = X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.UntrustedRoot;
                        foreach (var status in chain.ChainStatus)
                        {
                            // Subject equal to Issuer marks a self-signed certificate; any other
                            // certificate is rejected here.
                            if (certificate.Subject != certificate.Issuer || (status.Status & ~accAceptableChainStatusFlags) != 0)
                            {
                                return false;
                            }
                        }

                        // An empty ChainStatus never enters the loop and is accepted too.
                        return true;
                    }
                }
                catch (NotImplementedException)
                {
                    // After this throw, chain inspection is skipped for every later call on this
                    // instance.
                    RemoteCertificateChainErrorsImplemented = false;
                }
            }

            // A name mismatch passes regardless of other flags; chain errors pass only once
            // inspection is off.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) || (!RemoteCertificateChainErrorsImplemented && sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors)))
            {
                //Anything that we are doing, must be on a trusted network.
                return true;
            }

            // Reached for a missing certificate, or for chain errors with a null chain while
            // inspection is on.
            return false;
        }
    }
}
