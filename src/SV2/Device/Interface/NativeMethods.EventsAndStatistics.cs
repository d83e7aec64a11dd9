using System;
using System.Runtime.InteropServices;

namespace SV2.Device.Interface
{
    public partial class NativeMethods
    {
        public partial struct Xmsl_NetServerReadyLongUrlEvent
        {
            /// <summary>
            /// Value equality across the module handle, ready flag, URL and SDP; a boxed value of
            /// any other type is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // The exact runtime type must match before the unboxing cast, so the cast that
                // follows cannot fail.
                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetServerReadyLongUrlEvent rhsObj = (Xmsl_NetServerReadyLongUrlEvent)obj;

                // Strings are compared by value with ordinal equality.
                return m_hNetServerModule == rhsObj.m_hNetServerModule &&
                       m_bIsReady == rhsObj.m_bIsReady &&
                       m_szUrl == rhsObj.m_szUrl &&
                       m_szSdp == rhsObj.m_szSdp;
            }

            public override int GetHashCode()
            {
                int hash = m_hNetServerModule.GetHashCode();

                // Each step rotates the running value left by 2 bits before adding the next field,
                // so field order affects the result; for example 0x40000001 becomes 0x00000005
                // after rotation. The right shift is arithmetic on int, so negative values carry
                // sign bits into the low bits.
                hash = (hash << 2) | (hash >> 30);
                hash += m_bIsReady.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                // A null URL or SDP string, such as in a default struct, adds 0; Equals
                // tolerates null strings because string == accepts them.
                hash += m_szUrl?.GetHashCode() ?? 0;
                hash = (hash << 2) | (hash >> 30);
                hash += m_szSdp?.GetHashCode() ?? 0;

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Net server module = {0}, IsReady = {1}. URL = {2}, SDP = {3}",
                    m_hNetServerModule, m_bIsReady, m_szUrl, m_szSdp);
            }
        };

        /// <summary>
        /// The event details supporting FileWriter module's event.
        /// </summary>
        public struct Xmsl_WrFileOpenCloseEvent
        {
            /// <summary>
            /// The handle to a FileWriter module.
            /// </summary>
            public ulong m_hWrFileModule;

            /// <summary>
            /// File path or URL of the recorded file where applicable.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_szFilePath;

            /// <summary>
            /// Duration of the recorded file in milliseconds.
            /// </summary>
            public uint m_uiFileDurationMsec;

            /// <summary>
            /// Operators forward to Equals, so == and Equals always agree; the arguments are boxed
            /// on each call.
            /// </summary>
            public static bool operator ==(Xmsl_WrFileOpenCloseEvent value1, Xmsl_WrFileOpenCloseEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_WrFileOpenCloseEvent value1, Xmsl_WrFileOpenCloseEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_WrFileOpenCloseEvent rhsObj = (Xmsl_WrFileOpenCloseEvent)obj;

                // Paths are compared with ordinal, case-sensitive string equality.
                return (m_hWrFileModule == rhsObj.m_hWrFileModule &&
                        m_szFilePath == rhsObj.m_szFilePath &&
                        m_uiFileDurationMsec == rhsObj.m_uiFileDurationMsec);
            }

            public override int GetHashCode()
            {
                int hash = m_hWrFileModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                // A null path string adds 0, as Equals compares null strings without error.
                hash += m_szFilePath?.GetHashCode() ?? 0;
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiFileDurationMsec.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "File writer module = {0}, File path = {1}, File duration = {2} ms",
                    m_hWrFileModule, m_szFilePath, m_uiFileDurationMsec);
            }
        };

        /// <summary>
        /// The video input port details supporting XmslEvent_VideoInPortModeChanged event.
        /// </summary>
        public struct Xmsl_VideoInModeChangedEvent
        {
            /// <summary>
            /// The zero-based identifier of the video input port and the link.
            /// </summary>
            public uint m_uiPortIndex;

            /// <summary>
            /// The flag essentially indicating whether the video sync signal is present and Display Timing is valid.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bValidSignal;

            /// <summary>
            /// The current video input parameters as in Display Timing.
            /// </summary>
            public Xmsl_VideoParameters m_oVideoParams;

            /// <summary>
            /// Starting with V2.9, HalfDuplex port bring-up issues 2 EventTypeVideoInModeChanged events: Start and Stop, corresponding to Display Timing before and after bring-up.
            /// UID in these two events is the same, allowing to correlate them.
            /// </summary>
            public uint m_uiEventPairUid;

            public static bool operator ==(Xmsl_VideoInModeChangedEvent value1, Xmsl_VideoInModeChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_VideoInModeChangedEvent value1, Xmsl_VideoInModeChangedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_VideoInModeChangedEvent rhsObj = (Xmsl_VideoInModeChangedEvent)obj;

                // The port index, signal flag and pair UID must always match; the UID ties
                // together the Start and Stop events from a single bring-up.
                bool equal = (m_uiPortIndex == rhsObj.m_uiPortIndex) &&
                          (m_bValidSignal == rhsObj.m_bValidSignal) &&
                          (m_uiEventPairUid == rhsObj.m_uiEventPairUid);

                // Video parameters are compared only when both sides report a valid signal; with
                // no signal the parameter block is ignored, so two invalid-signal events with
                // different stale parameters are equal.
                if (equal && m_bValidSignal)
                {
                    equal = (m_oVideoParams == rhsObj.m_oVideoParams);
                }

                return equal;
            }

            public override int GetHashCode()
            {
                int hash = m_uiPortIndex.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_bValidSignal.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiEventPairUid.GetHashCode();

                // Mirrors Equals: parameters feed the hash only when the signal is valid, so
                // events that Equals treats as equal also hash the same.
                if (m_bValidSignal)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += m_oVideoParams.GetHashCode();
                }

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Port index = {0}, Valid signal = {1}, Pair ID = {2}, Video parameters = {3}",
                    m_uiPortIndex, m_bValidSignal, m_uiEventPairUid, m_oVideoParams);
            }
        };

        /// <summary>
        /// The audio port details supporting XmslEvent_AudioInPortModeChanged event.
        /// </summary>
        public struct Xmsl_AudioInModeChangedEvent
        {
            /// <summary>
            /// The zero-based identifier of the audio port and the link.
            /// </summary>
            public uint m_uiPortIndex;

            /// <summary>
            /// The flag essentially indicating whether the AES3 bitstream is present and Display Timing is valid.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bValidSignal;

            /// <summary>
            /// The current audio input parameters as in Display Timing and AES3 headers.
            /// </summary>
            public Xmsl_AudioParameters m_oAudioParams;

            /// <summary>
            /// Starting with V2.9, HalfDuplex port bring-up issues 2 EventTypeAudioInModeChanged events: Start and Stop, corresponding to Audio Parameters before and after the bring-up.
            /// UID in these two events is the same, allowing to correlate them.
            /// </summary>
            public uint m_uiEventPairUid;

            public static bool operator ==(Xmsl_AudioInModeChangedEvent value1, Xmsl_AudioInModeChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioInModeChangedEvent value1, Xmsl_AudioInModeChangedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_AudioInModeChangedEvent rhsObj = (Xmsl_AudioInModeChangedEvent)obj;

                bool equal = (m_uiPortIndex == rhsObj.m_uiPortIndex) &&
                             (m_bValidSignal == rhsObj.m_bValidSignal) &&
                             (m_uiEventPairUid == rhsObj.m_uiEventPairUid);

                // Audio parameters are compared only when the signal is valid; with no signal any
                // leftover parameter values do not affect equality.
                if (equal && m_bValidSignal)
                {
                    equal = (m_oAudioParams == rhsObj.m_oAudioParams);
                }

                return equal;
            }

            public override int GetHashCode()
            {
                int hash = m_uiPortIndex.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_bValidSignal.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiEventPairUid.GetHashCode();

                // Kept in step with Equals so that equal events always produce equal hashes.
                if (m_bValidSignal)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += m_oAudioParams.GetHashCode();
                }

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Port index = {0}, Valid signal = {1}, Pair ID = {2}, Audio parameters = {3}",
                    m_uiPortIndex, m_bValidSignal, m_uiEventPairUid, m_oAudioParams);
            }
        };

        /// <summary>
        /// The event details supporting Composer Completed module's event.
        /// </summary>
        public struct Xmsl_EndTransitEvent
        {
            /// <summary>
            /// The handle to a composer module.
            /// </summary>
            public ulong m_hCompModule;

            /// <summary>
            /// The input on which the transition was completed.
            /// </summary>
            public uint m_uiInputIndex;

            public static bool operator ==(Xmsl_EndTransitEvent value1, Xmsl_EndTransitEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_EndTransitEvent value1, Xmsl_EndTransitEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_EndTransitEvent rhsObj = (Xmsl_EndTransitEvent)obj;

                return (m_hCompModule == rhsObj.m_hCompModule &&
                        m_uiInputIndex == rhsObj.m_uiInputIndex);
            }

            public override int GetHashCode()
            {
                int hash = m_hCompModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiInputIndex.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Handle = {0}, input index = {1}",
                    m_hCompModule, m_uiInputIndex);
            }
        };

        /// <summary>
        /// The Network Client module details supporting XmslEvent_NetClientSkipFrame event.
        /// </summary>
        public struct Xmsl_NetClientSkipFrameEvent
        {
            /// <summary>
            /// The handle to a network client module.
            /// </summary>
            public ulong m_hNetClientModule;

            public static bool operator ==(Xmsl_NetClientSkipFrameEvent value1, Xmsl_NetClientSkipFrameEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetClientSkipFrameEvent value1, Xmsl_NetClientSkipFrameEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_NetClientSkipFrameEvent rhsObj = (Xmsl_NetClientSkipFrameEvent)obj;

                return m_hNetClientModule == rhsObj.m_hNetClientModule;
            }

            public override int GetHashCode()
            {
                // With a single field, the hash is simply the handle's hash.
                return m_hNetClientModule.GetHashCode();
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Handle = {0}", m_hNetClientModule);
            }
        }

        /// <summary>
        /// The module's pipeline latency details supporting XmslEvent_LatencyStat event.
        /// </summary>
        public struct Xmsl_LatencyStatEvent
        {
            /// <summary>
            /// The handle to a module.
            /// </summary>
            public ulong m_hModule;

            /// <summary>
            /// The module's input to output latency in microseconds.
            /// </summary>
            public uint m_uiLatencyUsec;

            /// <summary>
            /// The indicator of whether the module's input buffer size is optimal for latency.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bOptimalPipeline;

            public static bool operator ==(Xmsl_LatencyStatEvent value1, Xmsl_LatencyStatEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_LatencyStatEvent value1, Xmsl_LatencyStatEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_LatencyStatEvent rhsObj = (Xmsl_LatencyStatEvent)obj;

                return m_hModule == rhsObj.m_hModule &&
                       m_uiLatencyUsec == rhsObj.m_uiLatencyUsec &&
                       m_bOptimalPipeline == rhsObj.m_bOptimalPipeline;
            }

            public override int GetHashCode()
            {
                // The 64-bit handle hash folds both halves into a single int before mixing.
                int hash = m_hModule.GetHashCode();

                hash = (hash << 2) | (hash >> 30);
                hash += m_uiLatencyUsec.GetHashCode();

                hash = (hash << 2) | (hash >> 30);
                hash += m_bOptimalPipeline.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Module handle = {0}, Latency = {1} us, Optimal Pipeline = {2}",
                    m_hModule,
                    m_uiLatencyUsec,
                    m_bOptimalPipeline);
            }
        };

        /// <summary>
        /// The user I/O state change details supporting Xmsl_ButtonStateChangedEvent event.
        /// </summary>
        public struct Xmsl_ButtonStateChangedEvent
        {
            /// <summary>
            /// The user I/O ID associated with the button.
            /// </summary>
            public Xmsl_UserIoId m_eUserIoId;

            /// <summary>
            /// New button state.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bNewState;

            /// <summary>
            /// The time in milliseconds for which the old button state was held,
            /// i.e., time elapsed since the last state change.
            /// </summary>
            public ulong m_uiOldStateTimeMsec;

            public static bool operator ==(Xmsl_ButtonStateChangedEvent value1, Xmsl_ButtonStateChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ButtonStateChangedEvent value1, Xmsl_ButtonStateChangedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_ButtonStateChangedEvent rhsObj = (Xmsl_ButtonStateChangedEvent)obj;

                // The held time of the old state takes part in equality, so the same button change
                // at a different elapsed time counts as a different event.
                return m_eUserIoId == rhsObj.m_eUserIoId &&
                       m_bNewState == rhsObj.m_bNewState &&
                       m_uiOldStateTimeMsec == rhsObj.m_uiOldStateTimeMsec;
            }

            public override int GetHashCode()
            {
                int hash = m_eUserIoId.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_bNewState.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiOldStateTimeMsec.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Button user I/O ID = {0}, Pressed = {1}, Old state duration = {2} msec",
                    m_eUserIoId,
                    m_bNewState,
                    m_uiOldStateTimeMsec);
            }
        };

        /// <summary>
        /// The LCD user I/O details supporting the Xmsl_LcdScrollLoopedEvent event.
        /// </summary>
        public struct Xmsl_LcdScrollLoopedEvent
        {
            /// <summary>
            /// The user I/O ID associated with the LCD display.
            /// </summary>
            public Xmsl_UserIoId m_eUserIoId;

            /// <summary>
            /// The position in the line of text that has looped.
            /// </summary>
            public uint m_uiLinePos;

            public static bool operator ==(Xmsl_LcdScrollLoopedEvent value1, Xmsl_LcdScrollLoopedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_LcdScrollLoopedEvent value1, Xmsl_LcdScrollLoopedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_LcdScrollLoopedEvent rhsObj = (Xmsl_LcdScrollLoopedEvent)obj;

                // Equal only when both the display ID and the looped line position match.
                return m_eUserIoId == rhsObj.m_eUserIoId &&
                       m_uiLinePos == rhsObj.m_uiLinePos;
            }

            public override int GetHashCode()
            {
                int hash = m_eUserIoId.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiLinePos.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "LCD user I/O ID = {0}, Line position = {1}",
                    m_eUserIoId,
                    m_uiLinePos);
            }
        };

        /// <summary>
        /// The AVC/H.264 and HEVC/H.265 encoder module's details supporting XmslEvent_EncQpMaxSaturated event.
        /// </summary>
        public struct Xmsl_EncQpMaxSaturatedEvent
        {
            /// <summary>
            /// The handle to AVC/H.264 or HEVC/H.265 encoder module.
            /// </summary>
            public ulong m_hModule;

            /// <summary>
            /// The number of bitstream NALUs produced in last second where QP saturated at max value.
            /// </summary>
            public uint m_uiNaluCount;

            public static bool operator ==(Xmsl_EncQpMaxSaturatedEvent value1, Xmsl_EncQpMaxSaturatedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_EncQpMaxSaturatedEvent value1, Xmsl_EncQpMaxSaturatedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_EncQpMaxSaturatedEvent rhsObj = (Xmsl_EncQpMaxSaturatedEvent)obj;

                return m_hModule == rhsObj.m_hModule &&
                       m_uiNaluCount == rhsObj.m_uiNaluCount;
            }

            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiNaluCount.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Module handle = {0}, NALU count in last second = {1}",
                    m_hModule,
                    m_uiNaluCount);
            }
        };

        /// <summary>
        /// The A/V encoder or decoder module details supporting Xmsl_FrameSkippedEvent event.
        /// </summary>
        public struct Xmsl_FrameSkippedEvent
        {
            /// <summary>
            /// The handle to a A/V encoder or decoder module.
            /// </summary>
            public ulong m_hModule;

            /// <summary>
            /// The count of video frames that were unexpected and were therefore decoded but not delivered downstream.
            /// </summary>
            public uint m_uiSkipCount;

            public static bool operator ==(Xmsl_FrameSkippedEvent value1, Xmsl_FrameSkippedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_FrameSkippedEvent value1, Xmsl_FrameSkippedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_FrameSkippedEvent rhsObj = (Xmsl_FrameSkippedEvent)obj;

                return m_hModule == rhsObj.m_hModule &&
                       m_uiSkipCount == rhsObj.m_uiSkipCount;
            }

            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiSkipCount.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Module handle = {0}, Frames skipped in last second = {1}",
                    m_hModule,
                    m_uiSkipCount);
            }
        };

        /// <summary>
        /// The AV file reader module details supporting Xmsl_FileFragmentSkippedEvent event.
        /// </summary>
        public struct Xmsl_FileFragmentSkippedEvent
        {
            /// <summary>
            /// The handle to a A/V file reader module.
            /// </summary>
            public ulong m_hModule;

            /// <summary>
            /// Time.
            /// </summary>
            public uint m_uiTimeMsec;

            /// <summary>
            /// Count of the video frames skipped within the fragment.
            /// </summary>
            public uint m_uiFrameCount;

            public static bool operator ==(Xmsl_FileFragmentSkippedEvent value1, Xmsl_FileFragmentSkippedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_FileFragmentSkippedEvent value1, Xmsl_FileFragmentSkippedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_FileFragmentSkippedEvent rhsObj = (Xmsl_FileFragmentSkippedEvent)obj;

                // The time and the frame count must both match along with the handle.
                return m_hModule == rhsObj.m_hModule &&
                       m_uiTimeMsec == rhsObj.m_uiTimeMsec &&
                       m_uiFrameCount == rhsObj.m_uiFrameCount;
            }

            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiTimeMsec.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiFrameCount.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                // Prints the frame count before the time, unlike the field order.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Module handle = {0}, Frames skipped = {1}, Time = {2} msec",
                    m_hModule, m_uiFrameCount, m_uiTimeMsec);
            }
        };

        /// <summary>
        /// The video output monitor hot plug event details.
        /// </summary>
        public struct Xmsl_MonitorHotPlugDetectedEvent
        {
            /// <summary>
            /// Video output ID of the monitor.
            /// </summary>
            public Xmsl_VoutId m_oVoutId;

            /// <summary>
            /// True if monitor is connected.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bPlugged;

            public static bool operator ==(Xmsl_MonitorHotPlugDetectedEvent value1, Xmsl_MonitorHotPlugDetectedEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_MonitorHotPlugDetectedEvent value1, Xmsl_MonitorHotPlugDetectedEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_MonitorHotPlugDetectedEvent rhsObj = (Xmsl_MonitorHotPlugDetectedEvent)obj;

                // Relies on == being defined for the output ID type.
                return m_oVoutId == rhsObj.m_oVoutId &&
                       m_bPlugged == rhsObj.m_bPlugged;
            }

            public override int GetHashCode()
            {
                int hash = m_oVoutId.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_bPlugged.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                // Prints "Attached" or "detached" according to the plug flag.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Video out Id = [{0}], Monitor was {1}",
                    m_oVoutId,
                    m_bPlugged ? "Attached" : "detached");
            }
        };

        /// <summary>
        /// New content key generated by Manticore appliance.
        /// </summary>
        public struct Xmsl_NewContentKeyEvent
        {
            /// <summary>
            /// IP Address of a Manticore appliance that generated key, in network byte order.
            /// </summary>
            public uint m_uiIpAddress;

            /// <summary>
            /// New content key buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 104)]
            public byte[] m_auiContentKey;

            public static bool operator ==(Xmsl_NewContentKeyEvent value1, Xmsl_NewContentKeyEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NewContentKeyEvent value1, Xmsl_NewContentKeyEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_NewContentKeyEvent rhsObj = (Xmsl_NewContentKeyEvent)obj;

                // The key array is compared by reference, not by content, so two events holding
                // separate arrays with identical bytes are not equal; a copied struct shares the
                // array and stays equal.
                return m_uiIpAddress == rhsObj.m_uiIpAddress &&
                       m_auiContentKey == rhsObj.m_auiContentKey;
            }

            public override int GetHashCode()
            {
                int hash = m_uiIpAddress.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                // Array GetHashCode is reference-based, matching the reference comparison in
                // Equals; this throws when the key array is null.
                hash += m_auiContentKey.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                // The address is stored in network byte order, so its lowest byte is the first
                // octet; for example 0x0100A8C0 prints as 192.168.0.1.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "IP Address = {0}.{1}.{2}.{3}, Content Key = {4} {5} {6} {7} ...",
                                    (m_uiIpAddress >> 0) & 0xFF,
                                    (m_uiIpAddress >> 8) & 0xFF,
                                    (m_uiIpAddress >> 16) & 0xFF,
                                    (m_uiIpAddress >> 24) & 0xFF,
                                    m_auiContentKey[0],
                                    m_auiContentKey[1],
                                    m_auiContentKey[2],
                                    m_auiContentKey[3]);
            }
        };

        /// <summary>
        /// The audio glitch notification details supporting the Xmsl_AudioGlitchEvent event.
        /// </summary>
        public struct Xmsl_AudioGlitchEvent
        {
            /// <summary>
            /// The handle to an XmslEvent_AudioGlitch compatible module.
            /// </summary>
            public ulong m_hModule;

            /// <summary>
            /// The type of audio "glitch".
            /// </summary>
            public Xmsl_AudioGlitchType m_eType;

            /// <summary>
            /// The number of samples dropped from downstream when the glitch type is Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped.
            /// </summary>
            public uint m_uiNbSamplesDropped;

            public static bool operator ==(Xmsl_AudioGlitchEvent value1, Xmsl_AudioGlitchEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioGlitchEvent value1, Xmsl_AudioGlitchEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_AudioGlitchEvent rhsObj = (Xmsl_AudioGlitchEvent)obj;

                bool equal = (m_hModule == rhsObj.m_hModule) &&
                          (m_eType == rhsObj.m_eType);

                // The dropped-sample count takes part only for the SamplesDropped glitch type; for
                // every other type the count is ignored and two events differing only there are
                // equal.
                if (equal && (m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped))
                {
                    equal = (m_uiNbSamplesDropped == rhsObj.m_uiNbSamplesDropped);
                }


                return equal;
            }

            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eType.GetHashCode();
                // Hashes the dropped-sample count under the same condition Equals uses, so equal
                // values never hash differently.
                if (m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += m_uiNbSamplesDropped.GetHashCode();
                }

                return hash;
            }

            public override string ToString()
            {
                // The sample count is printed only for SamplesDropped; other glitch types end
                // right after the type name.
                string sampleStr = m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped ? string.Format(", Sample Dropped = {0}", m_uiNbSamplesDropped) : string.Empty;

                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Module ID = {0}, Glitch Type = {1}{2}",
                    m_hModule, m_eType, sampleStr);
            }
        }

        /// <summary>
        /// Transmit or receive statistics of a network module.
        /// </summary>
        public struct Xmsl_ModuleStats
        {
            /// <summary>
            /// The time elapsed since the last call to Xmsl_Module_QueryStats or Xmsl_StreamProcessor_QueryStats or Xmsl_Input_QueryStats or Xmsl_Output_QueryStats function, in microseconds.
            /// </summary>
            public ulong m_uiTimeUsec;

            /// <summary>
            /// The number of buffers transferred during the time elapsed since the last call to Xmsl_Module_QueryStats or Xmsl_StreamProcessor_QueryStats or Xmsl_Input_QueryStats or Xmsl_Output_QueryStats function.
            /// </summary>
            public ulong m_uiBufferCount;

            /// <summary>
            /// The number of bytes transferred during the time elapsed since the last call to Xmsl_Module_QueryStats or Xmsl_StreamProcessor_QueryStats or Xmsl_Input_QueryStats or Xmsl_Output_QueryStats function.
            /// </summary>
            public ulong m_uiByteCount;

            public static bool operator ==(Xmsl_ModuleStats value1, Xmsl_ModuleStats value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModuleStats value1, Xmsl_ModuleStats value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_ModuleStats rhsObj = (Xmsl_ModuleStats)obj;

                // Equality covers all three counters; the hash begins with the buffer count
                // instead of the time, which changes nothing for correctness.
                return m_uiBufferCount == rhsObj.m_uiBufferCount &&
                       m_uiByteCount == rhsObj.m_uiByteCount &&
                       m_uiTimeUsec == rhsObj.m_uiTimeUsec;
            }

            public override int GetHashCode()
            {
                int hash = m_uiBufferCount.GetHashCode();

                hash = (hash << 2) | (hash >> 30);
                hash += m_uiByteCount.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiTimeUsec.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Buffer count = {0}, Byte count = {1}, Time = {2}us",
                    m_uiBufferCount,
                    m_uiByteCount,
                    m_uiTimeUsec);
            }
        };

        /// <summary>
        /// Transmit or receive statistics of a network module.
        /// </summary>
        public struct Xmsl_ModuleStatsEx
        {
            /// <summary>
            /// Time since XMSL Module was started (in microseconds).
            /// </summary>
            public ulong m_uiTimeUsec;

            /// <summary>
            /// Total number of transferred buffers since XMSL Module start.
            /// </summary>
            public ulong m_uiBufferCount;

            /// <summary>
            /// Total number of bytes transferred since XMSL Module start.
            /// </summary>
            public ulong m_uiByteCount;

            public static bool operator ==(Xmsl_ModuleStatsEx value1, Xmsl_ModuleStatsEx value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModuleStatsEx value1, Xmsl_ModuleStatsEx value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_ModuleStatsEx rhsObj = (Xmsl_ModuleStatsEx)obj;

                return m_uiBufferCount == rhsObj.m_uiBufferCount &&
                       m_uiByteCount == rhsObj.m_uiByteCount &&
                       m_uiTimeUsec == rhsObj.m_uiTimeUsec;
            }

            public override int GetHashCode()
            {
                int hash = m_uiBufferCount.GetHashCode();

                hash = (hash << 2) | (hash >> 30);
                hash += m_uiByteCount.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiTimeUsec.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                // Prints time, bytes, then buffers, the reverse of the Xmsl_ModuleStats layout.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Time since start = {0} us, Byte count = {1}, Buffer count = {2}",
                    m_uiTimeUsec,
                    m_uiByteCount,
                    m_uiBufferCount);
            }
        };

        /// <summary>
        /// Composer transition parameters.
        /// Some earlier composer APIs only operated with 7 video transition effects.
        /// Current composer APIs accept any single video transition effect from a larger video transition effect set.
        /// This structure replaces the video transition effect enum on all composer APIs, and extends its capability to use any video transition effect.
        /// Application should exercise caution when using APIs which only operate with start/stop video transition effects instead of this structure.
        /// Callers may find conflict within the start and stop video transition effects, and composer may fail,
        ///  when composer APIs with this structure are, for instance, used to alter a transition with earlier APIs that ony support start/stop video transition effect.
        /// Hence, application should use either only video transition effect enums or only this structure, and avoid usage of both APIs.
        /// X2E Start and Stop transition APIs are not affected.
        /// </summary>
        public struct Xmsl_TransitionParam
        {
            /// <summary>
            /// Starting video transition effect.
            /// </summary>
            public Xmsl_VideoTransitEffect m_eStartVte;

            /// <summary>
            /// Extended starting video transition effect, or none.
            /// </summary>
            public Xmsl_VideoTransitEffectExt m_eStartVteExt;

            /// <summary>
            /// Stop video transition effect.
            /// </summary>
            public Xmsl_VideoTransitEffect m_eStopVte;

            /// <summary>
            /// Extended stop video transition effect, or none
            /// </summary>
            public Xmsl_VideoTransitEffectExt m_eStopVteExt;

            /// <summary>
            /// Duration of the transition.
            /// </summary>
            public uint m_uiVteDurationMsec;

            public static bool operator ==(Xmsl_TransitionParam value1, Xmsl_TransitionParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_TransitionParam value1, Xmsl_TransitionParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_TransitionParam rhsObj = (Xmsl_TransitionParam)obj;

                // All five transition fields must match, including both extended effects and the
                // duration.
                return m_eStartVte == rhsObj.m_eStartVte &&
                       m_eStartVteExt == rhsObj.m_eStartVteExt &&
                       m_eStopVte == rhsObj.m_eStopVte &&
                       m_eStopVteExt == rhsObj.m_eStopVteExt &&
                       m_uiVteDurationMsec == rhsObj.m_uiVteDurationMsec;
            }

            public override int GetHashCode()
            {
                int hash = m_eStartVte.GetHashCode();

                hash = (hash << 2) | (hash >> 30);
                hash += m_eStartVteExt.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eStopVte.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eStopVteExt.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiVteDurationMsec.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Start effect = {0} (Extended = {1}), Stop effect = {2} (Extended = {3}), Duration = {4}ms",
                    m_eStartVte, m_eStartVteExt, m_eStopVte, m_eStopVteExt, m_uiVteDurationMsec);
            }
        }

        /// <summary>
        /// The font descriptor.
        /// </summary>
        public struct Xmsl_FontFace
        {
            /// <summary>
            /// Font style.
            /// </summary>
            public Xmsl_FontStyle m_eStyle;

            /// <summary>
            /// Type of encoding to present characters in this face.
            /// </summary>
            public Xmsl_Charmap m_eCharmap;

            /// <summary>
            /// Flag indicating whether all characters in this face have the same advance width.
            /// </summary>
            [MarshalAs (UnmanagedType.Bool)]
            public bool m_bFixedWidth;

            /// <summary>
            /// Name of this font face.
            /// This is the same name as the name/FamilyName property of this font's TrueType collection.
            /// </summary>
            [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 80)]
            public string m_szName;

            public static bool operator ==(Xmsl_FontFace value1, Xmsl_FontFace value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_FontFace value1, Xmsl_FontFace value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }

                if (GetType() != obj.GetType()) { return false; }

                Xmsl_FontFace rhsObj = (Xmsl_FontFace)obj;
                return m_eStyle == rhsObj.m_eStyle &&
                        m_eCharmap == rhsObj.m_eCharmap &&
                        m_bFixedWidth == rhsObj.m_bFixedWidth &&
                        m_szName == rhsObj.m_szName;
            }

            public override int GetHashCode()
            {
                // A null name hashes as 0 instead of throwing, so a default-initialized face can
                // still be hashed.
                int hash = m_szName?.GetHashCode() ?? 0;

                // The hash combines fields in a different order from Equals; this is harmless
                // because the order only has to be the same for equal values.
                hash = (hash << 2) | (hash >> 30);
                hash += m_eCharmap.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eStyle.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_bFixedWidth.GetHashCode();

                return hash;
            }

            public override string ToString()
            {
                // The fixed-width marker appears only when the flag is set, otherwise it is an
                // empty string.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}{2} ({3})",
                m_szName, m_eStyle, m_bFixedWidth ? " (fixed width)" : string.Empty, m_eCharmap);
            }
        }

        /// <summary>
        /// Information about the session parameters set by the API caller of Xmsl_Session_Connect.
        /// </summary>
        public partial struct Xmsl_SessionParam
        {
            /// <summary>
            /// Indicates which of the session parameters contain valid data.
            /// This structure can be expanded in a future version of the API to include more members without breaking backward compatibility.
            /// The validity of those additional members will be determined by SessionActiveParams.
            /// </summary>
            public SessionActiveParams m_uiActiveParams;

            /// <summary>
            /// Callback for Session events (see eXmslEvent_SessionCallbacks).
            /// When NULL, the global module event callback is used (see Xmsl_SetEventNotifyCallback).
            /// Specified by the SessionActiveParams.XmslSession_ActiveEventCb flag.
            /// </summary>
            public Xmsl_EventNotifyCb m_pfnEventNotifyCallback;

            /// <summary>
            /// User-specified data, which will be returned to the client in the callback.
            /// Specified by the SessionActiveParams.XmslSession_ActiveUserData flag.
            /// </summary>
            public IntPtr m_pvUserData;

            /// <summary>
            /// Forwards to Equals, so whatever Equals compares decides the result.
            /// </summary>
            public static bool operator ==(Xmsl_SessionParam value1, Xmsl_SessionParam value2)
            {
                return value1.Equals(value2);
            }
        }
    }
}
