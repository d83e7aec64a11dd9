/*
 * Shared static helpers for the updater. They load localized resource strings and objects from a
 * satellite DLL, falling back to the executing assembly. They also validate a certificate file
 * against a CA certificate file, check layout files for JSON content, remove the Zone.Identifier
 * stream from files in the current directory, and Base64-encode and decode strings. The resource
 * lookups create two ResourceManagers once and keep them in static properties. Both the DLL lookup
 * and UnblockFiles use paths relative to the current directory, so FixCurrentDirectory decides
 * which files they see. Small data classes follow for name/value pairs and product details.
 */
using System.Net.Security;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Xml.Serialization;
using Trinet.Core.IO.Ntfs;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace Matrox
{
    /// <summary>
    /// Summary description for MatroxCommon.
    /// </summary>
    public class MatroxCommon
    {
        /// <summary>
        /// These are the X.509 subject key identifier and authority key identifier extension OIDs,
        /// compared in the fallback step of the certificate check.
        /// </summary>
        private const string CertificateSubjectKeyOid = "2.5.29.14";
        private const string CertificateAuthorityKeyOid = "2.5.29.35";

        // Location of Resources
        public static ResourceManager Resources { get; private set; }
        /// <summary>
        /// Resources comes from the satellite UpdaterResources DLL and InternalResources from the
        /// executing assembly. Both stay null until GetLocalizedResources runs.
        /// </summary>
        public static ResourceManager InternalResources { get; private set; }

        /// <summary>
        /// Sets the current directory to the directory that contains the executing assembly.
        /// </summary>
        public static void FixCurrentDirectory()
        {
            // Relative names used later, such as the UpdaterResources DLL files and the folder
            // scanned by UnblockFiles, resolve against this directory. Calling this first makes
            // them resolve beside the assembly rather than wherever the process was started.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        public static object GetResourceObject(string resource, System.Globalization.CultureInfo cultureInfo = null)
        {
            // Makes sure both managers exist. The satellite manager is searched first, and the
            // executing assembly's only when that returns null.
            MatroxCommon.GetLocalizedResources();

            object result = null;
            if (cultureInfo == null)
                result = Resources.GetObject(resource);
            else
                result = Resources.GetObject(resource, cultureInfo);

            try
            {
                // Only this fallback lookup is inside the try, so a
                // MissingManifestResourceException from the satellite lookup above reaches the
                // caller.
                if (result == null)
                {
                    if (cultureInfo == null)
                        result = InternalResources.GetObject(resource);
                    else
                        result = InternalResources.GetObject(resource, cultureInfo);
                }
            }
            catch (MissingManifestResourceException e)
            {
                var message = e.Message;
            }

            // When neither manager has the resource, the caller receives a new plain object rather
            // than null.
            return result ?? new();
        }

        public static string GetResourceString(string resource)
        {
            MatroxCommon.GetLocalizedResources();

            string result = string.Empty;
            // Both lookups share this try. If the satellite lookup throws
            // MissingManifestResourceException, the fallback is skipped and the empty string is
            // returned.
            try
            {
                result = Resources.GetString(resource);
                // Whitespace-only text counts as missing, so a blank satellite entry falls back to
                // the executing assembly's value.
                if (string.IsNullOrWhiteSpace(result))
                {
                    result = InternalResources.GetString(resource);
                }
            }
            catch (MissingManifestResourceException e)
            {
                var message = e.Message;
            }

            // GetString returns null for an unknown name, which becomes the empty string here.
            return result ?? string.Empty;
        }

        public static void GetLocalizedResources()
        {
            // After the first successful run, every call returns here because both managers are
            // cached.
            if (Resources != null && InternalResources != null)
                return;
            // Picks the DLL by language: an installed UI culture of fr-FR gives
            // UpdaterResources_fr.dll. A missing file falls back to UpdaterResources_en.dll, then
            // UpdaterResources.dll, all relative to the current directory.
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InstalledUICulture;
            string resource = "UpdaterResources_" + cultureInfo.TwoLetterISOLanguageName + ".dll";
            if (!File.Exists(resource))
                resource = "UpdaterResources_en.dll";
            if (!File.Exists(resource))
                resource = "UpdaterResources.dll";
            // If none of the three files exists, LoadFrom throws and both properties stay null, so
            // the next call tries again.
            var assembly = Assembly.LoadFrom(resource);
            Resources = new ResourceManager("Sv2Updater.Properties.Resources", assembly);
            // Both managers use the same base name, so satellite and built-in resources are looked
            // up by identical keys.
            InternalResources = new ResourceManager("Sv2Updater.Properties.Resources", Assembly.GetExecutingAssembly());
        }

        /// <summary> Returns a resource manager object containing all of the localized resources.</summary>
        public static ResourceManager GetLocalizedResourcesOld()
        {
            // Chooses the file the same way as GetLocalizedResources, but builds a new manager on
            // every call. It neither sets the static properties nor falls back to the executing
            // assembly.
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InstalledUICulture;
            string resource = "UpdaterResources_" + cultureInfo.TwoLetterISOLanguageName + ".dll";
            if (!File.Exists(resource))
                resource = "UpdaterResources_en.dll";
            if (!File.Exists(resource))
                resource = "UpdaterResources.dll";
            var assembly = Assembly.LoadFrom(resource);
            return new ResourceManager("Sv2Updater.Properties.Resources", assembly);
        }

        /// <summary>
        /// Verifies the provided certificate against the provided signing certificates including self-signed certificates.
        /// Additionally allows for expired certificates for backward compatibility.
        /// </summary>
        public static bool ValidateCertificateUsingClientProvidedSigningCA(
            string certificateFile,
            SslPolicyErrors sslPolicyErrors,
            string CAcertificateFile)
        {
            // Both certificates are read from file paths. The first build uses the default chain
            // policy; its result is ignored and only its elements are searched for the CA.
            var CAcertificate = new X509Certificate2(CAcertificateFile);
            var certificate = new X509Certificate2(certificateFile);

            var chain = new X509Chain();

            chain.Build(certificate);
            // From sslPolicyErrors, only name-mismatch and not-available errors are rejected.
            // Chain problems are judged by the chain builds below instead.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) ||
                sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
            {
                return false;
            }

            var correctCAThumpBrint = CAcertificate.Thumbprint;

            var foundCorrectCertificate = false;
            // First test: the CA appears anywhere in the built chain, matched by thumbprint.
            foreach (var chainEl in chain.ChainElements)
            {
                if (chainEl.Certificate.Thumbprint == correctCAThumpBrint)
                {
                    foundCorrectCertificate = true;
                    break;
                }
            }

            if (!foundCorrectCertificate)
            {
                // Fallback when the CA is not in the chain. Element 0 is the certificate itself,
                // and it is accepted when its issuer name equals the CA subject and its authority
                // key identifier text contains the CA's subject key identifier text.
                var c = chain.ChainElements[0].Certificate;

                if (c.Issuer == CAcertificate.Subject)
                {
                    var subjectKey = GetExtensionValue(CAcertificate.Extensions, CertificateSubjectKeyOid);
                    var authorityKey = GetExtensionValue(c.Extensions, CertificateAuthorityKeyOid);

                    // If either extension is absent, its value is null and the certificate stays
                    // rejected.
                    if (subjectKey != null && authorityKey?.Contains(subjectKey) == true)
                    {
                        foundCorrectCertificate = true;
                    }
                }
            }

            if (foundCorrectCertificate)
            {
                //Allow NET Core available certificates, but denounce any certifiates with problematic policy errors
                var chainCA = new X509Chain();
                try
                {
                    // The second build adds the CA as an extra store so the chain can reach it
                    // even when it is not installed on the machine. An unknown authority and
                    // unknown revocation states are tolerated.
                    chainCA.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority | //Maybe Certificate Authority is not installed on device; we already validate above that it is the correct CA
                        X509VerificationFlags.IgnoreEndRevocationUnknown |
                        X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                        X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                        X509VerificationFlags.IgnoreRootRevocationUnknown;
                    chainCA.ChainPolicy.ExtraStore.Add(CAcertificate);

                    bool isValid = chainCA.Build(certificate);
                    // The CA must be part of this second chain too; otherwise the certificate is
                    // rejected even if the build succeeded.
                    if (!chainCA.ChainElements.Any(el => el.Certificate.Thumbprint == correctCAThumpBrint))
                    {
                        return false;
                    }
                    
                    if(!isValid && chainCA.ChainStatus != null)
                    {
                        foreach (var status in chainCA.ChainStatus)
                        {
                            // A failed build still passes when every status is one of these, which
                            // lets expired certificates (NotTimeValid), untrusted roots, partial
                            // chains and unavailable revocation data through. Any other status
                            // rejects the certificate.
                            if (status.Status != X509ChainStatusFlags.PartialChain
                                && status.Status != X509ChainStatusFlags.UntrustedRoot
                                && status.Status != X509ChainStatusFlags.NoError
                                && status.Status != X509ChainStatusFlags.NotTimeValid
                                && status.Status != X509ChainStatusFlags.RevocationStatusUnknown
                                && status.Status != X509ChainStatusFlags.OfflineRevocation)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    return isValid;
                }
                finally
                {
                    // Reset runs on every return path out of the try.
                    chainCA?.Reset();
                }
            }

            return false;
        }

        public static bool CheckIfCorrectLayoutFile(string jsonFilePath)
        {
            // The extension test is case-sensitive, so a name ending in .LAYOUT returns false
            // before the file is touched.
            if (!jsonFilePath.EndsWith(".layout"))
            {
                return false;
            }

            if (!File.Exists(jsonFilePath))
            {
                return false;
            }

            string text = File.ReadAllText(jsonFilePath);

            // The whole file is read and judged only on whether it parses as a JSON object or
            // array.
            return IsValidJson(text);
        }

        public static bool IsValidJson(string strInput)
        {
            if (string.IsNullOrWhiteSpace(strInput))
            {
                return false;
            }
            strInput = strInput.Trim();
            // Only objects and arrays get this far; a valid scalar such as 42 returns false
            // without parsing. For example, [1,2 fails here because it does not end with a
            // bracket. By contrast, {"a":} passes this test but fails to parse, so it returns
            // false.
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    var obj = Newtonsoft.Json.Linq.JToken.Parse(strInput);
                    return true;
                }
                catch (JsonReaderException jex)
                {
                    //Exception in parsing json
                    return false;
                }
                catch (Exception ex) //some other exception
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fix ZoneIdentifier check on ntfs drives.
        /// </summary>
        public static void UnblockFiles()
        {
            // A slash separator is taken to mean a non-Windows system, where these streams are not
            // handled.
            if (Path.DirectorySeparatorChar == '/')
            {
                //on Linux, don't run this logic
                return;
            }

            DriveInfo[] drives = DriveInfo.GetDrives();
            var root = Path.GetPathRoot(Directory.GetCurrentDirectory());

            // Matches the drive by root name, so a current directory of C:\App matches C:\. With
            // no match, current is null and nothing is done.
            DriveInfo current = drives.FirstOrDefault(d => d.RootDirectory.Name == root);
            if (current?.DriveFormat == "NTFS")
            {
                // Only files directly in the current directory are handled; subdirectories are not
                // scanned.
                var files = Directory.GetFiles(Directory.GetCurrentDirectory());
                foreach (var file in files)
                {
                    var fi = new FileInfo(file);
                    // The Zone.Identifier alternate data stream is the mark Windows attaches to
                    // downloaded files; deleting it unblocks the file.
                    if (fi.AlternateDataStreamExists("Zone.Identifier"))
                    {
                        fi.GetAlternateDataStream("Zone.Identifier", FileMode.Open)
                          .Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Base64 encoding of the string.
        /// </summary>
        public static string GetSecureString(String insecureString)
        {
            // Encodes the ASCII bytes, so abc gives YWJj. Characters outside ASCII become question
            // marks before encoding.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(insecureString));
        }

        /// <summary>
        /// Returns the string decoded from its Base64 encoding.
        /// </summary>
        public static string GetString(string secureString)
        {
            // Text from GetSecureString round-trips, so YWJj gives abc. Input that is not valid
            // Base64 throws FormatException.
            return Encoding.Default.GetString(Convert.FromBase64String(secureString));
        }

        /// <summary>
        /// Returns the single-line formatted text of the first extension with this OID, or null
        /// when none matches. Both certificate-check callers use the default, so the two strings
        /// compare like for like.
        /// </summary>
        internal static string GetExtensionValue(X509ExtensionCollection extensions, string oid, bool isMultiLine = false)
        {
            foreach (X509Extension extension in extensions)
            {
                if (extension.Oid.Value == oid)
                {
                    return extension.Format(isMultiLine);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// String name value pair.
    /// </summary>
    public class NameValuePair
    {
        public NameValuePair()
        {
        }

		public NameValuePair(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
                
        /// <summary>
        /// Gives name=value, such as Port=80. A null part prints as empty.
        /// </summary>
        public override string ToString()
        {
            return Name + "=" + Value;
        }

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj is NameValuePair)
            {
                NameValuePair other = (NameValuePair)obj;
                
                // Equal only when Name and Value both match by ordinal string comparison. Nulls
                // match nulls, and any other type or a null argument gives false.
                isEqual = this.Name == other.Name && this.Value == other.Value;
            }

            return isEqual;
        }
    }

    /// <summary>
    /// A name/value pair with an extra OptimizedAD flag. Unlike NameValuePair, it has no ToString
    /// override.
    /// </summary>
    public class SecureNameValuePair
    {
        public SecureNameValuePair()
        {
        }

        public SecureNameValuePair(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public bool OptimizedAD { get; set; }

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj is SecureNameValuePair)
            {
                SecureNameValuePair other = (SecureNameValuePair)obj;

                // OptimizedAD is not compared, so pairs that differ only in that flag are equal.
                isEqual = this.Name == other.Name && this.Value == other.Value;
            }

            return isEqual;
        }
    }

    /// <summary>
    /// The three-argument constructor sets only PcbNumber, SubsysID and SerialNumber. Every other
    /// property stays null or zero until assigned.
    /// </summary>
    public class ProductInformation
    {
        public ProductInformation(string pcbNumber, string subsysID, string serialNumber)
        {
            this.PcbNumber = pcbNumber;
            this.SubsysID = subsysID;
            this.SerialNumber = serialNumber;
        }
        public ProductInformation()
        {
            //This is purposefully empty.
        }

        public string ProductIdentifier { get; set; }
        public string SKU { get; set; }
        public string PcbNumber { get; set; }
        public string SerialNumber { get; set; }
        public string SubsysID { get; set; }
        public int HardwareRevision { get; set; }
        public string Sv2Temperature { get; set; }
        public List<NameValuePair> FpgaTemperatureList { get; set; }

        public CustomizableInformation OriginalProductInformation { get; set; }
        public CustomizableInformation OemProductInformation { get; set; }

        public override string ToString()
        {
            // A ProductIdentifier of X and a SerialNumber of 123 give "X 123". A null part leaves
            // only the space.
            return ProductIdentifier + " " + SerialNumber;
        }

    }

    public class CustomizableInformation
    {
        public CustomizableInformation()
        {
            // ModelList starts as an empty list so callers can add models without a null check.
            // Every other property starts null.
            ModelList = new List<string>();
        }

        public string UpnpIdentifier { get; set; }

        public string Manufacturer { get; set; }
        public string ManufacturerUrl { get; set; }

        public List<string> ModelList { get; set; }
        public string ModelUrl { get; set; }

        public string EthernetPortPriority { get; set; }

        public string PowerSetting { get; set; }
        public string RecordingSupported { get; set; }

        public string TelnetSupported { get; set; }
        public string DefaultIPv { get; set; }
        public string ControlSystem1 { get; set; }
        public string ControlSystem2 { get; set; }

        public string OSDForegroundColor { get; set; }
        public string OSDBackgroundColor { get; set; }

        public string FtpSupported { get; set; }
        public string NtpServer { get; set; }

        public string TransmitterName { get; set; }
        public string ReceiverName { get; set; }

        public string ProvidedSelfSignedCertificateValidation { get; set; }
        public string ConfigureUI { get; set; }

        public string ModelNumber { get; set; }

    }
}
