/*
 * Builds each input in a temporary folder, passes the paths to MatroxCommon's static helpers, and
 * deletes the folder after the assertion. The layout test writes a file with the given name and
 * contents. The certificate test writes a CA and a server certificate as DER .cer files, so the
 * helper sees only files. The last test checks the string pair on a literal.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Matrox;
using Xunit;

namespace SV2.Tests.Updater
{
    /// <summary>
    /// The updater helpers of 006 that the updater tool calls: layout file check, server
    /// certificate check against a CA the client provides, "secure" strings.
    /// </summary>
    public class MatroxCommonTests
    {
        /// <summary>
        /// Expected outcomes by row: a .layout file holding an object passes. An array padded with
        /// spaces passes. The .json name fails even with "{}". "42" is JSON but neither object nor
        /// array, so it fails. Truncated JSON fails. A null row writes nothing, so the path doesn't
        /// exist.
        /// </summary>
        [Theory]
        [InlineData("screen.layout", "{\"Windows\": [{\"Input\": 1}]}", true)]
        [InlineData("screen.layout", " [1, 2] ", true)]
        [InlineData("screen.json", "{}", false)]
        [InlineData("screen.layout", "42", false)]
        [InlineData("screen.layout", "{\"Windows\": [", false)]
        [InlineData("screen.layout", null, false)]
        public void LayoutFileMustBeAnExistingLayoutHoldingAJsonObjectOrArray(string fileName, string contents, bool expected)
        {
            string folder = Directory.CreateTempSubdirectory("layout-").FullName;
            string path = Path.Combine(folder, fileName);
            if (contents != null)
            {
                File.WriteAllText(path, contents);
            }

            Assert.Equal(expected, MatroxCommon.CheckIfCorrectLayoutFile(path));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Expected outcomes by row: chain errors are accepted when the provided CA signed. None
        /// passes even with an expired server certificate. A certificate from the other CA fails
        /// despite only chain errors. A name mismatch fails even when the provided CA signed.
        /// </summary>
        [Theory]
        [InlineData(true, SslPolicyErrors.RemoteCertificateChainErrors, false, true)]
        [InlineData(true, SslPolicyErrors.None, true, true)]
        [InlineData(false, SslPolicyErrors.RemoteCertificateChainErrors, false, false)]
        [InlineData(true, SslPolicyErrors.RemoteCertificateNameMismatch, false, false)]
        public void ServerCertificateMustBeSignedByTheProvidedCa(bool signedByProvidedCa, SslPolicyErrors errors, bool expired, bool expected)
        {
            string folder = Directory.CreateTempSubdirectory("certificates-").FullName;
            // All three keys are P-256. The server key is signed by whichever CA the row picks.
            using (ECDsa providedKey = ECDsa.Create(ECCurve.NamedCurves.nistP256), otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256), serverKey = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            using (X509Certificate2 providedCa = CreateCa("CN=Provided CA", providedKey), otherCa = CreateCa("CN=Other CA", otherKey))
            {
                X509Certificate2 signer = signedByProvidedCa ? providedCa : otherCa;
                CertificateRequest request = new CertificateRequest("CN=unit.example", serverKey, HashAlgorithmName.SHA256);
                // The authority key identifier carries the signer's key identifier, without issuer
                // and serial, so the server certificate can be linked to its CA's subject key
                // identifier.
                request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(signer, true, false));
                // The server's validity of −10 days to +6 months (or to yesterday when expired)
                // lies inside the CA's −30 days to +1 year. CertificateRequest.Create requires
                // this of an issued certificate.
                DateTimeOffset notAfter = expired ? DateTimeOffset.UtcNow.AddDays(-1) : DateTimeOffset.UtcNow.AddMonths(6);
                using (X509Certificate2 server = request.Create(signer, DateTimeOffset.UtcNow.AddDays(-10), notAfter, new byte[] { 1, 2, 3, 4 }))
                {
                    // Only the provided CA is written as ca.cer, whichever CA signed. In the
                    // other-CA rows, the file CA therefore didn't sign unit.cer.
                    File.WriteAllBytes(Path.Combine(folder, "ca.cer"), providedCa.Export(X509ContentType.Cert));
                    File.WriteAllBytes(Path.Combine(folder, "unit.cer"), server.Export(X509ContentType.Cert));
                }
            }

            Assert.Equal(expected, MatroxCommon.ValidateCertificateUsingClientProvidedSigningCA(Path.Combine(folder, "unit.cer"), errors, Path.Combine(folder, "ca.cer")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SecureStringIsTheBase64FormOfTheString()
        {
            // GetSecureString and GetString are expected to be inverses on this literal pair.
            Assert.Equal("UGE1NS1leGFtcGxl", MatroxCommon.GetSecureString("Pa55-example"));
            Assert.Equal("Pa55-example", MatroxCommon.GetString("UGE1NS1leGFtcGxl"));
        }

        private static X509Certificate2 CreateCa(string subject, ECDsa key)
        {
            CertificateRequest request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
            // The arguments are CA true and no path-length constraint, so the 0 is ignored, and
            // the extension is marked critical.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // This subject key identifier, derived from the CA's public key, is what the server
            // certificate's authority key identifier points to.
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-30), DateTimeOffset.UtcNow.AddYears(1));
        }
    }
}
