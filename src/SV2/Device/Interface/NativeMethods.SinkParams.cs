/*
 * Gives the native parameter structs for video, network, audio, file and compositor modules value
 * semantics and log text. Fields are declared in the order they are marshalled to native code. In
 * each struct shown with operators, == forwards to Equals and != negates ==, so changing how a
 * struct compares only means editing Equals and GetHashCode together. Xmsl_NetServerParam and
 * Xmsl_NetServerParamEx compare, hash and print optional fields only when a protocol, option bit
 * or active-parameter bit selects them. Leftover values in unused fields therefore do not make two
 * configurations differ. Text output uses the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using static SV2.Device.Interface.NativeMethods;

namespace SV2.Device.Interface
{
    public partial class NativeMethods
    {
        public partial struct Xmsl_XWindowParam
        {
            public override string ToString()
            {
                // The base text always lists header, display index, screen index and Z order. The
                // window rectangle is added only when its bit is set in m_uiActiveParams, so an
                // inactive rectangle never shows up in the output.
                var returnStr = string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Display Index = {1}, Screen Index = {2}, Z Order = {3}", m_oParamHdr, m_uiDisplayIndex, m_uiScreenIndex, m_uiZOrder);
                if (m_uiActiveParams.HasFlag(XWindowActiveParam.m_bWindowRect))
                    returnStr += ", Window rect = [" + m_oWindowRect + "]";
                return returnStr;
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order for marshalling. Reordering or
        /// inserting a field in any of these structs changes the native layout they are exchanged
        /// with.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_XDisplayParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_FrameRate m_oFrameRate;

            /// <summary>
            /// There is no typed Equals overload, so both operands are boxed and compared through
            /// Equals(object).
            /// </summary>
            public static bool operator ==(Xmsl_XDisplayParam value1, Xmsl_XDisplayParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_XDisplayParam value1, Xmsl_XDisplayParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // Rejects a boxed value of any other type before the unboxing cast below, which
                // would otherwise throw InvalidCastException.
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_XDisplayParam obj1;
                obj1 = (Xmsl_XDisplayParam)obj;
                return m_oParamHdr == obj1.m_oParamHdr && m_oFrameRate == obj1.m_oFrameRate;
            }

            public override int GetHashCode()
            {
                var hashCode = m_oParamHdr.GetHashCode();
                // Each mixing step shifts the running hash left by two, ORs in the value shifted
                // right by thirty, then adds the next field's hash. For example, a header hash of
                // 1 becomes 4, and adding a frame-rate hash of 3 gives 7.
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameRate.GetHashCode(); //32-2
                return hashCode;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Frame rate = {1}", m_oParamHdr, m_oFrameRate);
            }
        }


        /// <summary>
        /// Settings for a network output, grouped per protocol. Equals, GetHashCode and ToString
        /// look at the RTMP fields only for XmslProtocol_Rtmp, at the SRT fields only for
        /// XmslProtocol_Ts, and at only one of the two multicast address arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_NetServerParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_Size m_oFrameSize;
            public Xmsl_PixelFormat m_oPixFmt;

            public Xmsl_NetProtocol m_eProtocol;

            public ushort m_uiBasePort;
            public ushort m_uiRtspPort;

            /// <summary>
            /// ByValTStr stores the string inline as a fixed buffer of SizeConst characters
            /// including the terminator. When this path is blank, comparison, hashing and text fall
            /// back to m_szLongPath.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
            public string m_szPath;
            /// <summary>
            /// Four address bytes used when m_bUseIPv6 is false. ToString prints them in decimal,
            /// in array order, joined by dots; for example, {239, 1, 2, 3} becomes 239.1.2.3.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_auiMcastAddr;

            public byte m_uiMcastTTL;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szNetInterface;
            /// <summary>
            /// UnmanagedType.Bool marshals each of these flags as a 4-byte Win32 BOOL rather than a
            /// single byte.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableVideo;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableAudio;

            //RTMP related parameters
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableRtmpPush;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_szRtmpPushLocation;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableAuthentication;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_szUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_szPassword;

            public ushort m_uiNetChannelPort;
            public NetChannelServerOptions m_uiNetChannelOptions;

            //SRT related parameters
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableSrt;
            /// <summary>
            /// Latency, key length and m_eSrtMode are compared, hashed and printed only when the
            /// protocol is XmslProtocol_Ts and m_bEnableSrt is set.
            /// </summary>
            public uint m_uiSrtLatencyMsec;

            /// <summary>
            /// A key length of zero makes Equals and GetHashCode skip m_szSrtPassphrase, and
            /// ToString reports encryption as off.
            /// </summary>
            public uint m_uiSrtKeyLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szSrtPassphrase;

            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bUseIPv6;
            /// <summary>
            /// Eight 16-bit address groups, used in place of m_auiMcastAddr when m_bUseIPv6 is set.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
            public UInt16[] m_auiMcastAddrIPv6;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 304)]
            public string m_szLongPath;

            /// <summary>
            /// Compared and hashed only inside the SRT-enabled branch.
            /// </summary>
            public Xmsl_SrtMode m_eSrtMode;

            public Xmsl_NetLibrary m_eNetLibrary;

            /// <summary>
            /// Compared, hashed and printed only when m_uiNetChannelOptions has m_bIpTos set.
            /// </summary>
            public byte m_uiIpTos;

            public static bool operator ==(Xmsl_NetServerParam value1, Xmsl_NetServerParam value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_NetServerParam value1, Xmsl_NetServerParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetServerParam   obj1;
                obj1 = (Xmsl_NetServerParam  )obj;
                // Fields that matter for every protocol are compared first, and each later block
                // runs only while firstTest is still true. By then protocol, path, IPv6 choice and
                // channel options are known to be equal on both sides. Testing this instance's
                // values is therefore enough to choose the branch for both.
                var firstTest = m_oParamHdr == obj1.m_oParamHdr
                    && m_uiBasePort == obj1.m_uiBasePort
                    && m_uiRtspPort == obj1.m_uiRtspPort
                    && m_uiMcastTTL == obj1.m_uiMcastTTL
                    && m_eProtocol == obj1.m_eProtocol
                    && m_oFrameSize == obj1.m_oFrameSize
                    && m_oPixFmt == obj1.m_oPixFmt
                    && m_szPath == obj1.m_szPath
                    && m_szNetInterface == obj1.m_szNetInterface
                    && m_bEnableAudio == obj1.m_bEnableAudio
                    && m_bEnableVideo == obj1.m_bEnableVideo
                    && m_bUseIPv6 == obj1.m_bUseIPv6
                    && m_uiNetChannelOptions == obj1.m_uiNetChannelOptions;

                // A null, empty or whitespace m_szPath means the long path is in use, so
                // m_szLongPath is compared only then.
                if (firstTest && string.IsNullOrWhiteSpace(m_szPath))
                {
                    firstTest = m_szLongPath == obj1.m_szLongPath;
                }

                if (firstTest)
                {
                    // Only the active address family is compared. For example, two IPv6
                    // configurations that still hold different IPv4 bytes compare equal.
                    if (m_bUseIPv6)
                    {
                        firstTest = m_auiMcastAddrIPv6.Length == obj1.m_auiMcastAddrIPv6.Length
                            && m_auiMcastAddrIPv6.SequenceEqual(obj1.m_auiMcastAddrIPv6);
                    }
                    else
                    {
                        firstTest = m_auiMcastAddr.Length == obj1.m_auiMcastAddr.Length
                            && m_auiMcastAddr.SequenceEqual(obj1.m_auiMcastAddr);
                    }
                }

                // The push location and the authentication switch matter only for RTMP.
                // m_szUserName and m_szPassword are not compared in any case.
                if (firstTest && m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtmp)
                {
                    firstTest = m_szRtmpPushLocation == obj1.m_szRtmpPushLocation
                        && m_bEnableAuthentication == obj1.m_bEnableAuthentication;
                }

                // For transport stream the SRT switch must match first. Latency, key length and
                // mode are compared only when SRT is on, and the passphrase only when the key
                // length is nonzero. Since key lengths are already equal here, both sides agree on
                // whether encryption is on.
                if (firstTest && m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
                {
                    firstTest = m_bEnableSrt == obj1.m_bEnableSrt;
                    if (firstTest && m_bEnableSrt)
                    {
                        firstTest = m_uiSrtLatencyMsec == obj1.m_uiSrtLatencyMsec
                            && m_uiSrtKeyLength == obj1.m_uiSrtKeyLength;
                        if (firstTest && m_uiSrtKeyLength != 0)
                        {
                            firstTest = m_szSrtPassphrase == obj1.m_szSrtPassphrase;
                        }

                        if (firstTest)
                        {
                            firstTest = m_eSrtMode == obj1.m_eSrtMode;
                        }
                    }
                }

                // The ToS byte counts only when the m_bIpTos option is set, and the options are
                // already known to be equal at this point.
                if (firstTest && m_uiNetChannelOptions.HasFlag(NetChannelServerOptions.m_bIpTos))
                {
                    firstTest = m_uiIpTos == obj1.m_uiIpTos;
                }

                return firstTest;
            }

            public override int GetHashCode()
            {
                // Mixes the fields that are always compared, then adds each optional group under
                // the same condition Equals uses. Equal instances therefore take the same branches
                // and produce the same hash.
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiBasePort.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiRtspPort.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiMcastTTL.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eProtocol.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameSize.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oPixFmt.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szPath?.GetHashCode() ?? 0; //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szNetInterface.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bUseIPv6.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiNetChannelOptions.GetHashCode(); //32-2

                if (string.IsNullOrWhiteSpace(m_szPath))
                {
                    // Mirrors Equals: the long path contributes only when the short path is blank.
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szLongPath.GetHashCode(); //32-2
                }

                if (m_bUseIPv6)
                {
                    // Each address element is mixed in array order, so reordered addresses hash
                    // differently.
                    foreach (var uiMcastAddr in m_auiMcastAddrIPv6)
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + uiMcastAddr.GetHashCode(); //32-2
                }
                else
                {
                    foreach (var uiMcastAddr in m_auiMcastAddr)
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + uiMcastAddr.GetHashCode(); //32-2
                }
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableAudio.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableVideo.GetHashCode(); //32-2
                if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Rtmp)
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szRtmpPushLocation?.GetHashCode() ?? 0; //32-2
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableAuthentication.GetHashCode(); //32-2
                }
                else
                {
                    // With no RTMP fields, the accumulator is shifted by four without adding
                    // anything. That equals the two RTMP steps' worth of shifting.
                    hashCode = ((hashCode << 4) | (hashCode >> 28)); //32-4
                }
                if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableSrt.GetHashCode(); //32-2
                    if (m_bEnableSrt)
                    {
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiSrtLatencyMsec.GetHashCode(); //32-2
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiSrtKeyLength.GetHashCode(); //32-2
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eSrtMode.GetHashCode(); //32-2
                        if (m_uiSrtKeyLength != 0)
                        {
                            hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szSrtPassphrase?.GetHashCode() ?? 0; //32-2
                        }
                        else
                        {
                            // With encryption off, this step shifts by two without adding a value,
                            // the same shift the passphrase step applies.
                            hashCode = ((hashCode << 2) | (hashCode >> 30)); //32-2
                        }
                    }
                    else
                    {
                        // With SRT off, the accumulator is shifted by six with nothing added,
                        // matching the latency, key-length and mode steps.
                        hashCode = ((hashCode << 6) | (hashCode >> 26)); //32-6
                    }
                }
                else
                {
                    // Protocols other than transport stream shift by two, the amount of the
                    // SRT-switch step, with no value added.
                    hashCode = ((hashCode << 2) | (hashCode >> 30)); //32-2
                }
                if (m_uiNetChannelOptions.HasFlag(NetChannelServerOptions.m_bIpTos))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiIpTos.GetHashCode(); //32-2
                }
                return hashCode;
            }

            public override string ToString()
            {
                // Builds the multicast address text from whichever array is active. IPv6 groups
                // are printed in lowercase hex, joined by colons and without zero compression, for
                // example ff02:0:0:0:0:0:0:1.
                var addrString = string.Empty;
                if (m_bUseIPv6)
                {
                    foreach (var item in m_auiMcastAddrIPv6)
                    {
                        if (addrString.Length > 0)
                        {
                            addrString += ":"; //not the usual IPV4 of '.'
                        }
                        addrString += item.ToString("x");
                    }
                }
                else
                {
                    foreach (var item in m_auiMcastAddr)
                    {
                        if (addrString.Length > 0)
                        {
                            addrString += ".";
                        }
                        addrString += item.ToString("D");
                    }
                }

                // The path shown is m_szLongPath when m_szPath is blank. Null strings print as
                // none. A non-null password is always replaced by four asterisks, so its content
                // is never part of the text.
                var returnStr = string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Frame size = {1}, Pixel format = {2}, Protocol = {3}, Base port = {4}, RTSP Port = '{5}', Path = '{6}', Multicast address = {7}, Multicast TTL = {8}, Net interface = {9}, Enable audio = {10}, Enable video = {11}, RTMP push location = {12}, Enable authentication = {13}, Username = {14}, Password = {15}",
                    m_oParamHdr, m_oFrameSize, m_oPixFmt, m_eProtocol, m_uiBasePort, m_uiRtspPort, string.IsNullOrWhiteSpace(m_szPath) ? m_szLongPath : m_szPath, addrString, m_uiMcastTTL, m_szNetInterface ?? "none", m_bEnableAudio, m_bEnableVideo, m_szRtmpPushLocation ?? "none", m_bEnableAuthentication, m_szUserName ?? "none", m_szPassword == null ? "none" : "****");
                returnStr += $"m_uiNetChannelOptions = {m_uiNetChannelOptions}";
                // SRT details are added only for transport stream. The passphrase is never
                // printed, only a masked placeholder.
                if (m_eProtocol == Xmsl_NetProtocol.XmslProtocol_Ts)
                {
                    returnStr += $", Enable SRT = {m_bEnableSrt}";
                    if (m_bEnableSrt)
                    {
                        returnStr += $" [SRT latency max = {m_uiSrtLatencyMsec}";
                        if (m_uiSrtKeyLength == 0)
                        {
                            returnStr += "encryption OFF]";
                        }
                        else
                        {
                            returnStr += $"key length = {m_uiSrtKeyLength}, pass phrase = '****']";
                        }
                        returnStr += $", connection mode = {m_eSrtMode}";
                    }
                }
                if (m_uiNetChannelOptions.HasFlag(NetChannelServerOptions.m_bIpTos))
                {
                    returnStr += ", ToS = " + m_uiIpTos;
                }
                return returnStr;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_AudioCaptureParamEx
        {
            /// <summary>
            /// A single flags field, so equality, hash and text all follow that flags value
            /// directly.
            /// </summary>
            public AudioCaptureExActiveParams m_uiActiveParams;

            public static bool operator ==(Xmsl_AudioCaptureParamEx value1, Xmsl_AudioCaptureParamEx value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioCaptureParamEx value1, Xmsl_AudioCaptureParamEx value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioCaptureParamEx obj1;
                obj1 = (Xmsl_AudioCaptureParamEx)obj;

                return m_uiActiveParams == obj1.m_uiActiveParams;
            }

            public override int GetHashCode()
            {
                return m_uiActiveParams.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Active Params = {0}", m_uiActiveParams);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_NetServerParamEx
        {
            /// <summary>
            /// Each bit in m_uiActiveParams marks one of the following fields as carrying a value.
            /// Fields whose bit is clear are ignored by Equals, GetHashCode and ToString.
            /// </summary>
            public NetServerExActiveParams m_uiActiveParams;
            public uint m_uiRtmpTimeout;

            /// <summary>
            /// A 120-character inline buffer, compared and hashed only when m_bHlsFolder is set.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
            public string m_szHlsFolder;
            public uint m_uiHlsDuration;
            public uint m_uiHlsCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
            public string m_szHlsMaster;

            public static bool operator ==(Xmsl_NetServerParamEx value1, Xmsl_NetServerParamEx value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetServerParamEx value1, Xmsl_NetServerParamEx value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetServerParamEx obj1;
                obj1 = (Xmsl_NetServerParamEx)obj;

                // The masks must match first, so checking this instance's bits decides for both
                // sides. Each field is then compared only if its bit is set. For example, with
                // only m_bHlsCount set, values differing only in m_szHlsFolder are still equal.
                return m_uiActiveParams == obj1.m_uiActiveParams
                    && (!m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout) || m_uiRtmpTimeout == obj1.m_uiRtmpTimeout)
                    && (!m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsFolder) || m_szHlsFolder == obj1.m_szHlsFolder)
                    && (!m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsDuration) || m_uiHlsDuration == obj1.m_uiHlsDuration)
                    && (!m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsCount) || m_uiHlsCount == obj1.m_uiHlsCount)
                    && (!m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsMaster) || m_szHlsMaster == obj1.m_szHlsMaster)
                    ;
            }

            public override int GetHashCode()
            {
                // Adds only the fields whose bits are set, in the same order as Equals checks
                // them, so values that Equals treats as equal hash alike.
                var hashCode = m_uiActiveParams.GetHashCode();
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiRtmpTimeout.GetHashCode(); //32-2
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsFolder))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szHlsFolder?.GetHashCode() ?? 0; //32-2
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsDuration))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiHlsDuration.GetHashCode(); //32-2
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsCount))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiHlsCount.GetHashCode(); //32-2
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsMaster))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szHlsMaster?.GetHashCode() ?? 0; //32-2
                }
                return hashCode;
            }

            public override string ToString()
            {
                // The text lists the mask, then only the active fields.
                var returnStr = $"Active Params = {m_uiActiveParams}";
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout))
                {
                    returnStr += $", RTMP timeout = {m_uiRtmpTimeout}";
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsFolder))
                {
                    returnStr += ", HLS folder = " + m_szHlsFolder;
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsDuration))
                {
                    returnStr += $", HLS duration = {m_uiHlsDuration}";
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsCount))
                {
                    returnStr += $", HLS count = {m_uiHlsCount}";
                }
                if (m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bHlsMaster))
                {
                    returnStr += ", HLS master playlist name = " + m_szHlsMaster;
                }
                return returnStr;
            }
        }

        /// <summary>
        /// CharSet.Ansi makes the ByValTStr buffers one byte per character. m_szDir therefore
        /// occupies 120 bytes and m_szBaseName 20, each including its terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Xmsl_WriteFileParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_Size m_oFrameSize;
            public Xmsl_PixelFormat m_oPixFmt;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
            public string m_szDir;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string m_szBaseName;

            public Xmsl_DateFormat m_eDateFormat;

            public Xmsl_VideoFileFormat m_eFileFormat;

            public uint m_uiMaxTimeSecs;

            public WriteFileParamFlags m_oFlags;

            public static bool operator ==(Xmsl_WriteFileParam value1, Xmsl_WriteFileParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_WriteFileParam value1, Xmsl_WriteFileParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_WriteFileParam obj1;
                obj1 = (Xmsl_WriteFileParam)obj;

                // All nine fields are compared. GetHashCode mixes the same nine in declaration
                // order.
                return m_oParamHdr == obj1.m_oParamHdr
                    && m_oFrameSize == obj1.m_oFrameSize
                    && m_oPixFmt == obj1.m_oPixFmt
                    && m_szDir == obj1.m_szDir
                    && m_szBaseName == obj1.m_szBaseName
                    && m_eDateFormat == obj1.m_eDateFormat
                    && m_eFileFormat == obj1.m_eFileFormat
                    && m_uiMaxTimeSecs == obj1.m_uiMaxTimeSecs
                    && m_oFlags == obj1.m_oFlags;
            }

            public override int GetHashCode()
            {
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameSize.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oPixFmt.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szDir.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_szBaseName.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eDateFormat.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eFileFormat.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiMaxTimeSecs.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFlags.GetHashCode(); //32-2
                return hashCode;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Frame size = {1}, Pixel format = {2}, File directory = '{3}', Base name = '{4}', Date format = {5}, File format = {6}, Max time = {7}s, Flags= {8}", m_oParamHdr, m_oFrameSize, m_oPixFmt, m_szDir, m_szBaseName, m_eDateFormat, m_eFileFormat, m_uiMaxTimeSecs, m_oFlags);
            }
        }

        /// <summary>
        /// No StructLayout attribute is given, but a C# struct still defaults to sequential layout.
        /// </summary>
        public struct Xmsl_ExternalParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_Size m_oFrameSize;
            /// <summary>
            /// Pixel format and color space are packed into one int. Equality and hashing use the
            /// packed value as a whole, while ToString splits it apart.
            /// </summary>
            public int m_oPixelFormatAndColorSpace;
            public Xmsl_FrameRate m_oFrameRate;

            public Xmsl_NextBufferCb m_pfnNextBufferCb;
            public IntPtr m_pvUserDataCb;

            public static bool operator ==(Xmsl_ExternalParam value1, Xmsl_ExternalParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ExternalParam value1, Xmsl_ExternalParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ExternalParam obj1;
                obj1 = (Xmsl_ExternalParam)obj;
                // Compares the user-data pointer but not the callback. GetHashCode leaves out
                // both, so values that compare equal still hash alike.
                return m_oParamHdr == obj1.m_oParamHdr
                    && m_oPixelFormatAndColorSpace == obj1.m_oPixelFormatAndColorSpace
                    && m_oFrameSize == obj1.m_oFrameSize
                    && m_oFrameRate == obj1.m_oFrameRate
                    && m_pvUserDataCb == obj1.m_pvUserDataCb;
            }

            public override int GetHashCode()
            {
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameSize.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oPixelFormatAndColorSpace.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameRate.GetHashCode(); //32-2
                return hashCode;
            }

            public override string ToString()
            {
                // Unpacks the combined int so the text shows pixel format and color space as
                // separate values.
                ExtractPixelFormatAndColorSpaceFromCombined(m_oPixelFormatAndColorSpace, out Xmsl_PixelFormat pixelFormat, out Xmsl_ColorSpace colorSpace);

                return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Frame size = {1}, Pixel format = {2}, Color Space = {3}, Frame rate = {4}", m_oParamHdr, m_oFrameSize, pixelFormat, colorSpace, m_oFrameRate);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_ExternalAudioParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_AudioFormat m_eAudioFormat;
            public uint m_uiSamplesPerBuffer;
            /// <summary>
            /// Unlike Xmsl_ExternalParam, this struct includes both the callback and the user-data
            /// pointer in Equals and GetHashCode.
            /// </summary>
            public Xmsl_NextBufferCb m_pfnNextBufferCb;
            public IntPtr m_pvUserDataCb;

            public static bool operator ==(Xmsl_ExternalAudioParam value1, Xmsl_ExternalAudioParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ExternalAudioParam value1, Xmsl_ExternalAudioParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ExternalAudioParam obj1;
                obj1 = (Xmsl_ExternalAudioParam)obj;

                return m_oParamHdr == obj1.m_oParamHdr
                    && m_eAudioFormat == obj1.m_eAudioFormat
                    && m_uiSamplesPerBuffer == obj1.m_uiSamplesPerBuffer
                    && m_pfnNextBufferCb == obj1.m_pfnNextBufferCb
                    && m_pvUserDataCb == obj1.m_pvUserDataCb;
            }

            public override int GetHashCode()
            {
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_eAudioFormat.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiSamplesPerBuffer.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_pfnNextBufferCb.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_pvUserDataCb.GetHashCode(); //32-2
                return hashCode;
            }

            public override string ToString()
            {
                // The text omits the callback and the user-data pointer.
                return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Audio Format = {1}, Sample Per Buffer = {2}", m_oParamHdr, m_eAudioFormat, m_uiSamplesPerBuffer);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public partial struct Xmsl_CompositorParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_Size m_oFrameSize;
            public Xmsl_PixelFormat m_oPixFmt;
            public Xmsl_FrameRate m_oFrameRate;
            /// <summary>
            /// Background color, compared and hashed along with the other four fields.
            /// </summary>
            public Xmsl_ArgbPixel m_oBkColor;

            public static bool operator ==(Xmsl_CompositorParam value1, Xmsl_CompositorParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_CompositorParam value1, Xmsl_CompositorParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object? obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_CompositorParam obj1;
                obj1 = (Xmsl_CompositorParam)obj;

                return m_oParamHdr == obj1.m_oParamHdr
                    && m_oBkColor == obj1.m_oBkColor
                    && m_oPixFmt == obj1.m_oPixFmt
                    && m_oFrameRate == obj1.m_oFrameRate
                    && m_oFrameSize == obj1.m_oFrameSize;
            }

            public override int GetHashCode()
            {
                // Mixes the same five fields Equals compares, but in a different order from their
                // declaration. Reordering these steps changes the hash values.
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oBkColor.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oPixFmt.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameRate.GetHashCode(); //32-2
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oFrameSize.GetHashCode(); //32-2
                return hashCode;
            }
        }
    }
}
