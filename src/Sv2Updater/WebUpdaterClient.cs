/*
 * Talks to a device's HTTPS updater service to detect the unit, pick a matching firmware package,
 * lock the unit, copy the package files and start the update. The constructor calls ContactDevice.
 * That call reads the service version and the device info, matches them against a package list
 * held in a static field and shared by all instances, and sets deviceStatus. StartUpdateProcess
 * then runs CopyPackage, which calls StartTransfer to obtain a session and copies each file
 * through CopyFileThread and CopyFile (MD5-checked, over HTTP or FTP). It then posts the update
 * with that session ID. Requests go through WebServiceGet, WebServicePost and WebServiceDelete,
 * which return an empty string on failure; most replies are parsed by splitting text rather than
 * with a JSON parser. Calls gated on WebServiceVersion need ContactDevice or
 * UpdateWebServiceVersion to have run first, and StartUpdate needs a prior StartTransfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Matrox;
using SolvitraPanopto.Configure;
using Newtonsoft.Json;
using ServiceStack;
using SV2.WebServiceModel;
using Utilities.Device;

namespace Sv2Updater
{
    /// <summary>
    /// One instance stands for one device at Address and keeps the credentials, detected identity,
    /// matched package, session and last status between calls. Detection runs in the constructor,
    /// so creating an instance already performs network requests.
    /// </summary>
    public class WebUpdaterClient
    {
        /// <summary>
        /// Result codes shared by detection, locking, configuration and copy calls. Many methods
        /// start from Unauthorized or Unsupported and keep that value when the device gives no
        /// usable answer.
        /// </summary>
        public enum Status
        {
            Success,
            RequiresUpdate,
            UpToDate,
            Locked,
            Unsupported,
            NotFound,
            Incompatible,
            Unauthorized,
            UpdatePackageRejected,
            UpdateProcessFailed,
            CopyFailed
        };

        /// <summary>
        /// Static, so every instance and the static helpers log through the same class logger.
        /// </summary>
        protected static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private const string RemoteSourceFolder = @"/tmp/firmwareupdate/";
        private string userName;
        private string password;
        private string hostAddress;
        /// <summary>
        /// Set by StartTransfer from the "SessionID" pair of the transfer reply and sent back by
        /// StartUpdate; it stays null until a transfer has been started.
        /// </summary>
        private string sessionID;
        private string primaryComponentName;
        private string primaryComponentVersion;
        /// <summary>
        /// Filled by int.TryParse in ContactDevice, so it is 0 when the device omits
        /// HARDWAREVERSION or sends a non-number. It is compared inclusively against each package's
        /// minimum and maximum.
        /// </summary>
        private int hardwareVersion;
        /// <summary>
        /// File names are appended to this by plain string concatenation (sourceFolder + name), so
        /// the folder string must end with a directory separator for File.Exists to find the files.
        /// </summary>
        private string sourceFolder;
        /// <summary>
        /// A copy of the package entry matched in ContactDevice; it stays null when no entry
        /// matched, which is what SupportedProduct reports.
        /// </summary>
        private MatroxSv2FirmwareComponents.UpdatePackageContents updatePackage;
        /// <summary>
        /// Static cache of the package contents file, read once by the first full detection and
        /// reused by every later instance until ClearList. CopyPackage reads it when copying all
        /// package files, so it must have been loaded by then.
        /// </summary>
        private static List<MatroxSv2FirmwareComponents.UpdatePackageContents> fileContentsList = null;
        /// <summary>
        /// Created only when ContactDevice locks the unit and reaches RequiresUpdate. CopyPackage's
        /// FTP path uses it, which StartUpdateProcess guarantees by requiring that status.
        /// </summary>
        private FtpCommunication ftpCommunication;
        /// <summary>
        /// Starts as Unsupported, is set by ContactDevice, and is overwritten by StartUpdateProcess
        /// with Success or UpdatePackageRejected.
        /// </summary>
        private Status deviceStatus;

        private string defaultUserName;
        private string defaultPassword;
        /// <summary>
        /// This and the next two fields are filled from the server certificate seen by
        /// WebServicePost; the chain is built only once, from the first certificate read.
        /// </summary>
        private DateTime certificateExpirationDate = new DateTime();
        private bool certificateSigned = false;
        private X509Chain x509Chain = null;
        /// <summary>
        /// Sets the TLS protocols, stores the credentials and the source folder, then calls
        /// ContactDevice, so DeviceStatus is meaningful as soon as the constructor returns.
        /// </summary>
        public WebUpdaterClient(string address, string userName, string password, string sourceFolder, bool fullDetection = true, bool updateAllSelectedComponents = false)
        {
            // Tls13 is added only when the running framework's SecurityProtocolType defines that
            // name. The |= keeps whatever protocols the process had already enabled, because
            // ServicePointManager settings are process-wide.
            if (Enum.GetNames(typeof(SecurityProtocolType)).Contains("Tls13"))
            {
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }
            else
            {
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }

            // The default account name is assembled here and completed two lines below, after
            // Address is set.
            this.defaultUserName = "default";
            this.Address = address;
            defaultUserName = defaultUserName + "Admin";
            this.sourceFolder = sourceFolder;

            // The default admin password is fetched by key through GetSecureString. It is sent
            // only when UseDefaultAdmin swaps credentials or a post or delete asks for the default
            // admin.
            this.defaultPassword = MatroxCommon.GetSecureString("DEFAULT_ADMIN_PASSWORD");
                
            this.userName = userName;
            this.password = password;
            this.primaryComponentVersion = string.Empty;
            // ContactDevice overwrites this in most paths, but when full detection finds no
            // matching package the status stays Unsupported.
            this.deviceStatus = WebUpdaterClient.Status.Unsupported;

            this.ContactDevice(fullDetection, updateAllSelectedComponents);
        }

        private WebUpdaterClient()
        {
        }
        /// <summary>
        /// Closes the FileLock of every cached package entry and drops the static list, so the next
        /// full detection rereads the contents file. Because the list is static, this affects every
        /// instance.
        /// </summary>
        public static void ClearList()
        {
            if (fileContentsList != null)
            {
                foreach (MatroxSv2FirmwareComponents.UpdatePackageContents fileContentsItem in fileContentsList)
                {
                    fileContentsItem.FileLock.Close();
                }
            }

            fileContentsList = null;
        }

        /// <summary>
        /// Wraps an IPv6 literal host in square brackets so it can be used in a URI. With
        /// isAddressOnly the whole string is treated as the host; otherwise the host is taken from
        /// between "://" and the first "/". Any exception, such as a string without "://", is
        /// swallowed and the input comes back unchanged.
        /// </summary>
        public static string FixIPv6Address(string uri, bool isAddressOnly = false, string port = "")
        {
            string addressToConnectTo = uri;
            string portValue = "";
            try
            {
                string[] uriParsed = null;
                string addressPortion = null;

                if (isAddressOnly)
                {
                    addressPortion = uri;
                }
                else
                {
                    uriParsed = uri.Split(new string[] { "://" }, StringSplitOptions.RemoveEmptyEntries);
                    uriParsed = uriParsed[1].Split('/');
                    addressPortion = uriParsed[0];
                    uriParsed = addressPortion.Split(':');
                }

                // More than six colon-separated parts only occurs with IPv6. When the last part
                // equals the caller's port, for example "2001:db8:1:2:3:4:5:6:443" with port
                // "443", the ":443" is trimmed so TryParse sees only the address. The later
                // Replace then yields "[2001:db8:1:2:3:4:5:6]:443".
                if (uriParsed != null && uriParsed.Length > 6)
                {
                    portValue = uriParsed[uriParsed.Length - 1];
                    if (port == portValue)
                    {
                        addressPortion = addressPortion.Remove(addressPortion.Length - (portValue.Length + 1));
                    }
                }

                // Determine if the resource qualifier is an IPv6 address and enclose it with "[" and "]"
                // if it is not already.
                if (isAddressOnly || uriParsed.Length > 2)
                {
                    IPAddress address;
                    if (IPAddress.TryParse(addressPortion, out address))
                    {
                        if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                        {
                            if (!Regex.IsMatch(addressPortion, @"^\[.*?\]$"))
                            {
                                // Replace substitutes the host text wherever it appears in the
                                // string, so the scheme, path and any trailing port are kept
                                // around the bracketed host.
                                addressToConnectTo = addressToConnectTo.Replace(addressPortion, "[" + addressPortion + "]");
                            }
                        }
                    }
                }
            }
            catch 
            {      
            }
            return addressToConnectTo;
        }

        /// <summary>
        /// Detection sequence: read the service version, then (for full detection) read the device
        /// info, find the first package entry for this manufacturer and board, check the hardware
        /// range, and compare the primary component's version. The unit is locked only when an
        /// update is needed. The result is left in deviceStatus and the identity properties.
        /// </summary>
        public void ContactDevice(bool fullDetection, bool updateAllSelectedComponents)
        {
            // Get Host Address
            try
            {
                // The local host name is sent in the lock, unlock and transfer request bodies, so
                // the device can tell which updater holds the lock. It stays null if the lookup
                // fails.
                hostAddress = Dns.GetHostName();
            }
            catch (Exception exception)
            {
                Log.Debug("WebUpdaterService initializer threw an exception while attempting to get its host address", exception);
            }

            // Is Sv2 alive ?
            bool alive = false;
            try
            {
                alive = true;
            }
            catch (Exception exception)
            {
                Log.Debug("WebUpdaterService initializer threw an exception while attempting to ping the device", exception);
            }
            
            if (alive)
            {
                // Reads the version without waiting for a running update. A CurrentVersion of -1
                // means the version call got no parseable answer.
                this.UpdateWebServiceVersion(false);
                // Is Web service supported
                if (this.WebServiceVersion.CurrentVersion == -1 || this.WebServiceVersion.MinimumSupportedVersion > 0)
                {
                    this.deviceStatus = Status.Incompatible;
                }
                else
                {
                    // Without full detection, reaching a compatible service counts as Success; no
                    // device info is read and no package is matched or locked.
                    if (fullDetection)
                    {
                        // Get device info
                        List<NameValuePair> deviceInfoList = WebUpdaterClient.GetDeviceInfo(Address);

                        // Only the listed keys fill properties and unknown keys are ignored. The
                        // full list is kept for the primary-component version lookup below.
                        foreach (NameValuePair nameValuePair in deviceInfoList)
                        {
                            switch (nameValuePair.Name)
                            {
                                case "PRODUCTNAME":
                                    this.ProductName = nameValuePair.Value;
                                    break;
                                case "HARDWAREVERSION":
                                    // On a non-numeric value, TryParse writes 0 into the field.
                                    int.TryParse(nameValuePair.Value, out this.hardwareVersion);
                                    break;
                                case "SERIALNUMBER":
                                    this.SerialNumber = nameValuePair.Value;
                                    break;
                                case "PCBNUMBER":
                                    this.PcbNumber = nameValuePair.Value;
                                    break;
                                case "SUBSYSID":
                                    this.SubsysID = nameValuePair.Value;
                                    break;
                                case "UPNPDEVICEPREFIX":
                                    this.UPnPDevicePrefix = nameValuePair.Value;
                                    break;
                                case "MANUFACTURER":
                                    this.Manufacturer = nameValuePair.Value;
                                    break;
                                case "MANUFACTURERURL":
                                    this.ManufacturerUrl = nameValuePair.Value;
                                    break;
                                case "MODELDESCRIPTION":
                                    this.ModelDescription = nameValuePair.Value;
                                    break;
                                case "MODELURL":
                                    this.ModelUrl = nameValuePair.Value;
                                    break;
                            }
                        }

                        // Locate update package
                        MatroxSv2FirmwareComponents firmwareComponents = new MatroxSv2FirmwareComponents();
                        // The contents file is read only when the static cache is empty, so a
                        // change to sourceFolder on a later instance has no effect until
                        // ClearList.
                        if (fileContentsList == null)
                        {
                            fileContentsList = firmwareComponents.ReadContentsFile(sourceFolder);
                        }

                        foreach (MatroxSv2FirmwareComponents.UpdatePackageContents fileContentsItem in fileContentsList)
                        {
                            // An entry with a blank manufacturer applies to any manufacturer.
                            if (fileContentsItem.Manufacturer == this.Manufacturer || string.IsNullOrWhiteSpace(fileContentsItem.Manufacturer))
                            {
                                bool foundPackage = false;
                                // Each identifier is either "prefix:subsys", which needs PcbNumber
                                // to start with the prefix and SubsysID to equal the second part
                                // ignoring case, or a plain prefix of PcbNumber. Example:
                                // "AB12:1f" matches PcbNumber "AB12-03" with SubsysID "1F".
                                foreach (string pcbRevision in fileContentsItem.ProductIdentifierList)
                                {
                                    if (pcbRevision.Contains(":"))
                                    {
                                        string[] pcbRevisionPair = pcbRevision.Split(':');
                                        if (this.PcbNumber.StartsWith(pcbRevisionPair[0]) && this.SubsysID.ToUpper() == pcbRevisionPair[1].ToUpper())
                                        {
                                            foundPackage = true;
                                            break;
                                        }
                                    }
                                    else if (this.PcbNumber.StartsWith(pcbRevision))
                                    {
                                        foundPackage = true;
                                        break;
                                    }
                                }

                                // Exclusions use exact equality with PcbNumber, not prefixes, so
                                // they can remove single revisions from a prefix match.
                                if (foundPackage && fileContentsItem.ExcludedPcbRevisionList.Count > 0)
                                {
                                    foreach (string pcbRevision in fileContentsItem.ExcludedPcbRevisionList)
                                    {
                                        if (this.PcbNumber == pcbRevision)
                                        {
                                            foundPackage = false;
                                            break;
                                        }
                                    }
                                }
                                if (foundPackage)
                                {
                                    // Does hardware version matches package
                                    if (hardwareVersion >= fileContentsItem.MinimumHardwareVersion && hardwareVersion <= fileContentsItem.MaximumHardwareVersion)
                                    {
                                        this.updatePackage = MatroxSv2FirmwareComponents.Copy(fileContentsItem);
                                        // Can we do an update
                                        foreach (MatroxSv2FirmwareComponents.FirmwareComponent firmwareComponent in fileContentsItem.FirmwareComponentList)
                                        {
                                            // Only the first component marked Primary is examined.
                                            // Its device-side version is the device-info value
                                            // whose name equals the component name, and it stays
                                            // empty when the device does not report it.
                                            if (firmwareComponent.ComponentImportance == MatroxSv2FirmwareComponents.Importance.Primary)
                                            {
                                                this.primaryComponentName = firmwareComponent.Name;
                                                foreach (NameValuePair nameValuePair in deviceInfoList)
                                                {
                                                    if (nameValuePair.Name == this.primaryComponentName)
                                                    {
                                                        this.primaryComponentVersion = nameValuePair.Value;
                                                        break;
                                                    }
                                                }
                                            
                                                // VersionList[0] is the package's version for the
                                                // component. An exact string match means UpToDate,
                                                // unless updateAllSelectedComponents forces the
                                                // lock-and-update path anyway.
                                                if (!updateAllSelectedComponents && firmwareComponent.VersionList[0] == this.primaryComponentVersion)
                                                {
                                                    this.deviceStatus = Status.UpToDate;
                                                }
                                                else
                                                {
                                                    // A failed lock leaves Locked or Unauthorized as the
                                                    // device status. Only a successful lock creates the
                                                    // FTP helper and marks the unit RequiresUpdate.
                                                    this.deviceStatus = this.Lock();
                                                    if (this.deviceStatus == Status.Success)
                                                    {
                                                        this.ftpCommunication = new FtpCommunication(string.Empty, null);
                                                        this.deviceStatus = Status.RequiresUpdate;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    // The search stops at the first entry that matched the board,
                                    // whether or not its hardware range fit, so entry order in the
                                    // contents file decides which package applies.
                                    break;
                                }
                            }
                        }

                    }
                    else
                    {
                        this.deviceStatus = Status.Success;
                    }
                }
            }  
            else
            {
                // NotFound is assigned only when alive is false.
                this.deviceStatus = Status.NotFound;
            }
        }

        /// <summary>
        /// Read fresh by every request method. CopyPackage watches it while a file is being copied
        /// and restarts that file's copy when it changes.
        /// </summary>
        public string Address
        {
            get;
            set;
        }
        public string ProductName
        {
            get;
            private set;
        }

        /// <summary>
        /// 0 when the device did not report a numeric hardware version.
        /// </summary>
        public int HardwareVersion
        {
            get
            {
                return this.hardwareVersion;
            }
        }

        public string SerialNumber
        {
            get;
            private set;
        }
        public string PcbNumber
        {
            get;
            private set;
        }
        public string SubsysID
        {
            get;
            private set;
        }

        public string UPnPDevicePrefix
        {
            get;
            private set;
        }

        public string Manufacturer
        {
            get;
            private set;
        }

        public string ManufacturerUrl
        {
            get;
            private set;
        }

        public string ModelDescription
        {
            get;
            private set;
        }

        public string ModelUrl
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by UpdateWebServiceVersion. Its CurrentVersion gates several calls: above 2 for
        /// the reboot helpers, 5 or more for the busy-state query, 9 or more for the credential,
        /// configuration and format calls, and above 10 for SendRequest.
        /// </summary>
        public VersionInformation WebServiceVersion
        {
            get;
            private set;
        }
        /// <summary>
        /// The primary component's version as reported by the device; empty until ContactDevice
        /// finds a matching package and that component in the device info.
        /// </summary>
        public string Version
        {
            get
            {
                return this.primaryComponentVersion;
            }
        }
        /// <summary>
        /// True once ContactDevice has matched a package within the hardware range.
        /// </summary>
        public bool SupportedProduct
        {
            get
            {
                return this.updatePackage != null;
            }
        }
        public Status DeviceStatus
        {
            get
            {
                return this.deviceStatus;
            }
        }

        /// <summary>
        /// Default DateTime until a post has read the server certificate.
        /// </summary>
        public DateTime CertificateExpirationDate
        {
            get
            {
                return certificateExpirationDate;
            }
        }

        /// <summary>
        /// The chain is built from the first certificate read by WebServicePost and is not rebuilt
        /// for later requests.
        /// </summary>
        public X509Chain getX509Chain
        {
            get
            {
                return x509Chain;
            }
        }

        /// <summary>
        /// True when the organization (O=) in the certificate subject differs from the one in its
        /// issuer, which the code treats as not self-issued.
        /// </summary>
        public bool CertificateSigned
        {
            get
            {
                return certificateSigned;
            }
        }
        /// <summary>
        /// Overwrites the stored credentials, so every later authenticated call uses the default
        /// account and the previous user name and password are lost.
        /// </summary>
        public void UseDefaultAdmin()
        {
            userName = defaultUserName;
            password = defaultPassword;
        }
        /// <summary>
        /// Returns the input unchanged when it parses as an IP literal; otherwise returns the first
        /// DNS result, or null when resolution fails.
        /// </summary>
        public static string GetIPAddressFromUnknownAddress(string address)
        {
            if (IsIpAddress(address))
            {
                return address;
            }
            else
            {
                return GetIpAddressFromDnsAddress(address);
            }
        }
        public static bool IsIpAddress(string address)
        {
            IPAddress ipAddress = null;
            if (IPAddress.TryParse(address, out ipAddress))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the first address in the resolver's list, which may be IPv4 or IPv6 depending on
        /// resolution order. Returns null when lookup throws or yields no addresses.
        /// </summary>
        public static string GetIpAddressFromDnsAddress(string dnsAddress)
        {
            string ipAddress = null;
            try
            {
                // Get all IP addresses
                var hostEntry = Dns.GetHostEntry(dnsAddress);

                // Check if any IP addresses were resolved
                if (hostEntry.AddressList.Length > 0)
                {
                    ipAddress = hostEntry.AddressList[0].ToString();
                }
            }
            catch (Exception)
            {
            }
            return ipAddress;
        }


        /// <summary>
        /// Returns null when the request or the JSON conversion throws, so callers must check for
        /// null rather than an empty list.
        /// </summary>
        public static List<DeviceNetworkInterface> GetNetworkInterfaces(string address)
        {
            List<DeviceNetworkInterface> deviceNetWorkInterface= null;
            try
            {
                string search = "https://" + address + "/api/shared/networkinterfaces";
                string response = WebServiceGet(search);
                
                deviceNetWorkInterface = response.FromJson<List<DeviceNetworkInterface>>();
            }
            catch (Exception e)
            {
                Log.Debug("GetNetworkInterfaces threw an exception: ", e);
            }
            return deviceNetWorkInterface;
        }

        /// <summary>
        /// Starts from CurrentVersion -1 and MinimumSupportedVersion 0, so an unreachable device
        /// reads as version -1. Uses a 10-second timeout. Example: a reply
        /// {"CurrentVersion":"11","MinimumSupportedVersion":"0"} yields 11 and 0.
        /// </summary>
        public static VersionInformation GetUpdaterServiceVersion(string address)
        {
            VersionInformation version;
            version.CurrentVersion = -1;
            version.MinimumSupportedVersion = 0;
            try
            {
                // Get version
                string search = "https://" + address + "/api/updater/version";
                string response = WebServiceGet(search, null, null, false, null, 10000);
                List<NameValuePair> itemList = WebUpdaterClient.GetItemListFromResponseString(response);

                foreach (NameValuePair nameValuePair in itemList)
                {
                    int intValue = -1;
                    // Names are compared case-insensitively. Pairs whose value is not an integer
                    // are skipped, leaving the defaults in place.
                    if (int.TryParse(nameValuePair.Value, out intValue))
                    {
                        if (nameValuePair.Name.ToUpper() == "CurrentVersion".ToUpper())
                        {
                            version.CurrentVersion = intValue;
                        }
                        else if (nameValuePair.Name.ToUpper() == "MinimumSupportedVersion".ToUpper())
                        {
                            version.MinimumSupportedVersion = intValue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("GetUpdaterServiceVersion threw an exception while attempting to get its host address", e);
            }
            return version;
        }

        /// <summary>
        /// The path can be overridden for other info endpoints. userName gives Basic auth and
        /// isDomain with a token gives Bearer auth. A failed request returns an empty string, which
        /// parses into an empty list.
        /// </summary>
        public static List<NameValuePair> GetDeviceInfo(string address, string path = "/api/updater/info", string userName = null, string password = null, bool isDomain = false, string token = null, string port = "")
        {
            return GetItemListFromResponseString(WebServiceGet("https://" + address + path, userName, password, isDomain, token, 100000, port));
        }

        /// <summary>
        /// Always reports Unsupported without contacting the device.
        /// </summary>
        public Status DownloadFile(string fileName)
        {
            return Status.Unsupported;
        }

        /// <summary>
        /// Sends the given name=value pairs to the device's server-status endpoint and maps the
        /// reply to UpToDate, RequiresUpdate or Unsupported. On an update or up-to-date answer, the
        /// listed file names are returned in fileList. It polls every 200 ms for as long as the
        /// device answers "Unavailable". Any exception, such as an empty reply, ends the loop with
        /// Unsupported and fileList null.
        /// </summary>
        public Status GetPeerUpdateStatus(List<NameValuePair> devicePersistentInfoComponentList, out List<string> fileList)
        {
            Status peerSatus = Status.Unsupported;
            fileList = null;
            bool loop = true;
            while (loop)
            {
                try
                {
                    // The JSON body is built by hand: {"DeviceInfo":["Name=Value",...]}. Names and
                    // values are inserted without escaping.
                    string request = "{\n\"DeviceInfo\":\n[\n";
                    for (int i = 0; i < devicePersistentInfoComponentList.Count; i++)
                    {
                        request = request + "\"" + devicePersistentInfoComponentList[i].Name + "=" + devicePersistentInfoComponentList[i].Value + "\"";
                        if (i < devicePersistentInfoComponentList.Count - 1)
                        {
                            request += ",";
                        }
                        request += "\n";
                    }
                    request += "]\n}\n";

                    string response = WebServicePost("https://" + Address + "/api/updater/serverstatus", request, false);
                    // The status is taken from the text before the first comma, minus its last
                    // character. Example: {"Status":"OK","Files":["a.bin","b.bin"]} gives
                    // {"Status":"OK, which splits into "Status" and "OK".
                    int iStatusEnd = response.IndexOf(",");
                    var serverStatusPair = response.Substring(0, iStatusEnd - 1).Split(new string[] { "{\"", "\"}", "\":\"" }, StringSplitOptions.RemoveEmptyEntries);
                    switch (serverStatusPair[1])
                    {
                        case "OK":
                            peerSatus = WebUpdaterClient.Status.UpToDate;
                            break;
                        case "RequiresUpdate":
                            peerSatus = WebUpdaterClient.Status.RequiresUpdate;
                            break;
                        case "Unavailable":
                            Thread.Sleep(200);
                            // continue skips the loop = false below, so the same request is sent
                            // again after the pause.
                            continue;
                        default:
                            peerSatus = WebUpdaterClient.Status.Unsupported;
                            return peerSatus;
                    }
                    // The file list is the text between the first '[' and the next ']', minus the
                    // closing quote. For the example above this is "a.bin","b.bin, which splits on
                    // quotes and commas into a.bin and b.bin.
                    int iFileListStart = response.IndexOf('[');
                    string sFileList = response.Substring(iFileListStart + 1);
                    sFileList = sFileList.Substring(0, sFileList.IndexOf(@"]") - 1);

                    var fileListParse = sFileList.Split(new string[] { "\"", "," }, StringSplitOptions.RemoveEmptyEntries);
                    fileList = new List<string>(fileListParse);
                    loop = false;
                }
                catch
                {
                    loop = false;
                }
            }
            return peerSatus;
        }

        /// <summary>
        /// Uploads a local request file base64-encoded inside a JSON body and maps the first reply
        /// value to a status. A version of 10 or below gives Unsupported, and a missing file gives
        /// UpdatePackageRejected.
        /// </summary>
        public Status SendRequest(string requestFile)
        {
            Status status = Status.NotFound;

            if (this.WebServiceVersion.CurrentVersion > 10)
            {
                if (File.Exists(requestFile))
                {
                    string encodedRequestFile = Convert.ToBase64String(File.ReadAllBytes(requestFile));

                    string request = "{\"RequestContents\": \"" + encodedRequestFile + "\"}";
                    string response = WebServicePost("https://" + this.Address + "/api/updater/req", request, true);
                    List<NameValuePair> itemList = WebUpdaterClient.GetItemListFromResponseString(response);

                    // Both "LockedByOtherUpdater" and "UpdateInProgress" map to Locked; any other
                    // value, apart from the two handled ones, counts as Incompatible.
                    switch (itemList[0].Value)
                    {
                        case "Success":
                            status = Status.Success;
                            break;
                        case "LockedByOtherUpdater":
                            status = Status.Locked;
                            break;
                        case "NotAdmin":
                            status = Status.Unauthorized;
                            break;
                        case "UpdateInProgress":
                            status = Status.Locked;
                            break;
                        default:
                            status = Status.Incompatible;
                            break;
                    }
                }
                else
                {
                    status = Status.UpdatePackageRejected;
                }
            }
            else
            {
                status = Status.Unsupported;
            }
            return status;
        }

        /// <summary>
        /// With wait, polls IsUpdateRunning every 5 seconds until it reports no update, then
        /// rereads the version. ContactDevice passes false so detection is not held up.
        /// </summary>
        public void UpdateWebServiceVersion(bool wait = true)
        {
            if (wait)
            {
                while (this.IsUpdateRunning())
                {
                    Thread.Sleep(5000);
                }
            }

            this.WebServiceVersion = WebUpdaterClient.GetUpdaterServiceVersion(Address);
        }

        /// <summary>
        /// Considers maintenance mode reached when the first line of the boot path ends in "1".
        /// Otherwise it reboots with the maintenance flag and waits 30 seconds, up to 3 times. An
        /// empty boot path (no answer) costs a 5-second wait, up to 12 times. It returns silently
        /// whether or not the mode was reached.
        /// </summary>
        public void RebootIntoMaintenanceMode()
        {
            if (this.WebServiceVersion.CurrentVersion > 2)
            {
                bool found = false;
                int count = 0;
                int waits = 0;

                while (!found && count < 3 && waits < 12)
                {
                    string bootPath = this.GetBootPath();
                    if (string.IsNullOrWhiteSpace(bootPath))
                    {
                        // Maybe boot path is not available yet: wait for it a minute at most.
                        waits++;
                        Thread.Sleep(5000);
                    }
                    else if (bootPath.EndsWith("1"))
                    {
                        found = true;
                    }
                    else
                    {
                        count++;
                        this.Reboot(true);
                        Thread.Sleep(30 * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Same loop as RebootIntoMaintenanceMode, but the target boot path ends in "3" and the
        /// reboots are sent without the maintenance flag.
        /// </summary>
        public void RebootIntoStandardMode()
        {
            if (this.WebServiceVersion.CurrentVersion > 2)
            {
                bool found = false;
                int count = 0;
                int waits = 0;

                while (!found && count < 3 && waits < 12)
                {
                    string bootPath = this.GetBootPath();
                    if (string.IsNullOrWhiteSpace(bootPath))
                    {
                        // Maybe boot path is not available yet: wait for it a minute at most.
                        waits++;
                        Thread.Sleep(5000); 
                    }
                    else if (bootPath.EndsWith("3"))
                    {
                        found = true;
                    }
                    else
                    {
                        count++;
                        this.Reboot(false);
                        Thread.Sleep(30 * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Reboots once, waits 20 seconds, then checks up to 3 times at 15-second intervals for any
        /// non-empty boot path. The result is true as soon as the unit answers again. It returns
        /// false without rebooting when the version is 2 or below.
        /// </summary>
        public bool ForceReboot()
        {
            bool back = false;
            if (this.WebServiceVersion.CurrentVersion > 2)
            {
                this.Reboot(false);
                Thread.Sleep(20 * 1000);

                int count = 0;
                while (!back && count < 3)
                {
                    string bootPath = this.GetBootPath();
                    if (string.IsNullOrWhiteSpace(bootPath))
                    {
                        // Maybe boot path is not available yet.
                        count++;
                        Thread.Sleep(15 * 1000);
                    }
                    else
                    {
                        back = true;
                    }
                }
            }
            return back;
        }

        /// <summary>
        /// Copies either every file named by any cached package (copyAllPackageFiles) or just the
        /// matched package's files. Transfer starts over FTP when requested and reachable, else
        /// HTTP. Any failure restarts the whole list from its first file. One HTTP failure triggers
        /// a standard-mode reboot before the retry, and a second HTTP failure gives up. A locally
        /// missing file fails at once.
        /// </summary>
        public bool CopyPackage(bool copyAllPackageFiles, bool useHttp)
        {
            long totalBytes = 0;
            List<string> fileList = null;
            if (copyAllPackageFiles)
            {
                // The union over all cached packages drops exact duplicate strings so a shared
                // file is copied once.
                fileList = new List<string>();
                foreach (MatroxSv2FirmwareComponents.UpdatePackageContents fileContentsItem in fileContentsList)
                {
                    foreach (string packageFile in MatroxSv2FirmwareComponents.GetRequiredFilesList(fileContentsItem, this.sourceFolder, true, out totalBytes))
                    {
                        if (!fileList.Contains(packageFile))
                        {
                            fileList.Add(packageFile);
                        }
                    }
                }
            }
            else
            {
                fileList = MatroxSv2FirmwareComponents.GetRequiredFilesList(this.updatePackage, this.sourceFolder, true, out totalBytes);
            }

            // The transfer must be started before any copy, because StartTransfer records the
            // session ID later used by StartUpdate.
            this.StartTransfer(useHttp);
            bool useFtp = false;
            if (!useHttp)
            {
                // If the FTP root cannot be reached, the copy switches to HTTP and starts a new
                // HTTP transfer session instead.
                if (this.ftpCommunication.CheckFtpConnection(@"ftp://" + Address + @"/"))
                {
                    useFtp = true;
                }
                else
                {
                    useHttp = true;
                    this.StartTransfer(useHttp);
                }
            }

            bool copy = false;
            bool retried = false;
            bool longerRetry = false;
            // Each pass walks the whole file list. The loop ends when a pass completes with every
            // file copied, or when longerRetry marks a failure that will not be retried.
            while (!(copy || longerRetry))
            {
                copy = true;

                foreach (string packageFile in fileList)
                {
                    // One list entry can name several files separated by spaces; each of them is
                    // copied.
                    string[] packageFilePairList = packageFile.Split(' ');
                    bool thisFileCopySuccess = false;
                    foreach (string thisPackageFile in packageFilePairList)
                    {
                        string fileName = this.sourceFolder + thisPackageFile;
                        if (File.Exists(fileName))
                        {
                            Console.WriteLine("--------------------------------");
                            Console.WriteLine("Copying " + thisPackageFile + " to " + Address + "...");
                            String originalAddress = Address;

                            // spawn a new thread
                            Thread copyFileThread = new Thread(() =>
                            {
                                this.CopyFileThread(out thisFileCopySuccess, fileName, useHttp);
                            });
                            copyFileThread.Start();

                            // Calling thread waits for copy file thread to finish
                            while (copyFileThread.IsAlive)
                            {
                                // CopyFile reads Address when it builds its URLs, so after the
                                // address changes the running copy is allowed to finish and the
                                // same file is copied again to the new address.
                                if (originalAddress != Address)
                                {
                                    // Wait for the copy to the old address to end (a thread cannot be aborted)
                                    while (copyFileThread.IsAlive)
                                    {
                                        Thread.Sleep(1);
                                    }

                                    // Restart copy file thread
                                    copyFileThread = new Thread(() =>
                                    {
                                        this.CopyFileThread(out thisFileCopySuccess, fileName, useHttp);
                                    });
                                    copyFileThread.Start();
                                    originalAddress = Address;
                                }

                                Thread.Sleep(1);
                            }

                            // copy was reset to true at the start of the pass, so after this line
                            // it is true only if every file so far succeeded.
                            copy &= thisFileCopySuccess;

                            // HTTP failures get one reboot-and-restart: if FTP had been usable,
                            // the restart goes back to FTP. An FTP failure switches to HTTP and
                            // restarts without using up that one retry. A second HTTP failure sets
                            // longerRetry and ends the copy with false.
                            if (!thisFileCopySuccess)
                            {
                                // Retry using everything else if using Ftp or if was using Http and on a newer version Fw version.
                                // Otherwise retry once on Http if Fw is an older version
                                if (useHttp)
                                {
                                    if (retried)
                                    {
                                        longerRetry = true;
                                        break;
                                    }
                                    else
                                    {
                                        if (useFtp)
                                        {
                                            useHttp = false;
                                        }
                                        this.RebootIntoStandardMode();
                                        this.StartTransfer(useHttp);
                                        retried = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Maybe connection issue; retry copy on Http
                                    useHttp = true;
                                    this.StartTransfer(useHttp);
                                    break;
                                }
                            }
                            else
                            {
                                if (!copy)
                                {
                                    Console.WriteLine("Could not copy file " + thisPackageFile + ".");
                                    break;
                                }
                                Console.WriteLine(thisPackageFile + " got copied succesfully");
                            }
                        }
                        else
                        {
                            // A file missing from sourceFolder cannot be fixed by retrying, so the
                            // whole copy stops with false.
                            Console.WriteLine($@"Could not copy file {thisPackageFile}. It doesn't exist in {this.sourceFolder}.");
                            copy = false;
                            longerRetry = true;
                            break;
                        }
                    }

                    // Leaving the file loop after a failure lets the outer while start a new pass
                    // from the first file with the updated transport.
                    if (!(copy && thisFileCopySuccess))
                    {
                        break;
                    }
                }
            }
            return copy;
        }
        /// <summary>
        /// Wraps StartUpdateProcess with an out result so it can run as the body of a thread.
        /// </summary>
        public void StartUpdateProcessThread(out bool success, int parameter, bool useHttp = false, bool copyAllPackageFiles = true)
        {
            success = this.StartUpdateProcess(parameter, useHttp, copyAllPackageFiles);
        }
        /// <summary>
        /// Copies the package and starts the update only when detection left the unit in
        /// RequiresUpdate. Any other starting status, a failed copy or a rejected start all set
        /// UpdatePackageRejected. Success is set only after the device accepts the update request.
        /// </summary>
        public bool StartUpdateProcess(int parameter, bool useHttp = false, bool copyAllPackageFiles = true)
        {
            bool success = false;

            if (this.deviceStatus == Status.RequiresUpdate)
            {
                if (this.CopyPackage(copyAllPackageFiles, useHttp))
                {
                    success = this.StartUpdate(parameter);
                }
            }

            if (success)
            {
                this.deviceStatus = Status.Success;
            }
            else
            {

                this.deviceStatus = Status.UpdatePackageRejected;
            }
            return success;
        }

        /// <summary>
        /// Posts info2 unchanged as the request body; any reply containing "Success" counts as
        /// accepted.
        /// </summary>
        public bool SetOemBrand(string info2)
        {
            string response = WebServicePost("https://" + Address + "/api/updater/oem", info2, true);

            return response.Contains("Success");
        }
        /// <summary>
        /// Fetches the plain or extended log and splits it on '\n'. An unreachable device gives a
        /// list with one empty string.
        /// </summary>
        public List<string> GetLog(bool extraLog = false)
        {

            string logString = WebServiceGet("https://" + Address + "/api/updater/" + (extraLog ? "extralog" : "log"));
            List<string> logList = new List<string>();
            string[] splitLogItems = logString.Split('\n');

            foreach (string logItem in splitLogItems)
            {
                logList.Add(logItem);
            }

            return logList;
        }

        /// <summary>
        /// Asks the device to reserve the update for this host. An empty reply (no answer or HTTP
        /// error) leaves Unauthorized, as does any reply that has none of the recognised words.
        /// </summary>
        public Status Lock()
        {
            Status status = Status.Unauthorized;
            string response = WebServicePost("https://" + this.Address + "/api/updater/lock", "{\"hostAddress\":\"" + this.hostAddress + "\"}", true);
            if (!string.IsNullOrWhiteSpace(response))
            {
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
                else if (response.Contains("LockedByOtherUpdater") || response.Contains("UpdateInProgress"))
                {
                    status = Status.Locked;
                }
            }

            return status;
        }

        /// <summary>
        /// If the first unlock gets no reply at all, it is sent again with the default admin
        /// account. An HTTP error also produces an empty reply, so a rejected login reaches this
        /// second attempt too.
        /// </summary>
        public Status Unlock()
        {
            Status status = Status.Unauthorized;
            string response = WebServicePost("https://" + this.Address + "/api/updater/unlock", "{\"hostAddress\":\"" + this.hostAddress + "\"}", true);
            if (string.IsNullOrWhiteSpace(response))
            {
                response = WebServicePost("https://" + this.Address + "/api/updater/unlock", "{\"hostAddress\":\"" + this.hostAddress + "\"}", true, true);
            }

            if (!string.IsNullOrWhiteSpace(response))
            {
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
                else if (response.Contains("LockedByOtherUpdater"))
                {
                    status = Status.Locked;
                }
            }

            return status;
        }

        /// <summary>
        /// Expects a reply of the form {"Name":"hash"}. Example: {"MD5":"ab12"} splits into "MD5"
        /// and "ab12" and returns ab12. Any other shape, including no answer, returns an empty
        /// string.
        /// </summary>
        public string GetFileMd5(string fileName)
        {
            string response = WebServiceGet("https://" + this.Address + "/api/updater/md5?FileName=" + fileName);
            string fileMd5 = string.Empty;
            var md5Pair = response.Split(new string[] { "{\"", "\"}", "\":\"" }, StringSplitOptions.RemoveEmptyEntries);
            if (md5Pair.Length == 2)
            {
                fileMd5 = md5Pair[1];
            }
            return fileMd5;
        }

        /// <summary>
        /// True only when the device reports a state containing "busy". A version below 5 or no
        /// answer gives false.
        /// </summary>
        public bool GetPanoptoState()
        {
            bool status = false;
            if (this.WebServiceVersion.CurrentVersion >= 5)
            {
                string response = WebServiceGet("https://" + this.Address + "/api/updater/panoptostate");
                if (!string.IsNullOrWhiteSpace(response))
                {
                    status = response.Contains("busy");
                }
            }

            return status;
        }

        /// <summary>
        /// Changes the device's configuration credential. The password is passed through GetString
        /// and URL-escaped before being placed in the JSON. The stored credentials are replaced
        /// only after the device replies with "Success", so later calls keep working with the old
        /// ones on failure.
        /// </summary>
        public Status SetUser(string name, string password)
        {
            Status status = Status.Unsupported;
            if (this.WebServiceVersion.CurrentVersion >= 9)
            {
                string passwordString = Uri.EscapeDataString(MatroxCommon.GetString(password));
                string request = "{\"Name\":\"" + name + "\",\"Password\":\"" + passwordString + "\"}";
                string response = WebServicePost("https://" + this.Address + "/api/shared/change_configure_credential", request, true);
                if (response.Contains("Success"))
                {
                    this.userName = name;
                    this.password = password;
                    status = Status.Success;
                }
            }

            return status;
        }

        /// <summary>
        /// Success with a null configuration means the device answered "No configuration found".
        /// Unsupported covers a version below 9, no answer, and a reply that fails to deserialize.
        /// </summary>
        public Status GetPanoptoConfiguration(out PanoptoConfiguration configuration)
        {
            Status status = Status.Unsupported;
            configuration = null;
            if (this.WebServiceVersion.CurrentVersion >= 9)
            {
                string response = WebServiceGet("https://" + this.Address + "/api/panopto/public/configure", this.userName, this.password, false);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    status = Status.Success;
                    if (!response.Contains("No configuration found"))
                    {
                        try
                        {
                            configuration = PanoptoConfiguration.Deserialize(response);
                        }
                        catch
                        {
                            status = Status.Unsupported;
                        }

                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Every double quote in the serialized configuration becomes a single quote before it is
        /// embedded unquoted as the Settings value, including quotes inside values. The call needs
        /// version 9 or later.
        /// </summary>
        public Status SetPanoptoConfiguration(PanoptoConfiguration configuration)
        {
            Status status = Status.Unsupported;
            if (this.WebServiceVersion.CurrentVersion >= 9)
            {
                string message = configuration.Serialize();
                message = message.Replace('"', '\'');
                string request = "{\"Settings\": " + message + "}";

                string response = WebServicePost("https://" + this.Address + "/api/panopto/public/configure", request, true);
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
            }
            return status;
        }

        /// <summary>
        /// Reboots into maintenance mode, asks for the format without a service restart, then
        /// reboots into standard mode whatever the format result was. This can take several minutes
        /// because of the reboot waits.
        /// </summary>
        public Status FormatSsdDrive()
        {
            Status status = Status.Unsupported;
            if (this.WebServiceVersion.CurrentVersion >= 9)
            {
                this.RebootIntoMaintenanceMode();
                string request = "{\"RestartServiceAfterFormat\": false}";
                string response = WebServicePost("https://" + this.Address + "/api/panopto/public/formatssd", request, true);
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
                this.RebootIntoStandardMode();
            }

            return status;
        }

        /// <summary>
        /// Expects a reply such as {"Size":1234}. Splitting on "}" and "\":" gives {"Size and 1234,
        /// so the result is 1234. Any other shape or a non-number gives 0.
        /// </summary>
        public long GetFileSize(string fileName)
        {
            string response = WebServiceGet("https://" + this.Address + "/api/updater/size?FileName=" + fileName);
            var fileSizePair = response.Split(new string[] { "}", "\":" }, StringSplitOptions.RemoveEmptyEntries);
            long fileSize = 0;
            if (fileSizePair.Length == 2)
            {
                long.TryParse(fileSizePair[1], out fileSize);
            }
            return fileSize;
        }
        /// <summary>
        /// Starts a transfer session over FTP (the "transfer" endpoint) or HTTP ("transferHttp")
        /// and stores the returned SessionID. The result is true when the reply holds at least one
        /// name:value pair, even if none of them is a SessionID.
        /// </summary>
        public bool StartTransfer(bool useHttp = false)
        {
            string addressTypePath = useHttp ? "Http" : string.Empty;
            string response = WebServicePost("https://" + this.Address + "/api/updater/transfer" + addressTypePath, "{\"hostAddress\":\"" + this.hostAddress + "\"}", true);
            List<NameValuePair> itemList = WebUpdaterClient.GetItemListFromResponseString(response);

            bool back = false;
            foreach (NameValuePair nameValuePair in itemList)
            {
                if (nameValuePair.Name == "SessionID")
                {
                    this.sessionID = nameValuePair.Value;
                }
                back = true;
            }

            return back;
        }

        /// <summary>
        /// Sends the session ID from the last StartTransfer and the integer parameter as a bare
        /// JSON number. True only when the reply contains "Success".
        /// </summary>
        public bool StartUpdate(int parameter)
        {
            return WebServicePost("https://" + this.Address + "/api/updater/update", "{\"sessionID\":\"" + this.sessionID + "\",\"Parameter\":" + parameter.ToString() + "}", true).Contains("Success");
        }

        public bool IsUpdateRunning()
        {
            // No answer (an unreachable unit) means no update is running.
            string running = WebServiceGet("https://" + this.Address + "/api/updater/running");
            // Any non-empty reply that does not contain "false" counts as a running update.
            return running.Length > 0 && !running.Contains("false");
        }

        /// <summary>
        /// Asks the device to build a log package. It then pulls the package id out of the reply
        /// text, after "/files/logs/" and up to the next quote, and downloads it over plain HTTP
        /// into folderPath under that id. The result is Unauthorized with no reply and NotFound
        /// when the reply lacks success or a link, or the download throws a WebException. It is
        /// Success with the file name otherwise.
        /// </summary>
        public async System.Threading.Tasks.Task<Tuple<Status, string>> GetDebugLogsAsync(string folderPath)
        {
            Status status = Status.Unauthorized;
            string fileName = null;

            // The blocking post runs on a thread-pool task so the awaiting caller is not blocked.
            string response = await System.Threading.Tasks.Task.Run(() => WebServicePost("https://" + this.Address + "/api/shared/create_log_package", "{\"PackageType\":\"Log\"}", true));
            if (!string.IsNullOrWhiteSpace(response))
            {
                status = Status.NotFound;
                if (response.Contains("\"Value\":\"Success\""))
                {
                    var logIdPair = response.Split(new string[] { "/files/logs/" }, StringSplitOptions.RemoveEmptyEntries);
                    if (logIdPair.Length > 1)
                    {
                        string id = logIdPair[1].Split('"')[0];
                        using (WebClient webClient = new WebClient())
                        {
                            webClient.Proxy = null;
                            try
                            {
                                await webClient.DownloadFileTaskAsync(WebUpdaterClient.FixIPv6Address(@"http://" + Address + "/files/logs/" + id), Path.Combine(folderPath, id));
                                fileName = id;
                                status = Status.Success;
                            }
                            catch (WebException)
                            {
                            }
                        }
                    }
                }
            }
            return Tuple.Create(status, fileName);
        }

        /// <summary>
        /// Unauthorized means no reply, NotFound a reply without "Success", and Success a reply
        /// containing it.
        /// </summary>
        public async System.Threading.Tasks.Task<Status> DeleteDebugLogsAsync()
        {
            Status status = Status.Unauthorized;

            string response = await System.Threading.Tasks.Task.Run(() => WebServiceDelete("https://" + this.Address + "/api/updater/deletelogs", true, false));
            if (!string.IsNullOrWhiteSpace(response))
            {
                status = Status.NotFound;
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
            }
            return status;
        }

        /// <summary>
        /// Reads the common settings with Basic auth and looks for the EnableNetworkBonding pair.
        /// The value must be exactly "true"; any failure or missing key gives false.
        /// </summary>
        public bool IsNetworkBondingEnabled()
        {
            bool status = false;
            try
            {
                string message = WebUpdaterClient.WebServiceGet("https://" + Address + "/api/context/settings/common", this.userName, this.password);
                List<NameValuePair> list = GetItemListFromResponseString(message);
                if (!string.IsNullOrWhiteSpace(message))
                {
                    foreach (NameValuePair item in list)
                    {
                        if (item.Name == "EnableNetworkBonding")
                        {
                            status = item.Value == "true";
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
            return status;
        }

        /// <summary>
        /// Returns the operationalMode value from the context reply, or an empty string when it is
        /// missing or the request fails.
        /// </summary>
        public string GetOperationalMode()
        {
            string status = string.Empty;
            try
            {
                string message = WebUpdaterClient.WebServiceGet("https://" + Address + "/api/context", this.userName, this.password);
                List<NameValuePair> list = GetItemListFromResponseString(message);
                if (!string.IsNullOrWhiteSpace(message))
                {
                    foreach (NameValuePair item in list)
                    {
                        if (item.Name == "operationalMode")
                        {
                            status = item.Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return status;
        }

        /// <summary>
        /// Returns the reply body as is, or an empty string when the request fails.
        /// </summary>
        public static string GetFriendlyName(string address, string deviceType)
        {
            return WebUpdaterClient.WebServiceGet("https://" + address + "/api/updater/friendlyName/" + deviceType);
        }

        /// <summary>
        /// Unauthorized covers no reply or HTTP error. Locked covers a reply naming another
        /// updater. Any other reply without "Success" also stays Unauthorized.
        /// </summary>
        public Status Reset()
        {
            Status status = Status.Unauthorized;
            string response = WebServicePost("https://" + this.Address + "/api/updater/reset", string.Empty, true);
            if (!string.IsNullOrWhiteSpace(response))
            {
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
                else if (response.Contains("LockedByOtherUpdater"))
                {
                    status = Status.Locked;
                }
            }

            return status;
        }

        public Status Reboot(bool rebootIntoMaintenance)
        {
            Status status = Status.Unauthorized;
            // bool.ToString gives "True" or "False", which is sent as a quoted string, not a JSON
            // boolean.
            string parameter = "{\"RebootIntoMaintenance\":\"" + rebootIntoMaintenance.ToString() + "\"}";
            string response = WebServicePost("https://" + this.Address + "/api/updater/reboot", parameter, true);
            if (!string.IsNullOrWhiteSpace(response))
            {
                if (response.Contains("Success"))
                {
                    status = Status.Success;
                }
                else if (response.Contains("LockedByOtherUpdater"))
                {
                    status = Status.Locked;
                }
            }

            return status;
        }

        /// <summary>
        /// Only the first line of the reply is used. An unreachable device gives an empty string,
        /// which the reboot helpers treat as not yet back.
        /// </summary>
        public string GetBootPath()
        {
            string response = WebServiceGet("https://" + this.Address + "/api/updater/bootpath");
            string firstLine = response.Split('\n')[0];
            return firstLine;
        }

        /// <summary>
        /// Sends the static settings as one JSON object, with the DNS servers as a single string.
        /// Success is a reply that contains "true" in any letter case; exceptions are logged and
        /// give false.
        /// </summary>
        public bool SetNetworkIPv4Static(string interfaceName, string newAddress, string netmask, string gateway, string dnsServerList)
        {
            bool back = false;
            string request = null;
            try
            {
                request = "{\"InterfaceName\":\"" + interfaceName + "\"," +
                        "\"StaticIP\":\"" + newAddress + "\"," +
                        "\"Netmask\":\"" + netmask + "\"," +
                        "\"Gateway\":\"" + gateway + "\"," +
                        "\"DNSServerNames\":\"" + dnsServerList + "\"}";

                back = WebServicePost("https://" + Address + "/api/shared/staticipv4", request, true).ToLower().Contains("true");
            }
            catch (Exception e)
            {
                Log.Debug("SetNetworkIPv4Static threw an exception while attempting to get its host address", e);
            }
            return back;
        }

        /// <summary>
        /// Success is a reply that contains "true" in any letter case; exceptions give false.
        /// </summary>
        public bool SetNetworkIPv4Dhcp(string interfaceName)
        {
            bool back = false;
            string request = null;
            try
            {
                request = "{\"InterfaceName\":\"" + interfaceName + "\"}";

                back = WebServicePost("https://" + Address + "/api/shared/dhcpipv4", request, true).ToLower().Contains("true");
            }
            catch (Exception e)
            {
                Log.Debug("SetNetworkIPv4Static threw an exception while attempting to get its host address", e);
            }
            return back;
        }

        /// <summary>
        /// The time string is inserted into the JSON unchanged. Status handling matches Reset.
        /// </summary>
        public Status SetTime(string time)
        {
            Status status = Status.Unauthorized;
            string request = null;
            try
            {
                request = "{\"Time\":\"" + time + "\"}";
                string response = WebServicePost("https://" + Address + "/api/shared/time", request, true);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    if (response.Contains("Success"))
                    {
                        status = Status.Success;
                    }
                    else if (response.Contains("LockedByOtherUpdater"))
                    {
                        status = Status.Locked;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("SetTime threw an exception while attempting to get its host address", e);
            }
            return status;
        }

        /// <summary>
        /// Wraps CopyFile with an out result so CopyPackage can run it on a separate thread.
        /// </summary>
        private void CopyFileThread(out bool result, string sourceFile, bool useHttp, string fileMd5Sum = null)
        {
            result = this.CopyFile(sourceFile, useHttp, fileMd5Sum);
        }

        /// <summary>
        /// Copies one file, using the text after the last directory separator as the remote name.
        /// The local MD5 is computed when none is given. The device's MD5 for that name is compared
        /// first, so a file already present and identical is not sent again. Each mismatch deletes
        /// the remote copy and resends it, up to 10 sends. A send failure stops early with false.
        /// </summary>
        private bool CopyFile(string sourceFile, bool useHttp, string fileMd5Sum = null)
        {
            string file = sourceFile.Substring(sourceFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            if (string.IsNullOrWhiteSpace(fileMd5Sum))
            {
                long sourceFileByteSize = 0;
                MatroxSv2FirmwareComponents.GetFileInfo(sourceFile, false, out sourceFileByteSize, out fileMd5Sum, true);
            }
            // Both sides are lowercased so hex digests compare equal regardless of the letter case
            // either side uses.
            fileMd5Sum = fileMd5Sum.ToLower();
            bool checkMd5 = false;
            string item = file;
            int transferRetries = 0;
            while (!checkMd5 && transferRetries < 10)
            {
                checkMd5 = this.GetFileMd5(file).ToLower() == fileMd5Sum;

                if (!checkMd5)
                {
                    // Delete file
                    if (useHttp)
                    {
                        // The delete reply is not checked; only a failed upload ends the loop.
                        string responseDelete = WebServiceDelete("https://" + this.Address + "/api/updater/delete/" + file, true);
                        if (this.SendFileHttps(sourceFile) == false)
                        {
                            break;
                        }

                    }
                    else
                    {
                        string itemFilePath = @"ftp://" + this.Address + @"/" + item;
                        this.ftpCommunication.DeleteFile(itemFilePath);

                        long byteCopied = 0;
                        if (!this.ftpCommunication.SendFile(sourceFile, itemFilePath, out byteCopied))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                    transferRetries++;
                }
            }
            return checkMd5;
        }
        //SEND FIRMWARE FILES BY http

        public bool SendFileHttps(string sourceFile)
        {
            string base64userPass = (userName + ":" + MatroxCommon.GetString(this.password));

            var byteAccount = System.Text.Encoding.ASCII.GetBytes(base64userPass);
            string userPass = Convert.ToBase64String(byteAccount);

            bool bBack = false;
            WebRequest request = WebRequest.Create(FixIPv6Address("https://" + Address + "/api/updater/uploadHttp"));
            request.Proxy = null;

            request.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", userPass);

            var file = new FileInfo(sourceFile);

            // get a stream of file object you want to upload. 
            try
            {
                Stream fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);

                (request.UploadFile(file, MimeTypes.GetMimeType(file.Name))).ReadToEnd();
                bBack = true;
            }
            catch (Exception e)
            {
                Log.Debug("WebServiceGet threw an exception: " + e.ToString());
            }
            return bBack;
        }

        /// <summary>
        /// Never returns null: when the request or deserialization throws, or deserialization
        /// yields null, a response with status Unavailable is returned instead.
        /// </summary>
        public DockerStatusResponse GetDockerStatus()
        {
            DockerStatusResponse dockerStatusResponse = null;
            try
            {
                dockerStatusResponse = JsonConvert.DeserializeObject<DockerStatusResponse>(WebUpdaterClient.WebServiceGet("https://" + this.Address + "/api/updater/docker/status"));
            }
            catch 
            {
            }
            finally
            {
                if (dockerStatusResponse == null)
                {
                    dockerStatusResponse = new DockerStatusResponse();
                    dockerStatusResponse.Status = DockerStatus.Unavailable;
                }
            }
            return dockerStatusResponse;
        }

        /// <summary>
        /// The reply is expected to be a quoted enum name, so the surrounding quotes are trimmed
        /// before parsing. When the text does not parse, TryParse writes the enum's zero value into
        /// dockerStatus, so Unavailable remains only when the post itself throws.
        /// </summary>
        public DockerStatus StartDockerUpload()
        {
            DockerStatus dockerStatus = DockerStatus.Unavailable;
            try
            {
                Enum.TryParse(this.WebServicePost("https://" + this.Address + "/api/updater/docker/startupload", string.Empty, true).Trim(new char[] { '"' } ), out dockerStatus);
            }
            catch 
            {
            }
            return dockerStatus;
        }

        /// <summary>
        /// Same reply handling as StartDockerUpload, against the install endpoint.
        /// </summary>
        public DockerStatus InstallDocker()
        {
            DockerStatus dockerStatus = DockerStatus.Unavailable;
            try
            {
                Enum.TryParse(this.WebServicePost("https://" + this.Address + "/api/updater/docker/install", string.Empty, true).Trim(new char[] { '"' } ), out dockerStatus);
            }
            catch 
            {
            }
            return dockerStatus;
        }

        /// <summary>
        /// Serializes the group id request with Json.NET and expects a response whose Status is
        /// "Success". An empty reply or any exception gives false.
        /// </summary>
        public bool JoinProviderUpdateGroup(string groupGuid)
        {
            bool success = false;
            try
            {
                ProviderJoinGroupRequest providerJoinGroupRequest = new ProviderJoinGroupRequest();
                providerJoinGroupRequest.UpdateGroup = groupGuid;

                string requestDataString = JsonConvert.SerializeObject(providerJoinGroupRequest);

                ProviderJoinGroupResponse providerJoinGroupResponse =
                    JsonConvert.DeserializeObject<ProviderJoinGroupResponse>(WebServicePost("https://" + this.Address + "/api/updater/provider/v1/group", requestDataString, true));

                success = providerJoinGroupResponse.Status == "Success";
            }
            catch
            {
            }
            return success;
        }

        /// <summary>
        /// Uploads the file in 8 MB chunks, one multipart request per chunk, all under the same
        /// file name. bytesCopied counts the bytes sent. A failed chunk ends the call with false;
        /// it is not resent.
        /// </summary>
        public bool SendDockerImage(string dockerImageFile, out long bytesCopied)
        {
            string destination = WebUpdaterClient.FixIPv6Address(@"https://" + Address + "/api/updater/docker/upload");

            Log.Debug($"SendDockerImage started with dockerImageFile={dockerImageFile}");

            bool bCopied = false;
            bytesCopied = 0;
            // Create request
            WebRequest request = null;

            FileInfo file = new FileInfo(dockerImageFile);

            // The stream is opened before the loop, so a missing or locked file throws here to the
            // caller instead of returning false.
            Stream sourceStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
            long totalFileBytes = 0;
            bool proceed = false;
            while (!bCopied)
            {
                try
                {
                    totalFileBytes = sourceStream.Length;
                    proceed = true;
                }
                catch (Exception e)
                {
                    Log.Error("SendDockerImage request.GetRequestStream() threw exception", e );
                    return false;
                }
                
                if (proceed)
                {
                    // Example: a 20,971,520-byte file is sent as chunks of 8,388,608, 8,388,608
                    // and 4,194,304 bytes. An empty file sends a single empty chunk and the loop
                    // then ends, because 0 is not less than 0.
                    const int chunkSize = 8 * 1024 * 1024; // 8 MB
                    byte[] chunk;
                    do
                    {
                        // Determine the size of the chunk to read
                        int chunkLength = (int)(bytesCopied + chunkSize > totalFileBytes ? totalFileBytes - bytesCopied : chunkSize);

                        // Create the chunk buffer
                        chunk = new byte[chunkLength];

                        // Read a chunk from the source file
                        sourceStream.Read(chunk, 0, chunk.Length);

                        bool success = false;
                        while (!success)
                        {
                            try
                            {
                                // Combine the username and password in the format "username:password"
                                string credentials = this.userName + ":" + MatroxCommon.GetString(password);

                                // Convert the credentials to ASCII encoding
                                byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(credentials);

                                // Convert the Base64-encoded data to a Base64 string
                                string base64Credentials = Convert.ToBase64String(asciiBytes);

                                // Requires .Net 4.5
                                request = System.Net.WebRequest.Create(destination);
                                request.Proxy = null;

                                request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", base64Credentials);

                                // The chunk is wrapped in a MemoryStream so ServiceStack's
                                // UploadFile posts it as a file part named after the source file.
                                using (Stream stream = new MemoryStream(chunk))
                                {
                                    request.UploadFile(stream, file.Name);
                                }

                                ((HttpWebResponse)request.GetResponse()).Close();

                                success = true;
                            }
                            catch (Exception e)
                            {
                                Log.Error("SendDockerImage requestStream.Write() threw exception", e);
                                proceed = false;
                            }
                            if (!proceed)
                            {
                                return false;
                            }

                        }
                        // Keep track of the number of bytes copied
                        bytesCopied += chunkLength;
                    } while (bytesCopied < totalFileBytes);

                    // Close source file
                    try
                    {
                        sourceStream.Close();
                    }
                    catch (Exception e)
                    {
                        Log.Error("SendFileHttpChunks sourceStream.Close threw exception", e);
                        break;
                    }

                    // The outer loop runs once in practice: after the chunks it either sets
                    // bCopied or leaves through the break when closing the file fails.
                    bCopied = true;
                }
            }

            Log.Debug($"SendFileHttpChunks completed.");

            return bCopied;
        }
        /// <summary>
        /// Deletes the remote file, then posts 8 MB chunks as form fields (fileName and URL-encoded
        /// base64 data). When a chunk fails, it asks the device how many bytes it holds and resumes
        /// from there. A chunk is abandoned after 5 consecutive failed recovery attempts. At the
        /// end, a missing final response is accepted when the remote size equals the local size.
        /// </summary>
        public bool SendFileHttpsChunks(string localSourceFile, out long bytesCopied)
        {
            string destination = @"https://" + Address + @"/api/updater/uploadHttpChunks";

            Log.Debug($"SendFileHttpChunks started with localSourceFile={localSourceFile}");

            bool bCopied = false;
            bytesCopied = 0;
            // Create request
            WebRequest request = null;
            
            FileInfo file = new FileInfo(localSourceFile);
            this.WebServiceDelete("https://" + this.Address + "/api/updater/delete/" + file.Name, true);
            Stream sourceStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
            long totalFileBytes = 0;
            bool proceed = false;
            while (!bCopied)
            {
                try
                {
                    totalFileBytes = sourceStream.Length;
                    proceed = true;
                }
                catch (Exception e)
                {
                    Log.Error("SendFileHttpsChunks request.GetRequestStream() threw exception", e);
                    return false;
                }
                if (proceed)
                {
                    const int chunkSize = 8 * 1024 * 1024; // 8 MB
                    Stream requestStream = null;
                    int count = 0;
                    byte[] chunk = new byte[chunkSize];
                    do
                    {
                        
                        // Determine the size of the chunk to read
                        int chunkLength = (int)(bytesCopied + chunkSize > totalFileBytes ? totalFileBytes - bytesCopied : chunkSize);

                        // Create the chunk buffer
                        chunk = new byte[chunkLength];

                        // Read a chunk from the source file
                        sourceStream.Read(chunk, 0, chunk.Length);
                        
                        int offset = 0;
                        bool success = false;
                        while (!success)
                        {
                            try
                            {
                                // Requires .Net 4.5
                                request = System.Net.WebRequest.Create(FixIPv6Address(destination));
                                request.Proxy = null;

                                request.Method = "POST";
                                request.ContentType = "application/x-www-form-urlencoded";

                                // Combine the username and password in the format "username:password"
                                string credentials = userName + ":" + MatroxCommon.GetString(password);

                                // Convert the credentials to ASCII encoding
                                byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(credentials);

                                // Convert the Base64-encoded data to a Base64 string
                                string base64Credentials = Convert.ToBase64String(asciiBytes);

                                request.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", base64Credentials);


                                // Build the POST data string
                                string postData = "fileName=" + file.Name + "&data=" + System.Net.WebUtility.UrlEncode(Convert.ToBase64String(chunk));

                                // Convert the POST data to Byte[]
                                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                                // Set the ContentLength property of the WebRequest.
                                request.ContentLength = byteArray.Length;

                                // Write data to the requestStream that comes from the webresponse
                                requestStream = request.GetRequestStream();
                                requestStream.Write(byteArray, 0, byteArray.Length);

                                requestStream.Close();

                                try
                                {
                                    StreamReader sreader = new StreamReader(request.GetResponse().GetResponseStream());
                                    sreader.ReadToEnd();
                                    sreader.Close();

                                    success = true;
                                    offset = 0;
                                }
                                catch (Exception e)
                                {
                                    Log.Error("SendFileHttpChunks requestStream.Write() threw exception", e);
                                    proceed = false;
                                }

                            }
                            catch (Exception e)
                            {
                                Log.Error("SendFileHttpChunks requestStream.Write() threw exception", e);
                                proceed = false;
                            }
                            while(!proceed)
                            {
                                count++;

                                try
                                {
                                    requestStream.Close();
                                    request.Abort();

                                    // Recovery reads the remote size with a 15-second timeout.
                                    // "File does not exist" is taken as size 0, which restarts the
                                    // upload from the beginning.
                                    string serviceResponseString = WebServiceGet("https://" + Address + "/api/updater/fileSize/" + file.Name, null, null, false, null, 15000);
                                    long size = 0;
                                    if (!serviceResponseString.Contains("File does not exist"))
                                    {
                                        size = long.Parse(serviceResponseString);
                                    }
                                    
                                    // Example with 8,388,608-byte chunks: after 8,388,608 bytes
                                    // were counted, a remote size of 10,485,760 gives offset
                                    // 2,097,152. The chunk length becomes 6,291,456, so the resend
                                    // covers bytes up to 16,777,216 and the next chunk starts on a
                                    // chunk boundary again.
                                    offset = (int)(size % chunkSize);
                                    chunkLength = (int)(bytesCopied + chunkSize > totalFileBytes ? totalFileBytes - bytesCopied : chunkSize)  - offset;
                                    // Setting Position to the remote size makes the next read
                                    // continue exactly where the device's copy ends. A failing
                                    // parse or read increments count, and the fifth consecutive
                                    // failure returns false.
                                    sourceStream.Position = size;
                                    chunk = new byte[chunkLength];
                                    sourceStream.Read(chunk, 0, chunk.Length);
                                    proceed = true;
                                    count = 0;

                                }
                                catch (Exception e)
                                {
                                    Log.Error("SendFileHttpChunks access retry threw exception", e);
                                    if (count >= 5)
                                    {
                                        return false;
                                    }
                                }
                            }

                        }

                        // Taken from the stream position rather than summed, so it already
                        // reflects any resume jump made during recovery.
                        bytesCopied = sourceStream.Position;
                    } while (bytesCopied < totalFileBytes);

                    bool attempToGetResponse = false;
                    while (!attempToGetResponse)
                    {
                        try
                        {
                            requestStream.Close();
                            // A failing final response is retried every second for as long as the
                            // remote size query answers but differs from the local length. A
                            // failing size query ends the call with false.
                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                            attempToGetResponse = true;
                        }
                        catch (Exception e2)
                        {
                            Log.Error("SendFileHttpChunks GetResponse threw exception", e2);
                            Thread.Sleep(1000);
                            try
                            {
                                string serviceResponseString = WebServiceGet("https://" + Address + "/api/updater/fileSize/" + file.Name);
                                long size = long.Parse(serviceResponseString);
                                if (size == totalFileBytes)
                                {
                                    attempToGetResponse = true;
                                }
                            }
                            catch (Exception eSizeCheck)
                            {
                                Log.Error("SendFileHttpChunks  WebServiceGet(fileSize) threw exception", eSizeCheck);
                                sourceStream.Close();
                                return false;
                            }
                        }
                    }

                    // Close source file
                    try
                    {
                        sourceStream.Close();
                    }
                    catch (Exception e)
                    {
                        Log.Error("SendFileHttpChunks sourceStream.Close threw exception", e);
                        break;
                    }

                    bCopied = true;
                }
            }

            Log.Debug($"SendFileHttpChunks completed.");

            return bCopied;
        }

        /// <summary>
        /// Same resume-on-failure algorithm as SendFileHttpsChunks, but each chunk is sent as a
        /// multipart file upload to the uploadHttpChunksFast endpoint instead of as base64 form
        /// data.
        /// </summary>
        public bool SendFileHttpsChunksFast(string localSourceFile, out long bytesCopied)
        {
            string destination = @"https://" + Address + @"/api/updater/uploadHttpChunksFast";

            Log.Debug($"SendFileHttpChunks started with localSourceFile={localSourceFile}");

            bool bCopied = false;
            bytesCopied = 0;
            // Create request
            WebRequest request = null;

            FileInfo file = new FileInfo(localSourceFile);
            this.WebServiceDelete("https://" + this.Address + "/api/updater/delete/" + file.Name, true);
            Stream sourceStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
            long totalFileBytes = 0;
            bool proceed = false;
            while (!bCopied)
            {
                try
                {
                    totalFileBytes = sourceStream.Length;
                    proceed = true;
                }
                catch (Exception e)
                {
                    Log.Error("SendFileHttpsChunks request.GetRequestStream() threw exception", e);
                    return false;
                }
                if (proceed)
                {
                    const int chunkSize = 8 * 1024 * 1024; // 8 MB
                    int count = 0;
                    byte[] chunk = new byte[chunkSize];
                    do
                    {

                        // Determine the size of the chunk to read
                        int chunkLength = (int)(bytesCopied + chunkSize > totalFileBytes ? totalFileBytes - bytesCopied : chunkSize);

                        // Create the chunk buffer
                        chunk = new byte[chunkLength];

                        // Read a chunk from the source file
                        sourceStream.Read(chunk, 0, chunk.Length);

                        int offset = 0;
                        bool success = false;
                        while (!success)
                        {
                            try
                            {
                                // Requires .Net 4.5
                                request = System.Net.WebRequest.Create(FixIPv6Address(destination));
                                request.Proxy = null;

                                // Method and Content Type are set for HTTP POST Web API
                                request.Method = "POST";
                                request.ContentType = "application/x-www-form-urlencoded";

                                // Combine the username and password in the format "username:password"
                                string credentials = userName + ":" + MatroxCommon.GetString(password);

                                // Convert the credentials to ASCII encoding
                                byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(credentials);

                                // Convert the Base64-encoded data to a Base64 string
                                string base64Credentials = Convert.ToBase64String(asciiBytes);

                                request.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", base64Credentials);

                                using (Stream stream = new MemoryStream(chunk))
                                {
                                    request.UploadFile(stream, file.Name);
                                }

                                ((HttpWebResponse)request.GetResponse()).Close();

                                success = true;
                            }
                            catch (Exception e)
                            {
                                Log.Error("SendFileHttpChunks requestStream.Write() threw exception", e);
                                proceed = false;
                            }
                            while (!proceed)
                            {
                                count++;

                                try
                                {
                                    request.Abort();

                                    string serviceResponseString = 
                                        WebServiceGet("https://" + Address + "/api/updater/fileSize/" + file.Name, null, null, false, null, 15000);
                                    long size = 0;
                                    if (!serviceResponseString.Contains("File does not exist"))
                                    {
                                        size = long.Parse(serviceResponseString);
                                    }
                                    // Example: a remote size of 12,582,912 with 8 MB chunks gives
                                    // offset 4,194,304. The resend then covers only the last
                                    // 4,194,304 bytes of the second chunk.
                                    offset = (int)(size % chunkSize);
                                    chunkLength = (int)(bytesCopied + chunkSize > totalFileBytes ? totalFileBytes - bytesCopied : chunkSize) - offset;
                                    sourceStream.Position = size;
                                    chunk = new byte[chunkLength];
                                    sourceStream.Read(chunk, 0, chunk.Length);
                                    proceed = true;
                                    count = 0;

                                }
                                catch (Exception e)
                                {
                                    Log.Error("SendFileHttpChunks access retry threw exception", e);
                                    if (count >= 5)
                                    {
                                        return false;
                                    }
                                }
                            }

                        }

                        bytesCopied = sourceStream.Position;
                    } while (bytesCopied < totalFileBytes);

                    bool attempToGetResponse = false;
                    while (!attempToGetResponse)
                    {
                        try
                        {
                            // The response of the last chunk request is read again to confirm
                            // completion. If that throws, matching remote and local sizes are
                            // accepted as proof.
                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                            attempToGetResponse = true;
                        }
                        catch (Exception e2)
                        {
                            Log.Error("SendFileHttpChunks GetResponse threw exception", e2);
                            Thread.Sleep(1000);
                            try
                            {
                                string serviceResponseString = WebServiceGet("https://" + Address + "/api/updater/fileSize/" + file.Name);
                                long size = long.Parse(serviceResponseString);
                                if (size == totalFileBytes)
                                {
                                    attempToGetResponse = true;
                                }
                            }
                            catch (Exception eSizeCheck)
                            {
                                Log.Error("SendFileHttpChunks  WebServiceGet(fileSize) threw exception", eSizeCheck);
                                sourceStream.Close();
                                return false;
                            }
                        }
                    }

                    // Close source file
                    try
                    {
                        sourceStream.Close();
                    }
                    catch (Exception e)
                    {
                        Log.Error("SendFileHttpChunks sourceStream.Close threw exception", e);
                        break;
                    }

                    bCopied = true;
                }
            }

            Log.Debug($"SendFileHttpChunks completed.");

            return bCopied;
        }

        /// <summary>
        /// Shared GET helper. It brackets an IPv6 host (stripping the given port first), sets JSON
        /// accept and content headers, and adds Bearer auth when isDomain or Basic auth when
        /// userName is set. It returns the body as text. Any failure, including HTTP error codes
        /// and timeouts, is logged and returns an empty string, which is what callers test for no
        /// answer.
        /// </summary>
        private static string WebServiceGet(string uri, string userName = null, string password = null, bool isDomain = false, string token = null, int timeoutMS = 100000, string port = "")
        {
            Log.Debug($"Starting WebServiceGet with uri={uri}");
            string responseString = string.Empty;
            if (!string.IsNullOrEmpty(uri))
            {
                uri = FixIPv6Address(uri, false, port);
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.CreateHttp(uri);
                try
                {
                    httpWebRequest.Timeout = timeoutMS;
                    httpWebRequest.Proxy = null;
                    httpWebRequest.Accept = "application/json";
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "GET";

                    // isDomain takes precedence: the token is sent even if a user name is also
                    // given, and a null token still produces a Bearer header.
                    if (isDomain)
                    {
                        httpWebRequest.Headers[HttpRequestHeader.Authorization] = String.Format("Bearer {0}", token);
                    }
                    else if(!string.IsNullOrWhiteSpace(userName))
                    {
                        string userPass = null;

                        userPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + Matrox.MatroxCommon.GetString(password)));
                        httpWebRequest.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", userPass);
                    }

                    System.Net.ServicePointManager.ServerCertificateValidationCallback += 
                        (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    using (WebResponse httpWebResponse = httpWebRequest.GetResponse())
                    {
                        if (httpWebResponse != null)
                        {
                            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                            {
                                responseString = streamReader.ReadToEnd();
                                streamReader.Close();
                            }
                            httpWebResponse.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Debug("WebServiceGet threw an exception: " + e.ToString());
                }
                try
                {
                    // Aborting after the response has been read releases the underlying connection
                    // even when the request failed part way.
                    httpWebRequest.Abort();
                }
                catch (Exception e)
                {
                    Log.Debug("WebServiceGet abort threw an exception: " + e.ToString());
                }
            }
            return responseString;
        }

        /// <summary>
        /// Shared POST helper. The message is ASCII-encoded, so non-ASCII characters are sent as
        /// '?'. Basic auth uses either the stored or the default credentials. On success it records
        /// the server certificate details and returns the body. Failures return an empty string.
        /// </summary>
        private string WebServicePost(string uri, string message, bool authenticate, bool bUseDefaultAdmin = false)
        {
            Log.Debug($"Starting WebServicePost with uri={uri}");
            string retVal = string.Empty;
            bool bRetryOnAuthenticationFailed = false;
            int nRetryCounter = 0;

            if (authenticate && !bUseDefaultAdmin)
            {
                // Retries on HTTP 401 apply only to user names containing '@' and not to the
                // default admin. userName must not be null when authenticate is true, since
                // Contains is called outside any try.
                bRetryOnAuthenticationFailed = userName.Contains("@");
            }

            if (!string.IsNullOrEmpty(uri))
            {
                uri = WebUpdaterClient.FixIPv6Address(uri);
                bool bRetry = false;
                do
                {
                    bRetry = false;
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                    try
                    {
                        httpWebRequest.Proxy = null;
                        httpWebRequest.Accept = "application/json";
                        httpWebRequest.ContentType = "application/json";
                        httpWebRequest.Method = "POST";

                        if (authenticate)
                        {
                            string userPass = null;
                            if (bUseDefaultAdmin)
                            {
                                userPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(defaultUserName + ":" + Matrox.MatroxCommon.GetString(defaultPassword)));
                            }
                            else
                            {
                                userPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + Matrox.MatroxCommon.GetString(password)));
                            }

                            httpWebRequest.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", userPass);
                        }

                        System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                            (sender, certificate, chain, sslPolicyErrors) => { return true; };

                        ASCIIEncoding encoding = new ASCIIEncoding();
                        byte[] postData = encoding.GetBytes(message);
                        httpWebRequest.ContentLength = postData.Length;
                        using (Stream requestStream = httpWebRequest.GetRequestStream())
                        {
                            requestStream.Write(postData, 0, postData.Length);
                            requestStream.Close();
                        }

                        using (WebResponse httpWebResponse = httpWebRequest.GetResponse())
                        {
                            if (httpWebResponse != null)
                            {
                                try
                                {
                                    // Certificate parsing runs inside its own try, so a
                                    // certificate without an O= component only skips these fields
                                    // and the body is still read.
                                    X509Certificate2 x509Cert = new X509Certificate2(httpWebRequest.ServicePoint.Certificate);
                                    X509Chain chn = X509Chain.Create();
                                    chn.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                                    chn.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                                    chn.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;

                                    if (x509Cert != null)
                                    {
                                        string expirationDate = x509Cert.GetExpirationDateString();
                                        certificateExpirationDate = DateTime.Parse(expirationDate);
                                        // Takes the organization value after "O=" up to the next
                                        // ", ". Example: subject "CN=unit, O=Alpha, C=CA" gives
                                        // "Alpha"; an issuer with "O=Beta" makes certificateSigned
                                        // true.
                                        string subject = x509Cert.Subject.Split(new string[] { "O=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries)[0];
                                        string issuer = x509Cert.Issuer.Split(new string[] { "O=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries)[0];
                                        this.certificateSigned = subject != issuer;
                                        if (x509Chain == null)
                                        {
                                            chn.Build(x509Cert);
                                            x509Chain = chn;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Debug("WebServicePost threw an exception while attempting to read the certificate: " + e.ToString());
                                }

                                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                                {
                                    retVal = streamReader.ReadToEnd();
                                    streamReader.Close();
                                }
                                httpWebResponse.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Debug("WebServicePost threw an exception: " + e.ToString());
                        // A 401 is recognised by "(401)" in the exception text. Up to 3 extra
                        // attempts are made with a 100 ms pause; after that the empty result is
                        // returned.
                        if (e.ToString().Contains("(401)") & bRetryOnAuthenticationFailed)
                        {
                            if (nRetryCounter < 3)
                            {
                                nRetryCounter += 1;
                                Thread.Sleep(100);
                                bRetry = true;
                            }
                        }

                    }
                    try
                    {
                        httpWebRequest.Abort();
                    }
                    catch (Exception e)
                    {
                        Log.Debug("WebServicePost abort threw an exception: " + e.ToString());
                    }
                } while (bRetry);
            }
            return retVal;
        }

        /// <summary>
        /// Same pattern as WebServiceGet for DELETE requests, with a fixed 15-second timeout and
        /// the same choice of stored or default credentials. There is no retry on 401. Failures
        /// return an empty string.
        /// </summary>
        private string WebServiceDelete(string uri, bool authenticate, bool bUseDefaultAdmin = false)
        {
            Log.Debug($"Starting WebServiceDelete with uri={uri}");
            string responseString = string.Empty;
            if (!string.IsNullOrEmpty(uri))
            {
                uri = WebUpdaterClient.FixIPv6Address(uri);
                
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                try
                {
                    httpWebRequest.Proxy = null;
                    httpWebRequest.Accept = "application/json";
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "DELETE";
                    httpWebRequest.Timeout = 15000;
                    if (authenticate)
                    {
                        string userPass = null;
                        if(bUseDefaultAdmin)
                        {
                            userPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(defaultUserName + ":" + Matrox.MatroxCommon.GetString(defaultPassword)));
                        }
                        else
                        {
                            userPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + Matrox.MatroxCommon.GetString(password)));
                        }
                        
                        httpWebRequest.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", userPass);
                    }

                    System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                        (sender, certificate, chain, sslPolicyErrors) => { return true; };

                    using (WebResponse httpWebResponse = httpWebRequest.GetResponse())
                    {
                        if (httpWebResponse != null)
                        {
                            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                            {
                                responseString = streamReader.ReadToEnd();
                                streamReader.Close();
                            }
                            httpWebResponse.Close();
                        }
                    }
				}
                catch (Exception e)
                {
                    Log.Debug("WebServiceDelete threw an exception: " + e.ToString());
                }
				try
                {
                    httpWebRequest.Abort();
                }
				catch (Exception e)
                {
                    Log.Debug("WebServiceDelete abort threw an exception: " + e.ToString());
                }
            }
            return responseString;
        }

        /// <summary>
        /// A text splitter, not a JSON parser: it splits on braces and commas and keeps each piece
        /// that contains a colon as name and value. Nested objects are flattened, so a key is found
        /// at any depth. Array elements and values containing commas are split apart. An empty
        /// reply gives an empty list. An exception stops parsing and returns the pairs collected so
        /// far.
        /// </summary>
        private static List<NameValuePair> GetItemListFromResponseString(string response)
        {
            var itemPairList = response.Split(new string[] { "{", "}", "," }, StringSplitOptions.RemoveEmptyEntries);

            List<NameValuePair> itemList = new List<NameValuePair>();
            try
            {
                foreach (string itemPair in itemPairList)
                {
                    if(itemPair.Contains(":") == true)
                    {
                        string[] valuePair = itemPair.Split(':');
                        //valuePair[1] contains the value
                        //but the value can contain ':'(colons) included in it(like when requesting /api/updater/md5 or transfer commands)

                        string ValuesString = valuePair[1];
                        
                        // Colons after the first belong to the value. Example: "SessionID":"a:b"
                        // splits into "SessionID", "a and b", which is rejoined to "a:b" before
                        // the quotes are removed.
                        if (valuePair.Length > 2)
                        {
                            for (int valueIndex = 2; valueIndex < valuePair.Length; valueIndex++)
                            {
                                ValuesString = ValuesString + ":" + valuePair[valueIndex];
                            }
                        }
                        itemList.Add(new NameValuePair(RemoveQuotes(valuePair[0]), RemoveQuotes(ValuesString)));
                    }
                }
            }
            catch (Exception)
            {
            }
            return itemList;
        }

        /// <summary>
        /// Drops the first and last character when the text starts with a double quote, assuming a
        /// matching closing quote. Example: "OK" becomes OK. Text with leading spaces keeps its
        /// quotes, and a lone quote makes Substring throw, which ends the caller's parse.
        /// </summary>
        private static string RemoveQuotes(string item)
        {
            string retVal = null;
            if (item.StartsWith("\""))
            {
                retVal = item.Substring(1, item.Length - 2);
            }
            else
            {
                retVal = item;
            }
            return retVal;
        }
    }
}
