/*
 * Interop types for a native media library: a board-information struct, status codes, callback
 * delegates, and enums passed by value to native calls. Most `[Flags]` enums give one bit per
 * field of a native parameter struct, so callers OR bits together to mark which fields are set.
 * Numeric values must match the native side, including the implicit 0, 1, 2… numbering of members
 * without initializers. Reordering or inserting members would shift those numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace SV2.Device.Interface
{
  public partial class NativeMethods
  {
    /// <summary>
    /// C# structs default to sequential layout, so field order must match the native struct
    /// exactly. Since no CharSet is given, each of the four strings is an inline ANSI buffer of 64
    /// bytes rather than a pointer.
    /// </summary>
    public struct LBoard_Info
    {
      public uint uiSize;
      public ushort ui16DevID;
      public ushort ui16VendorID;
      public uint uiSubSystemID;
      public uint uiAsicRev;
      public uint uiPcbRev;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
      public string szProductName;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
      public string szSerialNumber;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
      public string szPcbNumber;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
      public string szFirmwareVersion;

      public LBoardInfoFlags boardInfoFlags;
      public uint uiLocalMemorySize;
      public uint uiSystemMemorySize;
      public uint uiMaxApertureSize;
      /// <summary>
      /// Sequential layout aligns these 64-bit fields to 8 bytes, so padding may be inserted before
      /// them; resizing earlier fields can move that padding.
      /// </summary>
      public UInt64 uiMemAddress;
      public UInt64 uiRegAddress;
      public uint uiBusNumber;
      public uint uiDeviceNumber;
      public uint uiFunctionNumber;
      public uint uiSlotNumber;
      public uint uiChipCount;
      public uint uiChipIndex;
      /// <summary>
      /// Embedded by value, so its fields sit inline in this struct's memory.
      /// </summary>
      public LBoard_Date oPInSReleaseDate;
      /// <summary>
      /// The two ushort fields share one 4-byte slot.
      /// </summary>
      public ushort uiPCIeLinkWidth;
      public ushort uiPCIeLinkSpeed;
      public uint uiEncoderLimit;
      public uint uiDecoderLimit;
    }

    /// <summary>
    /// Only OK is zero and both failures are negative, so for these values a sign test separates
    /// success from failure.
    /// </summary>
    public enum LStatus
    {
      INVALID_PARAM = -2,
      FAIL = -1,
      OK = 0
    }

    /// <summary>
    /// Each bit marks one audio link field as set; for example, m_bEncodingParam |
    /// m_bLowLatencyVout is 5.
    /// </summary>
    [Flags]
    public enum ModLinkAudioActiveParams
    {
      m_bEncodingParam = 1,
      m_bSyncGroupId = 2,
      m_bLowLatencyVout = 4,
      m_bBypassEncoding = 8,
    }

    /// <summary>
    /// Seventeen contiguous bits, 1 through 65536, one per video link field; m_bSrcRect |
    /// m_bDstRect | m_bScaleType is 11.
    /// </summary>
    [Flags]
    public enum ModLinkVideoActiveParams
    {
      m_bSrcRect = 1,
      m_bDstRect = 2,
      m_bClipRect = 4,
      m_bScaleType = 8,
      m_bFpsDivisor = 16,
      m_bTransparency = 32,
      m_bPivot = 64,
      m_bFlip = 128,
      m_bH264Encoding = 256,
      m_bZOrder = 512,
      m_bSyncGroupId = 1024,
      m_bProcAmp = 2048,
      m_bSrcTransparency = 4096,
      m_bColorKey = 8192,
      m_bLowLatency = 16384,
      m_bNoTransitOutOnDisconnect = 32768,
      m_bMaster = 65536,
    }

    /// <summary>
    /// Bits 0 to 2 plus bit 16 (65536).
    /// </summary>
    [Flags]
    public enum NetChannelClientOptions
    {
      m_bEnableMaQoS = 1,
      m_bGetLatencyStat = 2,
      m_bNoStreaming = 4,
      m_bSrtMode = 65536,
    }

    /// <summary>
    /// Shares the values 1, 4 and 65536 with the client options, but bit 2 means something
    /// different here. Casting between the two enums therefore changes meaning.
    /// </summary>
    [Flags]
    public enum NetChannelServerOptions
    {
      m_bEnableMaQoS = 1,
      m_bEnableSecureNetwork = 2,
      m_bNoStreaming = 4,
      m_bNoAvEncryption = 8,
      m_bSrtMode = 65536,
      m_bNetLibrary = 131072,
      m_bRtpTs = 262144,
      m_bBypassTimeConvert = 524288,
      m_bIpTos = 1048576,
    }

    [Flags]
    public enum NetServerExActiveParams
    {
      m_bGetLatencyStat = 1,
      m_bMulticastOnly = 2,
      m_bRtmpTimeout = 4,
      m_bHlsFolder = 8,
      m_bHlsDuration = 16,
      m_bHlsCount = 32,
      m_bHlsMaster = 64,
    }

    /// <summary>
    /// Values are single bits like the flag enums, but without the Flags attribute a combined value
    /// prints as its number rather than as names.
    /// </summary>
    public enum SessionActiveParams
    {
      m_bEventCallback = 1,
      m_bDisableVin = 2,
      m_bDisableAin = 4,
      m_bDisableVout = 8,
      m_bDisableAout = 16,
    }

    /// <summary>
    /// m_bAll is 1|2|4|8|16 = 31, every bit defined above it.
    /// </summary>
    [Flags]
    public enum VideoContentInfoActiveParams
    {
      m_bVideoPresent = 1,
      m_bMode = 2,
      m_bPixelFormat = 4,
      m_bEncrypted = 8,
      m_bLowLatency = 16,
      m_bAll = 31,
    }

    /// <summary>
    /// Eighteen contiguous bits, from 1 up to 131072 (bit 17).
    /// </summary>
    [Flags]
    public enum VideoEncodingActiveParams
    {
      m_bTargetBitRate = 1,
      m_bGop = 2,
      m_bRateCtl = 4,
      m_bProfile = 8,
      m_bLossless = 16,
      m_bCbr = 32,
      m_bMaxBitRate = 64,
      m_bDoubleSlices = 128,
      m_bForceSingleSlice = 256,
      m_bMaxLatency = 512,
      m_bUseAuxEncoder = 1024,
      m_bDisableForceIdr = 2048,
      m_bDisableAdaptativeScalingList = 4096,
      m_bForceCavlc = 8192,
      m_bMinimumLevel = 16384,
      m_bAvoidNetBlocking = 32768,
      m_bSynchronizeForceIdr = 65536,
      m_bNetRateMultiplier = 131072,
    }

    [Flags]
    public enum WriteFileParamFlags
    {
      m_bEnableVideo = 1,
      m_bEnableAudio = 2,
      m_bFragmentedMP4 = 4,
      m_bFMP4EmptyMOOV = 8,
      m_bFMP4NonBlocking = 16,
    }

    [Flags]
    public enum XWindowActiveParam
    {
      m_bWindowRect = 1,
      m_bForceCtrlQOverflow = 2,
    }

    /// <summary>
    /// Lc is 0, Hev1 is 1 and Hev2 is 2; Unknown is pinned at -1 so it does not collide with them.
    /// </summary>
    public enum Xmsl_AacProfile
    {
      XmslAacProfile_Lc,
      XmslAacProfile_Hev1,
      XmslAacProfile_Hev2,
      XmslAacProfile_Unknown = -1,
    }

    public enum Xmsl_AacQualityLevel
    {
      XmslAacQualityLevel_0,
      XmslAacQualityLevel_1,
      XmslAacQualityLevel_2,
      XmslAacQualityLevel_Unknown = -1,
    }

    public enum Xmsl_AacStreamFormat
    {
      XmslAacStreamFormat_Raw,
      XmslAacStreamFormat_Adts,
      XmslAacStreamFormat_Unknown = -1,
    }

    [Flags]
    public enum Xmsl_AudioFlags
    {
      m_bEnableAudioHistogram = 1,
      m_bForceFailsafeFormat = 2,
    }

    /// <summary>
    /// Each sample rate has its own bit, so a set of formats fits in one int. For example, 44100 Hz
    /// | 48000 Hz is 8 | 16 = 24; None (0) means an empty set.
    /// </summary>
    [Flags]
    public enum Xmsl_AudioFormat
    {
      XmslAudioFormat_None = 0,
      XmslAudioFormat_16BitStereo22050Hz = 1,
      XmslAudioFormat_16BitStereo24000Hz = 2,
      XmslAudioFormat_16BitStereo32000Hz = 4,
      XmslAudioFormat_16BitStereo44100Hz = 8,
      XmslAudioFormat_16BitStereo48000Hz = 16,
      XmslAudioFormat_16BitStereo88200Hz = 32,
      XmslAudioFormat_16BitStereo96000Hz = 64,
      XmslAudioFormat_16BitStereo176400Hz = 128,
      XmslAudioFormat_16BitStereo192000Hz = 256,
    }

    public enum Xmsl_AudioGlitchType
    {
      XmslAudioGlitch_Xrun,
      XmslAudioGlitch_SamplesDropped,
    }

    public enum Xmsl_AudioIoType
    {
      XmslAudioIoType_Digital,
      XmslAudioIoType_Analog,
      XmslAudioIoType_DisplayPort,
    }

    public enum Xmsl_Charmap
    {
      MicrosoftUnicode,
      AppleUnicodeVer20,
    }

    public enum Xmsl_ColorKeyOperation
    {
      XmslColKeyOp_Normal,
      XmslColKeyOp_Opaque,
      XmslColKeyOp_Invisible,
    }

    public enum Xmsl_ColorSpace
    {
      XmslColSpace_Bt709,
      XmslColSpace_Bt709FullRange,
    }

    public enum Xmsl_DateFormat
    {
      XmslDateFmt_None,
      XmslDateFmt_Base,
      XmslDateFmt_CSharp,
    }

    /// <summary>
    /// Each value is the level times 100: level 4.1 is 410. Level 1b is 101, which orders it
    /// between 1 (100) and 1.1 (110).
    /// </summary>
    public enum Xmsl_EncodeLevel
    {
      XmslEncLevel_1 = 100, // 0x00000064
      XmslEncLevel_1b = 101, // 0x00000065
      XmslEncLevel_1_1 = 110, // 0x0000006E
      XmslEncLevel_1_2 = 120, // 0x00000078
      XmslEncLevel_1_3 = 130, // 0x00000082
      XmslEncLevel_2 = 200, // 0x000000C8
      XmslEncLevel_2_1 = 210, // 0x000000D2
      XmslEncLevel_2_2 = 220, // 0x000000DC
      XmslEncLevel_3 = 300, // 0x0000012C
      XmslEncLevel_3_1 = 310, // 0x00000136
      XmslEncLevel_3_2 = 320, // 0x00000140
      XmslEncLevel_4 = 400, // 0x00000190
      XmslEncLevel_4_1 = 410, // 0x0000019A
      XmslEncLevel_4_2 = 420, // 0x000001A4
      XmslEncLevel_5 = 500, // 0x000001F4
      XmslEncLevel_5_1 = 510, // 0x000001FE
      XmslEncLevel_5_2 = 520, // 0x00000208
      XmslEncLevel_Invalid = -1,
    }

    public enum Xmsl_EncodeMode
    {
      XmslEncMode_Manual,
      XmslEncMode_RateCtlLowLatency,
      XmslEncMode_RateCtlDesktop,
      XmslEncMode_RateCtlHiQuality,
    }

    public enum Xmsl_EncodeProfile
    {
      XmslEncProfile_Baseline,
      XmslEncProfile_Main,
      XmslEncProfile_High,
      XmslEncProfile_High10,
      XmslEncProfile_High422,
      XmslEncProfile_High444,
      XmslEncProfile_Cavlc444Intra,
    }

    /// <summary>
    /// Implicit values 0 through 19 in declaration order; the native side identifies events by
    /// these numbers.
    /// </summary>
    public enum Xmsl_Event
    {
      XmslEvent_StoppedOnFailure,
      XmslEvent_StoppedOnEos,
      XmslEvent_NetServerReady,
      XmslEvent_WrFileClosed,
      XmslEvent_VideoInModeChanged,
      XmslEvent_EndTransitIn,
      XmslEvent_EndTransitOut,
      XmslEvent_NetClientSkipFrame,
      XmslEvent_AudioInModeChanged,
      XmslEvent_LatencyStat,
      XmslEvent_WrFileOpened,
      XmslEvent_ButtonStateChanged,
      XmslEvent_LcdScrollLooped,
      XmslEvent_EncQpMaxSaturated,
      XmslEvent_MonitorHotPlugDetected,
      XmslEvent_NewContentKey,
      XmslEvent_AudioGlitch,
      XmslEvent_FrameSkipped,
      XmslEvent_FileFragmentSkipped,
      XmslEvent_NetServerReadyLongUrl,
    }

    /// <summary>
    /// Marshalled as a Cdecl function pointer. The delegate instance must stay referenced from
    /// managed code for as long as native code may call it, or the garbage collector can reclaim
    /// it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Xmsl_EventNotifyCb(
        [In] IntPtr hSession,
        NativeMethods.Xmsl_Event eEventID,
        [In] IntPtr poEventData,
        [In] IntPtr pvUserData);

    /// <summary>
    /// BothAxis (3) equals Horizontal | Vertical numerically, even though this is not a Flags enum.
    /// </summary>
    public enum Xmsl_Flip
    {
      XmslFlip_None,
      XmslFlip_Horizontal,
      XmslFlip_Vertical,
      XmslFlip_BothAxis,
    }

    /// <summary>
    /// BoldItalic (3) equals Bold | Italic numerically, although the enum has no Flags attribute.
    /// </summary>
    public enum Xmsl_FontStyle
    {
      Regular,
      Bold,
      Italic,
      BoldItalic,
    }

    public enum Xmsl_ImageFileFormat
    {
      PNG,
      JPEG,
      Unknown = -1,
    }

    public enum Xmsl_IoInfoType
    {
      XmslIoInfoType_AudioIn,
      XmslIoInfoType_AudioOut,
    }

    public enum Xmsl_MediaType
    {
      XmslMediaType_Audio,
      XmslMediaType_Video,
    }

    /// <summary>
    /// Holds only an int-sized enum, so it marshals as 4 bytes.
    /// </summary>
    public struct Xmsl_ModLinkParamHdr
    {
      public NativeMethods.Xmsl_MediaType m_eType;
    }

    /// <summary>
    /// Implicit values 0 to 15. Sources and destinations are interleaved (Src_External is 9, after
    /// Compositor at 8), so a numeric range check cannot tell them apart.
    /// </summary>
    public enum Xmsl_ModuleType
    {
      Src_Capture,
      Src_NetClient,
      Src_ReadFile,
      Src_Drawing,
      Dst_Display,
      Dst_NetServer,
      Dst_WriteFile,
      Dst_External,
      Compositor,
      Src_External,
      Src_AudioCapture,
      Dst_AudioPlayback,
      Dst_XWindow,
      Src_XDisplay,
      Src_ExternalAudio,
      Dst_ExternalAudio,
    }

    /// <summary>
    /// Where Xmsl_SetMsgLogOptions sends the library's messages; File (2) logs to the file only.
    /// </summary>
    public enum Xmsl_MsgLogOptions
    {
      XmslMsgLogOpt_File = 2,
    }

    public enum Xmsl_NetLibrary
    {
      XmslNetLib_Default,
      XmslNetLib_Private,
      XmslNetLib_External,
    }

    public enum Xmsl_NetProtocol
    {
      XmslProtocol_Rtsp,
      XmslProtocol_Rtmp,
      XmslProtocol_Rtp,
      XmslProtocol_Ts,
      XmslProtocol_RtspNetChannel,
      XmslProtocol_RtpNetChannel,
      XmslProtocol_Hls,
      XmslProtocol_TsNetChannel,
    }

    /// <summary>
    /// bEos is marshalled as a 4-byte Win32 BOOL. As with the event callback, the delegate must
    /// stay referenced while native code holds it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr Xmsl_NextBufferCb(
        IntPtr pvUserData,
        IntPtr hBuffer,
        IntPtr puiTsUsec,
        [MarshalAs(UnmanagedType.Bool)] bool bEos);

    /// <summary>
    /// None is 0, and each other value equals the number in its name.
    /// </summary>
    public enum Xmsl_Pivot
    {
      XmslPivot_None,
      XmslPivot_90 = 90, // 0x0000005A
      XmslPivot_180 = 180, // 0x000000B4
      XmslPivot_270 = 270, // 0x0000010E
    }

    /// <summary>
    /// Unknown and XmslPixFmt_Unknown are both -1, so Enum.ToString on -1 may return either name.
    /// YUV420_8 follows -1 and therefore gets 0, which makes ABGR_8 equal 16.
    /// </summary>
    public enum Xmsl_PixelFormat
    {
      Unknown = -1,
      XmslPixFmt_YUV420_8,
      XmslPixFmt_YUV422_8,
      XmslPixFmt_YUV444_8,
      XmslPixFmt_YUV420_10,
      XmslPixFmt_YUV422_10,
      XmslPixFmt_YUV444_10,
      XmslPixFmt_ARGB_8,
      XmslPixFmt_ARGB_10,
      XmslPixFmt_YUV400_8,
      XmslPixFmt_YUV400_10,
      XmslPixFmt_YUV444_8_2_Planes,
      XmslPixFmt_YUV444_10_2_Planes,
      XmslPixFmt_YUV422_8_1_Plane,
      XmslPixFmt_AYUV444_8_1_Plane,
      XmslPixFmt_RGB_8_3_Planes,
      XmslPixFmt_RGB_10_3_Planes,
      XmslPixFmt_ABGR_8,
      XmslPixFmt_Unknown = -1,
    }

    /// <summary>
    /// On through Off are 0 to 4.
    /// </summary>
    public enum Xmsl_PowerState
    {
      XmslPowerState_On,
      XmslPowerState_Blanked,
      XmslPowerState_Standby,
      XmslPowerState_Suspend,
      XmslPowerState_Off,
      XmslPowerState_Unknown = -1,
    }

    public enum Xmsl_ScaleType
    {
      XmslScType_NoScCorner,
      XmslScType_NoScCenter,
      XmslScType_Fit,
      XmslScType_Fill,
      XmslScType_LetterBox,
    }

    public enum Xmsl_SrtMode
    {
      XmslSrtMode_None,
      XmslSrtMode_Listener,
      XmslSrtMode_Caller,
      XmslSrtMode_Rendezvous,
    }

    public enum Xmsl_SubDeviceType
    {
      XmslSubDevType_Invalid,
      XmslSubDevType_Sv2Chip,
      XmslSubDevType_Fpga,
      XmslSubDevType_Unknown,
    }

    /// <summary>
    /// The values are laid out so that id &amp; Xmsl_UserIoType.XmslUserIoType_Mask gives the type,
    /// and the low 10 bits give an index. For example, Button3 (2051) masks to 2048 (Button) with
    /// index 3. ButtonBackLight (1030) masks to 1024 (Led).
    /// </summary>
    public enum Xmsl_UserIoId
    {
      XmslUserIoId_Undefined = 0,
      XmslUserIoId_ButtonLed0 = 1024, // 0x00000400
      XmslUserIoId_ButtonLed1 = 1025, // 0x00000401
      XmslUserIoId_ButtonLed2 = 1026, // 0x00000402
      XmslUserIoId_ButtonLed3 = 1027, // 0x00000403
      XmslUserIoId_ButtonLed4 = 1028, // 0x00000404
      XmslUserIoId_ButtonLed5 = 1029, // 0x00000405
      XmslUserIoId_ButtonBackLight = 1030, // 0x00000406
      XmslUserIoId_Button0 = 2048, // 0x00000800
      XmslUserIoId_Button1 = 2049, // 0x00000801
      XmslUserIoId_Button2 = 2050, // 0x00000802
      XmslUserIoId_Button3 = 2051, // 0x00000803
      XmslUserIoId_Button4 = 2052, // 0x00000804
      XmslUserIoId_Button5 = 2053, // 0x00000805
      XmslUserIoId_Lcd0 = 3072, // 0x00000C00
    }

    /// <summary>
    /// Mask is 0xFC00 and keeps bits 10 through 15, the part of a user I/O id that carries its
    /// type.
    /// </summary>
    public enum Xmsl_UserIoType
    {
      XmslUserIoType_Undefined = 0,
      XmslUserIoType_Led = 1024, // 0x00000400
      XmslUserIoType_Button = 2048, // 0x00000800
      XmslUserIoType_Lcd = 3072, // 0x00000C00
      XmslUserIoType_Mask = 64512, // 0x0000FC00
    }

    /// <summary>
    /// Pack = 1 keeps this struct at exactly 4 bytes: build in bytes 0 to 1, minor in byte 2, major
    /// in byte 3. On a little-endian machine, version 3.2 build 10 reads as the uint 0x0302000A.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Xmsl_Version
    {
      public ushort m_uiBuild;
      public byte m_uiMinor;
      public byte m_uiMajor;
    }

    /// <summary>
    /// RAW is 0, MP4 is 1 and MOV is 2; Unknown is pinned at -1.
    /// </summary>
    public enum Xmsl_VideoFileFormat
    {
      Unknown = -1,
      XmslVidFileFmt_RAW,
      XmslVidFileFmt_MP4,
      XmslVidFileFmt_MOV,
    }

    /// <summary>
    /// Implicit values 0 through 30 in declaration order, with None as 0.
    /// </summary>
    public enum Xmsl_VideoTransitEffect
    {
      XmslVte_None,
      XmslVte_Fade,
      XmslVte_SlideRight,
      XmslVte_SlideLeft,
      XmslVte_SlideUp,
      XmslVte_SlideDown,
      XmslVte_SlideRightUp,
      XmslVte_SlideRightDown,
      XmslVte_SlideLeftUp,
      XmslVte_SlideLeftDown,
      XmslVte_WipeRight,
      XmslVte_WipeLeft,
      XmslVte_WipeUp,
      XmslVte_WipeDown,
      XmslVte_WipeRightUp,
      XmslVte_WipeRightDown,
      XmslVte_WipeLeftUp,
      XmslVte_WipeLeftDown,
      XmslVte_WipeCenterIn,
      XmslVte_WipeCenterOut,
      XmslVte_WipeSplitHorz,
      XmslVte_WipeSplitVert,
      XmslVte_WipeSplitCenter,
      XmslVte_WipeMergeHorz,
      XmslVte_WipeMergeVert,
      XmslVte_WipeMergeCenter,
      XmslVte_ZoomCenter,
      XmslVte_ZoomRightUp,
      XmslVte_ZoomRightDown,
      XmslVte_ZoomLeftUp,
      XmslVte_ZoomLeftDown,
    }

    public enum Xmsl_VideoTransitEffectExt
    {
      XmslVteExt_None,
      XmslVteExt_WipeMulti2,
      XmslVteExt_WipeMulti3,
      XmslVteExt_WipeMulti4,
    }

    /// <summary>
    /// None is -1, so Display is 0, VinPasstrough is 1 and OnBoard is 2.
    /// </summary>
    public enum Xmsl_VoutType
    {
      XmslVoutType_None = -1,
      XmslVoutType_Display,
      XmslVoutType_VinPasstrough,
      XmslVoutType_OnBoard,
    }
  }
}
