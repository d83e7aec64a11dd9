using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Nito.AsyncEx;

using SV2.Types;

using Utilities.Device.Core;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Provides access to XMSL library API.
    /// Abstractions are not considered valuable in this layer unless it is required for testing purposes/unit tests
    /// </summary>
    internal partial class LowLevelFrontEnd : IDisposable
    {
        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Keeping this delegate as a member of the class to prevent it getting garbage collected. We will pass it to
        /// the unmanaged side, which will keep calling back into this delegate/function.
        /// </summary>
        private NativeMethods.Xmsl_EventNotifyCb lowLevelCallbackDelegate;

        /// <summary>
        /// Async lock to synchronize access to low-level data, like input signal formats, and monitor info
        /// </summary>
        private AsyncLock lowLevelDataAsyncLock = new AsyncLock();

        /// <summary>
        /// A place to store deviceInformation when a proper session isn't available. If we don't do this and always try
        /// to call Xmsl_GetDeviceInfo, we would crash. This is also more performant as device info is static after
        /// starting a session.
        /// </summary>
        private NativeMethods.Xmsl_DeviceInfo fixedDeviceInformation;

        /// <summary>
        /// Backing field for <see cref="HasAnalogAudioInputs"/>
        /// </summary>
        private bool hasAnalogAudioInputs;

        /// <summary>
        /// Backing field for <see cref="PreferredAnalogInputCaptureFormat"/>
        /// </summary>
        private NativeMethods.Xmsl_AudioFormat preferredAnalogInputCaptureFormat;

        /// <summary>
        /// Backing field for <see cref="HasMicrophoneInput"/>
        /// </summary>
        private bool hasMicrophoneInput;

        /// <summary>
        /// The low-level library provides events when the input signal format changes. This Dictionary uses the input
        /// port's nIndex as the key and a reasonably parsed equivalent structure as the value.
        /// </summary>
        private Dictionary<int, VideoParameters> videoParametersByInputPortIndex = new Dictionary<int, VideoParameters>();

        /// <summary>
        /// The low-level library provides events when the input signal format changes. This Dictionary uses the input
        /// port's nIndex as the key and a reasonably parsed equivalent structure as the value.
        /// </summary>
        private Dictionary<int, AudioParameters> audioParametersByInputPortIndex = new Dictionary<int, AudioParameters>();

        /// <summary>
        /// The low-level library provides audio and video change event messages separately. In SV2, however, we often want
        /// to know about an AvCombination like HDMI, so we need to combine those two events into a single managed event.
        /// In the case that they are not combined in the low-level event, we can use this dictionary to buffer the events
        /// that the low-level library emits separately so it can be combined in the application layer. This is a
        /// reasonable proxy for an AvCombination, as both audio and video ports are mapped in SV2 to input ports in
        /// VSL, and those video and audio ports also have the same index.
        /// </summary>
        private Dictionary<uint, NativeMethods.Xmsl_VideoInModeChangedEvent> videoEventByEventPairID = new Dictionary<uint, NativeMethods.Xmsl_VideoInModeChangedEvent>();

        /// <summary>
        /// See the documentation for videoEventByEventPairID
        /// </summary>
        private Dictionary<uint, NativeMethods.Xmsl_AudioInModeChangedEvent> audioEventByEventPairID = new Dictionary<uint, NativeMethods.Xmsl_AudioInModeChangedEvent>();

        /// <summary>
        /// The low-level APIs will frequently require a struct of type Xmsl_VoutId as an argument. Unfortunately, they
        /// will not accept a singleton integer like port index. Instead encapsulates the different output port types in
        /// this struct. This Dictionary uses the video passthrough output port index as the key and the
        /// corresponding Vout
        /// </summary>
        private Dictionary<uint, NativeMethods.Xmsl_VoutId> videoOutIdByInputPortIndex = new Dictionary<uint, NativeMethods.Xmsl_VoutId>();

        /// <summary>
        /// This Dictionary use input port indices for audio inputs as keys and Lowest Gain, Highest Gain, Min Value,
        /// Max Value as Values.
        /// </summary>
        private Dictionary<int, Tuple<int, int, double, double>> gainRangesByInputPortIndex = new Dictionary<int, Tuple<int, int, double, double>>();

        /// <summary>
        /// This Dictionary use input port indices for audio inputs as keys and Default Gain, Default Value, Is Muted
        /// as Values.
        /// </summary>
        private Dictionary<int, Tuple<int, double, bool>> defaultGainByInputPortIndex = new Dictionary<int, Tuple<int, double, bool>>();

        /// <summary>
        /// This Dictionary use output port indices for audio outputs as keys and Lowest Volume, Highest Volume,
        /// MinValue, Max Value as Values.
        /// </summary>
        private Dictionary<int, Tuple<int, int, double, double>> volumeRangesByOutputPortIndex = new Dictionary<int, Tuple<int, int, double, double>>();

        /// <summary>
        /// This Dictionary use output port indices for audio outputs as keys and Default Volume, Default Value, Is
        /// Muted as Values.
        /// </summary>
        private Dictionary<int, Tuple<int, double, bool>> defaultVolumeByOutputPortIndex = new Dictionary<int, Tuple<int, double, bool>>();

        /// <summary>
        /// A CancellationTokenSource that we can use to stop all XMSL event processing (e.g. in accordance with
        /// IDisposable)
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        /// <summary>
        /// Queue (built-in producer/consumer) to decouple ingestion (and unmanaged threads) from managed threads and
        /// processing
        /// </summary>
        private BlockingCollection<Object> lowLevelEventQueue = new BlockingCollection<Object>();

        /// <summary>
        /// This array holds the port indices reported by the low-level after calling Xmsl_GetIoInfo() that indicate
        /// AnalogAudio inputs.
        /// </summary>
        private int[] analogAudioInputPortIndices = new int[0];

        /// <summary>
        /// This array holds the port indices reported by the low-level after calling Xmsl_GetIoInfo() that indicate
        /// AnalogAudio outputs.
        /// </summary>
        private int[] analogAudioOutputPortIndices = new int[0];

        /// <summary>
        /// This member variable holds the single port index reported by the low-level after calling
        /// Xmsl_GetIoInfo() that indicates Microphone input.
        /// </summary>
        private int microphoneInputPortIndex = -1;

        /// <summary>
        /// This array holds all supported Microphone capture formats.
        /// </summary>
        private NativeMethods.Xmsl_AudioFormat[] supportedMicrophoneCaptureFormats = new NativeMethods.Xmsl_AudioFormat[0];

        /// <summary>
        /// This member variable holds the single port index reported by the low-level after calling
        /// Xmsl_GetIoInfo() that indicates DisplayPort audio.
        /// </summary>
        private int displayPortAudioPortIndex = -1;

        /// <summary>
        /// Event message counter for debugging
        /// </summary>
        private int lowLevelEventCallbackCounter = -1;

        /// <summary>
        /// Creates an instance of LowLevelFrontEnd targeted to a specific XMSL device index.
        /// </summary>
        /// <param name="deviceIndex">The index of the target device (as XMSL sees it)</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public LowLevelFrontEnd(int deviceIndex)
        {
            // deviceIndex 0 to N-1 are valid, where N is DeviceCount.
            if (deviceIndex < 0)
            {
                // The error is logged before it is thrown so that it appears in the log even if a
                // caller swallows it.
                var ex = new ArgumentOutOfRangeException(nameof(deviceIndex), deviceIndex, $"{nameof(deviceIndex)} < 0");
                Log.Error(ex.Message, ex);
                throw ex;
            }
            else if (deviceIndex >= DeviceCount)
            {
                // DeviceCount is read once per process and cached. Devices added or removed later
                // do not change this bound.
                var ex = new ArgumentOutOfRangeException(nameof(deviceIndex), deviceIndex, $"{nameof(deviceIndex)} out of range - {DeviceCount} devices detected");
                Log.Error(ex.Message, ex);
                throw ex;
            }
            DeviceIndex = deviceIndex;

            // Hack: make sure XMSL library is initialized and we have a valid handle in _deviceHandle by loading it.
            NativeMethods.Liberatus_Load();
            // Liberatus_Load must run first so the library is initialized before a device handle
            // is requested.
            DeviceHandle = NativeMethods.Liberatus_GetDevice((uint)deviceIndex);

            if (DeviceHandle == IntPtr.Zero)
            {
                string errorMessage = $"{nameof(NativeMethods.Liberatus_GetDevice)} for device {deviceIndex} returned {DeviceHandle}";
                Log.Error(errorMessage);
                // A zero handle is treated as fatal, so no instance exists without a device
                // handle.
                throw new LowLevelException(errorMessage, LowLevelReturnCode.XMSL_RC_ERROR);
            }

            // Initialize debug messages to go to the correct log file.
            // SettingGlobalOptionsOutputMessageLogging == 2, and boolValue == true means file only.
            NativeMethods.Xmsl_SetMsgLogOptions((uint)NativeMethods.Xmsl_MsgLogOptions.XmslMsgLogOpt_File, true);

            // Cache device info structure
            LowLevelReturnCode rc = NativeMethods.Xmsl_GetDeviceInfo((uint)deviceIndex, ref fixedDeviceInformation);
            if (LowLevelReturnCode.XMSL_RC_OK == rc)
            {
                CPUConfiguration = CPUConfigurationFromDeviceInfo(ref fixedDeviceInformation);
            }
            else
            {
                string errorMessage = $"{nameof(NativeMethods.Xmsl_GetDeviceInfo)} for device {deviceIndex} returned {rc}";
                Log.Error(errorMessage);
                throw new LowLevelException(errorMessage, rc);
            }
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~LowLevelFrontEnd()
        {
            // The finalizer passes false so that only unmanaged cleanup runs when the object is
            // collected without Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Forwards XMSL_STOPPED_ON_FAILURE_EVENT_MSG messages.
        /// </summary>
        public event EventHandler<XMSLModuleReturnCodeEventArgs> StoppedOnFailure;

        /// <summary>
        /// Forwards XMSL_STOPPED_ON_EOS_EVENT_MSG messages.
        /// </summary>
        public event EventHandler<XMSLModuleEventArgs> StoppedOnEndOfStream;

        /// <summary>
        /// Forwards XMSL_NETSERVER_iS_READY_EVENT_MSG messages.
        /// </summary>
        public event EventHandler<XMSLNetServerEventArgs> NetServerIsReady;

        /// <summary>
        /// Forwards XMSL_WRFILE_OPENED_EVENT_MSG and XMSL_WRFILE_CLOSED_EVENT_MSG messages.
        /// </summary>
        public event EventHandler<XMSLFileOpenClosedEventArgs> FileWriteOpenClosed;

        /// <summary>
        /// Forwards combined XMSL_VIDEO_IN_MODE_CHANGED_EVENT_MSG and XMSL_AUDIO_IN_MODE_CHANGED_EVENT_MSG messages.
        /// </summary>
        public event EventHandler<InputSignalChangedEventArgs> InputSignalChanged;

        /// <summary>
        /// Forwards all XMSL_BUTTON_STATE_CHANGED_EVENT_MSG
        /// </summary>
        public event EventHandler<ButtonStateChangedEventArgs> ButtonStateChanged;

        /// <summary>
        /// Forwards all XMSL_LCD_SCROLL_LOOPED_EVENT_MSG
        /// </summary>
        public event EventHandler<LCDScrollLoopedEventArgs> LCDScrollLooped;

        /// <summary>
        /// Forwards all XMSL_MONITOR_HOT_PLUG_DETECTED_EVENT_MSG
        /// </summary>
        public event EventHandler<XMSLMonitorHotPlugDetectedEventArgs> MonitorHotPlugDetected;

        /// <summary>
        /// Gets the number of XMSL devices present
        /// </summary>
        public static int DeviceCount
        {
            get
            {
                if (deviceCount == null)
                {
                    // Only the first read calls the native count. Every later read returns the
                    // cached value for the rest of the process.
                    deviceCount = (int)NativeMethods.Xmsl_GetDeviceCount();
                }
                return deviceCount ?? default;
            }
        }

        /// <summary>
        /// Gets the entire device information object if one is present, or flags if invalid
        /// </summary>
        public NativeMethods.Xmsl_DeviceInfo DeviceInformation
        {
            get { return fixedDeviceInformation; }
        }


        /// <summary>
        /// Gets the product's CPU Configuration enumerator
        /// </summary>
        public CPUConfiguration CPUConfiguration
        {
            get; private set;
        }

        /// <summary>
        /// Gets or sets the XMSL device index, which may change when devices are removed or re-added to the system.
        /// </summary>
        public int DeviceIndex
        { get; private set; }

        /// <summary>
        /// Gets a handle to the low-level session, or <see cref="IntPtr.Zero"/> if none is present.
        /// </summary>
        public nint SessionHandle
        { get; private set; } = IntPtr.Zero;

        /// <summary>
        /// Gets the handle to the low-level device, defined as the target device
        /// </summary>
        public nint DeviceHandle
        { get; private set; } = IntPtr.Zero;

        /// <summary>
        /// Gets a boolean flag that tells users of this class if there exist at least one valid analog audio input source
        /// </summary>
        public bool HasAnalogAudioInputs
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return hasAnalogAudioInputs;
            }
            private set { hasAnalogAudioInputs = value; }
        }

        /// <summary>
        /// Gets an array of type integers that provide access to the underlying low-level port indices
        /// </summary>
        public int[] AnalogAudioInputPortIndices
        {
            get
            {
                ThrowIfNoSessioninProgress();
                // This returns the internal array itself, so writes by a caller change what later
                // callers read.
                return analogAudioInputPortIndices;
            }
            private set { analogAudioInputPortIndices = value; }
        }

        /// <summary>
        /// Gets an array of type integers that provide access to the underlying low-level port indices
        /// </summary>
        public int[] AnalogAudioOutputPortIndices
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return analogAudioOutputPortIndices;
            }
            private set { analogAudioOutputPortIndices = value; }
        }

        /// <summary>
        /// Gets an array of integers that provide access to the underlying low-level port indices
        /// </summary>
        public int DisplayPortAudioPortIndex
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return displayPortAudioPortIndex;
            }
            private set { displayPortAudioPortIndex = value; }
        }

        /// <summary>
        /// Gets the XMSL_AudioFormat of type integer that provide access to the underlying low-level value
        /// </summary>
        public NativeMethods.Xmsl_AudioFormat PreferredAnalogInputCaptureFormat
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return preferredAnalogInputCaptureFormat;
            }
            private set { preferredAnalogInputCaptureFormat = value; }
        }


        /// <summary>
        /// Gets a boolean flag that tells users of this class if there exist at least one valid Microphone input
        /// source
        /// </summary>
        public bool HasMicrophoneInput
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return hasMicrophoneInput;
            }
            private set { hasMicrophoneInput = value; }
        }

        /// <summary>
        /// Gets an array of integers that provide access to the underlying low-level port indices
        /// </summary>
        public int MicrophoneInputPortIndex
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return microphoneInputPortIndex;
            }
            private set { microphoneInputPortIndex = value; }
        }

        /// <summary>
        /// Gets an array of supported Microphone capture formats
        /// </summary>
        public NativeMethods.Xmsl_AudioFormat[] SupportedMicrophoneCaptureFormats
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return supportedMicrophoneCaptureFormats;
            }
            private set { supportedMicrophoneCaptureFormats = value; }
        }

        /// <summary>
        /// Gets a Dictionary of ranges for every audio input indexed by input port index.
        /// </summary>
        public Dictionary<int, Tuple<int, int, double, double>> GainRangesByInputPortIndex
        {
            get
            {
                ThrowIfNoSessioninProgress();
                // This returns the live dictionary, not a copy. Callers see later changes and can
                // alter the cached ranges.
                return gainRangesByInputPortIndex;
            }
        }

        /// <summary>
        /// Gets a Dictionary of Default Values for every audio input indexed by input port index.
        /// </summary>
        public Dictionary<int, Tuple<int, double, bool>> DefaultGainByInputPortIndex
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return defaultGainByInputPortIndex;
            }
        }

        /// <summary>
        /// Gets a Dictionary of Ranges for every audio output indexed by output port index.
        /// </summary>
        public Dictionary<int, Tuple<int, int, double, double>> VolumeRangesByOutputPortIndex
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return volumeRangesByOutputPortIndex;
            }
        }
        /// <summary>
        /// Gets a Dictionary of Default Values for every audio output indexed by output port index.
        /// </summary>
        public Dictionary<int, Tuple<int, double, bool>> DefaultVolumeByOutputPortIndex
        {
            get
            {
                ThrowIfNoSessioninProgress();
                return defaultVolumeByOutputPortIndex;
            }
        }

        /// <summary>
        /// Return the current Monotonic time provided by the low-level
        /// </summary>
        /// <returns>Monotonic time via System.TimeSpan</returns>
        public static TimeSpan GetMonotonicTime()
        {
            // Microseconds are scaled to 100-nanosecond ticks. For example, 1,500,000 µs becomes
            // 15,000,000 ticks, which is 1.5 s.
            return TimeSpan.FromTicks((long)(NativeMethods.Xmsl_GetMonotonicTimeUsec() * TicksPerMicrosecond));
        }

        /// <summary>
        /// Starts a session with Xmsl. If successful, allows you to then access ports, streams, etc.
        /// The session should be stopped/destroyed with StopSession() when no longer in use.
        /// </summary>
        public void StartSession()
        {
            // We can only create a session once per device/process combo.
            LowLevelReturnCode result;
            IntPtr sessionHandle = IntPtr.Zero;
            // A native session is only created while SessionHandle is zero. A later call with a
            // session already open skips creation and InitSessionData both.
            if (SessionHandle == IntPtr.Zero)
            {
                // The delegate must be stored in a field, not a local. The native side keeps
                // calling it for the life of the session, and an unreferenced delegate could be
                // garbage collected while native code still holds a pointer to it.
                lowLevelCallbackDelegate = new NativeMethods.Xmsl_EventNotifyCb(LowLevelEventCallback);
                result = NativeMethods.Xmsl_CreateSession(out sessionHandle, (uint)DeviceIndex, lowLevelCallbackDelegate, IntPtr.Zero);
            }
            else
            {
                result = LowLevelReturnCode.XMSL_RC_OK;
            }

            if (LowLevelReturnCode.XMSL_RC_OK == result)
            {
                if (SessionHandle == IntPtr.Zero)
                {
                    // SessionHandle is only set on success. After a failure it stays zero, and
                    // every property guarded by ThrowIfNoSessioninProgress keeps throwing.
                    SessionHandle = sessionHandle;
                    // InitSessionData needs SessionHandle, so it has to run after the handle is
                    // stored.
                    InitSessionData();
                }
            }
            else
            {
                string message = $"{nameof(NativeMethods.Xmsl_CreateSession)} on device {DeviceIndex} returned {result}. Low-level library is unusable!";
                Log.Fatal(message);
                // No managed state is changed before this throw, so the object is left with no
                // session.
                throw new LowLevelException(message, result);
            }
        }

        /// <summary>
        /// Starts the Xmsl session monitoring. I.e. firing/passing along of Xmsl types to managed types and
        /// Start the thread that watches for Xmsl events and calls our delegate accordingly.
        /// </summary>
        public void StartEventsMonitoring()
        {
            StartProcessLowLevelEventsThread(cancelSource.Token);
        }

        /// <summary>
        /// Asynchronously retrieves a list of thermometer objects using available subtypes/subdevices provided by
        /// the low-level library. Always locks low-level data object and retrieves from that cache: never from the
        /// lowlevel. Intentionally offset from constructor, to allow low-level session to start.
        /// </summary>
        /// <returns>A list of thermometers matching to what the low-level is reporting</returns>
        public async Task<Tuple<Result, List<Thermometer>>> RetrieveThermometersAsync()
        {
            Stack<Result> results = new Stack<Result>();
            NativeMethods.Xmsl_ThermometerInfo[] thermometers;

            // Only the thermometer list is copied under the lock. The native temperature reads run
            // after it is released, so callers waiting on the lock are not held up by device I/O.
            using (await lowLevelDataAsyncLock.LockAsync().ConfigureAwait(false))
            {
                thermometers = new NativeMethods.Xmsl_ThermometerInfo[fixedDeviceInformation.m_uiThermometerCount];
                for (var i = 0; i < fixedDeviceInformation.m_uiThermometerCount; i++)
                {
                    thermometers[i] = fixedDeviceInformation.m_aoThermoInfo[i];
                }
            }

            var thermometerObjects = new List<Thermometer>();
            foreach (var thermometer in thermometers)
            {
                uint temp = 0;
                LowLevelReturnCode rc = NativeMethods.Xmsl_GetDeviceTemperature((uint)DeviceIndex, thermometer.m_uiThermometerId, out temp);
                if (LowLevelReturnCode.XMSL_RC_OK == rc)
                {
                    Thermometer therm = new Thermometer()
                    {
                        Id = (int)thermometer.m_uiThermometerId,
                        Name = thermometer.m_szName,
                        Type = NativeConverters.ToManaged(thermometer.m_eSubDeviceType),
                        // xmsl gives us tenths of a degreee C (i.e. 425 instead of 42.5), so divide by 10.0
                        Temperature = temp / 10.0
                    };
                    // A thermometer whose read fails is left out of the list, but its return code
                    // is still pushed. The list can be shorter than m_uiThermometerCount while the
                    // aggregate result reports the failure.
                    thermometerObjects.Add(therm);
                }
                results.Push(new LowLevelResult(rc));
            }
            return new Tuple<Result, List<Thermometer>>(new AggregateResult(results), thermometerObjects);
        }

        /// <summary>
        /// Asynchronously retrieves the current video input signal paramters from our cache of the low-level libraries
        /// information. Calling this method will wait to acquire an async-lock (so it will always retrieve the latest)
        /// </summary>
        /// <returns>The cached input signal parameters</returns>
        public async Task<VideoParameters> GetVideoInputSignalParametersAsync(int inputPortIndex)
        {
            VideoParameters parameters;
            using (await lowLevelDataAsyncLock.LockAsync().ConfigureAwait(false))
            {
                // A missing key leaves parameters null, and so does a port whose last event had no
                // valid signal.
                videoParametersByInputPortIndex.TryGetValue(inputPortIndex, out parameters);
            }
            return parameters;
        }

        /// <summary>
        /// Asynchronously retrieves the current audio input signal paramters from our cache of the low-level libraries
        /// information. Calling this method will wait to acquire an async-lock (so it will always retrieve the latest)
        /// </summary>
        /// <returns>The cached input signal parameters</returns>
        public async Task<AudioParameters> GetAudioInputSignalParametersAsync(int inputPortIndex)
        {
            AudioParameters parameters;
            using (await lowLevelDataAsyncLock.LockAsync().ConfigureAwait(false))
            {
                // As with video, null means either the port never reported or its signal is not
                // valid.
                audioParametersByInputPortIndex.TryGetValue(inputPortIndex, out parameters);
            }
            return parameters;
        }

        /// <summary>
        /// Implements the IDisposable interface
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose(true) runs first, and only then is the finalizer suppressed, so cleanup
            // still happens once if the call throws.
            Dispose(true);
            // There is a call to the finalizer Destructor, but we don't need it so we're asking C# garbage collector
            // not to call it as we have already cleaned up any unmanaged thread/resources.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the event processing, ends the native session and releases the board library
        /// loaded by the constructor. Managed objects are only touched when disposing; the native
        /// teardown also runs from the finalizer.
        /// </summary>
        /// <param name="disposing">True from <see cref="Dispose()"/>, false from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Ends the "LowLev/ProcEvnt" thread. Events the native side still raises before the
                // session is gone are dropped by LowLevelEventCallback.
                cancelSource.Cancel();
                lowLevelEventQueue.CompleteAdding();
            }

            if (SessionHandle != IntPtr.Zero)
            {
                LowLevelReturnCode rc = NativeMethods.Xmsl_DestroySession(SessionHandle);
                if (LowLevelReturnCode.XMSL_RC_OK != rc)
                {
                    Log.Error($"{nameof(NativeMethods.Xmsl_DestroySession)} on device {DeviceIndex} returned {rc}");
                }
                SessionHandle = IntPtr.Zero;
            }

            if (DeviceHandle != IntPtr.Zero)
            {
                NativeMethods.Liberatus_UnLoad();
                DeviceHandle = IntPtr.Zero;
            }

            disposed = true;
        }

        /// <summary>
        /// Enables or disables power-down button on the device.
        /// </summary>
        /// <param name="enable"></param>
        public bool SetPowerButtonState(bool enable)
        {
            bool ret = false;

            NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState state;
            state.m_bPowerDownButtonEnable = enable;

            // The size passed is the marshaled size of the state struct. A status of zero or above
            // counts as success.
            var status = NativeMethods.LBoard_CustomCall_SetPowerDownButtonEnableState(DeviceHandle,
                                                                                       NativeMethods.LBoardCustomCallID.SetPowerDownButtonEnableState,
                                                                                       ref state,
                                                                                       (uint)Marshal.SizeOf<NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState>(state),
                                                                                       IntPtr.Zero,
                                                                                       0);
            if (status >= 0)
            {
                ret = true;
            }
            else
            {
                Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_SetPowerDownButtonEnableState)} returned {status}.");
            }

            return ret;
        }
        /// <summary>
        /// Returns whether or not power-down button is enabled.
        /// </summary>
        public bool IsPowerButtonEnabled()
        {
            // Starting at true means a failed native call reports the button as enabled.
            bool ret = true;

            NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState state;
            state.m_bPowerDownButtonEnable = false;

            var status = NativeMethods.LBoard_CustomCall_GetPowerDownButtonEnableState(DeviceHandle,
                                                                                       NativeMethods.LBoardCustomCallID.GetPowerDownButtonEnableState,
                                                                                       IntPtr.Zero,
                                                                                       0,
                                                                                       ref state,
                                                                                       (uint)Marshal.SizeOf<NativeMethods.LBoard_CustomCall_PowerDownButtonEnableState>(state));
            if (status >= 0)
            {
                ret = state.m_bPowerDownButtonEnable;
            }
            else
            {
                Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_GetPowerDownButtonEnableState)} returned {status}.");
            }

            return ret;
        }

        /// <summary>
        /// Enables or disables wake on lan.
        /// </summary>
        public bool SetWakeOnLanState(bool enable)
        {
            bool ret = false;

            NativeMethods.LBoard_CustomCall_WakeOnLanEnableState state;
            state.bWakeOnLanEnable = enable;

            var status = NativeMethods.LBoard_CustomCall_SetWakeOnLanEnableState(DeviceHandle,
                                                                                 NativeMethods.LBoardCustomCallID.SetWakeOnLanEnableState,
                                                                                 ref state,
                                                                                 (uint)Marshal.SizeOf<NativeMethods.LBoard_CustomCall_WakeOnLanEnableState>(state),
                                                                                 IntPtr.Zero,
                                                                                 0);
            if (status >= 0)
            {
                ret = true;
            }
            else
            {
                Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_SetWakeOnLanEnableState)}({enable}) returned {status}.");
            }

            return ret;
        }
        /// <summary>
        /// Returns whether or not Wake On Lan is enabled.
        /// </summary>
        public bool IsWakeOnLanEnabled()
        {
            // Starting at false means a failed native call reports Wake on LAN as disabled.
            bool ret = false;

            NativeMethods.LBoard_CustomCall_WakeOnLanEnableState state;
            state.bWakeOnLanEnable = false;

            var status = NativeMethods.LBoard_CustomCall_GetWakeOnLanEnableState(DeviceHandle,
                                                                                 NativeMethods.LBoardCustomCallID.GetWakeOnLanEnableState,
                                                                                 IntPtr.Zero,
                                                                                 0,
                                                                                 ref state,
                                                                                 (uint)Marshal.SizeOf<NativeMethods.LBoard_CustomCall_WakeOnLanEnableState>(state));
            if (status >= 0)
            {
                ret = state.bWakeOnLanEnable;
            }
            else
            {
                Log.Error($"{nameof(NativeMethods.LBoard_CustomCall_GetWakeOnLanEnableState)} returned {status}.");
            }

            return ret;
        }

        /// <summary>
        /// Sets the power recovery policy for the board.
        /// </summary>
        /// <param name="policy">The policy to set.</param>
        public bool SetPowerRecoveryPolicy(PowerRecoveryPolicy policy)
        {
            bool ret = false;

            // NotSet is rejected without any native call, and the method returns false.
            if (policy == PowerRecoveryPolicy.NotSet)
            {
                return ret;
            }

            NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState state;
            state.m_eAutoRestartBehavior = NativeConverters.ToNative(policy);

            var status = NativeMethods.LBoard_CustomCall_SetAutoRestartBehaviorState(DeviceHandle,
                                                                                     NativeMethods.LBoardCustomCallID.SetAutoRestartBehaviorState,
                                                                                     ref state,
                                                                                     (uint)Marshal.SizeOf<NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState>(state),
                                                                                     IntPtr.Zero,
                                                                                     0);
            if (status >= 0)
            {
                ret = true;
            }
            else
            {
                Log.Error($"{nameof(SetPowerRecoveryPolicy)} returned {status}.");
            }

            return ret;
        }

        /// <summary>
        /// Gets the power recovery policy for the board.
        /// </summary>
        /// <returns>The recovery policy for the board.</returns>
        public PowerRecoveryPolicy GetPowerRecoveryPolicy()
        {
            // A failed native call returns NotSet, which is also the value SetPowerRecoveryPolicy
            // rejects.
            PowerRecoveryPolicy recoveryPolicy = PowerRecoveryPolicy.NotSet;

            NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState state;
            state.m_eAutoRestartBehavior = NativeMethods.AutoRestartBehavior.GoToLastRecordedState;

            var status = NativeMethods.LBoard_CustomCall_GetAutoRestartBehaviorState(DeviceHandle,
                                                                                     NativeMethods.LBoardCustomCallID.GetAutoRestartBehaviorState,
                                                                                     IntPtr.Zero,
                                                                                     0,
                                                                                     ref state,
                                                                                     (uint)Marshal.SizeOf<NativeMethods.LBoard_CustomCall_AutoRestartBehaviorState>(state));
            if (status >= 0)
            {
                recoveryPolicy = NativeConverters.ToManaged(state.m_eAutoRestartBehavior);
            }
            else
            {
                Log.Error($"{nameof(GetPowerRecoveryPolicy)} returned {status}.");
            }

            return recoveryPolicy;
        }

        /// <summary>
        /// This method retrieves video passthrough information, when available. This should be called with the XMSL
        /// port index.
        /// </summary>
        /// <param name="videoInPortIndex">VIDEO_IN port to get passthrough information.</param>
        /// <param name="isPassthroughCapable">Indicates whether or not the port is passthrough capable.</param>
        /// <param name="modelName">Monitor model name. This may be empty even if the monitor is attached.</param>
        /// <param name="manufacturerName">Monitor's manufacturer. This may be empty even if the monitor is attached.</param>
        /// <param name="preferredMode">Monitor's preferred mode. FrameRate.Numerator of FrameRate and FrameSize.Width
        /// and FrameSize.Height of a passed in VideoMode will all equal zero if no monitor is attached or if the
        /// monitor reports zero for the preferred mode.</param>
        public void GetPassthroughInformation(uint videoInPortIndex, out bool isPassthroughCapable, out string modelName, out string manufacturerName, out VideoMode preferredMode)
        {
            modelName = string.Empty;
            manufacturerName = string.Empty;

            VideoMode sv2PreferredMode = new VideoMode();
            sv2PreferredMode.FrameRate.Numerator = 0;
            sv2PreferredMode.FrameSize.Width = 0;
            sv2PreferredMode.FrameSize.Height = 0;
            sv2PreferredMode.IsInterlaced = false;

            NativeMethods.Xmsl_VoutId vOutId = new NativeMethods.Xmsl_VoutId();
            vOutId.m_eVoutType = NativeMethods.Xmsl_VoutType.XmslVoutType_None;
            vOutId.m_uiVoutIndex = 0;

            NativeMethods.Xmsl_MonitorInfo monitorInfo = new NativeMethods.Xmsl_MonitorInfo();
            monitorInfo.m_bIsConnected = false;
            monitorInfo.m_bEdidOverrideSupported = false;
            monitorInfo.m_uiEdidSize = 0;

            // Before a session exists this dictionary is empty. The port then reads as not
            // passthrough capable, no native call is made, and the out values keep the defaults
            // set above.
            videoOutIdByInputPortIndex.TryGetValue(videoInPortIndex, out vOutId);

            // Only passthrough channels are isPassthroughCapable so if a port is not a passthrough channel then we
            // already know isPassthroughCapable is false.
            isPassthroughCapable = IsPassthroughCapable(videoInPortIndex);
            if (isPassthroughCapable)
            {
                // Get monitor info
                LowLevelReturnCode rc = NativeMethods.Xmsl_GetMonitorInfo(SessionHandle, ref vOutId, ref monitorInfo);
                if (rc == LowLevelReturnCode.XMSL_RC_OK)
                {
                    // The EDID buffer is sized from the size reported by Xmsl_GetMonitorInfo. If
                    // the size changes between the two calls, the retry below re-reads it and
                    // reallocates only when the length differs.
                    var byteArray = new Byte[monitorInfo.m_uiEdidSize];

                    if (byteArray != null)
                    {
                        // Get EDID
                        LowLevelReturnCode rc2 = NativeMethods.Xmsl_GetMonitorEdid(SessionHandle, ref vOutId, monitorInfo.m_bEdidOverrideSupported, monitorInfo.m_uiEdidSize, byteArray);

                        if (rc2 != LowLevelReturnCode.XMSL_RC_OK)
                        {
                            // There are rare cases in which the passed in edidSize from the above call (to
                            // NativeMethods.Xmsl_GetMonitorInfo()) will have been changed by NativeMethods.Xmsl_GetMonitorEdid()
                            // and will then be accessing invalid memory. In this case NativeMethods.Xmsl_GetMonitorInfo() is
                            // called again and a new call to NativeMethods.Xmsl_GetMonitorEdid() is made.
                            rc = NativeMethods.Xmsl_GetMonitorInfo(SessionHandle, ref vOutId, ref monitorInfo);
                            if (rc == LowLevelReturnCode.XMSL_RC_OK)
                            {
                                if (byteArray.Length != monitorInfo.m_uiEdidSize)
                                {
                                    byteArray = new Byte[monitorInfo.m_uiEdidSize];
                                }

                                rc2 = NativeMethods.Xmsl_GetMonitorEdid(SessionHandle, ref vOutId, monitorInfo.m_bEdidOverrideSupported, monitorInfo.m_uiEdidSize, byteArray);
                            }
                            else
                            {
                                string errorMessage = $"{nameof(NativeMethods.Xmsl_GetMonitorInfo)} for output port {vOutId.m_uiVoutIndex} returned {rc}";
                                Log.Error(errorMessage);
                            }
                        }

                        // The out values are only filled when the EDID is read successfully. Any
                        // failure leaves empty names and the all-zero mode, and only logs the
                        // error.
                        if (rc2 == LowLevelReturnCode.XMSL_RC_OK)
                        {
                            EdidParser.EdidParser p = new EdidParser.EdidParser(byteArray);
                            modelName = p.ModelName;
                            manufacturerName = p.ManufacturerName;
                            var vidParamPrfTiming = (EdidParser.VidParamTiming)p.PreferredMode; // CAST operator
                            if (vidParamPrfTiming != null)
                            {
                                // The (int) cast drops any fractional part of the vertical rate.
                                sv2PreferredMode.FrameRate.Numerator = (int)vidParamPrfTiming.GetVerticalRateInHz();
                                sv2PreferredMode.FrameSize.Height = (int)vidParamPrfTiming.GetVerticalActive();
                                sv2PreferredMode.FrameSize.Width = (int)vidParamPrfTiming.GetHorizontalActive();
                                sv2PreferredMode.IsInterlaced = vidParamPrfTiming.IsInterlaced();
                            }
                        }
                        else
                        {
                            string errorMessage = $".{nameof(NativeMethods.Xmsl_GetMonitorEdid)} for output port {vOutId.m_uiVoutIndex} returned {rc2}";
                            Log.Error(errorMessage);
                        }
                    }
                }
                else
                {
                    string errorMessage = $"{nameof(NativeMethods.Xmsl_GetMonitorInfo)} for output port {vOutId.m_uiVoutIndex} returned {rc}";
                    Log.Error(errorMessage);
                }
            }
            preferredMode = sv2PreferredMode;
        }

        /// <summary>
        /// This method determines if an input port is passthrough capable. There is no low-level API to call. If the
        ///<see cref="videoOutIdByInputPortIndex"/> dictionary contains inputPortIndex, then the port is passthrough
        /// capable.
        /// </summary>
        /// <param name="videoInPortIndex">VIDEO_IN port to check for passthrough capability.</param>
        public bool IsPassthroughCapable(uint videoInPortIndex)
        {
            NativeMethods.Xmsl_VoutId vOutId = new NativeMethods.Xmsl_VoutId();
            // A port counts as passthrough capable only when its entry exists and its output type
            // is VinPasstrough. An entry of any other type reads as not capable.
            return videoOutIdByInputPortIndex.TryGetValue(videoInPortIndex, out vOutId) && vOutId.m_eVoutType == NativeMethods.Xmsl_VoutType.XmslVoutType_VinPasstrough;
        }

        /// <summary>
        /// Universal low-level event handler to be fed to the low-level library as a callback function.
        /// </summary>
        /// <param name="sessionHandle">Our session's handle assigned by the low-level library</param>
        /// <param name="eventId">Event ID above, corresponding to event</param>
        /// <param name="eventData">Pointer object to event data (including event ID value)</param>
        /// <param name="userData">Pointer to custom user data. This is not used by the low-level library.</param>
        private void LowLevelEventCallback(IntPtr sessionHandle, NativeMethods.Xmsl_Event eventId, IntPtr eventData, IntPtr userData)
        {
            try
            {
                switch (eventId)
                {
                    case NativeMethods.Xmsl_Event.XmslEvent_NetServerReady:
                        {
                            // Marshal.PtrToStructure copies the native data into a managed struct
                            // here. The queued item therefore holds no pointer into native memory
                            // once this callback returns.
                            var eventArgs = (NativeMethods.Xmsl_NetServerReadyEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NetServerReadyEvent));
                            // The counter starts at -1, so the first queued event is numbered 0.
                            // The number is only used to match enqueue and dequeue log lines.
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_NetServerReady)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_NetServerReadyEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_NetServerReadyLongUrl:
                        {
                            var eventArgs = (NativeMethods.Xmsl_NetServerReadyLongUrlEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NetServerReadyLongUrlEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_NetServerReadyLongUrl)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_NetServerReadyLongUrlEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_StoppedOnEos:
                        {
                            var eventArgs = (NativeMethods.Xmsl_StoppedOnEosEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_StoppedOnEosEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_StoppedOnEos)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_StoppedOnEosEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_StoppedOnFailure:
                        {
                            var eventArgs = (NativeMethods.Xmsl_StoppedOnFailureEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_StoppedOnFailureEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_StoppedOnFailure)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_StoppedOnFailureEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_WrFileClosed:
                        {
                            var eventArgs = (NativeMethods.Xmsl_WrFileOpenCloseEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_WrFileOpenCloseEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_WrFileClosed)}: {eventArgs}");
                            // File events are turned into managed event args here rather than on
                            // the worker thread. The closed event carries the file duration in
                            // milliseconds, and the opened event always carries TimeSpan.Zero.
                            lowLevelEventQueue.Add(new Tuple<XMSLFileOpenClosedEventArgs, int>(
                                    new XMSLFileOpenClosedEventArgs(eventArgs.m_hWrFileModule, false, eventArgs.m_szFilePath, TimeSpan.FromMilliseconds(eventArgs.m_uiFileDurationMsec)),
                                    lowLevelEventCallbackCounter
                                   )
                                  );
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_WrFileOpened:
                        {
                            var eventArgs = (NativeMethods.Xmsl_WrFileOpenCloseEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_WrFileOpenCloseEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_WrFileOpened)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<XMSLFileOpenClosedEventArgs, int>(
                                    new XMSLFileOpenClosedEventArgs(eventArgs.m_hWrFileModule, true, eventArgs.m_szFilePath, TimeSpan.Zero),
                                    lowLevelEventCallbackCounter
                                   )
                                  );
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_VideoInModeChanged:
                        {
                            var eventModeChanged = (NativeMethods.Xmsl_VideoInModeChangedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_VideoInModeChangedEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_VideoInModeChangedEvent)}: {eventModeChanged}");
                            // The cache is updated here on the native thread, before the event is
                            // queued. GetVideoInputSignalParametersAsync can therefore return the
                            // new parameters before InputSignalChanged has been raised. A
                            // synchronous Lock() is used because this callback cannot await. The
                            // native thread blocks while an async reader holds the lock.
                            using (lowLevelDataAsyncLock.Lock())
                            {
                                if (eventModeChanged.m_bValidSignal)
                                {
                                    videoParametersByInputPortIndex[(int)eventModeChanged.m_uiPortIndex] = NativeConverters.ToManaged(eventModeChanged.m_oVideoParams);
                                }
                                else
                                {
                                    // A lost signal stores null instead of removing the key. A
                                    // reader gets null both for a port that never reported and for
                                    // a port with no valid signal.
                                    videoParametersByInputPortIndex[(int)eventModeChanged.m_uiPortIndex] = null;
                                }
                            }
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_VideoInModeChangedEvent, int>(eventModeChanged, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_AudioInModeChanged:
                        {
                            var eventAudioChanged = (NativeMethods.Xmsl_AudioInModeChangedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_AudioInModeChangedEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_AudioInModeChangedEvent)}: {eventAudioChanged}");
                            using (lowLevelDataAsyncLock.Lock())
                            {
                                if (eventAudioChanged.m_bValidSignal)
                                {
                                    audioParametersByInputPortIndex[(int)eventAudioChanged.m_uiPortIndex] = NativeConverters.ToManaged(eventAudioChanged.m_oAudioParams);
                                }
                                else
                                {
                                    // As with video, a lost audio signal stores null, so readers
                                    // cannot tell "no signal" from "never reported".
                                    audioParametersByInputPortIndex[(int)eventAudioChanged.m_uiPortIndex] = null;
                                }
                            }
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_AudioInModeChangedEvent, int>(eventAudioChanged, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_NetClientSkipFrame:
                        {
                            var eventArgs = (NativeMethods.Xmsl_NetClientSkipFrameEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_NetClientSkipFrameEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_NetClientSkipFrame)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_NetClientSkipFrameEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_ButtonStateChanged:
                        {
                            var eventArgs = (NativeMethods.Xmsl_ButtonStateChangedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_ButtonStateChangedEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_ButtonStateChangedEvent)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_ButtonStateChangedEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_LcdScrollLooped:
                        {
                            var eventArgs = (NativeMethods.Xmsl_LcdScrollLoopedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_LcdScrollLoopedEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_LcdScrollLooped)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_LcdScrollLoopedEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_MonitorHotPlugDetected:
                        {
                            var eventArgs = (NativeMethods.Xmsl_MonitorHotPlugDetectedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_MonitorHotPlugDetectedEvent));
                            Interlocked.Add(ref lowLevelEventCallbackCounter, 1);
                            Log.Debug($"[XmslEvent] Enqueuing Event {lowLevelEventCallbackCounter}: {nameof(NativeMethods.Xmsl_Event.XmslEvent_MonitorHotPlugDetected)}: {eventArgs}");
                            lowLevelEventQueue.Add(new Tuple<NativeMethods.Xmsl_MonitorHotPlugDetectedEvent, int>(eventArgs, lowLevelEventCallbackCounter));
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_AudioGlitch:
                        {
                            // Sample dropped or discontinuity in LTC input.
                            var eventArgs = (NativeMethods.Xmsl_AudioGlitchEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_AudioGlitchEvent));
                            // Audio glitches are only logged. They are neither counted nor queued,
                            // and no managed event is raised for them.
                            Log.Debug($"[XmslEvent]: Event: {nameof(NativeMethods.Xmsl_Event.XmslEvent_AudioGlitch)}: module eventArgs h{eventArgs.m_hModule}, type = {eventArgs.m_eType}, sample dropped = {eventArgs.m_uiNbSamplesDropped}");
                            break;
                        }
                    case NativeMethods.Xmsl_Event.XmslEvent_FrameSkipped:
                        {
                            // Indicates that a frame has been skipped at the encoding if the source module is an encoder.
                            var eventArgs = (NativeMethods.Xmsl_FrameSkippedEvent)Marshal.PtrToStructure(eventData, typeof(NativeMethods.Xmsl_FrameSkippedEvent));
                            // Skipped frames are only logged. They are neither counted nor queued.
                            Log.Debug($"[XmslEvent]: Event: {nameof(NativeMethods.Xmsl_Event.XmslEvent_FrameSkipped)}: module eventArgs h{eventArgs.m_hModule}, count = {eventArgs.m_uiSkipCount}");
                            break;
                        }
                    default:
                        {
                            // Unknown event ids are logged and dropped, so a new native event type
                            // is silently ignored until a case is added.
                            Log.Warn($"[XmslEvent] Low-level callback received unhandled event ID: {(int)eventId}");
                            break;
                        }
                }
            }
            catch (InvalidOperationException)
            {
                // We end up in this block when the curreent thread is exiting but the low-level library has not yet
                // unregistered the callback or stopped propagating events. In this situation we do not want to take
                // any action.
            }
            catch (Exception e)
            {
                // Any other failure is logged and rethrown into the native caller, so it surfaces
                // inside the low-level library.
                Log.Error($"[XmslEvent] {nameof(LowLevelFrontEnd)}: low-level callback handler crashed while handling event ID {eventId}: propagating back to unmanaged code!", e);
                throw;
            }
        }

        /// <summary>
        /// Parses the low-level device information.
        /// </summary>
        /// <param name="deviceInformation">An XMSL device info structure.</param>
        private CPUConfiguration CPUConfigurationFromDeviceInfo(ref NativeMethods.Xmsl_DeviceInfo deviceInformation)
        {
            // When the system processor is not on board the result is Stacked, whatever
            // m_bExtProcessorAvailable says.
            if (true == deviceInformation.m_bSysProcessorOnBoard)
            {
                if (false == deviceInformation.m_bExtProcessorAvailable)
                {
                    return CPUConfiguration.SingleNoInternal;
                }
                else
                {
                    return CPUConfiguration.SingleWithInternal;
                }
            }
            else
            {
                return CPUConfiguration.Stacked;
            }
        }

        /// <summary>
        /// Starts a thread that monitors the event queue, parses the events returned from the low-level library, and
        /// forwards the events to the appropriate managed events. We have to use our own queue and thread because the
        /// documentation for the low-level library stipulates we cannot assume any thread affinity for the event
        /// delegate callback.
        /// </summary>
        /// <param name="cancelToken">A cancellation token that lets our caller stop this thread</param>
        private void StartProcessLowLevelEventsThread(CancellationToken cancelToken)
        {
            // The thread is created with default settings, so it is a foreground thread. It keeps
            // the process alive until cancelSource is cancelled. Every managed event handler runs
            // on this one thread in queue order, so a slow handler delays all later events.
            Thread processLowLevelEventsThread = new Thread(() =>
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        // This blocking collection is a concurrent version of our producer/consumer queue, so we
                        // don't have to worry about any mutexes/locks/etc.
                        object lowLevelEvent = null;
                        try
                        {
                            // Take blocks until an item arrives or the token is cancelled.
                            // Cancellation throws OperationCanceledException, which leaves
                            // lowLevelEvent null, and the while condition then ends the loop.
                            lowLevelEvent = lowLevelEventQueue.Take(cancelToken);
                        }
                        catch (InvalidOperationException)
                        {
                            // The collection was marked as complete for adding - in that case we're probably calling Dispose()
                            // So we just keep going until we hit the stop condition.
                        }
                        catch (OperationCanceledException)
                        {
                            // This exception is thrown when the cancelToken is... cancelled. If this happens, we simply
                            // exit
                        }

                        // A null item comes from a failed or cancelled Take and is skipped. No
                        // managed event is raised for it.
                        if(null != lowLevelEvent)
                        {
                            if (lowLevelEvent is Tuple<NativeMethods.Xmsl_StoppedOnFailureEvent, int>)
                            {
                                NativeMethods.Xmsl_StoppedOnFailureEvent eventMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_StoppedOnFailureEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_StoppedOnFailureEvent, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_StoppedOnFailureEvent)}: {eventMessage}");
                                StoppedOnFailure?.Invoke(this, new XMSLModuleReturnCodeEventArgs(eventMessage.m_hModule, eventMessage.m_eErrorCode));
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_StoppedOnEosEvent, int>)
                            {
                                NativeMethods.Xmsl_StoppedOnEosEvent eventMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_StoppedOnEosEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_StoppedOnEosEvent, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_StoppedOnEosEvent)}: {eventMessage}");
                                StoppedOnEndOfStream?.Invoke(this, new XMSLModuleEventArgs(eventMessage.m_hModule));
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_NetServerReadyEvent, int>)
                            {
                                NativeMethods.Xmsl_NetServerReadyEvent eventMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_NetServerReadyEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_NetServerReadyEvent, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_NetServerReadyEvent)}: {eventMessage}");
                                NetServerIsReady?.Invoke(this, new XMSLNetServerEventArgs(eventMessage.m_hNetServerModule, eventMessage.m_bIsReady, eventMessage.m_szUrl, eventMessage.m_szSdp));
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_NetServerReadyLongUrlEvent, int>)
                            {
                                NativeMethods.Xmsl_NetServerReadyLongUrlEvent eventMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_NetServerReadyLongUrlEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_NetServerReadyLongUrlEvent, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_NetServerReadyLongUrlEvent)}: {eventMessage}");
                                NetServerIsReady?.Invoke(this, new XMSLNetServerEventArgs(eventMessage.m_hNetServerModule, eventMessage.m_bIsReady, eventMessage.m_szUrl, eventMessage.m_szSdp));
                            }
                            else if (lowLevelEvent is Tuple<XMSLFileOpenClosedEventArgs, int>)
                            {
                                XMSLFileOpenClosedEventArgs eventMessage = (lowLevelEvent as Tuple<XMSLFileOpenClosedEventArgs, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<XMSLFileOpenClosedEventArgs, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(XMSLFileOpenClosedEventArgs)}: {eventMessage}");
                                FileWriteOpenClosed?.Invoke(this, eventMessage);
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_VideoInModeChangedEvent, int>)
                            {
                                NativeMethods.Xmsl_VideoInModeChangedEvent eventModeChanged = (lowLevelEvent as Tuple<NativeMethods.Xmsl_VideoInModeChangedEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_VideoInModeChangedEvent, int>).Item2;
                                // A pair id of 0 means the event stands alone and is raised at
                                // once with video only. Any other id is matched with the audio
                                // event carrying the same id. The two are combined into one HDMI
                                // InputSignalChanged, and whichever arrives first waits in the
                                // pair dictionary.
                                if (0 == eventModeChanged.m_uiEventPairUid)
                                {
                                    Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_VideoInModeChangedEvent)}: {eventModeChanged} (no pair)");
                                    InputSignalChanged?.Invoke(this, new InputSignalChangedEventArgs((int)eventModeChanged.m_uiPortIndex, eventModeChanged.m_bValidSignal, eventModeChanged.m_bValidSignal ? NativeConverters.ToManaged(eventModeChanged.m_oVideoParams) : null));
                                }
                                else
                                {
                                    NativeMethods.Xmsl_AudioInModeChangedEvent eventA;
                                    // The pair dictionaries are read and written only on this
                                    // worker thread, so they need no lock. A waiting half stays
                                    // stored until its partner with the same id is dequeued.
                                    if (audioEventByEventPairID.TryGetValue(eventModeChanged.m_uiEventPairUid, out eventA))
                                    {
                                        audioEventByEventPairID.Remove(eventModeChanged.m_uiEventPairUid);
                                        Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_VideoInModeChangedEvent)}: {eventModeChanged} (pair ##{eventModeChanged.m_uiEventPairUid} completed)");
                                        // The combined event takes its port index from the video
                                        // half and always reports AVCombination.AudioAndVideo. Each half
                                        // contributes parameters only when its own m_bValidSignal
                                        // is set.
                                        InputSignalChanged?.Invoke(this, new InputSignalChangedEventArgs((int)eventModeChanged.m_uiPortIndex, AVCombination.AudioAndVideo, eventModeChanged.m_bValidSignal, eventModeChanged.m_bValidSignal ? NativeConverters.ToManaged(eventModeChanged.m_oVideoParams) : null, eventA.m_bValidSignal, eventA.m_bValidSignal ? NativeConverters.ToManaged(eventA.m_oAudioParams) : null));
                                    }
                                    else
                                    {
                                        Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_VideoInModeChangedEvent)}: {eventModeChanged} (waiting for pair ##{eventModeChanged.m_uiEventPairUid})");
                                        videoEventByEventPairID[eventModeChanged.m_uiEventPairUid] = eventModeChanged;
                                    }
                                }
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_AudioInModeChangedEvent, int>)
                            {
                                NativeMethods.Xmsl_AudioInModeChangedEvent eventAudioChanged = (lowLevelEvent as Tuple<NativeMethods.Xmsl_AudioInModeChangedEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_AudioInModeChangedEvent, int>).Item2;
                                // This mirrors the video branch. A pair id of 0 raises an
                                // audio-only event, and any other id waits for or completes the
                                // matching video event.
                                if (0 == eventAudioChanged.m_uiEventPairUid)
                                {
                                    Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_AudioInModeChangedEvent)}: {eventAudioChanged} (no pair)");
                                    InputSignalChanged?.Invoke(this, new InputSignalChangedEventArgs((int)eventAudioChanged.m_uiPortIndex, eventAudioChanged.m_bValidSignal, eventAudioChanged.m_bValidSignal ? NativeConverters.ToManaged(eventAudioChanged.m_oAudioParams) : null));
                                }
                                else
                                {
                                    NativeMethods.Xmsl_VideoInModeChangedEvent eventV;
                                    if (videoEventByEventPairID.TryGetValue(eventAudioChanged.m_uiEventPairUid, out eventV))
                                    {
                                        videoEventByEventPairID.Remove(eventAudioChanged.m_uiEventPairUid);
                                        Log.Debug($"[XmslEvent] Dequeuing Event {counterMessage}: {nameof(NativeMethods.Xmsl_AudioInModeChangedEvent)}: {eventAudioChanged} (pair ##{eventAudioChanged.m_uiEventPairUid} completed)");
                                        // The port index comes from the stored video event, not
                                        // the audio one, so both pairing orders report the same
                                        // port.
                                        InputSignalChanged?.Invoke(this, new InputSignalChangedEventArgs((int)eventV.m_uiPortIndex, AVCombination.AudioAndVideo, eventV.m_bValidSignal, eventV.m_bValidSignal ? NativeConverters.ToManaged(eventV.m_oVideoParams) : null, eventAudioChanged.m_bValidSignal, eventAudioChanged.m_bValidSignal ? NativeConverters.ToManaged(eventAudioChanged.m_oAudioParams) : null));
                                    }
                                    else
                                    {
                                        Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_AudioInModeChangedEvent)}: {eventAudioChanged} (waiting for pair ##{eventAudioChanged.m_uiEventPairUid})");
                                        audioEventByEventPairID[eventAudioChanged.m_uiEventPairUid] = eventAudioChanged;
                                    }
                                }
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_ButtonStateChangedEvent, int>)
                            {
                                NativeMethods.Xmsl_ButtonStateChangedEvent eventArgs = (lowLevelEvent as Tuple<NativeMethods.Xmsl_ButtonStateChangedEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_ButtonStateChangedEvent, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_ButtonStateChangedEvent)}: {eventArgs}");
                                ButtonStateChanged?.Invoke(this, new ButtonStateChangedEventArgs(NativeConverters.ToManaged(eventArgs.m_eUserIoId), eventArgs.m_bNewState, TimeSpan.FromMilliseconds(eventArgs.m_uiOldStateTimeMsec)));
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_LcdScrollLoopedEvent, int>)
                            {
                                NativeMethods.Xmsl_LcdScrollLoopedEvent eventArgs = (lowLevelEvent as Tuple<NativeMethods.Xmsl_LcdScrollLoopedEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_LcdScrollLoopedEvent, int>).Item2;
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_LcdScrollLoopedEvent)}: {eventArgs}");
                                LCDScrollLooped?.Invoke(this, new LCDScrollLoopedEventArgs(NativeConverters.ToManaged(eventArgs.m_eUserIoId), eventArgs.m_uiLinePos));
                            }
                            else if (lowLevelEvent is Tuple<NativeMethods.Xmsl_MonitorHotPlugDetectedEvent, int>)
                            {
                                NativeMethods.Xmsl_MonitorHotPlugDetectedEvent eventArgs = (lowLevelEvent as Tuple<NativeMethods.Xmsl_MonitorHotPlugDetectedEvent, int>).Item1;
                                int counterMessage = (lowLevelEvent as Tuple<NativeMethods.Xmsl_MonitorHotPlugDetectedEvent, int>).Item2;
                                uint vinPortIndex = 0;
                                // An on-board output reports input port 0 and sets the on-board
                                // flag. For any other output the input is found by matching its
                                // passthrough output id. If no input matches, 0 is reported as
                                // well, which looks the same as a real match on port 0.
                                if (eventArgs.m_oVoutId.m_eVoutType != NativeMethods.Xmsl_VoutType.XmslVoutType_OnBoard)
                                {
                                    foreach (KeyValuePair<uint, NativeMethods.Xmsl_VoutId> pair in videoOutIdByInputPortIndex)
                                    {
                                        if (pair.Value == eventArgs.m_oVoutId)
                                        {
                                            vinPortIndex = pair.Key;
                                            break;
                                        }
                                    }

                                }
                                Log.Debug($"[XmslEvent] Dequeued Event {counterMessage}: {nameof(NativeMethods.Xmsl_MonitorHotPlugDetectedEvent)}: {eventArgs}");
                                MonitorHotPlugDetected?.Invoke(this, new XMSLMonitorHotPlugDetectedEventArgs(eventArgs.m_bPlugged, vinPortIndex, (eventArgs.m_oVoutId.m_eVoutType == NativeMethods.Xmsl_VoutType.XmslVoutType_OnBoard) ? true : false));
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception e)
                    {
                        // An exception thrown by a subscriber lands here and is logged. The loop
                        // then goes on with the next event, so one faulty handler does not stop
                        // event delivery.
                        string msg = $"[XmslEvent] Exception occurred in XMSL event processing";
                        Log.Error(msg, e);
                    }
                }
            })
            {
                // The thread is named so it can be picked out in debuggers and thread dumps. Each
                // StartEventsMonitoring call starts another thread reading the same queue.
                Name = "LowLev/ProcEvnt"
            };

            processLowLevelEventsThread.Start();
        }

        /// <summary>
        /// Populates member variables from the device information populated in the constructor body
        /// </summary>
        private void InitSessionData()
        {
            // This whole block, microphone setup included, runs only when there are more audio
            // inputs than video inputs. Otherwise HasMicrophoneInput stays false,
            // MicrophoneInputPortIndex stays -1, and the format fields keep their initial values.
            // The check also keeps the unsigned subtraction below from wrapping.
            if (fixedDeviceInformation.m_uiAinCount > fixedDeviceInformation.m_uiVinCount)
            {
                // The array holds every audio input above the video-input range except the last
                // one, which becomes the microphone below. For example, with m_uiAinCount 6 and
                // m_uiVinCount 2 the array has 3 entries holding ports 2, 3 and 4, and the
                // microphone is port 5. When m_uiAinCount is exactly one more than m_uiVinCount
                // the array is empty and HasAnalogAudioInputs is false, but the microphone is
                // still set up.
                AnalogAudioInputPortIndices = new int[(fixedDeviceInformation.m_uiAinCount - fixedDeviceInformation.m_uiVinCount) - 1];
                HasAnalogAudioInputs = (AnalogAudioInputPortIndices.Length > 0);
                for (var i = 0; i < AnalogAudioInputPortIndices.Length; i++)
                {
                    AnalogAudioInputPortIndices[i] = (int)(i + fixedDeviceInformation.m_uiVinCount);
                    NativeMethods.Xmsl_AudioVolumeInfo info = new NativeMethods.Xmsl_AudioVolumeInfo();
                    LowLevelReturnCode rc = NativeMethods.Xmsl_GetAudioVolume(SessionHandle, true, (uint)AnalogAudioInputPortIndices[i], ref info);
                    if (LowLevelReturnCode.XMSL_RC_OK == rc)
                    {
                        // Native gain values are in hundredths of a dB, so -1250 becomes -12.5.
                        // The zero test gives the same result as the division and only spells out
                        // that 0 maps to 0.
                        gainRangesByInputPortIndex.Add(i + (int)fixedDeviceInformation.m_uiVinCount, new Tuple<int, int, double, double>((int)info.m_uiMinVolume, (int)info.m_uiMaxVolume, (info.m_iMinVolumeGainDb != 0) ? (info.m_iMinVolumeGainDb / 100.0) : 0, (info.m_iMaxVolumeGainDb != 0) ? (info.m_iMaxVolumeGainDb / 100.0) : 0));
                        defaultGainByInputPortIndex.Add(i + (int)fixedDeviceInformation.m_uiVinCount, new Tuple<int, double, bool>((int)info.m_uiCurVolume, (info.m_iCurVolumeGainDb != 0) ? (info.m_iCurVolumeGainDb / 100.0) : 0, info.m_bMuted));
                    }
                    else
                    {
                        // When the volume query fails the port still gets an entry, with all-zero
                        // ranges and unmuted. Every analog input index therefore always has a key
                        // in both dictionaries.
                        gainRangesByInputPortIndex.Add(i + (int)fixedDeviceInformation.m_uiVinCount, new Tuple<int, int, double, double>(0, 0, 0.0, 0.0));
                        defaultGainByInputPortIndex.Add(i + (int)fixedDeviceInformation.m_uiVinCount, new Tuple<int, double, bool>(0, 0.0, false));
                    }
                }

                HasMicrophoneInput = true;
                // The microphone is taken to be the last audio input port, so its index is
                // m_uiAinCount - 1. In the example above that is port 5.
                MicrophoneInputPortIndex = (int)fixedDeviceInformation.m_uiAinCount - 1;
                NativeMethods.Xmsl_AudioVolumeInfo info2 = new NativeMethods.Xmsl_AudioVolumeInfo();
                LowLevelReturnCode rc2 = NativeMethods.Xmsl_GetAudioVolume(SessionHandle, true, (uint)MicrophoneInputPortIndex, ref info2);
                if (LowLevelReturnCode.XMSL_RC_OK == rc2)
                {
                    // As above, -1250 hundredths of a dB become -12.5 dB.
                    gainRangesByInputPortIndex.Add(MicrophoneInputPortIndex, new Tuple<int, int, double, double>((int)info2.m_uiMinVolume, (int)info2.m_uiMaxVolume, info2.m_iMinVolumeGainDb / 100.0, info2.m_iMaxVolumeGainDb / 100.0));
                    defaultGainByInputPortIndex.Add(MicrophoneInputPortIndex, new Tuple<int, double, bool>((int)info2.m_uiCurVolume, (info2.m_iCurVolumeGainDb != 0) ? (info2.m_iCurVolumeGainDb / 100.0) : 0, info2.m_bMuted));
                }
                else
                {
                    gainRangesByInputPortIndex.Add(MicrophoneInputPortIndex, new Tuple<int, int, double, double>(0, 0, 0.0, 0.0));
                    defaultGainByInputPortIndex.Add(MicrophoneInputPortIndex, new Tuple<int, double, bool>(0, 0.0, false));
                   }


                NativeMethods.Xmsl_IoInfo ioInfo = new NativeMethods.Xmsl_IoInfo();
                ioInfo.m_eType = NativeMethods.Xmsl_IoInfoType.XmslIoInfoType_AudioIn;
                // The analog capture format is read from the first analog input only and applied
                // to all of them. If the native call fails or there are no analog inputs,
                // PreferredAnalogInputCaptureFormat keeps its default value.
                if (HasAnalogAudioInputs && NativeMethods.Xmsl_GetIoInfo(SessionHandle, (uint)AnalogAudioInputPortIndices[0], ref ioInfo) == LowLevelReturnCode.XMSL_RC_OK)
                {
                    // The audio port analog formats are ordered starting with the highest numbered, so loop downwards
                    // to find the highest supported format.
                    for (int i = 31 ; i >= 0; i--)
                    {
                        // The bit index runs from 31 down to 0, so the first supported flag found
                        // is the highest bit set. For example, supported flags 0b0110 give bit 2,
                        // not bit 1.
                        NativeMethods.Xmsl_AudioFormat audioFormat = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                        if (ioInfo.m_oAudio.m_flSupportedFormats.HasFlag(audioFormat))
                        {
                            PreferredAnalogInputCaptureFormat = audioFormat;
                            break;
                        }
                    }
                }

                // The microphone port is queried with the same ioInfo that was used for the analog
                // input query. SupportedMicrophoneCaptureFormats stays empty if this call fails.
                if (NativeMethods.Xmsl_GetIoInfo(SessionHandle, (uint)MicrophoneInputPortIndex, ref ioInfo) == LowLevelReturnCode.XMSL_RC_OK)
                {
                    List<NativeMethods.Xmsl_AudioFormat> supportedFormats = new List<NativeMethods.Xmsl_AudioFormat>();

                    // 16BitStereo96000Hz is only supported in stream mode.
                    for (int i = 0; i < 32; i++)
                    {
                        NativeMethods.Xmsl_AudioFormat audioFormat = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                        // Formats are collected from the lowest bit upwards, so the array is
                        // ordered from lowest to highest flag value. The 96 kHz 16-bit stereo
                        // format is left out even when the port reports it.
                        if (ioInfo.m_oAudio.m_flSupportedFormats.HasFlag(audioFormat) && audioFormat != NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo96000Hz)
                        {
                            supportedFormats.Add(audioFormat);
                        }
                    }
                    SupportedMicrophoneCaptureFormats = supportedFormats.ToArray();
                }
            }

            if (fixedDeviceInformation.m_uiAoutCount > fixedDeviceInformation.m_uiVoutCount)
            {
                List<int> indices = new List<int>();
                NativeMethods.Xmsl_IoInfo ioInfo = new NativeMethods.Xmsl_IoInfo();
                ioInfo.m_eType = NativeMethods.Xmsl_IoInfoType.XmslIoInfoType_AudioOut;
                // Every audio output from 0 to m_uiAoutCount - 1 gets volume entries, including
                // non-analog ones. Only outputs whose type reads as analog go into
                // AnalogAudioOutputPortIndices.
                for (uint i = 0; i < fixedDeviceInformation.m_uiAoutCount; i++)
                {
                    if (NativeMethods.Xmsl_GetIoInfo(SessionHandle, i, ref ioInfo) == LowLevelReturnCode.XMSL_RC_OK)
                    {
                        if (ioInfo.m_oAudio.m_eType == NativeMethods.Xmsl_AudioIoType.XmslAudioIoType_Analog)
                        {
                            indices.Add((int)i);
                        }
                        else if (ioInfo.m_oAudio.m_eType == NativeMethods.Xmsl_AudioIoType.XmslAudioIoType_DisplayPort)
                        {
                            // If several outputs report DisplayPort audio, the last one found
                            // wins. If none do, the index stays -1.
                            DisplayPortAudioPortIndex = (int)i;
                        }
                    }

                    NativeMethods.Xmsl_AudioVolumeInfo info = new NativeMethods.Xmsl_AudioVolumeInfo();
                    LowLevelReturnCode rc = NativeMethods.Xmsl_GetAudioVolume(SessionHandle, false, i, ref info);
                    if (LowLevelReturnCode.XMSL_RC_OK == rc)
                    {
                        volumeRangesByOutputPortIndex.Add((int)i, new Tuple<int, int, double, double>((int)info.m_uiMinVolume, (int)info.m_uiMaxVolume, (info.m_iMinVolumeGainDb != 0) ? (info.m_iMinVolumeGainDb / 100.0) : 0, (info.m_iMaxVolumeGainDb != 0) ? (info.m_iMaxVolumeGainDb / 100.0) : 0));
                        defaultVolumeByOutputPortIndex.Add((int)i, new Tuple<int, double, bool>((int)info.m_uiCurVolume, (info.m_iCurVolumeGainDb != 0) ? (info.m_iCurVolumeGainDb / 100.0) : 0, info.m_bMuted));
                    }
                    else
                    {
                        volumeRangesByOutputPortIndex.Add((int)i, new Tuple<int, int, double, double>(0, 0, 0.0, 0.0));
                        defaultVolumeByOutputPortIndex.Add((int)i, new Tuple<int, double, bool>(0, 0.0, false));
                    }
                }
                if (indices.Count > 0)
                {
                    // When no analog output is found, AnalogAudioOutputPortIndices keeps its empty
                    // array rather than becoming null.
                    AnalogAudioOutputPortIndices = indices.ToArray();
                }
            }

            for (uint i = 0; i < fixedDeviceInformation.m_uiVinPassthroughCount; i++)
            {
                NativeMethods.Xmsl_VinPassthroughInfo info = new NativeMethods.Xmsl_VinPassthroughInfo();
                if (NativeMethods.Xmsl_GetVinPassthroughInfo(SessionHandle, i, ref info) == LowLevelReturnCode.XMSL_RC_OK)
                {
                    // Dictionary.Add throws ArgumentException if two passthrough entries report
                    // the same video input index. Entries whose native query fails are left out,
                    // so those inputs read as not passthrough capable.
                    videoOutIdByInputPortIndex.Add(info.m_uiVinIndex, info.m_oVoutId);
                }
            }
        }

        /// <summary>
        /// Throws an InvalidOperationException with a given message if there is no current session in progress
        /// </summary>
        /// <param name="callerName"></param>
        private void ThrowIfNoSessioninProgress([CallerMemberName] string callerName = "")
        {
            // Every property that reads session data calls this first, so reading those values
            // before StartSession succeeds throws InvalidOperationException naming the caller.
            if (IntPtr.Zero == SessionHandle)
            {
                throw new InvalidOperationException(callerName + " must not be called before StartSession()");
            }
        }

        /// <summary>
        /// Global logging object to log to output window, file, console, etc
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// The number of 100-nanosecond ticks in a microsecond
        /// </summary>
        private static readonly double TicksPerMicrosecond = 10.0;

        /// <summary>
        /// Caches the result of GetDeviceCount so we can just return it to callers without hitting the API multiple
        /// times.
        /// </summary>
        private static int? deviceCount = null;

    }
}
