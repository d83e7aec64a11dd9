using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Linq;

namespace SV2.Device.Interface
{
    public partial class NativeMethods
    {
        public partial struct Xmsl_DeviceInfo
        {
            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                // Each step shifts the running value left by two, ORs in its top bits shifted down
                // by 30, then adds the next field. Field order therefore changes the result. Every
                // string field must be non-null, because calling GetHashCode on a null string
                // throws.
                int hash = this.m_uiDeviceId.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiVendorId.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiSubSystemId.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiAsicRev.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiPcbRev.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szProductName.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szSerialNumber.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szPcbNumber.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szFirmwareVersion.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bSysProcessorOnBoard.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bSysProcessorOnPrimaryBus.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bExtProcessorAvailable.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiLocalMemorySize.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiSystemMemorySize.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiMaxApertureSize.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiChipCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiChipIndex.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szPinsReleaseDate.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiVinCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiVinPassthroughCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiVoutCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiOnBoardVoutCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiAinCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiAoutCount.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiThermometerCount.GetHashCode();
                // m_uiThermometerCount drives the loop, so m_aoThermoInfo must be non-null and
                // hold at least that many entries. Otherwise indexing throws.
                for (uint uiThermIndex = 0; uiThermIndex < this.m_uiThermometerCount; uiThermIndex++)
                {
                    hash = ((hash << 2) | (hash >> 30)) + this.m_aoThermoInfo[uiThermIndex].GetHashCode();
                }

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                // The placeholders are not in argument order: {7} (PCB number) appears before {4}
                // (PCB revision). Keep the indices in step with the argument list when adding
                // fields. The thermometer count itself is not printed.
                string szThermoInfo = string.Format(CultureInfo.InvariantCulture,
                    "{0}.{1}.{2}, ASIC rev = {3}, PCB #{7} rev {4}, Product name = '{5}', Serial = {6}, FW rev = {8}, System Proc: {9} on-board, {10} on primary bus, {11} external; Local mem = {12}, System mem = {13}, Max aperture = {14}, Chip count = {15}, Chip index = {16}, PINS release date = {17}, VIn Count = {18}, VIn Passthrough Count = {19}, VOut count = {20}, On-board VOut count = {21}, Audio In Count = {22}, Audio Out Count = {23}",
                    this.m_uiDeviceId,
                    this.m_uiVendorId,
                    this.m_uiSubSystemId,
                    this.m_uiAsicRev,
                    this.m_uiPcbRev,
                    this.m_szProductName,
                    this.m_szSerialNumber,
                    this.m_szPcbNumber,
                    this.m_szFirmwareVersion,
                    this.m_bSysProcessorOnBoard,
                    this.m_bSysProcessorOnPrimaryBus,
                    this.m_bExtProcessorAvailable,
                    this.m_uiLocalMemorySize,
                    this.m_uiSystemMemorySize,
                    this.m_uiMaxApertureSize,
                    this.m_uiChipCount,
                    this.m_uiChipIndex,
                    this.m_szPinsReleaseDate,
                    this.m_uiVinCount,
                    this.m_uiVinPassthroughCount,
                    this.m_uiVoutCount,
                    this.m_uiOnBoardVoutCount,
                    this.m_uiAinCount,
                    this.m_uiAoutCount);

                // Each thermometer entry is appended after a comma, so no sensors leaves the base
                // text unchanged.
                for (uint uiThermIndex = 0; uiThermIndex < this.m_uiThermometerCount; uiThermIndex++)
                {
                    szThermoInfo = szThermoInfo + ", " + this.m_aoThermoInfo[uiThermIndex].ToString();
                }

                return szThermoInfo;
            }
        }

        /// <summary>
        /// Xmsl_CaptureParam structure.
        /// </summary>
        public struct Xmsl_CaptureParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// Zero-based port index on the device.
            /// </summary>
            public uint m_uiPortIndex;

            /// <summary>
            /// Pixel format of the capture module output.
            /// </summary>
            public Xmsl_PixelFormat m_oPixFmt;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_CaptureParam value1, Xmsl_CaptureParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_CaptureParam value1, Xmsl_CaptureParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                // A null object or a different boxed type is never equal, so the cast below can
                // only see this struct type.
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_CaptureParam other = (Xmsl_CaptureParam)obj;

                // All three fields take part. GetHashCode mixes the same three fields, so equal
                // values hash alike.
                return this.m_oParamHdr == other.m_oParamHdr &&
                       this.m_oPixFmt == other.m_oPixFmt &&
                       this.m_uiPortIndex == other.m_uiPortIndex;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_oPixFmt.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiPortIndex.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], Port index = {1}, Pixel format = {2}",
                    this.m_oParamHdr,
                    this.m_uiPortIndex,
                    this.m_oPixFmt);
            }
        };

        /// <summary>
        /// Xmsl_AudioCaptureParam structure.
        /// </summary>
        public struct Xmsl_AudioCaptureParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// Zero-based port index on the device.
            /// </summary>
            public uint m_uiPortIndex;

            /// <summary>
            /// Audio Format.
            /// </summary>
            public Xmsl_AudioFormat m_eFormat;

            /// <summary>
            /// Low latency feature.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Bool)]
            public bool m_bLowLatency;

            /// <summary>
            /// Enable silence failsafe. When enabled, will fill collected audio with failsafe silence if there is no audio input.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Bool)]
            public bool m_bEnableSilenceFailsafe;

            /// <summary>
            /// Allow start in failsafe. Must be false to forbid spawning module when there is no input present.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Bool)]
            public bool m_bAllowStartInFailsafe;

            /// <summary>
            /// Default failsafe audio format. Only used when failsafe is enabled and there is no audio input.
            /// </summary>
            public Xmsl_AudioFormat m_eDefaultFailsafeFormat;

            /// <summary>
            /// Different flags.
            /// </summary>
            public Xmsl_AudioFlags m_oFlags;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_AudioCaptureParam value1, Xmsl_AudioCaptureParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_AudioCaptureParam value1, Xmsl_AudioCaptureParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioCaptureParam other = (Xmsl_AudioCaptureParam)obj;

                // These fields are always compared. The failsafe settings below are compared only
                // when this instance enables silence failsafe.
                bool isEqual = this.m_oParamHdr == other.m_oParamHdr &&
                               this.m_uiPortIndex == other.m_uiPortIndex &&
                               this.m_eFormat == other.m_eFormat &&
                               this.m_bLowLatency == other.m_bLowLatency &&
                               this.m_bEnableSilenceFailsafe == other.m_bEnableSilenceFailsafe &&
                               this.m_oFlags == other.m_oFlags;

                // With failsafe disabled, the allow-start flag and the default format are ignored.
                // Two values differing only there are equal.
                if (isEqual && this.m_bEnableSilenceFailsafe)
                {
                    isEqual = this.m_bAllowStartInFailsafe == other.m_bAllowStartInFailsafe;

                    // The default failsafe format counts only when both failsafe and allow-start
                    // are enabled. This matches the format printed by ToString.
                    if (isEqual && this.m_bAllowStartInFailsafe)
                    {
                        isEqual = this.m_eDefaultFailsafeFormat == other.m_eDefaultFailsafeFormat;
                    }
                }

                return isEqual;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiPortIndex.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_eFormat.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bLowLatency.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bEnableSilenceFailsafe.GetHashCode();
                // A field that Equals ignores contributes 0 here. Values that Equals treats as
                // equal then still get the same hash.
                hash = ((hash << 2) | (hash >> 30)) + (this.m_bEnableSilenceFailsafe ? this.m_bAllowStartInFailsafe.GetHashCode() : 0);
                // The default format is mixed in only under the same two flags that Equals checks.
                // Otherwise 0 keeps the step count fixed.
                hash = ((hash << 2) | (hash >> 30)) + ((this.m_bEnableSilenceFailsafe && this.m_bAllowStartInFailsafe) ? this.m_eDefaultFailsafeFormat.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + this.m_oFlags.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                // Empty when failsafe is disabled, so the description then ends with "disabled "
                // and nothing after it.
                string szFailsafeParams = this.m_bEnableSilenceFailsafe
                    ? this.m_bAllowStartInFailsafe
                        ? "allow start in " + this.m_eDefaultFailsafeFormat.ToString()
                        : "no start in silence"
                    : string.Empty;

                return string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], Port index = {1}, Format = {2}, Low Latency = {3}, Enable silence failsafe = {4} {5}, Audio histogram is {6}, Force failsafe format {7}",
                    this.m_oParamHdr,
                    this.m_uiPortIndex,
                    this.m_eFormat,
                    this.m_bLowLatency ? "enabled" : "disabled",
                    this.m_bEnableSilenceFailsafe ? "enabled" : "disabled",
                    szFailsafeParams,
                    this.m_oFlags.HasFlag(Xmsl_AudioFlags.m_bEnableAudioHistogram) ? "enabled" : "disabled",
                    this.m_oFlags.HasFlag(Xmsl_AudioFlags.m_bForceFailsafeFormat) ? "enabled" : "disabled");
            }
        };

        /// <summary>
        /// Xmsl_AudioPlaybackParam structure.
        /// </summary>
        public struct Xmsl_AudioPlaybackParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// Zero-based port index on the device.
            /// </summary>
            public uint m_uiPortIndex;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_AudioPlaybackParam value1, Xmsl_AudioPlaybackParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_AudioPlaybackParam value1, Xmsl_AudioPlaybackParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioPlaybackParam other = (Xmsl_AudioPlaybackParam)obj;

                // Only the header and port index define equality. They are also the only two
                // fields in the hash.
                return this.m_oParamHdr == other.m_oParamHdr &&
                       this.m_uiPortIndex == other.m_uiPortIndex;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiPortIndex.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], Port index = {1}",
                    this.m_oParamHdr,
                    this.m_uiPortIndex);
            }
        };

        /// <summary>
        /// Xmsl_NetClientParam structure.
        /// </summary>
        public struct Xmsl_NetClientParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// Network protocol.
            /// </summary>
            public Xmsl_NetProtocol m_eProtocol;

            /// <summary>
            /// Url (network address) of the source.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szUrl;

            /// <summary>
            /// Base network port for UDP or TCP. Two consecutive ports are used.
            /// </summary>
            public ushort m_uiBasePort;

            /// <summary>
            /// Multicast network address (valid address range is 224.0.0.0 to 239.255.255.255).
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_auiMcastAddr;

            /// <summary>
            /// Network interface name.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szNetInterface;

            /// <summary>
            /// Maximum output video bit rate.
            /// </summary>
            public uint m_uiMaxBitRate;

            /// <summary>
            /// UDP port for RTP audio
            /// </summary>
            public ushort m_uiRtpAudioPort;

            /// <summary>
            /// Specifies the encapsulation protocol identifier for the network channel.
            /// </summary>
            public ushort m_uiNetChannelPort;

            /// <summary>
            /// Specifies the options for the network channel. 
            /// </summary>
            public NetChannelClientOptions m_uiNetChannelOptions;

            /// <summary>
            /// Whether or not to enable SRT.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableSrt;

            /// <summary>
            /// Latency in milliseconds.
            /// </summary>
            public uint m_uiSrtLatencyMsec;

            /// <summary>
            /// The length of the key in bytes to use for encryption.
            /// </summary>
            public uint m_uiSrtKeyLength;

            /// <summary>
            /// The message to set the SRT passphrase to.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szSrtPassphrase;

            /// <summary>
            /// Whether or not to use IPv6.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bUseIPv6;

            /// <summary>
            /// Multicast network address (valid address range is 'FF00::00 to 'FF0F::FF0F).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
            public ushort[] m_auiMcastAddrIPv6;

            /// <summary>
            /// SRT connection mode.
            /// </summary>
            public Xmsl_SrtMode m_eSrtMode;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_NetClientParam value1, Xmsl_NetClientParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_NetClientParam value1, Xmsl_NetClientParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetClientParam other = (Xmsl_NetClientParam)obj;

                // These fields are compared for every protocol. m_uiNetChannelPort is not compared
                // here and is not part of the hash.
                bool isEqual = this.m_oParamHdr == other.m_oParamHdr &&
                               this.m_eProtocol == other.m_eProtocol &&
                               this.m_uiBasePort == other.m_uiBasePort &&
                               this.m_szNetInterface == other.m_szNetInterface &&
                               this.m_szUrl == other.m_szUrl &&
                               this.m_uiMaxBitRate == other.m_uiMaxBitRate &&
                               this.m_bUseIPv6 == other.m_bUseIPv6 &&
                               this.m_uiNetChannelOptions == other.m_uiNetChannelOptions;

                // Only the multicast array selected by m_bUseIPv6 is compared, and that flag is
                // already known to match. The selected array must be non-null on both sides, or
                // Length throws.
                if (isEqual)
                {
                    if (this.m_bUseIPv6)
                    {
                        // Checking the length first avoids walking sequences of different sizes.
                        // SequenceEqual then compares element by element.
                        isEqual = this.m_auiMcastAddrIPv6.Length == other.m_auiMcastAddrIPv6.Length &&
                                  this.m_auiMcastAddrIPv6.SequenceEqual(other.m_auiMcastAddrIPv6);
                    }
                    else
                    {
                        isEqual = this.m_auiMcastAddr.Length == other.m_auiMcastAddr.Length &&
                                  this.m_auiMcastAddr.SequenceEqual(other.m_auiMcastAddr);
                    }
                }

                // SRT settings count only for the TS protocol, and only when SRT is enabled.
                if (isEqual && this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
                {
                    isEqual = this.m_bEnableSrt == other.m_bEnableSrt;
                    if (isEqual && this.m_bEnableSrt)
                    {
                        isEqual = this.m_uiSrtLatencyMsec == other.m_uiSrtLatencyMsec &&
                                    this.m_uiSrtKeyLength == other.m_uiSrtKeyLength;
                        // A zero key length means no encryption, so the passphrase is ignored
                        // then.
                        if (isEqual && this.m_uiSrtKeyLength > 0)
                        {
                            isEqual = this.m_szSrtPassphrase == other.m_szSrtPassphrase;
                        }

                       // The SRT mode is compared on both sides alike, as the hash mixes it in.
                       if (isEqual)
                       {
                            isEqual = this.m_eSrtMode == other.m_eSrtMode;
                       }
                    }
                }
                
                // The RTP audio port matters only for the RTP protocol and is ignored for other
                // protocols.
                if (isEqual && this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
                {
                    isEqual = this.m_uiRtpAudioPort == other.m_uiRtpAudioPort;
                }

                return isEqual;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                // The network interface and URL strings must be non-null here, or GetHashCode
                // throws.
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_eProtocol.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szNetInterface.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_szUrl.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiBasePort.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiMaxBitRate.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bUseIPv6.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiNetChannelOptions.GetHashCode();
                if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
                {
                    // The SRT fields are mixed in only under the conditions that Equals uses for
                    // TS with SRT enabled.
                    hash = ((hash << 2) | (hash >> 30)) + this.m_bEnableSrt.GetHashCode();
                    if (this.m_bEnableSrt)
                    {
                        hash = ((hash << 2) | (hash >> 30)) + this.m_uiSrtLatencyMsec.GetHashCode();
                        hash = ((hash << 2) | (hash >> 30)) + this.m_uiSrtKeyLength.GetHashCode();
                        hash = ((hash << 2) | (hash >> 30)) + this.m_eSrtMode.GetHashCode();
                        if (this.m_uiSrtKeyLength > 0)
                        {
                            // If the passphrase is null, the lifted addition yields null and
                            // GetValueOrDefault turns the whole hash into 0. Everything mixed in
                            // so far is then lost.
                            hash = (((hash << 2) | (hash >> 30)) + this.m_szSrtPassphrase?.GetHashCode()).GetValueOrDefault();
                        }
                        else
                        {
                            // The shift without an addition stands in for the skipped passphrase
                            // step.
                            hash = (hash << 2) | (hash >> 30);
                        }
                    }
                }
                else
                {
                    // Non-TS protocols take one shift in place of the SRT block.
                    hash = (hash << 2) | (hash >> 30);
                }

                if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
                {
                    hash = ((hash << 2) | (hash >> 30)) + this.m_uiRtpAudioPort.GetHashCode();
                }
                else
                {
                    // Non-RTP protocols take one shift in place of the audio port step.
                    hash = (hash << 2) | (hash >> 30);
                }

                // Only the multicast array that matches the IP version is hashed. Equals compares
                // the same array.
                if (this.m_bUseIPv6)
                {
                    foreach (ushort addrPart in this.m_auiMcastAddrIPv6)
                    {
                        hash = ((hash << 2) | (hash >> 30)) + addrPart.GetHashCode();
                    }
                }
                else
                {
                    foreach (byte addrPart in this.m_auiMcastAddr)
                    {
                        hash = ((hash << 2) | (hash >> 30)) + addrPart.GetHashCode();
                    }
                }

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                // Builds the multicast address for the log. IPv6 gives lowercase hex groups joined
                // by colons, for example ff02:0:0:0:0:0:0:1. IPv4 gives decimal bytes joined by
                // dots, for example 239.1.2.3.
                string szIpAddress = string.Empty;
                
                if (this.m_bUseIPv6)
                {
                    foreach (ushort addrPart in this.m_auiMcastAddrIPv6)
                    {
                        // A separator goes before every part except the first, so an empty array
                        // gives an empty string.
                        if (szIpAddress.Length > 0)
                        {
                            szIpAddress += ":";
                        }

                        szIpAddress += addrPart.ToString("x");
                    }
                }
                else
                {
                    foreach (byte addrPart in this.m_auiMcastAddr)
                    {
                        if (szIpAddress.Length > 0)
                        {
                            szIpAddress += ".";
                        }

                        szIpAddress += addrPart.ToString("D");
                    }
                }

                string szResult = string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], Protocol = {1}, Network interface = {2}, Network server address = {3}, Base port = {4}, Multicast address = {5}, Maximum bitrate = {6}",
                    this.m_oParamHdr,
                    this.m_eProtocol,
                    this.m_szNetInterface,
                    this.m_szUrl,
                    this.m_uiBasePort,
                    szIpAddress,
                    this.m_uiMaxBitRate);

                szResult += $"m_uiNetChannelOptions = {this.m_uiNetChannelOptions}";

                if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
                {
                    // SRT details are logged only for TS. The passphrase itself is never written,
                    // only whether encryption is on (key length > 0).
                    szResult += ", Enable SRT = " + this.m_bEnableSrt.ToString();
                    if (this.m_bEnableSrt)
                    {
                        szResult += ", SRT Latency = " + this.m_uiSrtLatencyMsec.ToString() + " ms";
                        szResult += ", SRT Encryption enabled = " + (this.m_uiSrtKeyLength > 0).ToString();
                        szResult += string.Format(", SRT Connection mode = {0}", this.m_eSrtMode);
                    }
                }

                if (this.m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtp)
                {
                    szResult += ", RTP audio port = " + this.m_uiRtpAudioPort.ToString();
                }

                return szResult;
            }
        };

        /// <summary>
        /// Xmsl_ReadFileParam structure.
        /// </summary>
        public struct Xmsl_ReadFileParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// File path.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szPath;

            /// <summary>
            /// Loop the file or not.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Bool)]
            public bool m_bLoop;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_ReadFileParam value1, Xmsl_ReadFileParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_ReadFileParam value1, Xmsl_ReadFileParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ReadFileParam other = (Xmsl_ReadFileParam)obj;

                // The header, the loop flag and the exact path text are compared. The path
                // comparison is ordinal and case-sensitive.
                return this.m_oParamHdr == other.m_oParamHdr &&
                        this.m_bLoop == other.m_bLoop &&
                        this.m_szPath == other.m_szPath;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bLoop.GetHashCode();
                // A null path throws here.
                hash = ((hash << 2) | (hash >> 30)) + this.m_szPath.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], File path = '{1}', Play in loop = {2}",
                    this.m_oParamHdr,
                    this.m_szPath,
                    this.m_bLoop);
            }
        };

        /// <summary>
        /// Xmsl_DrawingParam structure.
        /// </summary>
        public struct Xmsl_DrawingParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// Drawing buffer frame size.
            /// </summary>
            public Xmsl_Size m_oFrameSize;

            /// <summary>
            /// Video frame rate.
            /// </summary>
            public Xmsl_FrameRate m_oFrameRate;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_DrawingParam value1, Xmsl_DrawingParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_DrawingParam value1, Xmsl_DrawingParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_DrawingParam other = (Xmsl_DrawingParam)obj;

                // All three fields take part, matching the hash below.
                return this.m_oParamHdr == other.m_oParamHdr &&
                       this.m_oFrameSize == other.m_oFrameSize &&
                       this.m_oFrameRate == other.m_oFrameRate;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_oFrameSize.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_oFrameRate.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], Frame Size = {1}, Frame Rate = {2}",
                    this.m_oParamHdr,
                    this.m_oFrameSize,
                    this.m_oFrameRate);
            }
        };

        /// <summary>
        /// Xmsl_DisplayParam structure.
        /// </summary>
        public struct Xmsl_DisplayParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// zero-based port index on the device.
            /// </summary>
            public uint m_uiPortIndex;

            /// <summary>
            /// Force the video parameters propagating upstream.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Bool)]
            public bool m_bForceVideoParams;

            /// <summary>
            /// Video parameters.
            /// </summary>
            public Xmsl_VideoParameters m_oVideoParams;

            /// <summary>
            /// Pixel format of the capture module input.
            /// </summary>
            public Xmsl_PixelFormat m_eInPixelFormat;

            /// <summary>
            /// Pixel format of the capture module output.
            /// </summary>
            public Xmsl_PixelFormat m_eOutPixelFormat;

            /// <summary>
            /// When input is RGB full and output is YUV (or similar), BT.709 matrix is used.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Bool)]
            public bool m_bFullRgbYuvBt709;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_DisplayParam value1, Xmsl_DisplayParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_DisplayParam value1, Xmsl_DisplayParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_DisplayParam other = (Xmsl_DisplayParam)obj;

                // The pixel formats and m_bFullRgbYuvBt709 are compared but are not part of the
                // hash.
                bool isEqual = this.m_oParamHdr == other.m_oParamHdr &&
                               this.m_bForceVideoParams == other.m_bForceVideoParams &&
                               this.m_uiPortIndex == other.m_uiPortIndex &&
                               this.m_eInPixelFormat == other.m_eInPixelFormat &&
                               this.m_eOutPixelFormat == other.m_eOutPixelFormat &&
                               this.m_bFullRgbYuvBt709 == other.m_bFullRgbYuvBt709;

                if (isEqual)
                {
                    // The video parameters are compared only after the cheaper fields have
                    // matched.
                    isEqual = this.m_oVideoParams == other.m_oVideoParams;
                }
                
                return isEqual;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_bForceVideoParams.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_oVideoParams.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiPortIndex.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                // Pixel formats and the BT.709 flag are not printed.
                return string.Format(CultureInfo.InvariantCulture,
                    "Header = [{0}], Port index = '{1}', Force video parameters = {2}, Video parameters = {3}",
                    this.m_oParamHdr,
                    this.m_uiPortIndex,
                    this.m_bForceVideoParams,
                    this.m_oVideoParams);
            }
        };

        /// <summary>
        /// Xmsl_DisplayParamEx structure.
        /// </summary>
        public struct Xmsl_DisplayParamEx
        {
            /// <summary>
            /// Active structure fields.
            /// </summary>
            public DisplayExActiveParams m_uiActiveParams;

            /// <summary>
            /// Resync of the display.
            /// </summary>
            public Xmsl_DisplayParamEx_ResyncDisplay m_oResyncDisplay;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_DisplayParamEx value1, Xmsl_DisplayParamEx value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_DisplayParamEx value1, Xmsl_DisplayParamEx value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_DisplayParamEx other = (Xmsl_DisplayParamEx)obj;

                // Active-field flags must match exactly. The resync data counts only when its flag
                // is set.
                bool isEqual = this.m_uiActiveParams == other.m_uiActiveParams;
                if (isEqual && this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
                {
                    isEqual = this.m_oResyncDisplay == other.m_oResyncDisplay;
                }

                return isEqual;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_uiActiveParams.GetHashCode();
                // The resync data is hashed only under the same flag that Equals checks.
                if (this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
                {
                    hash = ((hash << 2) | (hash >> 30)) + this.m_oResyncDisplay.GetHashCode();
                }

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                // With no active fields the description is an empty string.
                string szStructRep = string.Empty;
                if (this.m_uiActiveParams.HasFlag(DisplayExActiveParams.m_bResyncDisplay))
                {
                    szStructRep = string.Format("Resync display = [{0}]", this.m_oResyncDisplay.ToString());
                }
                return szStructRep;
            }
        };

        /// <summary>
        /// Xmsl_DisplayParamEx_ResyncDisplay structure.
        /// </summary>
        public struct Xmsl_DisplayParamEx_ResyncDisplay
        {
            /// <summary>
            /// Latency perceived by the user with which they expect the resync to alling to.
            /// </summary>
            public uint m_uiTargetLatencyUsec;

            /// <summary>
            /// Optional message for bookmarking when the resync occured.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szMessage;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_DisplayParamEx_ResyncDisplay value1, Xmsl_DisplayParamEx_ResyncDisplay value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_DisplayParamEx_ResyncDisplay value1, Xmsl_DisplayParamEx_ResyncDisplay value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_DisplayParamEx_ResyncDisplay other = (Xmsl_DisplayParamEx_ResyncDisplay)obj;

                return this.m_uiTargetLatencyUsec == other.m_uiTargetLatencyUsec &&
                        this.m_szMessage == other.m_szMessage;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_uiTargetLatencyUsec.GetHashCode();
                // A null message makes the lifted sum null, and GetValueOrDefault then gives 0 for
                // the whole hash.
                hash = (((hash << 2) | (hash >> 30)) + this.m_szMessage?.GetHashCode()).GetValueOrDefault();

                return hash;
            }

            /// <summary>
            /// Return a string representation of this object.
            /// </summary>
            /// <returns>The string representation.</returns>
            public override string ToString()
            {
                return string.Format("Target latency = {0}us, Message = {1}", 
                    this.m_uiTargetLatencyUsec,
                    this.m_szMessage ?? "(no message)");
            }
        };

        /// <summary>
        /// Xmsl_XWindowParam structure.
        /// </summary>
        public partial struct Xmsl_XWindowParam
        {
            /// <summary>
            /// Generic parameter header.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;

            /// <summary>
            /// Zero-based x display index.
            /// </summary>
            public uint m_uiDisplayIndex;

            /// <summary>
            /// Zero-based x screen index.
            /// </summary>
            public uint m_uiScreenIndex;

            /// <summary>
            /// Z-order position of the window.
            /// </summary>
            public uint m_uiZOrder;

            /// <summary>
            /// Active structure fields.
            /// </summary>
            public XWindowActiveParam m_uiActiveParams;

            /// <summary>
            /// Output window rectangle.
            /// </summary>
            public Xmsl_Rect m_oWindowRect;

            /// <summary>
            /// Equality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if equal, false otherwise.</returns>
            public static bool operator ==(Xmsl_XWindowParam value1, Xmsl_XWindowParam value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inequality operator.
            /// </summary>
            /// <param name="value1">The first value.</param>
            /// <param name="value2">The second value.</param>
            /// <returns>True if not equal, false otherwise.</returns>
            public static bool operator !=(Xmsl_XWindowParam value1, Xmsl_XWindowParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Indicates whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="obj">The other object.</param>
            /// <returns>True when the objects are equal, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_XWindowParam other = (Xmsl_XWindowParam)obj;

                // The rectangle counts only when m_bWindowRect is set in the active fields, which
                // must themselves match exactly.
                bool bIsEqual = this.m_oParamHdr == other.m_oParamHdr &&
                                this.m_uiDisplayIndex == other.m_uiDisplayIndex &&
                                this.m_uiScreenIndex == other.m_uiScreenIndex &&
                                this.m_uiZOrder == other.m_uiZOrder &&
                                this.m_uiActiveParams == other.m_uiActiveParams;

                if (bIsEqual && this.m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
                {
                    bIsEqual = this.m_oWindowRect == other.m_oWindowRect;
                }

                return bIsEqual;
            }

            /// <summary>
            /// Return the hash code of this structure.
            /// </summary>
            /// <returns>The hash code.</returns>
            public override int GetHashCode()
            {
                int hash = this.m_oParamHdr.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiDisplayIndex.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiScreenIndex.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiZOrder.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + this.m_uiActiveParams.GetHashCode();
                // The rectangle is hashed only under the same flag that Equals uses, so ignored
                // rectangles do not split equal values.
                if (this.m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
                {
                    hash = ((hash << 2) | (hash >> 30)) + this.m_oWindowRect.GetHashCode();
                }

                return hash;
            }
        };
    }
}
