/*
 * Builds and exposes the single entry object of the SV2 client library, which wires per-URN
 * factories and shared controllers into an Autofac container on first use. The private constructor
 * registers factories that pick a contact client, REST client or context retriever from the named
 * "urn" parameter. It also registers one UnitsMonitor and one controller per unit family, then
 * publishes the container through IoCContainer.Initialize. Every other member resolves from
 * IoCContainer.Instance, so each depends on Instance having run the constructor first. Credential
 * setters push values into the shared controllers and then ask the monitor to refresh user roles,
 * while Dispose tears everything down and clears the singleton.
 */
using Autofac;
using Autofac.Core;
using PELVELIN.SSDP;
using Garvevik.Types;
using SV2Client.Internal;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SV2Client
{
    /// <summary>
    /// This class is where the application code connects to the UnitAccess library (.NET api)
    /// This class is a singleton.
    /// The entry point of the SV2 .NET API is:
    ///     SV2Client.UnitAccess.Instance
    /// </summary>
    public sealed class UnitAccess : IDisposable
    {
        /// <summary>
        /// Guards creation in Instance and teardown in Dispose, so both see one consistent
        /// singleton.
        /// </summary>
        private static object singletonLock = new object();
        private static UnitAccess instance = null;

        /// <summary>
        /// True until the first StartMonitoringAsync call on this object; a new singleton built
        /// after Dispose starts over with activation.
        /// </summary>
        private bool backgroundMonitoringFirstStart = true;

        /// <summary>
        /// Stays null when VideoModeList1.xml is not beside the assembly. GarvevikVideoParameters
        /// then returns an empty collection.
        /// </summary>
        private FixedVideoModeList<VideoParameters> garvevik1ModeList = null;

        /// <summary>
        /// Read by the IRestWebServiceClient factory each time a client is resolved, and passed to
        /// the client constructor as is, null included.
        /// </summary>
        public IWebProxy Proxy { get; set; } = null;


        /// <summary>
        /// Private constructor
        /// </summary>
        private UnitAccess()
        {
            // Ensure Linux has .NET's SSL initialized
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Runs only on macOS and Linux, before the container below can build any REST
                // client.
                RestWebServiceClientBase.RegisterValidator();
            }

            ContainerBuilder builder = new ContainerBuilder();

            builder
                .Register<IUnitFirstContactClient>((componentContext, parameterList) =>
                {
                    // The client is chosen by the named "urn" parameter; SV2 and SV2Dec share the
                    // unicast SSDP client, and any other URN yields null from the delegate. None
                    // of these factory registrations use SingleInstance, so under Autofac's
                    // default lifetime each resolve builds a new object.
                    switch (parameterList.Named<string>("urn"))
                    {
                        case UnitURN.SV2:
                        case UnitURN.SV2Dec:
                            return new Internal.UnicastSsdpUnitContactClient();
                        case UnitURN.Garvevik1:
                            return new Internal.GarvevikFirstContactClient();
                        case UnitURN.ZenreRaEn:
                            return new Internal.ZenreraFirstContactClient();
                        default:
                            return null;
                    }
                })
                ;

            // Mirrors the first-contact mapping: the Garvevik1 and ZenreRaEn first-contact classes
            // also serve as their regular contact clients.
            builder
                .Register<IUnitContactClient>((componentContext, parameterList) =>
                {
                    switch (parameterList.Named<string>("urn"))
                    {
                        case UnitURN.SV2:
                        case UnitURN.SV2Dec:
                            return new UnicastSsdpUnitContactClient();
                        case UnitURN.Garvevik1:
                            return new GarvevikFirstContactClient();
                        case UnitURN.ZenreRaEn:
                            return new Internal.ZenreraFirstContactClient();
                        default:
                            return null;
                    }
                });

            // The client is built against uri.Primary with the Proxy value at resolve time, so a
            // later Proxy change affects only clients resolved afterwards. Garvevik1 uses protobuf
            // and the other units use JSON.
            builder
                .Register<IRestWebServiceClient>((componentContext, parameterList) =>
                {
                    var urn = parameterList.Named<string>("urn");
                    var uri = parameterList.Named<UnitUri>("uri");
                    switch (urn)
                    {
                        case UnitURN.SV2:
                        case UnitURN.SV2Dec:
                        case UnitURN.ZenreRaEn:
                            return new RestWebServiceClientServiceJson(uri.Primary, this.Proxy);
                        case UnitURN.Garvevik1:
                            return new RestWebServiceClientServiceProtobuf(uri.Primary, this.Proxy);
                        default:
                            return null;
                    }
                });

            // Each URN needs different named parameters: Garvevik1 needs "client", while SV2, SV2Dec
            // and ZenreRaEn need "uri". All of them need "uuid".
            builder
                .Register<IContextRetriever>((componentContext, parameterList) =>
                {
                    var urn = parameterList.Named<string>("urn");
                    var uuid = parameterList.Named<string>("uuid");
                    switch (urn)
                    {
                        case UnitURN.SV2:
                            {
                                var uri = parameterList.Named<UnitUri>("uri");
                                return new SV2ContextRetriever(uuid, uri);
                            }
                        case UnitURN.Garvevik1:
                            {
                                var client = parameterList.Named<IRestWebServiceClient>("client");
                                return new GarvevikContextRetriever(uuid, client);
                            }
                        case UnitURN.SV2Dec:
                            {
                                var uri = parameterList.Named<UnitUri>("uri");
                                return new SV2DecContextRetriever(uuid, uri);
                            }
                        case UnitURN.ZenreRaEn:
                            {
                                var uri = parameterList.Named<UnitUri>("uri");
                                return new ZenreraEncContextRetriever(uuid, uri);
                            }
                        default:
                            return null;
                    }
                });

            // One monitor object is both registered as an instance and captured by UnitsMonitor,
            // so the container and the units monitor share it.
            var contextMonitor = new ContextAndPresenceMonitor();

            builder
                .RegisterInstance(contextMonitor);

            builder
                .Register(c => new UnitsMonitor(contextMonitor))
                .SingleInstance();

            // The controllers are SingleInstance and all take the same UnitsMonitor, so
            // credentials and passwords set through this class stay on the one controller that
            // every later resolve returns.
            builder
                .Register(c => new SV2Controller(c.Resolve<UnitsMonitor>()))
                .SingleInstance();
            
            builder
                .Register(c => new SV2DecController(c.Resolve<UnitsMonitor>()))
                .SingleInstance();

            builder
                .Register(c => new GarvevikController(c.Resolve<UnitsMonitor>()))
                .SingleInstance();

            builder
                .Register(c => new ZenreraController(c.Resolve<UnitsMonitor>()))
                .SingleInstance();

            // Discovery covers every URN in UnitURN.SupportedURNs and stays idle until
            // StartMonitoringAsync activates it.
            builder
                .RegisterInstance((IBackgroundUnitDiscoveryProvider)new UnitDiscoveryProvider(UnitURN.SupportedURNs));

            var container = builder.Build();
            // From here IoCContainer.Instance resolves from this container; the properties and
            // methods below rely on it.
            IoCContainer.Initialize(container);

            // Looks for the mode list in the directory of the executing assembly, not in the
            // working directory.
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string fn1 = System.IO.Path.Combine(path, "VideoModeList1.xml");
            if (File.Exists(fn1))
            {
                garvevik1ModeList = new FixedVideoModeList<VideoParameters>(fn1);
            }

        }

        public static UnitAccess Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the singleton exists,
                // and the inner test keeps two threads that both saw null from building two
                // containers.
                if (UnitAccess.instance == null)
                {
                    lock (UnitAccess.singletonLock)
                    {
                        if (UnitAccess.instance == null)
                        {
                            UnitAccess.instance = new UnitAccess();
                        }
                    }
                }
                return UnitAccess.instance;
            }
        }

        /// <summary>
        /// Resolves the shared UnitsMonitor, so the same object comes back on every call until
        /// Dispose drops the container.
        /// </summary>
        public IUnitsMonitor Monitor
        {
            get
            {
                return IoCContainer.Instance.Resolve<UnitsMonitor>();
            }
        }

        public SV2.Types.Credentials SV2Credentials
        {
            set
            {
                // JSON clients are disposed before the new credentials reach the SV2 and SV2Dec
                // controllers, and the role refresh runs last so it sees the new credentials.
                RestWebServiceClientServiceJson.DisposeClients();
                IoCContainer.Instance.Resolve<SV2Controller>().Credentials = value;
                IoCContainer.Instance.Resolve<SV2DecController>().Credentials = value;
                IoCContainer.Instance.Resolve<UnitsMonitor>().UpdateUserRoleForAllUnits();
            }
        }

        public string SV2Password
        {
            set
            {
                // Same order as SV2Credentials, but without disposing JSON clients.
                IoCContainer.Instance.Resolve<SV2Controller>().Password = value;
                IoCContainer.Instance.Resolve<SV2DecController>().Password = value;
                IoCContainer.Instance.Resolve<UnitsMonitor>().UpdateUserRoleForAllUnits();
            }
        }

        public string GarvevikPassword
        {
            set
            {
                IoCContainer.Instance.Resolve<GarvevikController>().Password = value;
                IoCContainer.Instance.Resolve<UnitsMonitor>().UpdateUserRoleForAllUnits();
            }
        }

        public GarvevikController GarvevikController
        {
            get
            {
                return IoCContainer.Instance.Resolve<GarvevikController>();
            }
        }

        public SV2Controller SV2Controller
        {
            get
            {
                return IoCContainer.Instance.Resolve<SV2Controller>();
            }
        }

        public SV2DecController SV2DecController
        {
            get
            {
                return IoCContainer.Instance.Resolve<SV2DecController>();
            }
        }

        public ZenreraController ZenreRaController
        {
            get
            {
                return IoCContainer.Instance.Resolve<ZenreraController>();
            }
        }

        public string MaeveXvUsername
        {
            set
            {
                // Only stores the name and refreshes no roles, so setting MaeveXvPassword
                // afterwards is what makes UpdateUserRoleForAllUnits see both values.
                IoCContainer.Instance.Resolve<ZenreraController>().FixedUserName = value;
            }
        }

        public string MaeveXvPassword
        {
            set
            {
                IoCContainer.Instance.Resolve<ZenreraController>().Password = value;
                IoCContainer.Instance.Resolve<UnitsMonitor>().UpdateUserRoleForAllUnits();
            }
        }

        /// <summary>
        /// Returns the modes loaded at construction, or a new empty read-only collection on each
        /// call when the XML file was absent.
        /// </summary>
        public ReadOnlyCollection<VideoParameters> GarvevikVideoParameters
        {
            get
            {
                if (garvevik1ModeList != null)
                {
                    return garvevik1ModeList.VideoModes;
                }
                else
                    return new ReadOnlyCollection<VideoParameters>(new VideoParameters[] { });
            }
        }

        public async Task StartMonitoringAsync(CancellationToken cancellationToken)
        {
            var discovery = IoCContainer.Instance.Resolve<IBackgroundUnitDiscoveryProvider>();
            var monitor = IoCContainer.Instance.Resolve<UnitsMonitor>();

            // The first call activates SSDP background discovery feeding
            // monitor.DiscoveryProgress, and every later call resumes the units monitor instead,
            // so a Stop then Start pair resumes monitoring without activating discovery again. The
            // cancellation token is not used on the first call.
            if (backgroundMonitoringFirstStart)
            {
                discovery.ActivateBackgroundMonitoring(monitor.DiscoveryProgress);
                backgroundMonitoringFirstStart = false;
                // Completes at once; the first-start branch does no real asynchronous work.
                await Task.Delay(0);
            }
            else
            {
                await monitor.ResumeMonitoringAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public async Task StopMonitoringAsync(CancellationToken cancelToken)
        {
            // Only the units monitor is suspended; background discovery activated by
            // StartMonitoringAsync stays active.
            var monitor = IoCContainer.Instance.Resolve<UnitsMonitor>();
            await monitor.SuspendMonitoringAsync(cancelToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<int> ScanAddressRangeAsync(IPV4AddressRange addressRange, CancellationToken cancellationToken, TimeSpan unitContactMaxWait, int maxConcurrentContactAttempts, IProgress<UnitDiscoveryEntry> discoveryProgress, IProgress<UnitIPProgressInfo> scanProgress)
        {
            var monitor = IoCContainer.Instance.Resolve<UnitsMonitor>();
            // Each unit found by the scan is reported first to the monitor and then to the
            // caller's progress, if one was given. Progress<T> runs this callback on the
            // SynchronizationContext captured when it is constructed, if there is one.
            Progress<UnitDiscoveryEntry> disco = new Progress<UnitDiscoveryEntry>(unit =>
            {
                monitor?.DiscoveryProgress?.Report(unit); // Updates unit's cache entry
                discoveryProgress?.Report(unit); // Alert our caller that there is a new unit to the party
            });

            // Scans for every supported URN and returns the scanner's integer result unchanged.
            return await Internal.AddressRangeScanner.ScanAsync(UnitURN.SupportedURNs, addressRange, cancellationToken, unitContactMaxWait, maxConcurrentContactAttempts, disco, scanProgress).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Cleanup management for an object after use.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the background discovery and the units monitor, then of the container

            if (instance != null)
            {
                // Same double check as Instance, so concurrent Dispose calls tear down only once.
                lock (singletonLock)
                {
                    if (instance != null)
                    {
                        // Discovery is disposed first, so it is deactivated before the monitor it
                        // reports to is disposed, and the container is disposed last.
                        var background = IoCContainer.Instance.Resolve<IBackgroundUnitDiscoveryProvider>() as IDisposable;
                        background?.Dispose();

                        (Monitor as IDisposable)?.Dispose();

                        IoCContainer.Dispose();
                        // Clearing the field lets a later Instance access build a fresh container,
                        // but Proxy and other values set on this object are not carried over.
                        instance = null;
                    }
                }
            }
        }
    }
}
