// Example of the PC client library: UnitAccess finds and monitors an SV2 encoder (the device
// program) by its address, by an address-range scan and by SSDP discovery, and shows what the
// monitor learns of it. Settings (--name value): --user and --password of the device's REST
// service, --address of the device (default 127.0.0.1), --missing an address where no unit
// answers, --range to scan ("first-last/bits"), --discovery seconds of background discovery.
using ServiceStack;
using SV2.Types;
using SV2.WebServiceModel;
using SV2Client;

var settings = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    settings[args[i].TrimStart('-')] = args[i + 1];
}
string Setting(string name, string fallback) => settings.TryGetValue(name, out var value) ? value : fallback;
var address = Setting("address", "127.0.0.1");
var user = Setting("user", "admin");
var password = Setting("password", null);
using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
var token = timeout.Token;

// The SV2 decoder, Garvevik and ZenreRa units first (UnitFamilies.cs), when their passwords are given.
await UnitFamilies.RunAsync(args);

var access = UnitAccess.Instance;
access.SV2Credentials = new Credentials { UserName = user, Password = password };
var monitor = access.Monitor;

// Each snapshot reported, unless one that shows nothing new.
var lastLines = new Dictionary<string, string>();
monitor.RegisterProgress(new Progress<UnitProgressSnapshot>(progress =>
{
    var unit = progress.Snapshot;
    var defaults = unit.DefaultSettings is Settings defaultSettings ? $"'{defaultSettings.FriendlyName}', {defaultSettings.Pipeline?.Modules?.Count ?? 0} modules" : "none";
    var line = $"{unit.Uuid} at {unit.UnitUri.Primary}: name '{unit.LastKnownFriendlyName}', present {unit.IsPresent}, {unit.Responsiveness}, "
        + $"privileges [{unit.UserPrivileges?.ToString() ?? "none"}], capabilities {unit.Capabilities}, default settings {defaults}";
    lock (lastLines)
    {
        if (progress.ProgressType == UnitSnapshotProgressType.UnitAdded || progress.ProgressType == UnitSnapshotProgressType.UnitRemoved
            || !lastLines.TryGetValue(unit.Uuid, out var last) || last != line)
        {
            Console.WriteLine($"  {progress.ProgressType,-20} {line}");
        }
        lastLines[unit.Uuid] = line;
    }
}));

async Task<UnitSnapshot> WaitForAsync(Func<UnitSnapshot, bool> condition)
{
    for (int i = 0; i < 100; i++)
    {
        var found = monitor.Units.FirstOrDefault(condition);
        if (found != null)
        {
            return found;
        }
        await Task.Delay(200, token);
    }
    return null;
}

Console.WriteLine($"Add the SV2 encoder at {address}");
var outcome = await monitor.TryAddUnitWithOutcomeAsync(UnitURN.SV2, new UnitUri("https://" + address), token);
Console.WriteLine($"  outcome: {outcome}");
var snapshot = await WaitForAsync(u => u.Responsiveness == UnitResponsiveness.Responsive && u.DefaultSettings != null);
if (snapshot == null)
{
    Console.WriteLine("  not monitored");
    return 1;
}
await Task.Delay(TimeSpan.FromSeconds(2), token);
Console.WriteLine($"  privileges: {snapshot.UserPrivileges?.ToString() ?? "none"}");

Console.WriteLine("Rename it through the device's REST service");
var client = new JsonServiceClient("https://" + address) { UserName = user, Password = password, AlwaysSendBasicAuthHeader = true };
var context = (await client.SendAsync<ContextResponse>(HttpMethods.Get, new ContextRequest().ToUrl(HttpMethods.Get), null, token)).Context;
var oldName = context.Settings.FriendlyName;
context.Settings.FriendlyName = oldName + " (renamed)";
var applied = await client.SendAsync<SetSettingsRequestResponse>(HttpMethods.Put, new SetSettingsRequest().ToUrl(HttpMethods.Put), new SetSettingsRequest { Settings = context.Settings }, token);
Console.WriteLine($"  applied: {applied.Result}");
snapshot = await WaitForAsync(u => u.LastKnownFriendlyName == context.Settings.FriendlyName);
Console.WriteLine($"  the monitor sees: '{snapshot?.LastKnownFriendlyName}'");
context.Settings.FriendlyName = oldName;
await client.SendAsync<SetSettingsRequestResponse>(HttpMethods.Put, new SetSettingsRequest().ToUrl(HttpMethods.Put), new SetSettingsRequest { Settings = context.Settings }, token);
await WaitForAsync(u => u.LastKnownFriendlyName == oldName);

var missing = Setting("missing", "127.0.0.9");
Console.WriteLine($"Add an SV2 encoder at {missing}, where none answers");
Console.WriteLine($"  outcome: {await monitor.TryAddUnitWithOutcomeAsync(UnitURN.SV2, new UnitUri("https://" + missing), token)}");

IPV4AddressRange.TryParse(Setting("range", "127.0.0.1-127.0.0.3/8"), out var range);
Console.WriteLine($"Scan {range}");
var found = await access.ScanAddressRangeAsync(range, token, TimeSpan.FromSeconds(3), 8,
    new Progress<UnitDiscoveryEntry>(entry => Console.WriteLine($"  found {entry.UnitTypeUrn} {entry.Uuid} at {entry.Uri.Primary}")),
    new Progress<UnitIPProgressInfo>(info => Console.WriteLine($"  scanned {info.IPCountScanned} of {info.IPCountToScan} {info.ScanningIp}")));
Console.WriteLine($"  units found: {found}");

Console.WriteLine($"Exclude {snapshot.Uuid}, then include it again");
await monitor.Exclusion.ExcludeUuidAsync(snapshot.Uuid, token);
Console.WriteLine($"  excluded: {string.Join(", ", monitor.Exclusion.ExcludedUuids)}; monitored units: {monitor.Units.Length}");
await monitor.Exclusion.RestoreUuidAsync(snapshot.Uuid, token);
await WaitForAsync(u => u.Uuid == snapshot.Uuid && u.IsPresent);
Console.WriteLine($"  monitored units: {monitor.Units.Length}");

var seconds = int.Parse(Setting("discovery", "15"));
Console.WriteLine($"Forget it, and discover units in the background for {seconds} s");
await monitor.RemoveUnitAsync(snapshot.Uuid, token);
await access.StartMonitoringAsync(token);
await Task.Delay(TimeSpan.FromSeconds(seconds), token);
foreach (var unit in monitor.Units)
{
    Console.WriteLine($"  discovered {unit.Urn} {unit.Uuid} at {unit.UnitUri.Primary}, name '{unit.LastKnownFriendlyName}'");
}
access.Dispose();
return 0;
