/*
 * Adapts the SSDP discovery provider to IBackgroundUnitDiscoveryProvider: once activated, each
 * device update becomes a UnitDiscoveryEntry of chosen addresses reported through the given
 * progress. Activation and deactivation are each guarded by a flag, and disposal deactivates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SV2Client
{
    internal sealed class UnitDiscoveryProvider : IBackgroundUnitDiscoveryProvider
    {
        private readonly PELVELIN.SSDP.UnitDiscoveryProvider ssdpProvider;
        private IProgress<UnitDiscoveryEntry> progress = null;

        private bool disposedValue = false; // To detect redundant calls
        private bool backgroundMonitoringActivated = false;

        public UnitDiscoveryProvider(IEnumerable<string> urns)
        {
            ssdpProvider = new PELVELIN.SSDP.UnitDiscoveryProvider(urns);
        }

        ~UnitDiscoveryProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void ActivateBackgroundMonitoring(IProgress<UnitDiscoveryEntry> progress)
        {
            if (progress == null)
            {
                throw new ArgumentNullException("progress");
            }

            // Repeat activations are ignored, so the first progress passed stays in use until
            // deactivation.
            if (!backgroundMonitoringActivated)
            {
                this.progress = progress;
                ssdpProvider.Start();
                ssdpProvider.OnDeviceUpdatedEvent += DeviceAdded;
                backgroundMonitoringActivated = true;
            }
        }

        public void DeactivateBackgroundMonitoring()
        {
            if (backgroundMonitoringActivated)
            {
                ssdpProvider.OnDeviceUpdatedEvent -= DeviceAdded;
                ssdpProvider.Stop();
                backgroundMonitoringActivated = false;
            }
        }

        private void DeviceAdded(PELVELIN.SSDP.Device upnpDevice)
        {
            if (upnpDevice?.Uuid != null)
            {
                IEnumerable<IPAddress> addresses = upnpDevice.ListOfAddressAndAge
                    .Where(kvp => kvp.Item2 <= 30).Select(kvp => kvp.Item1); // Only first IPv4 and not too-old IPv6 addresses
                var filtered = new List<IPAddress>();
                filtered.AddRange(addresses.Where(p => p.AddressFamily == AddressFamily.InterNetwork).Take(1));
                filtered.AddRange(addresses.Where(p => p.AddressFamily == AddressFamily.InterNetworkV6).Where(p => !p.IsIPv6LinkLocal)); // all but link-local addresses
                if (filtered.Any())
                {
                    var list = filtered.Select(p => new UriBuilder(upnpDevice.Uri) { Scheme = "https", Host = p.ToString(), Path = string.Empty, Port = 443 }.Uri);
                    var unitUri = new UnitUri(list.First());
                    foreach (Uri uri in list.Skip(1))
                    {
                        unitUri.AddUri(uri);
                    }

                    if (upnpDevice.Urn == UnitURN.ZenreRaEn)
                    {
                        // ZenreRaEn also keeps the plain HTTP location on its own port.
                        var uri = new UriBuilder(upnpDevice.Uri) { Scheme = "http", Host = upnpDevice.Uri.Host, Path = string.Empty, Port = upnpDevice.Uri.Port }.Uri;
                        unitUri.AddUri(uri);

                        // We filter the Uris, only keep those of the same IP family as the root discoveryResponse.LOCATION.
                        // If IPv4 was not available, only get IPv6 and visa-versa.
                        var filteredList = unitUri.Uris.Where(uri => uri.HostNameType == upnpDevice.Uri.HostNameType).ToList();

                        unitUri = new UnitUri();
                        filteredList.ForEach(uri => unitUri.AddUri(uri));
                    }

                    progress?.Report(new UnitDiscoveryEntry(upnpDevice.Urn, upnpDevice.Uuid, unitUri));
                }
            }
        }

        // This code added to correctly implement the disposable pattern.
        private void Dispose(bool disposing)
        {
            // The finalizer path only marks the object disposed; deactivation happens only through
            // the public Dispose.
            if (!disposedValue)
            {
                if (disposing)
                {
                    DeactivateBackgroundMonitoring();
                }

                disposedValue = true;
            }
        }

    }
}
