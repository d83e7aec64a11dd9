using System;
using System.IO;
using NLog;
using Utilities.Device.Core;

namespace SV2.Device.Interface
{
    /// <summary>
    /// This class represents a class used to initialize the wpa_supplicant.conf to support IEEE 802.1x EAP TLS.
    /// </summary>
    public class WpaSupplicant
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger(), "SV2.Device.Interface\\Pipeline\\WpaSupplicant.cs");

        /// <summary>
        /// Gets the wpa_supplicant configuration folder path.
        /// </summary>
        public const string ConfigFolderPath = "/rw/config/";

        /// <summary>
        /// Gets the wpa_supplicant.conf configuration file path.
        /// </summary>
        public const string Ieee8021xEapTlsWpaSupplicantConfFilePath = "/rw/config/wpa_supplicant.conf";

        /// <summary>
        /// Gets the IEEE 8021x EAP TLS activator file path.
        /// </summary>
        public const string Ieee8021xEapTlsActiveFilePath = "/rw/config/Ieee8021xEapTlsEnabled";

        /// <summary>
        /// Gets the EAP TLS certificate file path.
        /// </summary>
        public const string Ieee8021xEapTlsCertificateFilePath = "/rw/config/wpa_supplicant/eaptls_cert.pem";

        /// <summary>
        /// Gets original wpa_supplicant.conf file path.
        /// </summary>
        public const string Ieee8021xEapTlsWpaSupplicantConfBasicFilePath = "/etc/wpa_supplicant/wpa_supplicant.conf";

        /// <summary>
        /// Checks whether the wpa_supplicant.conf configuration file exists.
        /// </summary>
        /// <returns>True if the wpa_supplicant.conf configuration file exists, otherwise false.</returns>
        public bool WpaSupplicantConfFileExists()
        {
            // Either the writable copy or the system default counts, which matches the fallback
            // order of LoadWpaSupplicantConfFile.
            return File.Exists(Ieee8021xEapTlsWpaSupplicantConfFilePath) || File.Exists(Ieee8021xEapTlsWpaSupplicantConfBasicFilePath);
        }

        /// <summary>
        /// Loads the certificate identity for the device.
        /// </summary>
        /// <returns>The certificate identity for the device.</returns>
        public string LoadWpaSupplicantCertificateIdentity()
        {
            if (File.Exists(Ieee8021xEapTlsCertificateFilePath))
            {
                string output = null, error;

                // Dumps the certificate, keeps the "Subject: CN" line, takes the text after the
                // first "=", then the second space-separated field. For example, "Subject: CN =
                // dev01" gives " dev01", which becomes "dev01". The quotes are escaped because the
                // whole command is wrapped in double quotes for sh -c.
                var encodedCmdString = "openssl x509 -in " + Ieee8021xEapTlsCertificateFilePath + " -noout -text | grep \\\"Subject: CN\\\" | cut -f2 -d\\\"=\\\" | cut -f2 -d\\\" \\\"";

                // Only exit code 0 is accepted. The exit status of an sh pipeline is that of its
                // last command, the final cut.
                if (DeviceHelper.ExecuteProcess("/bin/sh", string.Format("-c \"{0}\"", encodedCmdString), ProcessStartType.Wait, out output, false, out error) == 0)
                {
                    return output?.Trim();
                }
            }

            Log.Error($"Error while fetching wpa_supplicant certificate identity in file '{Ieee8021xEapTlsCertificateFilePath}'.");

            // Returns an empty string, never null, when the certificate is missing or the command
            // fails.
            return string.Empty;
        }

        /// <summary>
        /// Loads the content of the wpa_supplicant.conf configuration file.
        /// </summary>
        /// <returns>The content of the wpa_supplicant.conf configuration file if this file exists, otherwise an empty string.</returns>
        public string LoadWpaSupplicantConfFile()
        {
            // If no existing conf file, use the original one as source.
            if (File.Exists(Ieee8021xEapTlsWpaSupplicantConfFilePath))
            {
                // The writable copy under /rw/config takes precedence over the /etc default.
                return File.ReadAllText(Ieee8021xEapTlsWpaSupplicantConfFilePath);
            }
            else if (File.Exists(Ieee8021xEapTlsWpaSupplicantConfBasicFilePath))
            {
                return File.ReadAllText(Ieee8021xEapTlsWpaSupplicantConfBasicFilePath);
            }

            Log.Error($"Error while restoring wpa_supplicant configuration file '{Ieee8021xEapTlsWpaSupplicantConfFilePath}' or '{Ieee8021xEapTlsWpaSupplicantConfBasicFilePath}'.");

            return string.Empty;
        }

        /// <summary>
        /// Saves the content of the wpa_supplicant.conf configuration file.
        /// </summary>
        /// <param name="wpaSupplicantConf">Content of the wpa_supplicant.conf configuration file to save.</param>
        public void SaveWpaSupplicantConfFile(string wpaSupplicantConf)
        {
            // Null or whitespace content is refused, so an existing file is never blanked. Write
            // errors propagate to the caller.
            if (!string.IsNullOrWhiteSpace(wpaSupplicantConf))
            {
                File.WriteAllText(Ieee8021xEapTlsWpaSupplicantConfFilePath, wpaSupplicantConf);
            }
            else
            {
                Log.Error("Cannot save an empty configuration for wpa_supplicant.");
            }
        }
    }
}
