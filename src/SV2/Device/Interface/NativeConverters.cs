/*
 * Converts values between the managed device types and the native Xmsl structures and enums used
 * by the hardware library, in both directions. Most enum pairs are plain casts, so both enums must
 * share numeric values; a few pairs use explicit switches instead. Struct converters build nested
 * native structures by calling the smaller converters, for example position and size inside a
 * rectangle, or frame size and frame rate inside a video mode. The streaming-server converters
 * each fill the one shared native server parameter struct for their protocol, resolving host names
 * through DNS and packing addresses into fixed-length arrays. The UpdateLinkParameters overloads
 * edit link structs in place by ref and pair each value they write with its active-parameter bit.
 * Private helpers at the end format address arrays as text and map interface names back to ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Internal.Shared;

namespace SV2.Device.Interface
{
    /// <summary>
    /// Definition of extension methods that convert to/from "native" equivalent types
    /// </summary>
    public static class NativeConverters
    {
        #region Enum Converters

        /// <summary>
        /// A plain cast keeps the numeric value, so a native value with no matching managed member
        /// still converts and yields an unnamed enum value instead of an error. Every cast-only
        /// converter in this region behaves this way in both directions.
        /// </summary>
        public static Types.PixelFormat ToManaged(this NativeMethods.Xmsl_PixelFormat other) => (Types.PixelFormat)other;
        /// <summary>
        /// The reverse cast relies on the same shared numbering, so adding a member to only one of
        /// the two enums shifts nothing but leaves that value unnamed on the other side.
        /// </summary>
        public static NativeMethods.Xmsl_PixelFormat ToNative(this Types.PixelFormat other) => (NativeMethods.Xmsl_PixelFormat)other;
        public static Types.ScalingType ToManaged(this NativeMethods.Xmsl_ScaleType other) => (Types.ScalingType)other;
        public static NativeMethods.Xmsl_ScaleType ToNative(this Types.ScalingType other) => (NativeMethods.Xmsl_ScaleType)other;
        public static Types.Pivot ToManaged(this NativeMethods.Xmsl_Pivot other) => (Types.Pivot)other;
        public static NativeMethods.Xmsl_Pivot ToNative(this Types.Pivot other) => (NativeMethods.Xmsl_Pivot)other;
        public static Types.Flip ToManaged(this NativeMethods.Xmsl_Flip other) => (Types.Flip)other;
        public static NativeMethods.Xmsl_Flip ToNative(this Types.Flip other) => (NativeMethods.Xmsl_Flip)other;
        public static Types.VideoEncodingMode ToManaged(this NativeMethods.Xmsl_EncodeMode other) => (Types.VideoEncodingMode)other;
        public static NativeMethods.Xmsl_EncodeMode ToNative(this Types.VideoEncodingMode other) => (NativeMethods.Xmsl_EncodeMode)other;
        public static Types.VideoEncodingProfile ToManaged(this NativeMethods.Xmsl_EncodeProfile other) => (Types.VideoEncodingProfile)other;
        public static NativeMethods.Xmsl_EncodeProfile ToNative(this Types.VideoEncodingProfile other) => (NativeMethods.Xmsl_EncodeProfile)other;
        public static Types.StreamingProtocol ToManaged(this NativeMethods.Xmsl_NetProtocol other) => (Types.StreamingProtocol)other;
        public static NativeMethods.Xmsl_NetProtocol ToNative(this Types.StreamingProtocol other) => (NativeMethods.Xmsl_NetProtocol)other;
        /// <summary>
        /// Uses an explicit switch rather than a cast because the member names differ between the
        /// two enums. Jpeg and Png map to their native members, and every other managed value,
        /// Unknown included, becomes the native Unknown.
        /// </summary>
        public static NativeMethods.Xmsl_ImageFileFormat ToNative(this Types.ImageFileFormat other)
        {
            switch (other)
            {
                case Types.ImageFileFormat.Jpeg: return NativeMethods.Xmsl_ImageFileFormat.JPEG;
                case Types.ImageFileFormat.Png: return NativeMethods.Xmsl_ImageFileFormat.PNG;
                default: return NativeMethods.Xmsl_ImageFileFormat.Unknown;
            }
        }

        /// <summary>
        /// The inverse mapping: only JPEG and PNG are recognised, and any other native value reads
        /// back as the managed Unknown. A native format outside these two therefore does not
        /// survive a round trip.
        /// </summary>
        public static Types.ImageFileFormat ToManaged(this NativeMethods.Xmsl_ImageFileFormat other)
        {
            switch (other)
            {
                case NativeMethods.Xmsl_ImageFileFormat.JPEG: return Types.ImageFileFormat.Jpeg;
                case NativeMethods.Xmsl_ImageFileFormat.PNG: return Types.ImageFileFormat.Png;
                default: return Types.ImageFileFormat.Unknown;
            }
        }
        /// <summary>
        /// Sub-device types cross by cast, so the two enums must list the same numeric values.
        /// </summary>
        public static Types.SubDeviceType ToManaged(this NativeMethods.Xmsl_SubDeviceType other) => (Types.SubDeviceType)other;
        public static NativeMethods.Xmsl_SubDeviceType ToNative(this Types.SubDeviceType other) => (NativeMethods.Xmsl_SubDeviceType)other;
        /// <summary>
        /// Power states also cross by cast; a native state with no managed counterpart stays as an
        /// unnamed managed value.
        /// </summary>
        public static Types.DisplayPowerState ToManaged(this NativeMethods.Xmsl_PowerState other) => (Types.DisplayPowerState)other;
        public static NativeMethods.Xmsl_PowerState ToNative(this Types.DisplayPowerState other) => (NativeMethods.Xmsl_PowerState)other;

        /// <summary>
        /// The AAC profile, quality level and stream format converters below are all plain casts in
        /// both directions.
        /// </summary>
        public static NativeMethods.Xmsl_AacProfile ToNative(this Types.AACProfile other) => (NativeMethods.Xmsl_AacProfile)other;
        public static Types.AACProfile ToManaged(this NativeMethods.Xmsl_AacProfile other) => (Types.AACProfile)other;
        public static NativeMethods.Xmsl_AacQualityLevel ToNative(this Types.AACQualityLevel other) => (NativeMethods.Xmsl_AacQualityLevel)other;
        public static Types.AACQualityLevel ToManaged(this NativeMethods.Xmsl_AacQualityLevel other) => (Types.AACQualityLevel)other;
        public static NativeMethods.Xmsl_AacStreamFormat ToNative(this Types.AACStreamFormat other) => (NativeMethods.Xmsl_AacStreamFormat)other;
        public static Types.AACStreamFormat ToManaged(this NativeMethods.Xmsl_AacStreamFormat other) => (Types.AACStreamFormat)other;
        /// <summary>
        /// Managed to native is a plain cast, so a managed value holding several flags passes
        /// through unchanged. Only the native-to-managed direction checks how many bits are set.
        /// </summary>
        public static NativeMethods.Xmsl_AudioFormat ToNative(this Types.AudioSamplingFormat other) => (NativeMethods.Xmsl_AudioFormat)other;
        /// <summary>
        /// Rejects a native value with more than one bit set, because the managed result must name
        /// a single sampling format. Zero passes the check and casts to the managed value 0.
        /// Example: binary 0100 has one bit and is cast through; binary 0110 throws when the loop
        /// reaches bit 2.
        /// </summary>
        public static Types.AudioSamplingFormat ToManaged(this NativeMethods.Xmsl_AudioFormat other)
        {
            // Check that only one format is selected
            var specifiedFormatCount = 0;
            // Tests bit positions 0 through 31, building one single-bit flag per pass and checking
            // it with HasFlag.
            for (int i = 0; i < 32; i++)
            {
                var flag = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                if (other.HasFlag(flag))
                {
                    specifiedFormatCount++;
                    // Throws as soon as a second set bit is found, so the loop stops early rather
                    // than counting every bit.
                    if (specifiedFormatCount > 1)
                    {
                        throw new InvalidOperationException(string.Format("Unable to convert XMSL audio format {0} to managed AudioSamplingFormat: more than 1 bit is set", other));
                    }
                }
            }
            // Only zero and single-bit values reach this cast.
            return (Types.AudioSamplingFormat)other;
        }

        /// <summary>
        /// Splits a combined native flag value into one managed entry per set bit, in ascending bit
        /// order. Example: with bits 0 and 3 set the result has two entries, the values 1 and 8. A
        /// value of zero gives an empty array, never null.
        /// </summary>
        public static Types.AudioSamplingFormat[] ToManagedArray(this NativeMethods.Xmsl_AudioFormat other)
        {
            var list = new List<Types.AudioSamplingFormat>();
            for (int i = 0; i < 32; i++)
            {
                var flag = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                if (other.HasFlag(flag))
                {
                    // Adds the single-bit flag rather than the whole input, so each entry names
                    // exactly one format.
                    list.Add((Types.AudioSamplingFormat)flag);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Maps the managed power-recovery policy to the native restart behaviour. NotSet and any
        /// value not listed throw ArgumentException, so callers must pass one of the three concrete
        /// policies.
        /// </summary>
        public static NativeMethods.AutoRestartBehavior ToNative(this Types.PowerRecoveryPolicy other)
        {
            switch (other)
            {
                case Types.PowerRecoveryPolicy.StayAtPowerLoss:
                    return NativeMethods.AutoRestartBehavior.StayInS5;
                case Types.PowerRecoveryPolicy.AlwaysOn:
                    return NativeMethods.AutoRestartBehavior.GoToS0;
                case Types.PowerRecoveryPolicy.LastState:
                    return NativeMethods.AutoRestartBehavior.GoToLastRecordedState;
                case Types.PowerRecoveryPolicy.NotSet:
                default:
                    throw new ArgumentException(string.Format("Unkown value {0}", other));
            }
        }
        /// <summary>
        /// StayInS5 and AlsoStayInS5 both read back as StayAtPowerLoss, and writing that policy
        /// back always produces StayInS5, so which of the two native values was read is lost. An
        /// unlisted native value becomes NotSet instead of throwing, unlike the managed-to-native
        /// direction.
        /// </summary>
        public static Types.PowerRecoveryPolicy ToManaged(this NativeMethods.AutoRestartBehavior other)
        {
            switch (other)
            {
                case NativeMethods.AutoRestartBehavior.StayInS5:
                case NativeMethods.AutoRestartBehavior.AlsoStayInS5:
                    return Types.PowerRecoveryPolicy.StayAtPowerLoss;
                case NativeMethods.AutoRestartBehavior.GoToS0:
                    return Types.PowerRecoveryPolicy.AlwaysOn;
                case NativeMethods.AutoRestartBehavior.GoToLastRecordedState:
                    return Types.PowerRecoveryPolicy.LastState;
                default:
                    return Types.PowerRecoveryPolicy.NotSet;
            }
        }

        #endregion

        #region Struct converters

        /// <summary>
        /// Copies the four colour channels field by field in both directions; no scaling or
        /// clamping happens here.
        /// </summary>
        public static Types.ArgbPixel ToManaged(this NativeMethods.Xmsl_ArgbPixel other)
            => new Types.ArgbPixel
            {
                Red = other.Red,
                Green = other.Green,
                Blue = other.Blue,
                Alpha = other.Alpha
            };
        public static NativeMethods.Xmsl_ArgbPixel ToNative(this Types.ArgbPixel other)
            => new NativeMethods.Xmsl_ArgbPixel
            {
                Red = other.Red,
                Green = other.Green,
                Blue = other.Blue,
                Alpha = other.Alpha
            };
        /// <summary>
        /// Position coordinates copy straight across between the m_iX/m_iY fields and X/Y.
        /// </summary>
        public static Types.Position ToManaged(this NativeMethods.Xmsl_Pos other)
            => new Types.Position { X = other.m_iX, Y = other.m_iY };
        public static NativeMethods.Xmsl_Pos ToNative(this Types.Position other)
            => new NativeMethods.Xmsl_Pos { m_iX = other.X, m_iY = other.Y };
        /// <summary>
        /// The native size fields are unsigned and the managed ones are int, so width and height
        /// cross by explicit cast in each direction.
        /// </summary>
        public static Types.Size ToManaged(this NativeMethods.Xmsl_Size other)
            => new Types.Size { Width = (int)other.m_uiWidth, Height = (int)other.m_uiHeight };
        public static NativeMethods.Xmsl_Size ToNative(this Types.Size other)
            => new NativeMethods.Xmsl_Size { m_uiWidth = (uint)other.Width, m_uiHeight = (uint)other.Height };
        /// <summary>
        /// The native rectangle stores a top-left position plus a size, while the managed one
        /// stores four edges, so Right and Bottom are computed as position plus size. Example:
        /// position (10, 20) and size 100 by 50 give Left 10, Top 20, Right 110, Bottom 70.
        /// </summary>
        public static Types.Rectangle ToManaged(this NativeMethods.Xmsl_Rect other)
        {
            var pos = other.m_oPos.ToManaged();
            var size = other.m_oSize.ToManaged();
            return new Types.Rectangle
            {
                Left = pos.X,
                Top = pos.Y,
                Right = pos.X + size.Width,
                Bottom = pos.Y + size.Height
            };
        }
        /// <summary>
        /// Goes back through GetTopLeft and GetSize on the managed rectangle, then reuses the
        /// position and size converters, so the edge-to-size arithmetic lives in the managed type.
        /// </summary>
        public static NativeMethods.Xmsl_Rect ToNative(this Types.Rectangle other)
            => new NativeMethods.Xmsl_Rect { m_oPos = other.GetTopLeft().ToNative(), m_oSize = other.GetSize().ToNative() };
        /// <summary>
        /// Numerator and denominator cross between uint and int by cast; no reduction of the
        /// fraction takes place.
        /// </summary>
        public static Types.FrameRate ToManaged(this NativeMethods.Xmsl_FrameRate other)
            => new Types.FrameRate { Numerator = (int)other.m_uiNumerator, Denominator = (int)other.m_uiDenominator };
        public static NativeMethods.Xmsl_FrameRate ToNative(this Types.FrameRate other)
            => new NativeMethods.Xmsl_FrameRate { m_uiNumerator = (uint)other.Numerator, m_uiDenominator = (uint)other.Denominator };
        /// <summary>
        /// Composes the size and frame-rate converters for the nested members and copies the
        /// interlace flag.
        /// </summary>
        public static Types.VideoMode ToManaged(this NativeMethods.Xmsl_VideoMode other)
            => new Types.VideoMode
            {
                FrameSize = other.m_oFrameSize.ToManaged(),
                FrameRate = other.m_oFrameRate.ToManaged(),
                IsInterlaced = other.m_bInterlaced
            };
        public static NativeMethods.Xmsl_VideoMode ToNative(this Types.VideoMode other)
            => new NativeMethods.Xmsl_VideoMode
            {
                m_oFrameSize = other.FrameSize.ToNative(),
                m_oFrameRate = other.FrameRate.ToNative(),
                m_bInterlaced = other.IsInterlaced
            };
        /// <summary>
        /// Reuses the video-mode converter for the nested mode, casts each porch, sync and
        /// pixel-clock value from uint to int, and copies the two polarity booleans unchanged.
        /// </summary>
        public static Types.VideoParameters ToManaged(this NativeMethods.Xmsl_VideoParameters other)
            => new Types.VideoParameters
            {
                Mode = other.m_oMode.ToManaged(),
                PixelClock = (int)other.m_uiPixelClock,
                HorizontalFrontPorch = (int)other.m_uiHorzFrontPorch,
                HorizontalBackPorch = (int)other.m_uiHorzBackPorch,
                HorizontalSync = (int)other.m_uiHorzSync,
                VerticalFrontPorch = (int)other.m_uiVertFrontPorch,
                VerticalBackPorch = (int)other.m_uiVertBackPorch,
                VerticalSync = (int)other.m_uiVertSync,
                HorizontalSyncPolarity = other.m_bHorzSyncPolarity,
                VerticalSyncPolarity = other.m_bVertSyncPolarity
            };
        /// <summary>
        /// Mirror of the read-back above, casting the timing values from int to uint field by
        /// field.
        /// </summary>
        public static NativeMethods.Xmsl_VideoParameters ToNative(this Types.VideoParameters other)
            => new NativeMethods.Xmsl_VideoParameters
            {
                m_oMode = other.Mode.ToNative(),
                m_uiPixelClock = (uint)other.PixelClock,
                m_uiHorzFrontPorch = (uint)other.HorizontalFrontPorch,
                m_uiHorzBackPorch = (uint)other.HorizontalBackPorch,
                m_uiHorzSync = (uint)other.HorizontalSync,
                m_uiVertFrontPorch = (uint)other.VerticalFrontPorch,
                m_uiVertBackPorch = (uint)other.VerticalBackPorch,
                m_uiVertSync = (uint)other.VerticalSync,
                m_bHorzSyncPolarity = other.HorizontalSyncPolarity,
                m_bVertSyncPolarity = other.VerticalSyncPolarity
            };
        /// <summary>
        /// Sample rate, sample size and channel count cross as casts; the PCM flag is copied as a
        /// boolean.
        /// </summary>
        public static Types.AudioParameters ToManaged(this NativeMethods.Xmsl_AudioParameters other)
            => new Types.AudioParameters
            {
                SamplingRate = (int)other.m_uiSampleRate,
                SampleSize = (int)other.m_uiSampleSize,
                ChannelCount = (int)other.m_uiNbChannels,
                IsPCM = other.m_bIsPcm
            };
        public static NativeMethods.Xmsl_AudioParameters ToNative(this Types.AudioParameters other)
            => new NativeMethods.Xmsl_AudioParameters
            {
                m_uiSampleRate = (uint)other.SamplingRate,
                m_uiSampleSize = (uint)other.SampleSize,
                m_uiNbChannels = (uint)other.ChannelCount,
                m_bIsPcm = other.IsPCM
            };
        /// <summary>
        /// Reads back only the pixel format; the port index that the ToNative overload writes is
        /// not carried into the managed settings.
        /// </summary>
        public static Types.VideoCaptureSettings ToManaged(this NativeMethods.Xmsl_CaptureParam other)
            => new Types.VideoCaptureSettings
            {
                PixelFormat = other.m_oPixFmt.ToManaged()
            };
        /// <summary>
        /// The port index is not part of the managed capture settings, so the caller supplies it
        /// separately.
        /// </summary>
        public static NativeMethods.Xmsl_CaptureParam ToNative(this Types.VideoCaptureSettings other, int portIndex)
        {
            var obj = new NativeMethods.Xmsl_CaptureParam
            {
                m_uiPortIndex = (uint)portIndex,
                m_oPixFmt = other.PixelFormat.ToNative()
            };
            // Sets the parameter header type to the capture-source module. Each ToNative in this
            // file that builds a module parameter struct sets its own header type in the same way
            // after the initializer.
            obj.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Src_Capture;
            return obj;
        }
        /// <summary>
        /// Rebuilds MPEG-2 TS settings from the shared native server struct. The interface name is
        /// mapped back to an id through the supplied dictionary, falling back to Default when the
        /// name is not found.
        /// </summary>
        public static Types.MPEG2TSSettings ToManagedMPEG2TS(this NativeMethods.Xmsl_NetServerParam other,
            Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var nif = GetNetworkInterfaceIdFromString(other.m_szNetInterface, networkInterfaces);
            var output = new Types.MPEG2TSSettings
            {

                BasePort = (int)other.m_uiBasePort,
                TimeToLive = (int)other.m_uiMcastTTL,
                NetworkInterface = nif,
                Protocol = Types.StreamingProtocol.MPEG2TS,
                EnableSRT = other.m_bEnableSrt,
                IsNetworkInterfaceIPv6 = other.m_bUseIPv6,
            };
            // Both branches set Unicast. The IPv6 branch formats the eight-element array and the
            // IPv4 branch the four-byte array, and each stores the result in UnicastAddress.
            if (other.m_bUseIPv6)
            {
                output.RoutingScheme = Types.RoutingScheme.Unicast;
                output.UnicastAddress = FormatAddressStringIPv6(other.m_auiMcastAddrIPv6);
            }
            else
            {
                output.RoutingScheme = Types.RoutingScheme.Unicast;
                output.UnicastAddress = FormatAddressStringIPv4(other.m_auiMcastAddr);
            }
            // SRT fields are read only when the native struct has SRT enabled; otherwise
            // Encryption, Latency and Passphrase keep the managed defaults. The key length number
            // is turned straight into an AES value, and ToNative casts it back, so the two share
            // numbers.
            if (other.m_bEnableSrt == true)
            {
                // Note for SRT setup:  For non CALLABEX player connections - The server is always configured 
                // based on teh settings of the intended receiving player.
                // Currently there is no conversion for m_bUseSRTRendezvousMode as the 
                // supported SRT connection is always Caller/Listener.
                output.Encryption = (Types.AES)Enum.ToObject(typeof(Types.AES), other.m_uiSrtKeyLength);
                output.Latency = (int)other.m_uiSrtLatencyMsec;
                output.Passphrase = other.m_szSrtPassphrase;
            }
            // IpTos is read only when its option bit is set, otherwise the managed default stays.
            // The ToNative overloads for TS, SRT, RTP and RTSP always set that bit.
            if (other.m_uiNetChannelOptions.HasFlag(NativeMethods.NetChannelServerOptions.m_bIpTos))
            {
                output.IpTos = other.m_uiIpTos;
            }
            return output;
        }
        /// <summary>
        /// Builds the native TS server struct. The address arrays are created at their fixed
        /// lengths, 4 bytes and 8 ushorts, before the helpers write into them. BasePort is narrowed
        /// to ushort and TimeToLive to byte by cast.
        /// </summary>
        public static NativeMethods.Xmsl_NetServerParam ToNative(this Types.MPEG2TSSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {

            var output = new NativeMethods.Xmsl_NetServerParam
            {
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_Ts,
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_szNetInterface = other.StreamSourceAddress,
                m_uiBasePort = (ushort)other.BasePort,
                m_uiMcastTTL = (byte)other.TimeToLive,
                m_auiMcastAddr = new byte[4], // Will be populated right after this declaration
                m_auiMcastAddrIPv6 = new ushort[8], // Will be populated right after this declaration
                m_bEnableSrt = other.EnableSRT,
                m_bUseIPv6 = false, // Default
                m_uiIpTos = other.IpTos
            };
            // Always marks IpTos active, so the native side reads m_uiIpTos even when the managed
            // value was never changed from its default.
            output.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bIpTos;
            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
            // Filled below by routing scheme; it stays empty only if the chosen source string is
            // empty.
            var destinationAddress = String.Empty;
            // Multicast addresses are used exactly as written, with no DNS lookup, and the
            // interface's IPv6 flag selects which of the two strings is taken.
            if (other.RoutingScheme == Types.RoutingScheme.Multicast)
                destinationAddress = other.IsNetworkInterfaceIPv6 ? other.IPv6MulticastAddress : other.MulticastAddress;
            else
            {
                if (other.IsNetworkInterfaceIPv6)
                {
                    destinationAddress = other.IPv6UnicastAddress;

                    // If the lookup succeeds with at least one address, the first one replaces the
                    // host name. If it succeeds with no addresses, an error is logged and the
                    // original string is kept. If it fails, nothing is logged and the original
                    // string is kept.
                    if (DnsHostLookupHelper.TryGetHostAddressesIPv6(destinationAddress, out var lookup))
                    {
                        if (lookup != null && lookup.Length > 0)
                        {
                            destinationAddress = lookup.First();
                        }
                        else
                        {
                            Log.Error("Unable to resolve host addresses for " + other.UnicastAddress + ". No valid address.");
                        }
                    }
                }
                else
                {
                    destinationAddress = other.UnicastAddress;

                    // Same three outcomes as the IPv6 branch, but resolving IPv4 addresses from
                    // UnicastAddress.
                    if (DnsHostLookupHelper.TryGetHostAddressesIPv4(destinationAddress, out var lookup))
                    {
                        if (lookup != null && lookup.Length > 0)
                        {
                            destinationAddress = lookup.First();
                        }
                        else
                        {
                            Log.Error("Unable to resolve host addresses for " + other.UnicastAddress + ". No valid address.");
                        }
                    }
                }
            }

            // The same IPv6 flag that picked the address string also picks which array receives
            // the parsed bytes, and m_bUseIPv6 is set to match, so the native side reads the array
            // that was filled.
            if (other.IsNetworkInterfaceIPv6)
            {
                IPAddressStringHelper.TryGetIPv6AddressBytes(destinationAddress, output.m_auiMcastAddrIPv6);
                output.m_bUseIPv6 = true;
            }
            else
            {
                IPAddressStringHelper.TryGetIPv4AddressBytes(destinationAddress, output.m_auiMcastAddr);
                output.m_bUseIPv6 = false;
            }
            // With SRT enabled the key length and latency are always written, but the passphrase
            // is copied only when encryption is not Off, so with Off the native passphrase keeps
            // its default.
            if (other.EnableSRT == true)
            {
                // Note for SRT setup:  For non CALLABEX player connections - The server is always configured 
                // based on teh settings of the intended receiving player.
                // Currently there is no conversion for m_bUseSRTRendezvousMode as the 
                // supported SRT connection is always Caller/Listener.
                output.m_uiSrtKeyLength = (uint)other.Encryption;
                output.m_uiSrtLatencyMsec = (uint)other.Latency;
                if (other.Encryption != Types.AES.Off)
                {
                    output.m_szSrtPassphrase = other.Passphrase;
                }
            }
            return output;
        }

        /// <summary>
        /// Reads SRT settings back from the shared server struct. Unlike the TS read-back, the SRT
        /// fields are read unconditionally, the connection mode is cast straight from the native
        /// mode, and an IPv6 address goes into IPv6UnicastAddress.
        /// </summary>
        public static Types.SRTSettings ToManagedSRT(this NativeMethods.Xmsl_NetServerParam other,
            Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var nif = GetNetworkInterfaceIdFromString(other.m_szNetInterface, networkInterfaces);
            var output = new Types.SRTSettings
            {

                BasePort = (int)other.m_uiBasePort,
                TimeToLive = (int)other.m_uiMcastTTL,
                NetworkInterface = nif,
                Protocol = Types.StreamingProtocol.SRT,
                IsNetworkInterfaceIPv6 = other.m_bUseIPv6,
                SrtConnectionMode = (Types.SrtConnectionMode)other.m_eSrtMode,
            };
            // Routing is always reported as Unicast; only which address property gets filled
            // depends on the IPv6 flag.
            if (other.m_bUseIPv6)
            {
                output.RoutingScheme = Types.RoutingScheme.Unicast;
                output.IPv6UnicastAddress = FormatAddressStringIPv6(other.m_auiMcastAddrIPv6);
            }
            else
            {
                output.RoutingScheme = Types.RoutingScheme.Unicast;
                output.UnicastAddress = FormatAddressStringIPv4(other.m_auiMcastAddr);
            }
            if (other.m_uiNetChannelOptions.HasFlag(NativeMethods.NetChannelServerOptions.m_bIpTos))
            {
                output.IpTos = other.m_uiIpTos;
            }
            // Note for SRT setup:  For non CALLABEX player connections - The server is always configured 
            // based on the settings of the intended receiving player.
            // Currently there is no conversion for m_bUseSRTRendezvousMode as the 
            // supported SRT connection is always Caller/Listener.
            output.Encryption = (Types.AES)Enum.ToObject(typeof(Types.AES), other.m_uiSrtKeyLength);
            output.Latency = (int)other.m_uiSrtLatencyMsec;
            output.Passphrase = other.m_szSrtPassphrase;
            return output;
        }
        /// <summary>
        /// Writes the SRT server struct. It uses the TS protocol value with m_bEnableSrt forced
        /// true. There is no multicast branch: the destination is always the unicast string for the
        /// chosen address family, resolved through DNS.
        /// </summary>
        public static NativeMethods.Xmsl_NetServerParam ToNative(this Types.SRTSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces,
        Types.Credentials credentials)
        {
            var output = new NativeMethods.Xmsl_NetServerParam
            {
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_Ts,
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_szNetInterface = other.StreamSourceAddress,
                m_uiBasePort = (ushort)other.BasePort,
                m_uiMcastTTL = (byte)other.TimeToLive,
                m_auiMcastAddr = new byte[4], // Will be populated right after this declaration
                m_auiMcastAddrIPv6 = new ushort[8], // Will be populated right after this declaration
                m_bEnableSrt = true,
                m_bUseIPv6 = false, // Default
                m_eSrtMode = (NativeMethods.Xmsl_SrtMode)other.SrtConnectionMode,
                m_uiIpTos = other.IpTos,
            };
            output.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bIpTos;

            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
            // The SrtMode option bit is set for any nonzero mode and explicitly cleared for zero,
            // so the bit always follows the mode value that was just written.
            if (output.m_eSrtMode != 0)
            {
                output.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bSrtMode;
            }
            else
            {
                output.m_uiNetChannelOptions &= ~NativeMethods.NetChannelServerOptions.m_bSrtMode;
            }
            // Follows the same lookup rules as the TS converter: the first resolved address
            // replaces the name, and an empty or failed lookup keeps the original string.
            var destinationAddress = string.Empty;
            if (other.IsNetworkInterfaceIPv6)
            {
                destinationAddress = other.IPv6UnicastAddress;

                if (DnsHostLookupHelper.TryGetHostAddressesIPv6(destinationAddress, out var lookup))
                {
                    if (lookup != null && lookup.Length > 0)
                    {
                        destinationAddress = lookup.First();
                    }
                    else
                    {
                        Log.Error("Unable to resolve host addresses for " + other.UnicastAddress + ". No valid address.");
                    }
                }
            }
            else
            {
                destinationAddress = other.UnicastAddress;
                if (DnsHostLookupHelper.TryGetHostAddressesIPv4(destinationAddress, out var lookup))
                {
                    if (lookup != null && lookup.Length > 0)
                    {
                        destinationAddress = lookup.First();
                    }
                    else
                    {
                        Log.Error("Unable to resolve host addresses for " + other.UnicastAddress + ". No valid address.");
                    }
                }
            }

            // The IPv6 flag selects both the array to fill and the m_bUseIPv6 value, keeping them
            // consistent.
            if (other.IsNetworkInterfaceIPv6)
            {
                IPAddressStringHelper.TryGetIPv6AddressBytes(destinationAddress, output.m_auiMcastAddrIPv6);
                output.m_bUseIPv6 = true;
            }
            else
            {
                IPAddressStringHelper.TryGetIPv4AddressBytes(destinationAddress, output.m_auiMcastAddr);
                output.m_bUseIPv6 = false;
            }
            // Note for SRT setup:  For non CALLABEX player connections - The server is always configured 
            // based on the settings of the intended receiving player.
            // Currently there is no conversion for m_bUseSRTRendezvousMode as the 
            // supported SRT connection is always Caller/Listener.
            output.m_uiSrtKeyLength = (uint)other.Encryption;
            output.m_uiSrtLatencyMsec = (uint)other.Latency;

            // A passphrase is written only when encryption is on. A managed passphrase that is
            // null, empty or whitespace falls back to the credentials password; when credentials
            // are also null, the native field keeps its default.
            if (other.Encryption != Types.AES.Off)
            {
                // Passphrase must only be set if the Encryption is not OFF
                if (!string.IsNullOrWhiteSpace(other.Passphrase))
                {
                    output.m_szSrtPassphrase = other.Passphrase;
                }
                //else if passphrase is not set in the event settings object - use
                //the paswword from the credentials object
                else if (credentials != null)
                {
                    output.m_szSrtPassphrase = credentials.Password;
                }
            }
            return output;
        }

        /// <summary>
        /// Reads RTMP settings back, preferring the long path and using the short path only when
        /// the long one is null or whitespace. IPv6 is always reported as false, and no TTL,
        /// address or IpTos is read.
        /// </summary>
        public static Types.RTMPSettings ToManagedRTMP(this NativeMethods.Xmsl_NetServerParam other,
            Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var nif = GetNetworkInterfaceIdFromString(other.m_szNetInterface, networkInterfaces);
            var output = new Types.RTMPSettings
            {
                BasePort = (int)other.m_uiBasePort,
                NetworkInterface = nif,
                PathSuffix = string.IsNullOrWhiteSpace(other.m_szLongPath)
                    ? other.m_szPath : other.m_szLongPath,
                Protocol = Types.StreamingProtocol.RTMP,
                PushLocation = other.m_szRtmpPushLocation,
                UseAuthentication = other.m_bEnableAuthentication,
                IsNetworkInterfaceIPv6 = false, // Not supported by xmsl (or Matrox hardware).
            };
            return output;
        }
        /// <summary>
        /// Writes the RTMP server struct with push always enabled. The short path is left empty and
        /// the suffix goes into m_szLongPath, which matches the read-back's preference for the long
        /// path. The address arrays are allocated but not filled, and the IpTos option bit is not
        /// set here.
        /// </summary>
        public static NativeMethods.Xmsl_NetServerParam ToNative(this Types.RTMPSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces, Types.Credentials credentials)
        {
            var output = new NativeMethods.Xmsl_NetServerParam
            {
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_Rtmp,
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_szNetInterface = other.StreamSourceAddress,
                m_szPath = string.Empty, // Path is optional unless Wowza complains...
                m_uiBasePort = (ushort)other.BasePort,
                m_bEnableRtmpPush = true,
                m_szRtmpPushLocation = other.PushLocation,
                m_bEnableAuthentication = other.UseAuthentication,
                m_auiMcastAddr = new byte[4], // Will be populated right after this declaration
                m_auiMcastAddrIPv6 = new ushort[8], // Will be populated right after this declaration
                m_bUseIPv6 = false, // Default
                m_szLongPath = other.PathSuffix,
            };
            // User name and password are copied only when authentication is on and credentials are
            // supplied; in every other case both fields keep their defaults.
            if (other.UseAuthentication && credentials != null)
            {
                output.m_szUserName = credentials.UserName;
                output.m_szPassword = credentials.Password;
            }

            // Header type marks the struct as a network-server destination, like the other
            // streaming converters.
            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
            return output;
        }

        /// <summary>
        /// Reads RTP settings back and always reports multicast routing. The IPv6 flag chooses
        /// which native array is formatted and which managed multicast property receives it.
        /// </summary>
        public static Types.RTPSettings ToManagedRTP(this NativeMethods.Xmsl_NetServerParam other,
            Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var nif = GetNetworkInterfaceIdFromString(other.m_szNetInterface, networkInterfaces);
            var output = new Types.RTPSettings
            {

                BasePort = (int)other.m_uiBasePort,
                TimeToLive = (int)other.m_uiMcastTTL,
                NetworkInterface = nif,
                Protocol = Types.StreamingProtocol.RTP,
                IsNetworkInterfaceIPv6 = other.m_bUseIPv6,

            };
            if (other.m_bUseIPv6)
            {
                // RTP 2110 must be multicast for device output.
                output.RoutingScheme = Types.RoutingScheme.Multicast;
                output.IPv6MulticastAddress = FormatAddressStringIPv6(other.m_auiMcastAddrIPv6);
            }
            else
            {
                // RTP 2110 must be multicast for device output.
                output.RoutingScheme = Types.RoutingScheme.Multicast;
                output.MulticastAddress = FormatAddressStringIPv4(other.m_auiMcastAddr);
            }
            if (other.m_uiNetChannelOptions.HasFlag(NativeMethods.NetChannelServerOptions.m_bIpTos))
            {
                output.IpTos = other.m_uiIpTos;
            }
            return output;
        }
        /// <summary>
        /// Writes the RTP server struct using the same destination logic as the TS converter: a
        /// multicast string is used as given and a unicast host is resolved through DNS before
        /// being packed.
        /// </summary>
        public static NativeMethods.Xmsl_NetServerParam ToNative(this Types.RTPSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var output = new NativeMethods.Xmsl_NetServerParam
            {
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_Rtp,
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_szNetInterface = other.StreamSourceAddress,
                m_uiBasePort = (ushort)other.BasePort,
                m_uiMcastTTL = (byte)other.TimeToLive,
                m_auiMcastAddr = new byte[4], // Will be populated right after this declaration
                m_auiMcastAddrIPv6 = new ushort[8], // Will be populated right after this declaration
                m_bUseIPv6 = false, // Default
                m_uiIpTos = other.IpTos
            };
            // As with TS, the IpTos option bit is always set.
            output.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bIpTos;

            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
            var destinationAddress = String.Empty;
            if (other.RoutingScheme == Types.RoutingScheme.Multicast)
                destinationAddress = other.IsNetworkInterfaceIPv6 ? other.IPv6MulticastAddress : other.MulticastAddress;
            else
            {
                // Unicast lookups keep the original string when resolution fails or returns
                // nothing, and only the empty-result case is logged.
                if (other.IsNetworkInterfaceIPv6)
                {
                    destinationAddress = other.IPv6UnicastAddress;

                    if (DnsHostLookupHelper.TryGetHostAddressesIPv6(destinationAddress, out var lookup))
                    {
                        if (lookup != null && lookup.Length > 0)
                        {
                            destinationAddress = lookup.First();
                        }
                        else
                        {
                            Log.Error("Unable to resolve host addresses for " + other.UnicastAddress + ". No valid address.");
                        }
                    }
                }
                else
                {
                    destinationAddress = other.UnicastAddress;

                    if (DnsHostLookupHelper.TryGetHostAddressesIPv4(destinationAddress, out var lookup))
                    {
                        if (lookup != null && lookup.Length > 0)
                        {
                            destinationAddress = lookup.First();
                        }
                        else
                        {
                            Log.Error("Unable to resolve host addresses for " + other.UnicastAddress + ". No valid address.");
                        }
                    }
                }
            }

            // Packs the chosen destination into the IPv6 or IPv4 array and sets m_bUseIPv6 to
            // match.
            if (other.IsNetworkInterfaceIPv6)
            {
                IPAddressStringHelper.TryGetIPv6AddressBytes(destinationAddress, output.m_auiMcastAddrIPv6);
                output.m_bUseIPv6 = true;
            }
            else
            {
                IPAddressStringHelper.TryGetIPv4AddressBytes(destinationAddress, output.m_auiMcastAddr);
                output.m_bUseIPv6 = false;
            }
            return output;
        }

        /// <summary>
        /// Reads RTSP settings back. Routing is inferred from the address array for the active
        /// family: all zeros means unicast, anything else means multicast with the formatted
        /// address. The path suffix is read only from the long path.
        /// </summary>
        public static Types.RTSPSettings ToManagedRTSP(this NativeMethods.Xmsl_NetServerParam other,
            Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var nif = GetNetworkInterfaceIdFromString(other.m_szNetInterface, networkInterfaces);
            var output = new Types.RTSPSettings
            {
                BasePort = (int)other.m_uiBasePort,
                MulticastTimeToLive = (int)other.m_uiMcastTTL,
                NetworkInterface = nif,
                PathSuffix = other.m_szLongPath,
                Protocol = Types.StreamingProtocol.RTSP,
                RTSPPort = (int)other.m_uiRtspPort,
                UseAuthentication = other.m_bEnableAuthentication,
                IsNetworkInterfaceIPv6 = other.m_bUseIPv6
            };
            if (other.m_bUseIPv6)
            {
                // Tests all eight elements, so the IPv6 array must hold at least eight entries;
                // indexing a shorter or null array throws.
                if (other.m_auiMcastAddrIPv6[0] == 0 && other.m_auiMcastAddrIPv6[1] == 0 && other.m_auiMcastAddrIPv6[2] == 0 &&
                    other.m_auiMcastAddrIPv6[3] == 0 && other.m_auiMcastAddrIPv6[4] == 0 && other.m_auiMcastAddrIPv6[5] == 0
                    && other.m_auiMcastAddrIPv6[6] == 0 && other.m_auiMcastAddrIPv6[7] == 0)
                {
                    output.RoutingScheme = Types.RoutingScheme.Unicast;
                }
                else
                {
                    output.RoutingScheme = Types.RoutingScheme.Multicast;
                    output.RoutingScheme = Types.RoutingScheme.Multicast;
                    output.IPv6MulticastAddress = FormatAddressStringIPv6(other.m_auiMcastAddrIPv6);
                }
            }
            else
            {
                // The IPv4 test reads four bytes in the same way. ToNative zeros these arrays for
                // unicast, which is the case this test detects.
                if (other.m_auiMcastAddr[0] == 0 && other.m_auiMcastAddr[1] == 0 && other.m_auiMcastAddr[2] == 0 &&
                    other.m_auiMcastAddr[3] == 0)
                {
                    output.RoutingScheme = Types.RoutingScheme.Unicast;
                }
                else
                {
                    output.RoutingScheme = Types.RoutingScheme.Multicast;
                    output.MulticastAddress = FormatAddressStringIPv4(other.m_auiMcastAddr);
                }
            }
            if (other.m_uiNetChannelOptions.HasFlag(NativeMethods.NetChannelServerOptions.m_bIpTos))
            {
                output.IpTos = other.m_uiIpTos;
            }
            return output;
        }
        /// <summary>
        /// Writes the RTSP server struct. Multicast packs the multicast string into the array
        /// picked by the IPv6 flag, with no DNS lookup. Unicast leaves both arrays zeroed so the
        /// read-back reports unicast, and in that case m_bUseIPv6 stays false.
        /// </summary>
        public static NativeMethods.Xmsl_NetServerParam ToNative(this Types.RTSPSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces,
        Types.Credentials credentials)
        {
            var output = new NativeMethods.Xmsl_NetServerParam
            {
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_Rtsp,
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_szNetInterface = other.StreamSourceAddress,
                m_szPath = string.Empty, // Path is optional unless required for authentication...
                m_uiBasePort = (ushort)other.BasePort,
                m_uiMcastTTL = (byte)other.MulticastTimeToLive,
                m_uiRtspPort = (ushort)other.RTSPPort,
                m_auiMcastAddr = new byte[4], // Will be populated right after this declaration
                m_auiMcastAddrIPv6 = new ushort[8], // Will be populated right after this declaration
                m_bUseIPv6 = false, // Default
                m_bEnableAuthentication = other.UseAuthentication,
                m_szLongPath = other.PathSuffix,
                m_uiIpTos = other.IpTos
            };
            // Always marks IpTos active, as the TS, SRT and RTP writers do.
            output.m_uiNetChannelOptions |= NativeMethods.NetChannelServerOptions.m_bIpTos;

            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
            if (other.RoutingScheme == Types.RoutingScheme.Multicast)
            {
                if (other.IsNetworkInterfaceIPv6)
                {
                    IPAddressStringHelper.TryGetIPv6AddressBytes(other.IPv6MulticastAddress, output.m_auiMcastAddrIPv6);
                    output.m_bUseIPv6 = true;
                }
                else
                {
                    IPAddressStringHelper.TryGetIPv4AddressBytes(other.MulticastAddress, output.m_auiMcastAddr);
                    output.m_bUseIPv6 = false;
                }
            }
            else // RoutingScheme.Unicast
            {
                // The arrays were freshly allocated, so they already hold zeros; setting them
                // again states the unicast case, which is exactly what ToManagedRTSP tests for.
                output.m_auiMcastAddr[0] = output.m_auiMcastAddr[1] = output.m_auiMcastAddr[2] = output.m_auiMcastAddr[3] = 0;
                output.m_auiMcastAddrIPv6[0] = output.m_auiMcastAddrIPv6[1] = output.m_auiMcastAddrIPv6[2] = output.m_auiMcastAddrIPv6[3] = 0;
                output.m_auiMcastAddrIPv6[4] = output.m_auiMcastAddrIPv6[5] = output.m_auiMcastAddrIPv6[6] = output.m_auiMcastAddrIPv6[7] = 0;
            }
            // Credentials are copied under the same rule as RTMP: authentication must be on and
            // credentials non-null.
            if (other.UseAuthentication && credentials != null)
            {
                output.m_szUserName = credentials.UserName;
                output.m_szPassword = credentials.Password;
            }

            return output;
        }

        /// <summary>
        /// Writes the HLS server struct with only the protocol, interface, frame size, pixel
        /// format, a fixed TTL of 16 and the header type. No port, address, path or IpTos values
        /// are set.
        /// </summary>
        public static NativeMethods.Xmsl_NetServerParam ToNative(this Types.HLSSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            var extPath = string.Empty;
            // When the id is absent from the dictionary, TryGetValue sets extPath to null rather
            // than leaving it as string.Empty.
            networkInterfaces.TryGetValue(other.NetworkInterface, out extPath);

            var output = new NativeMethods.Xmsl_NetServerParam
            {
                m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_Hls,
                m_szNetInterface = other.StreamSourceAddress,
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_uiMcastTTL = 16, // More than enough for HLS ? (default value of 16 used in XMSL code)
            };
            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_NetServer;
            return output;
        }

        /// <summary>
        /// A zero m_uiMaxTimeSecs means no duration limit, and MaxFileDuration is then zero. MOV and
        /// MP4 read back as themselves, any other file format as MPEG2TS. Fmp4Requested mirrors the
        /// fragmented-MP4 flag alone.
        /// </summary>
        public static Types.RecorderSettings ToManaged(this NativeMethods.Xmsl_WriteFileParam other)
            => new Types.RecorderSettings
            {
                FileNamePrefix = other.m_szBaseName,
                LimitFileDuration = other.m_uiMaxTimeSecs != 0,
                MaxFileDuration = TimeSpan.FromSeconds(other.m_uiMaxTimeSecs),
                RecordingPath = other.m_szDir,
                FileFormat = other.m_eFileFormat == NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_MOV
                    ? Types.RecordingFileFormat.MOV : other.m_eFileFormat == NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_MP4
                    ? Types.RecordingFileFormat.MP4 : Types.RecordingFileFormat.MPEG2TS,
                Fmp4Requested = other.m_oFlags.HasFlag(NativeMethods.WriteFileParamFlags.m_bFragmentedMP4),
            };

        /// <summary>
        /// Builds the recording struct. A duration limit switched on with a zero duration is logged
        /// as an error but not rejected: the struct is still built, m_uiMaxTimeSecs becomes 0, and
        /// that reads back as no limit. The enableFrameTimestamps flag only controls whether the
        /// message is logged.
        /// </summary>
        public static NativeMethods.Xmsl_WriteFileParam ToNative(this Types.RecorderSettings other,
            Types.Size frameSize, Types.PixelFormat pixelFormat)
        {
            // Assertions on core object
            var enableFrameTimestamps = true;
            // Checks TotalMilliseconds, so any nonzero duration, even under one second, passes
            // this check, although it may still truncate to 0 seconds below.
            if (other.LimitFileDuration && other.MaxFileDuration.TotalMilliseconds == 0)
            {
                enableFrameTimestamps = false;
            }
            string errorMessage = "Incoherent properties: LimitFileDuration is true but fragment size is 0";
            if (enableFrameTimestamps == false)
            {
                Log.Error(errorMessage);
            }

            // The date format is 1 when a duration limit is on and 0 otherwise. MOV and MP4 map
            // directly, and every other format maps to RAW, which reads back as MPEG2TS. Seconds
            // are truncated by the uint cast: a 90.7 second limit becomes 90, and 0.4 seconds
            // becomes 0.
            var output = new NativeMethods.Xmsl_WriteFileParam
            {
                m_oFrameSize = frameSize.ToNative(),
                m_oPixFmt = pixelFormat.ToNative(),
                m_szDir = other.RecordingPath,
                m_szBaseName = other.FileNamePrefix,
                m_eDateFormat = (NativeMethods.Xmsl_DateFormat)(other.LimitFileDuration ? 1 : 0),
                m_eFileFormat = other.FileFormat == Types.RecordingFileFormat.MOV
                    ? NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_MOV : other.FileFormat == Types.RecordingFileFormat.MP4
                    ? NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_MP4 : NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_RAW,
                m_uiMaxTimeSecs = (uint)(other.LimitFileDuration ? other.MaxFileDuration.TotalSeconds : 0),
                m_oFlags = other.Fmp4Requested ? NativeMethods.WriteFileParamFlags.m_bFragmentedMP4 : 0
            };
            // Tags the header as the write-file destination module.
            output.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Dst_WriteFile;
            return output;
        }

        /// <summary>
        /// Composes the size, pixel-format, colour and frame-rate converters to rebuild the
        /// compositor settings.
        /// </summary>
        public static Types.AVProcessorSettings ToManaged(this NativeMethods.Xmsl_CompositorParam other)
            => new Types.AVProcessorSettings
            {
                FrameSize = other.m_oFrameSize.ToManaged(),
                PixelFormat = other.m_oPixFmt.ToManaged(),
                BackgroundColor = other.m_oBkColor.ToManaged(),
                FrameRate = other.m_oFrameRate.ToManaged()
            };

        /// <summary>
        /// Mirror of the read-back above, setting the compositor module type in the header after
        /// the initializer.
        /// </summary>
        public static NativeMethods.Xmsl_CompositorParam ToNative(this Types.AVProcessorSettings other)
        {
            var obj = new NativeMethods.Xmsl_CompositorParam
            {
                m_oBkColor = other.BackgroundColor.ToNative(),
                m_oFrameRate = other.FrameRate.ToNative(),
                m_oFrameSize = other.FrameSize.ToNative(),
                m_oPixFmt = other.PixelFormat.ToNative()
            };
            obj.m_oParamHdr.m_eType = NativeMethods.Xmsl_ModuleType.Compositor;
            return obj;
        }
        /// <summary>
        /// GOP intervals cross between uint and int by cast in each direction.
        /// </summary>
        public static Types.GroupOfPictures ToManaged(this NativeMethods.GOP other)
            => new Types.GroupOfPictures
            {
                IFrameInterval = (int)other.m_uiIFrameInterval,
                PFrameInterval = (int)other.m_uiPFrameInterval
            };
        public static NativeMethods.GOP ToNative(this Types.GroupOfPictures other)
            => new NativeMethods.GOP
            {
                m_uiIFrameInterval = (uint)other.IFrameInterval,
                m_uiPFrameInterval = (uint)other.PFrameInterval
            };
        /// <summary>
        /// Needs the encoding active-parameter flags as a second argument because
        /// UseConstantBitrate comes from their m_bCbr bit, not from the rate-control struct itself.
        /// </summary>
        public static Types.VideoRateControl ToManaged(this NativeMethods.RateControl other, NativeMethods.VideoEncodingActiveParams encodingActiveParams)
            => new Types.VideoRateControl
            {
                Mode = other.m_eMode.ToManaged(),
                QPMax = (int)other.m_uiQpMax,
                QPMin = (int)other.m_uiQpMin,
                UseConstantBitrate = encodingActiveParams.HasFlag(NativeMethods.VideoEncodingActiveParams.m_bCbr),
                AllowFrameSkipping = other.m_bSkipFrame,
                MaxBitrate = (int)other.m_uiMaxBitRate
            };
        /// <summary>
        /// UseConstantBitrate is not written here; the encoder video link update carries it as the
        /// m_bCbr bit instead.
        /// </summary>
        public static NativeMethods.RateControl ToNative(this Types.VideoRateControl other)
            => new NativeMethods.RateControl
            {
                m_eMode = other.Mode.ToNative(),
                m_uiQpMax = (uint)other.QPMax,
                m_uiQpMin = (uint)other.QPMin,
                m_bSkipFrame = other.AllowFrameSkipping,
                m_uiMaxBitRate = (uint)other.MaxBitrate
            };

        #endregion

        #region Link parameter update

        /// <summary>
        /// Applies video-processor source settings to a link struct passed by ref, so the changes
        /// land in the caller's struct. Null settings leave it untouched, header type included.
        /// Optional regions and values set their active bit when present and clear it when absent,
        /// while scale type, fps divisor, pivot, flip, z-order and proc amp are always marked
        /// active.
        /// </summary>
        public static void UpdateLinkParameters(ref NativeMethods.Xmsl_ModLinkVideoParam obj, Types.VideoProcessorSourceSettings settings, bool inputExceedRawEncodingCapacity)
        {
            if (settings == null)
            {
                // Nothing to do
                return;
            }

            // Stamps the header as video before any field is written.
            obj.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;

            // SrcRect
            if (settings.SourceRegion != null)
            {
                // A non-null source region is converted and marked active; a null one clears only
                // the bit, leaving any earlier rectangle values in the struct.
                obj.m_oSrcRect = settings.SourceRegion.ToNative();
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bSrcRect;
            }
            else
            {
                obj.m_uiActiveParams &= ~NativeMethods.ModLinkVideoActiveParams.m_bSrcRect;
            }

            // DstRect
            if (settings.DestinationRegion != null && settings.DestinationRegion != Types.Rectangle.Empty)
            {
                // The destination region needs to be both non-null and different from
                // Rectangle.Empty; an empty rectangle clears the bit exactly as null does.
                obj.m_oDstRect = settings.DestinationRegion.ToNative();
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bDstRect;
            }
            else
            {
                obj.m_uiActiveParams &= ~NativeMethods.ModLinkVideoActiveParams.m_bDstRect;
            }

            // ClipRect
            if (settings.DestinationClippingRegion != null)
            {
                // Follows the same rule as the source region: null clears the bit and leaves the
                // old clip rectangle values in place.
                obj.m_oClipRect = settings.DestinationClippingRegion.ToNative();
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bClipRect;
            }
            else
            {
                obj.m_uiActiveParams &= ~NativeMethods.ModLinkVideoActiveParams.m_bClipRect;
            }

            // ScaleType
            obj.m_eScaleType = settings.ScalingType.ToNative();
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bScaleType;

            // FpsDivisor
            switch (settings.FrameRateDividerMode)
            {
                // Manual uses the configured divider as is. Automatic uses 2 only when the input
                // exceeds raw encoding capacity; Automatic without that condition, and any other
                // mode, falls to the default of 1. Example: Automatic with
                // inputExceedRawEncodingCapacity true gives 2, and the same mode with false gives
                // 1.
                case Types.FrameRateDividerMode.Manual:
                    obj.m_uiFpsDivisor = (uint)settings.FrameRateDivider;
                    break;
                case Types.FrameRateDividerMode.Automatic when inputExceedRawEncodingCapacity:
                    obj.m_uiFpsDivisor = 2;
                    break;
                default:
                    obj.m_uiFpsDivisor = 1;
                    break;
            }
            // Marked active in every case, so the native side always receives a divisor from this
            // overload.
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bFpsDivisor;

            // Transparency
            if (settings.SourceOpacity != 1000)
            {
                // A SourceOpacity of exactly 1000 clears the transparency bit; any other value,
                // including values above 1000, is written to m_uiTransparency and marked active.
                obj.m_uiTransparency = (uint)settings.SourceOpacity;
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bTransparency;
            }
            else
            {
                obj.m_uiActiveParams &= ~NativeMethods.ModLinkVideoActiveParams.m_bTransparency;
            }

            // Pivot
            obj.m_ePivot = settings.Pivot.ToNative();
            // Pivot and flip are always written and marked active in this overload, unlike the
            // encoder overload, which writes them only when UseFrameSize is set.
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bPivot;

            // Flip
            obj.m_eFlip = settings.Flip.ToNative();
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bFlip;

            // ZOrder
            obj.m_uiZOrder = (uint)settings.ZOrder;
            // ZOrder is cast to uint and always marked active.
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bZOrder;

            // SyncGroupId
            if (settings.SynchronizationGroupID.HasValue)
            {
                // The sync group is written and marked active only when the nullable has a value;
                // otherwise just the bit is cleared.
                obj.m_uiSyncGroupId = (uint)settings.SynchronizationGroupID.Value;
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bSyncGroupId;
            }
            else
            {
                obj.m_uiActiveParams &= ~NativeMethods.ModLinkVideoActiveParams.m_bSyncGroupId;
            }

            // ProcAmp
            obj.m_oProcAmp = settings.ProcAmps.ToNative();
            // Proc amp values go through the ProcAmps converter and are always marked active.
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bProcAmp;
        }

        /// <summary>
        /// Applies encoder audio settings to an audio link struct by ref; null settings leave it
        /// untouched. The encoding parameters and sync group are always marked active, and the sync
        /// group id comes from the caller rather than from the settings.
        /// </summary>
        public static void UpdateLinkParameters(ref NativeMethods.Xmsl_ModLinkAudioParam obj, Types.EncoderAudioSettings audioSettings, int syncGroupId)
        {
            if (audioSettings == null)
            {
                // Nothing to do
                return;
            }

            obj.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Audio;

            // ORs the two link bits into whatever was already set, keeping earlier link flags.
            obj.m_uiActiveParams |= NativeMethods.ModLinkAudioActiveParams.m_bEncodingParam | NativeMethods.ModLinkAudioActiveParams.m_bSyncGroupId;
            obj.m_uiSyncGroupId = (uint)syncGroupId;
            // Assigns rather than ORs, so any encoding flags previously set in this inner struct
            // are replaced by these five.
            obj.m_oEncodingParam.m_uiActiveParams =
                  NativeMethods.AudioEncodingActiveParams.m_bBitRate
                | NativeMethods.AudioEncodingActiveParams.m_bProfile
                | NativeMethods.AudioEncodingActiveParams.m_bStreamFormat
                | NativeMethods.AudioEncodingActiveParams.m_bQualityLevel
                | NativeMethods.AudioEncodingActiveParams.m_bUseTns;
            // Each of the five values matches one of the bits just set; the enum members go
            // through their cast converters.
            obj.m_oEncodingParam.m_uiBitRate = (uint)audioSettings.Bitrate;
            obj.m_oEncodingParam.m_eProfile = audioSettings.Profile.ToNative();
            obj.m_oEncodingParam.m_eQualityLevel = audioSettings.QualityLevel.ToNative();
            obj.m_oEncodingParam.m_eStreamFormat = audioSettings.StreamFormat.ToNative();
            obj.m_oEncodingParam.m_bUseTns = audioSettings.UseTemporalNoiseShaping;
        }

        /// <summary>
        /// Applies encoder video settings to a video link struct by ref; null settings leave it
        /// untouched. Scale type, pivot and flip are written only when UseFrameSize is set,
        /// otherwise those bits and values stay as they were. H.264 encoding is always marked
        /// active.
        /// </summary>
        public static void UpdateLinkParameters(ref NativeMethods.Xmsl_ModLinkVideoParam obj, Types.EncoderVideoSettings videoSettings, bool optimalLatencyPipeline)
        {
            if (videoSettings == null)
            {
                // Nothing to do
                return;
            }

            obj.m_oHdr.m_eType = NativeMethods.Xmsl_MediaType.XmslMediaType_Video;

            // Scaling
            if (videoSettings.UseFrameSize)
            {
                // ORs the three bits in; when UseFrameSize is false nothing here clears them, so
                // bits set by an earlier update remain.
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bScaleType | NativeMethods.ModLinkVideoActiveParams.m_bPivot | NativeMethods.ModLinkVideoActiveParams.m_bFlip;
                obj.m_eScaleType = videoSettings.ScalingType.ToNative();
                obj.m_ePivot = videoSettings.Pivot.ToNative();
                obj.m_eFlip = videoSettings.Flip.ToNative();
            }

            // Low latency. Only enabled if mode is VQBR or FixedBitrate
            obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bH264Encoding;
            // Assigned rather than ORed, so this must come before the optional ForceCavlc and Cbr
            // bits below; moving it after them would wipe those bits.
            obj.m_oH264Encoding.m_uiActiveParams =
                  NativeMethods.VideoEncodingActiveParams.m_bTargetBitRate
                | NativeMethods.VideoEncodingActiveParams.m_bGop
                | NativeMethods.VideoEncodingActiveParams.m_bRateCtl
                | NativeMethods.VideoEncodingActiveParams.m_bProfile
                | NativeMethods.VideoEncodingActiveParams.m_bMaxBitRate;
            // The low-latency link bit is only added, never cleared here. It needs both the
            // optimal pipeline and a FixedBitrate or VQBR mode.
            if (optimalLatencyPipeline)
            {
                if ((videoSettings?.RateControl.Mode == Types.VideoEncodingMode.FixedBitrate)  //Mode == FixedBitrate - low latency
                 || (videoSettings?.RateControl.Mode == Types.VideoEncodingMode.VQBR))  //==VQBR - low latency
                {
                    obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bLowLatency;
                }
            }
            // CAVLC
            if (videoSettings?.ForceCAVLC == true)
            {
                // Adds the CAVLC bit only when ForceCAVLC is true; false adds nothing and leaves
                // the base set unchanged.
                obj.m_oH264Encoding.m_uiActiveParams |= NativeMethods.VideoEncodingActiveParams.m_bForceCavlc;
            }
            /* CBR flag is already part of the Vbr profile, but in case 
             * we decide to switch vbr for another mode, let's ensure that it is set appropriately. */
            if (videoSettings?.RateControl.UseConstantBitrate == true)
            {
                // UseConstantBitrate is carried by this bit because RateControl.ToNative does not
                // write it.
                obj.m_oH264Encoding.m_uiActiveParams |= NativeMethods.VideoEncodingActiveParams.m_bCbr;
            }

            // The values are written after their flags; profile, GOP and rate control go through
            // their own converters.
            obj.m_oH264Encoding.m_uiTargetBitRate = (uint)videoSettings.TargetBitrate;
            obj.m_oH264Encoding.m_eProfile = videoSettings.Profile.ToNative();
            obj.m_oH264Encoding.m_oGop = videoSettings.GOP.ToNative();
            obj.m_oH264Encoding.m_oRateCtl = videoSettings.RateControl.ToNative();

            //Frame Rate divider
            if (videoSettings.FrameRateDivider > 1)
            {
                // A divider of 1 or less leaves both the divisor and its bit untouched, unlike the
                // source-settings overload, which always writes a divisor.
                obj.m_uiFpsDivisor = (uint)videoSettings.FrameRateDivider;
                obj.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.m_bFpsDivisor;
            }
        }

        #endregion

        /// <summary>
        /// Copies the five engine load figures, casting each from uint to int.
        /// </summary>
        public static Types.EngineLoad ToManaged(this NativeMethods.Xmsl_EngineLoad other)
            => new Types.EngineLoad
            {
                CopyEngine = (int)other.m_uiCe,
                VideoCodec = (int)other.m_uiVc,
                VideoProcessingCompositor = (int)other.m_uiVpc,
                VideoProcessingEngine = (int)other.m_uiVpe,
                GraphicsEngine = (int)other.m_uiGpu
            };
        /// <summary>
        /// Mirror of the read-back above, casting each load value from int to uint.
        /// </summary>
        public static NativeMethods.Xmsl_EngineLoad ToNative(this Types.EngineLoad other)
            => new NativeMethods.Xmsl_EngineLoad
            {
                m_uiCe = (uint)other.CopyEngine,
                m_uiVc = (uint)other.VideoCodec,
                m_uiVpc = (uint)other.VideoProcessingCompositor,
                m_uiVpe = (uint)other.VideoProcessingEngine,
                m_uiGpu = (uint)other.GraphicsEngine
            };
        /// <summary>
        /// Proc amp values cross as casts between the native uint fields and the managed int
        /// properties.
        /// </summary>
        public static Types.ProcAmps ToManaged(this NativeMethods.Xmsl_ProcAmp other)
            => new Types.ProcAmps
            {
                Brightness = (int)other.m_uiBrightness,
                Contrast = (int)other.m_uiContrast,
                Hue = (int)other.m_uiHue,
                Saturation = (int)other.m_uiSaturation
            };
        /// <summary>
        /// Negative managed values are cast straight to uint, with no range check performed in this
        /// converter.
        /// </summary>
        public static NativeMethods.Xmsl_ProcAmp ToNative(this Types.ProcAmps other)
            => new NativeMethods.Xmsl_ProcAmp
            {
                m_uiBrightness = (uint)other.Brightness,
                m_uiContrast = (uint)other.Contrast,
                m_uiHue = (uint)other.Hue,
                m_uiSaturation = (uint)other.Saturation
            };

        /// <summary>
        /// Hardware interface ids cross by cast, so both enums must share numbers.
        /// </summary>
        public static NativeMethods.Xmsl_UserIoId ToNative(this Types.InterfaceHardwareID other) => (NativeMethods.Xmsl_UserIoId)other;
        public static Types.InterfaceHardwareID ToManaged(this NativeMethods.Xmsl_UserIoId other) => (Types.InterfaceHardwareID)other;

        #region Helpers

        /// <summary>
        /// Logger shared by the converters; it reports empty host lookups and incoherent recorder
        /// settings. It is built once for the class from NLog's current-class logger.
        /// </summary>
        static readonly Utilities.Device.Core.LoggerExt Log = new Utilities.Device.Core.LoggerExt(NLog.LogManager.GetCurrentClassLogger(), "C:\\Jenkins\\jenkinssv2\\workspace\\SV2-4.17.00\\SV2_Build-W_Garvevik_AppLayer-dotnet-core-builder-test\\SV2.Device.Interface\\NativeConverters.cs");
        private static string FormatAddressStringIPv4(byte[] address)
        {
            return string.Format("{0}.{1}.{2}.{3}", address[3], address[2], address[1], address[0]);
        }
        /// <summary>
        /// Prints the eight elements in the same reversed order, element 7 first and element 0
        /// last, each as a decimal number separated by dots.
        /// </summary>
        private static string FormatAddressStringIPv6(ushort[] address)
        {
            return string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}", address[7], address[6], address[5],
                address[4], address[3], address[2], address[1], address[0]);
        }
        /// <summary>
        /// Finds an id by scanning the dictionary for an exact, case-sensitive string match on the
        /// value. If several ids share a name, the first one met in enumeration order is returned.
        /// When nothing matches, Default is returned; a null dictionary throws when the loop
        /// starts.
        /// </summary>
        private static Types.NetworkInterfaceId GetNetworkInterfaceIdFromString(string interfaceName, Dictionary<Types.NetworkInterfaceId, string> networkInterfaces)
        {
            foreach (var niPair in networkInterfaces)
            {
                if (niPair.Value == interfaceName)
                {
                    return niPair.Key;
                }
            }
            return Types.NetworkInterfaceId.Default;
        }
        #endregion
    }
}
