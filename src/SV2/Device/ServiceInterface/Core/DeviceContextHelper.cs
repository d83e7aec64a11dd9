/*
 * Keeps an in-process cache of a remote device's information, settings, dynamic settings,
 * statistics and log messages, and hands callers only what they have not yet seen. Each cached
 * item carries a mark that grows on every update. Callers pass back the marks and boot mark they
 * last received, and a getter returns data only when the boot mark differs or its current mark is
 * larger; otherwise it returns null. Init must run first: it subscribes to remote device events,
 * bumps the persisted boot mark, fills the cache and arms a one-shot retry timer. The statistics
 * and log event handlers then update the cache and republish a full context as JSON.
 */
namespace SV2.Device.ServiceInterface.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization.Formatters;
    using System.Threading;
    using AppAndDevice.Core;
    using ServiceStack;
    using SV2.Device.Remoting.Types.Core;
    using SV2.Device.Remoting.Utils.Core;
    using SV2.Types;
    using Utilities.Device.Core;

    /// <summary>
    /// Cache for static device information
    /// </summary>
    public class DeviceContextHelper : IDisposable
    {
        /// <summary>
        /// Delay in milliseconds before the one-shot retry timer fires, used both for the first
        /// shot and for each reschedule after a failed attach.
        /// </summary>
        private const int IncomingStatisticsTimeout = 5000;

        /// <summary>
        /// Lazily created singleton, set through Interlocked in Instance and cleared in Dispose
        /// only if it still points at the disposed object.
        /// </summary>
        private static DeviceContextHelper instance = null;

        private DateTime lastKnownInfoTime = DateTime.MinValue;
        private DateTime lastKnownSettingsTime = DateTime.MinValue;
        /// <summary>
        /// Statistics and log messages are kept in rings keyed by their marks, so the getters can
        /// ask for the entries after a caller's known mark.
        /// </summary>
        private MemoryDataRing<Statistics> statsDataRing = new MemoryDataRing<Statistics>(120);
        private MemoryDataRing<LogMessage> logsDataRing = new MemoryDataRing<LogMessage>(120);

        /// <summary>
        /// Separate locks guard the statistics ring and mark, the user account mark, and the log
        /// ring and mark; the cached tuples below are replaced whole without a lock.
        /// </summary>
        private object syncStats = new object();
        private object syncUserAccount = new object();
        private object syncLogs = new object();

        /// <summary>
        /// Each cache slot pairs the value with its mark; a null value together with a mark of zero
        /// means nothing has been loaded yet.
        /// </summary>
        private (Information, long) cachedInformation;
        private (Settings, long) cachedSettings;
        private (DynamicSettings, long) cachedDynamicSettings;
        private long statisticsMark;
        /// <summary>
        /// Starts at 1 rather than 0; nothing in this class changes it, it is only read into
        /// contexts and set through the property.
        /// </summary>
        private long userAccountMark = 1;
        private long logsMark;
        private bool initDone;
        private bool initLogsLoaded;

        private Timer statisticsReceivedTimer;
        /// <summary>
        /// Tells Detach whether handlers are currently registered, so detaching twice or before any
        /// attach does nothing.
        /// </summary>
        private bool serverEventAttached;

        private RemoteEvents serverEvents = new RemoteEvents();

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private DeviceContextHelper()
        {
            // Zero until Init loads the persisted value; LoadAndUpdateBootMark returns at least 1
            // or -1, so a caller that sends 0 always counts as having a different boot.
            this.BootMark = 0;
        }

        /// <summary>
        /// Accessor to the singleton instance.
        /// </summary>
        public static DeviceContextHelper Instance
        {
            get
            {
                // Two threads may both see null and each build an instance; CompareExchange stores
                // only the first, the other is dropped, and both return the stored one.
                if (instance == null)
                {
                    var dBSync = new DeviceContextHelper();
                    Interlocked.CompareExchange(ref instance, dBSync, null);
                }

                return instance;
            }
        }

        public long BootMark { get; private set; }

        /// <summary>
        /// Reads and writes are locked so a value set on another thread is what GenerateContext
        /// puts into the next context.
        /// </summary>
        public long UserAccountMark
        {
            get
            {
                lock (this.syncUserAccount)
                {
                    return this.userAccountMark;
                }
            }

            set
            {
                lock (this.syncUserAccount)
                {
                    this.userAccountMark = value;
                }
            }
        }

        /// <summary>
        /// Initialization, load data from device to cache.
        /// </summary>
        public void Init()
        {
            Console.WriteLine("In function Init");

            // A second call after success returns at once; if EnsureInitDone was false, initDone
            // stays false and a later call tries again.
            if (this.initDone)
            {
                return;
            }

            // A fresh GUID per call gives each Init its own port name.
            Guid newGuid = Guid.NewGuid();

            var portName = "DeviceContextHelperChannel." + newGuid.ToString();

            var props = new Dictionary<string, string>();
            props.Add("portName", portName);
            props.Add("name", "DeviceContextHelperEventsChannel");
            props.Add("exclusiveAddressUse", "false");
            props.Add("typeFilterLevel", TypeFilterLevel.Full.ToString());

            try
            {
                // When the remote side is not ready, the method returns without attaching, loading
                // data or starting the timer.
                if (WebServiceUtils.EnsureInitDone())
                {
                    // register device events
                    this.Attach();

                    // Every Init that gets this far increments the persisted counter, so clients
                    // holding the previous boot mark receive full data again.
                    this.BootMark = LoadAndUpdateBootMark();

                    // Init remote data list
                    this.InitDeviceCache();

                    // Set before the timer is created, so a later Init returns early even while
                    // the retry is pending. The timer has period 0, so it fires once after 5000 ms
                    // unless it is rearmed.
                    this.initDone = true;

                    // Re-try mechanism in case setup by service interface is done
                    // after context helper init and for some reason no statistic 
                    // events are received from server.
                    this.statisticsReceivedTimer = new Timer(
                        _ =>
                        {
                        // Since remote device might not be ready at this point,
                        // Subscription to remote events might fail.
                        // To correct this, try again to subscribe on every call of this retry handler.
                        this.Detach();

                            // On success the cache is reloaded and the device thread started; the
                            // timer is not rearmed, so the retry ends here.
                            if (this.Attach())
                            {
                                this.InitDeviceCache();

                                this.StartDeviceProcessingThread();
                            }
                            else
                            {
                                // Rearms the one-shot timer for another 5000 ms; this repeats
                                // until an attach succeeds.
                                this.statisticsReceivedTimer.Change(IncomingStatisticsTimeout, 0);
                            }
                        },
                        null,
                        IncomingStatisticsTimeout,
                        0);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during initialization", ex);
                // Logged and rethrown so the caller still sees the failure; an exception before
                // initDone is set leaves it false, so Init can be called again.
                throw;
            }
        }

        public void StartDeviceProcessingThread()
        {
            try
            {
                if (WebServiceUtils.EnsureInitDone())
                {
                    // Starts the device thread only when the remote connection is ready; otherwise
                    // nothing happens and no error is raised.
                    WebServiceUtils.RemoteDevice.StartDeviceThread();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during device processing", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets default value of settings.
        /// </summary>
        public Settings DefaultSettings
        {
            get; private set;
        }

        /// <summary>
        /// Gets default value of dynamic settings.
        /// </summary>
        public DynamicSettings DefaultDynamicSettings
        {
            get; private set;
        }

        /// <summary>
        /// Gets device type.
        /// </summary>
        public DeviceType DeviceType
        {
            get; private set;
        }

        /// <summary>
        /// Builds a snapshot for a client from the marks it last received; each part is null when
        /// the client already has it, and the General block carries the current marks for the
        /// client to send back next time.
        /// </summary>
        public Context GenerateContext(long bootMark, long infoMark, long settingsMark, long statsMark, long logMark)
        {
            var context = new Context();
            Console.WriteLine("Inside Device Context Helper");
            context.Info = this.GetInformation(bootMark, infoMark, out var currentInfoMark);
            context.Settings = this.GetSettings(bootMark, settingsMark, out var currentSettingsMark);
            context.Statistics = this.GetStatistics(bootMark, statsMark, out var currentStatisticsMark);
            context.Log = this.GetLog(bootMark, logMark, out var currentLogMark);

            context.General.InfoMark = currentInfoMark;
            context.General.SettingsMark = currentSettingsMark;
            context.General.StatisticsMark = currentStatisticsMark;
            // The boot mark sent back is this instance's own, not the one passed in, so a client
            // that echoes it gets only changes on its next call.
            context.General.BootMark = this.BootMark;
            context.General.UserAccountMark = UserAccountMark;

            context.General.LogMark = currentLogMark;

            context.General.UtcTime = new SystemTime(DateTime.UtcNow);
            // Offset of the local time zone at this moment, so it follows daylight saving changes.
            context.General.UtcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);

            return context;
        }

        /// <summary>
        /// Returns the cached information only if the boot mark differs or the cache mark is newer.
        /// For example, with cache mark 3, a known mark of 2 returns the value and a known mark of
        /// 3 returns null, and the out value is 3 in both cases.
        /// </summary>
        public Information GetInformation(long knownBootMark, long knownInfoMark, out long currentInfoMark)
        {
            Information ret = null;
            (Information info, long infoMark) = this.cachedInformation;
            currentInfoMark = infoMark;

            if (knownBootMark != this.BootMark || currentInfoMark > knownInfoMark)
            {
                ret = info;
                Console.WriteLine("Print info : " + ret);
            }

            Console.WriteLine("info of the device: " + ret);
            return ret;
        }

        /// <summary>
        /// Get settings.
        /// </summary>
        /// <param name="knownBootMark">Boot mark known by caller.</param>
        /// <param name="knownSettingsMark">Settings mark known by caller.</param>
        /// <param name="currentSettingsMark">Settings mark in cache.</param>
        /// <returns>Settings</returns>
        public Settings GetSettings(long knownBootMark, long knownSettingsMark, out long currentSettingsMark)
        {
            Settings ret = null;
            (Settings settings, long settingsMark) = this.cachedSettings;
            currentSettingsMark = settingsMark;
            // Same rule as GetInformation: after a new boot the caller gets the settings even if
            // its settings mark is higher than the current one.
            if (knownBootMark != this.BootMark || currentSettingsMark > knownSettingsMark)
            {
                ret = settings;
            }

            return ret;
        }

        /// <summary>
        /// Get dynamic settings.
        /// </summary>
        /// <param name="knownBootMark">Boot mark known by caller.</param>
        /// <param name="knownDynamicSettingsMark">Settings mark known by caller.</param>
        /// <param name="currentDynamicSettingsMark">Settings mark in cache.</param>
        /// <returns>Dynamic Settings</returns>
        public DynamicSettings GetDynamicSettings(long knownBootMark, long knownDynamicSettingsMark, out long currentDynamicSettingsMark)
        {
            DynamicSettings ret = null;
            (DynamicSettings settings, long dynSettingsMark) = this.cachedDynamicSettings;
            currentDynamicSettingsMark = dynSettingsMark;
            // Same boot-mark and mark comparison as for settings, applied to the dynamic settings
            // slot.
            if (knownBootMark != this.BootMark || currentDynamicSettingsMark > knownDynamicSettingsMark)
            {
                ret = settings;
            }

            return ret;
        }

        public Statistics[] GetStatistics(long knownBootMark, long knownStatisticsMark, out long currentStatsMark)
        {
            Statistics[] statistics = null;
            lock (this.syncStats)
            {
                var lastData = this.statsDataRing.RetrieveLastData();
                if (lastData != null)
                {
                    // Mark of the newest entry, which the statistics handler stamps on each
                    // object; an empty ring gives 0, so a caller on the same boot gets nothing.
                    currentStatsMark = lastData.Mark;
                }
                else
                {
                    currentStatsMark = 0;
                }

                if (knownBootMark != this.BootMark)
                {
                    int maxDataPoints = 5;

                    // After a new boot only a short recent history is sent: with current mark 42
                    // the ring is asked for data from mark 37, and with current mark 3 from mark
                    // 0.
                    statistics = this.statsDataRing.GetDataSince(Math.Max(currentStatsMark - maxDataPoints, 0));
                }
                else if (currentStatsMark > knownStatisticsMark)
                {
                    // Asks from the mark after the last one the caller saw; for example, known
                    // mark 40 and current mark 42 asks from 41.
                    statistics = this.statsDataRing.GetDataSince(knownStatisticsMark + 1);
                }
            }

            return statistics;
        }

        /// <summary>
        /// Get log.
        /// </summary>
        /// <param name="knownBootMark">Boot mark known by caller.</param>
        /// <param name="knownLogMark">Log mark known by caller.</param>
        /// <param name="currentLogMark">Log mark in cache.</param>
        /// <returns>Log</returns>
        public LogMessage[] GetLog(long knownBootMark, long knownLogMark, out long currentLogMark)
        {
            LogMessage[] logs = null;
            lock (this.syncLogs)
            {
                // Unlike statistics, the log mark comes from the counter and not from the newest
                // entry in the ring.
                currentLogMark = this.logsMark;
                if (knownBootMark != this.BootMark)
                {
                    // After a new boot the caller gets every log entry the ring holds, not a short
                    // window as for statistics.
                    logs = this.logsDataRing.GetDataSince(0);
                }
                else if (currentLogMark > knownLogMark)
                {
                    logs = this.logsDataRing.GetDataSince(knownLogMark + 1);
                }
            }

            return logs;
        }

        /// <summary>
        /// Update cached settings.
        /// </summary>
        /// <param name="settings">Device settings</param>
        public void UpdateSettingsData(Settings settings)
        {
            // Increments the mark so a GetSettings call with the previous mark returns the new
            // value; for example, mark 5 becomes 6.
            this.cachedSettings = (settings, this.cachedSettings.Item2 + 1);
        }

        /// <summary>
        /// Update cached dynamic settings.
        /// </summary>
        /// <param name="settings">DynamicDevice settings</param>
        public void UpdateDynamicSettingsData(DynamicSettings settings)
        {
            // Increments the dynamic settings mark the same way, so GetDynamicSettings treats the
            // new value as unseen.
            this.cachedDynamicSettings = (settings, this.cachedDynamicSettings.Item2 + 1);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only the managed path disposes the timer and clears the singleton, so the next Instance
        /// access creates a fresh, uninitialized helper.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.statisticsReceivedTimer != null)
                {
                    this.statisticsReceivedTimer.Dispose();
                }

                Interlocked.CompareExchange(ref instance, null, this);
            }
        }

        /// <summary>
        /// Load and update boot mark
        /// </summary>
        /// <returns>Boot mark</returns>
        private static long LoadAndUpdateBootMark()
        {
            // Fixed file path; the counter stored in it persists between runs.
            const string bootMarkFile = "/rw/config/BootMark.txt";
            long bootMark = 0;

            try
            {
                using var sr = new StreamReader(bootMarkFile);
                // A missing file raises IOException and an unparsable or absent first line makes
                // TryParse give 0, so both cases start the count at 0 and the first stored boot
                // mark is 1.
                Int64.TryParse(sr.ReadLine(), out bootMark);
            }
            catch (IOException)
            {
            }

            // For example, a file holding 7 yields 8, which is written back and returned.
            bootMark += 1;

            // Update bootmark file
            try
            {
                using var sw = new StreamWriter(bootMarkFile, false);
                sw.WriteLine(bootMark);
            }
            catch (IOException)
            {
                // If the new value cannot be saved, -1 is returned instead; it still differs from
                // the 0 that new callers send, so they still receive full data.
                return -1;
            }
            catch (UnauthorizedAccessException)
            {
                return -1;
            }
            catch (System.Security.SecurityException)
            {
                return -1;
            }

            // Runs the system sync command so the new counter is flushed to storage before it is
            // used.
            DeviceHelper.ExecuteProcess("sync");

            return bootMark;
        }

        private void InfoChangedEventHandler(object sender, EventArgs e)
        {
            // Update cached info data to match latest device info
            {
                // The mark grows by one per change, so clients holding the previous mark receive
                // the new information on their next request.
                this.cachedInformation = ((e as EventArgs<Information>).Value, this.cachedInformation.Item2 + 1);
            }
        }

        private void StaticticsCreatedEventHandler(object sender, EventArgs e)
        {
            if (e is EventArgs<Statistics> statisticsEventArgs)
            {
                lock (this.syncStats)
                {
                    // Store latest statistics in cache
                    this.statisticsMark++;
                    var newStat = statisticsEventArgs.Value;
                    newStat.Mark = this.statisticsMark;
                    // Marks start at 1 and grow by one per statistics object; the same value is
                    // the ring key and the object's Mark.
                    this.statsDataRing.InsertData(this.statisticsMark, newStat);
                }
                // Passing zero for every mark makes the boot marks differ, since the loaded boot
                // mark is at least 1 or -1, so the published context carries the full info,
                // settings and recent statistics and logs. It is built outside the statistics
                // lock: GenerateContext takes the log lock, and the log handler holds that one
                // while it builds its own context, which takes the statistics lock.
                var context = GenerateContext(0, 0, 0, 0, 0);
                // Every statistics event replaces the "Context Api" entry with the full context as
                // JSON.
                WriterAccess.Instance.AddOrUpdate("Context Api", context.ToJson<Context>());
            }
        }

        /// <summary>
        /// Replaces the cached settings from the event and bumps the mark the same way
        /// UpdateSettingsData does.
        /// </summary>
        private void SettingsChangedAutonomouslyHandler(object sender, EventArgs e)
        {
            // Update cached settings data to new settings
            this.cachedSettings = ((e as EventArgs<Settings>).Value, this.cachedSettings.Item2 + 1);
        }

        private void LogChangedEventHandler(object sender, System.EventArgs e)
        {
            if (e is EventArgs<LogMessage> logEventArgs)
            {
                lock (this.syncLogs)
                {
                    // Store latest log in log cache
                    this.logsMark++;
                    var log = logEventArgs.Value;
                    // Log marks share the counter used for the startup log in InitDeviceCache, so
                    // event entries continue after the startup entries.
                    this.logsDataRing.InsertData(this.logsMark, log);
                }
                // Same full republish as for statistics, outside the log lock.
                var context = GenerateContext(0, 0, 0, 0, 0);
                WriterAccess.Instance.AddOrUpdate("Context Api", context.ToJson<Context>());
            }
        }

        /// <summary>
        /// Works in two layers: the local handlers are added to the RemoteEvents object, and its
        /// forwarding handlers are registered with the remote device. It returns false and changes
        /// nothing when the remote side is not ready.
        /// </summary>
        private bool Attach()
        {
            if (WebServiceUtils.EnsureInitDone())
            {
                // Attach to server event notifications
                this.serverEvents.InfoChanged += this.InfoChangedEventHandler;
                WebServiceUtils.RemoteDevice.InfoChanged.Register(this.serverEvents.InfoChangedEventHandler);

                // Attach to server event notifications
                this.serverEvents.StaticticsCreated += this.StaticticsCreatedEventHandler;
                WebServiceUtils.RemoteDevice.StatisticsCreated.Register(this.serverEvents.StatisticsCreatedEventHandler);

                // Subscribe to Event settings changed
                this.serverEvents.SettingsChangedAutonomously += this.SettingsChangedAutonomouslyHandler;
                WebServiceUtils.RemoteDevice.SettingsChangedAutonomously.Register(this.serverEvents.SettingsChangedAutonomouslyEventHandler);

                // Subscribe to Event Log changed
                this.serverEvents.LogChanged += this.LogChangedEventHandler;
                WebServiceUtils.RemoteDevice.LogChanged.Register(this.serverEvents.LogChangedEventHandler);

                // Set after all four registrations so Detach knows both layers are in place.
                this.serverEventAttached = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reverses Attach: local handlers are removed first, failures while unregistering remotely
        /// are only printed, and the flag is cleared either way so a later Attach subscribes
        /// afresh.
        /// </summary>
        private void Detach()
        {
            if (this.serverEventAttached)
            {
                // Detach from server event notifications
                this.serverEvents.InfoChanged -= this.InfoChangedEventHandler;

                // Detach from server event notifications
                this.serverEvents.StaticticsCreated -= this.StaticticsCreatedEventHandler;

                // Unsubscribe from Event settings changed
                this.serverEvents.SettingsChangedAutonomously -= this.SettingsChangedAutonomouslyHandler;

                // Unsubscribe from Event Log changed
                this.serverEvents.LogChanged -= this.LogChangedEventHandler;

                try
                {
                    WebServiceUtils.RemoteDevice.SettingsChangedAutonomously.Unregister(this.serverEvents.SettingsChangedAutonomouslyEventHandler);
                    WebServiceUtils.RemoteDevice.StatisticsCreated.Unregister(this.serverEvents.StatisticsCreatedEventHandler);
                    WebServiceUtils.RemoteDevice.InfoChanged.Unregister(this.serverEvents.InfoChangedEventHandler);
                    WebServiceUtils.RemoteDevice.LogChanged.Unregister(this.serverEvents.LogChangedEventHandler);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                this.serverEventAttached = false;
            }
        }

        /// <summary>
        /// Init device cache.
        /// </summary>
        private void InitDeviceCache()
        {
            // Init remote data list
            {
                // The first load uses mark 1 and any later reload continues from the previous
                // mark, for example 4 becomes 5, so clients see reloaded data as new.
                long newMark = 1;
                if (this.cachedInformation.Item1 != null || this.cachedInformation.Item2 != 0)
                {
                    newMark = this.cachedInformation.Item2 + 1;
                }

                this.cachedInformation = (WebServiceUtils.RemoteDevice.GetInformation(), newMark);
            }

            {
                long newMark = 1;
                if (this.cachedSettings.Item1 != null || this.cachedSettings.Item2 != 0)
                {
                    newMark = this.cachedSettings.Item2 + 1;
                }

                this.cachedSettings = (WebServiceUtils.RemoteDevice.GetSettings(), newMark);
            }

            {
                long newMark = 1;
                if (this.cachedDynamicSettings.Item1 != null || this.cachedDynamicSettings.Item2 != 0)
                {
                    newMark = this.cachedDynamicSettings.Item2 + 1;
                }

                this.cachedDynamicSettings = (WebServiceUtils.RemoteDevice.GetDefaultDynamicSettings(), newMark);
            }

            // Init device constants
            this.DefaultSettings = WebServiceUtils.RemoteDevice.GetDefaultSettings();
            // The defaults are fetched again on every reload, replacing earlier values.
            this.DefaultDynamicSettings = WebServiceUtils.RemoteDevice.GetDefaultDynamicSettings();

            // Init logs from device
            var initLogs = WebServiceUtils.RemoteDevice.GetInitLog();

            // The startup log is fetched on every reload but stored only once, under the same log
            // lock that LogChangedEventHandler uses.
            lock (this.syncLogs)
            {
                // Only on the first load: a reload after a new attach would repeat them.
                if (this.initLogsLoaded)
                {
                    return;
                }
                this.initLogsLoaded = true;
                foreach (var log in initLogs)
                {
                    // Each entry gets the next log mark; with logsMark at 0, three entries get 1,
                    // 2 and 3.
                    this.logsDataRing.InsertData(++this.logsMark, log);
                }
            }
        }
    }
}
