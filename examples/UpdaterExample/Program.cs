// Example of the firmware updater client: WebUpdaterClient against a unit's updater service.
// Usage: UpdaterExample ADDRESS USER PASSWORD (README: against the updater stand-in of stubs/units).
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Matrox;
using SolvitraPanopto.Configure;
using Sv2Updater;

if (args.Length < 3)
{
    Console.WriteLine("Usage: UpdaterExample ADDRESS USER PASSWORD");
    return 1;
}
string address = args[0], user = args[1];
// WebUpdaterClient takes passwords in their "secure string" (Base64) form.
string password = MatroxCommon.GetSecureString(args[2]);
Console.WriteLine($"Password handed over in its secure-string form ({password.Length} characters), read back the same: {MatroxCommon.GetString(password) == args[2]}");
string packageFolder = Path.Combine(AppContext.BaseDirectory, "package") + Path.DirectorySeparatorChar;
string otherProductFolder = Path.Combine(AppContext.BaseDirectory, "otherproduct") + Path.DirectorySeparatorChar;

// Contact: versions, device information, the package manifest matched
WebUpdaterClient client = new WebUpdaterClient(address, user, password, packageFolder);
Show(client);

// A harmless mistake: a wrong password
WebUpdaterClient wrongPassword = new WebUpdaterClient(address, user, MatroxCommon.GetSecureString("not-the-password"), packageFolder);
Console.WriteLine($"Wrong password: {wrongPassword.DeviceStatus}");

// Lock, copy over HTTP, then (after a reset that drops the received files) over FTP and update
Console.WriteLine($"Lock: {client.Lock()}");
Console.WriteLine($"Copy over HTTP: {client.CopyPackage(false, true)}");
foreach (string file in new[] { "contents.json", "firmware.bin", "webui.bin" })
{
    Console.WriteLine($"  on the unit: {file} {client.GetFileSize(file)} bytes, MD5 {client.GetFileMd5(file)}");
}
Console.WriteLine($"Reset: {client.Reset()}, lock: {client.Lock()}");
Console.WriteLine($"Copy over FTP and update: {client.StartUpdateProcess(0)}, status {client.DeviceStatus}");
Show(new WebUpdaterClient(address, user, password, packageFolder));

// Reboot modes, Panopto configuration, SSD format (in maintenance mode)
client.RebootIntoMaintenanceMode();
Console.WriteLine($"Rebooted into maintenance mode: boot path {client.GetBootPath()}");
PanoptoConfiguration panopto = new PanoptoConfiguration { ServerUrl = "https://panopto.example", RecorderName = "Room 101", UserName = "recorder" };
Console.WriteLine($"Panopto configuration set: {client.SetPanoptoConfiguration(panopto)}");
Console.WriteLine($"Panopto configuration read: {client.GetPanoptoConfiguration(out PanoptoConfiguration read)} {read?.Serialize()}");
Console.WriteLine($"Format SSD: {client.FormatSsdDrive()}, then boot path {client.GetBootPath()} (standard mode)");
Console.WriteLine($"Forced reboot came back: {client.ForceReboot()}");

// Time, network, Docker
Console.WriteLine($"Set time: {client.SetTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))}");
Console.WriteLine($"Static IPv4 on eth1: {client.SetNetworkIPv4Static("eth1", "198.51.100.30", "255.255.255.0", "198.51.100.1", "198.51.100.1")}");
foreach (DeviceNetworkInterface networkInterface in WebUpdaterClient.GetNetworkInterfaces(address))
{
    Console.WriteLine($"  {networkInterface.InterfaceName}: {(networkInterface.Dhcp ? "DHCP" : "static")} {networkInterface.IPAddress}/{networkInterface.Netmask} gateway {networkInterface.Gateway}");
}
SV2.WebServiceModel.DockerStatusResponse docker = client.GetDockerStatus();
Console.WriteLine($"Docker: {docker.Status}, {docker.InstalledDockerList?.Length ?? 0} installed");

// The unit's log, then unlock
Console.WriteLine("Log:");
foreach (string line in client.GetLog())
{
    Console.WriteLine("  " + line);
}
Console.WriteLine($"Unlock: {client.Unlock()}");

// Another harmless mistake: a manifest for another product (the manifest read is kept until cleared)
WebUpdaterClient.ClearList();
WebUpdaterClient otherProduct = new WebUpdaterClient(address, user, password, otherProductFolder);
Console.WriteLine($"Manifest of another product: supported {otherProduct.SupportedProduct}, {otherProduct.DeviceStatus}");
WebUpdaterClient.ClearList();

// 006 helpers: a layout file check, and a server certificate checked against the CA that signed it
string folder = Directory.CreateTempSubdirectory("updater-example-").FullName;
string layout = Path.Combine(folder, "screen.layout");
File.WriteAllText(layout, "{\"Windows\": [{\"Input\": 1, \"X\": 0, \"Y\": 0, \"Width\": 1920, \"Height\": 1080}]}");
Console.WriteLine($"Layout file {Path.GetFileName(layout)} correct: {MatroxCommon.CheckIfCorrectLayoutFile(layout)}");
(string caFile, string certificateFile) = CreateCertificates(folder);
Console.WriteLine($"Server certificate signed by the given CA: {MatroxCommon.ValidateCertificateUsingClientProvidedSigningCA(certificateFile, SslPolicyErrors.None, caFile)}");
Directory.Delete(folder, true);
return 0;

static void Show(WebUpdaterClient client)
{
    Console.WriteLine($"Updater service {client.Address}: version {client.WebServiceVersion.CurrentVersion} (minimum supported {client.WebServiceVersion.MinimumSupportedVersion})");
    Console.WriteLine($"  {client.ProductName} by {client.Manufacturer}, serial {client.SerialNumber}, PCB {client.PcbNumber} ({client.SubsysID}), hardware version {client.HardwareVersion}, firmware {client.Version}");
    Console.WriteLine($"  Package supported: {client.SupportedProduct}, status {client.DeviceStatus}");
}

static (string, string) CreateCertificates(string folder)
{
    using RSA caKey = RSA.Create(2048), key = RSA.Create(2048);
    CertificateRequest caRequest = new CertificateRequest("CN=Example CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
    caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
    using X509Certificate2 ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    CertificateRequest request = new CertificateRequest("CN=unit.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
    using X509Certificate2 certificate = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), new byte[] { 1, 2, 3, 4 });
    string caFile = Path.Combine(folder, "ca.cer"), certificateFile = Path.Combine(folder, "unit.cer");
    File.WriteAllBytes(caFile, ca.Export(X509ContentType.Cert));
    File.WriteAllBytes(certificateFile, certificate.Export(X509ContentType.Cert));
    return (caFile, certificateFile);
}
