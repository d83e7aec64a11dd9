/*
 * Stand-in for the media device's native library (libxmsl) and board library (libLiberatus):
 * the types that the managed declarations in src/SV2/Device/Interface/NativeMethods*.cs
 * marshal, laid out as those declarations are (natural alignment, 4-byte BOOL, inline char
 * arrays). No media work is done; see README.md ("Stand-ins").
 */
#ifndef XMSL_TYPES_H
#define XMSL_TYPES_H

#include <stdint.h>

typedef int32_t XBOOL;

/* SV2.Types.LowLevelReturnCode */
enum {
    XmslRc_Success = 0,
    XmslRc_Fail = 1,
    XmslRc_ParameterInvalid = 2,
    XmslRc_InvalidHandle = 3,
    XmslRc_InvalidModuleState = 4,
    XmslRc_NoStream = 5,
    XmslRc_NoVideo = 6,
    XmslRc_NoMemory = 7,
    XmslRc_BufferNull = 8,
};

/* NativeMethods.Xmsl_Event */
enum {
    XmslEvent_StoppedOnFailure, XmslEvent_StoppedOnEos, XmslEvent_NetServerReady, XmslEvent_WrFileClosed,
    XmslEvent_VideoInModeChanged, XmslEvent_EndTransitIn, XmslEvent_EndTransitOut, XmslEvent_NetClientSkipFrame,
    XmslEvent_AudioInModeChanged, XmslEvent_LatencyStat, XmslEvent_WrFileOpened, XmslEvent_ButtonStateChanged,
    XmslEvent_LcdScrollLooped, XmslEvent_EncQpMaxSaturated, XmslEvent_MonitorHotPlugDetected,
    XmslEvent_NewContentKey, XmslEvent_AudioGlitch, XmslEvent_FrameSkipped, XmslEvent_FileFragmentSkipped,
    XmslEvent_NetServerReadyLongUrl,
};

/* NativeMethods.Xmsl_ModuleType */
enum {
    Src_Capture, Src_NetClient, Src_ReadFile, Src_Drawing, Dst_Display, Dst_NetServer, Dst_WriteFile,
    Dst_External, Compositor, Src_External, Src_AudioCapture, Dst_AudioPlayback, Dst_XWindow, Src_XDisplay,
    Src_ExternalAudio, Dst_ExternalAudio, ModuleTypeCount
};

enum { XmslIoInfoType_AudioIn, XmslIoInfoType_AudioOut };
enum { XmslAudioIoType_Digital, XmslAudioIoType_Analog, XmslAudioIoType_DisplayPort };
enum { XmslVoutType_Display, XmslVoutType_VinPasstrough, XmslVoutType_OnBoard };
enum { XmslSubDevType_Invalid, XmslSubDevType_Sv2Chip, XmslSubDevType_Fpga, XmslSubDevType_Unknown };
enum { XmslImageFileFormat_PNG = 0, XmslImageFileFormat_JPEG = 1 };
enum { XmslPixFmt_YUV420_8 = 0, XmslPixFmt_ARGB_8 = 6 };
enum {
    XmslAudioFormat_16BitStereo22050Hz = 1, XmslAudioFormat_16BitStereo24000Hz = 2,
    XmslAudioFormat_16BitStereo32000Hz = 4, XmslAudioFormat_16BitStereo44100Hz = 8,
    XmslAudioFormat_16BitStereo48000Hz = 16, XmslAudioFormat_16BitStereo96000Hz = 64,
};

typedef struct { uint16_t m_uiBuild; uint8_t m_uiMinor; uint8_t m_uiMajor; } Xmsl_Version;
typedef struct { uint32_t m_uiWidth, m_uiHeight; } Xmsl_Size;
typedef struct { int32_t m_iX, m_iY; } Xmsl_Pos;
typedef struct { Xmsl_Pos m_oPos; Xmsl_Size m_oSize; } Xmsl_Rect;
typedef struct { uint8_t Blue, Green, Red, Alpha; } Xmsl_ArgbPixel;
typedef struct { uint32_t m_uiNumerator, m_uiDenominator; } Xmsl_FrameRate;
typedef struct { Xmsl_Size m_oFrameSize; Xmsl_FrameRate m_oFrameRate; XBOOL m_bInterlaced; } Xmsl_VideoMode;
typedef struct {
    Xmsl_VideoMode m_oMode;
    uint32_t m_uiPixelClock; /* kHz */
    uint32_t m_uiHorzFrontPorch, m_uiHorzBackPorch, m_uiHorzSync;
    uint32_t m_uiVertFrontPorch, m_uiVertBackPorch, m_uiVertSync;
    XBOOL m_bHorzSyncPolarity, m_bVertSyncPolarity;
} Xmsl_VideoParameters;
typedef struct { uint32_t m_uiSampleRate, m_uiSampleSize, m_uiNbChannels; XBOOL m_bIsPcm; } Xmsl_AudioParameters;

typedef struct { int32_t m_eSubDeviceType; uint32_t m_uiThermometerId; char m_szName[16]; } Xmsl_ThermometerInfo;
typedef struct {
    uint16_t m_uiDeviceId, m_uiVendorId;
    uint32_t m_uiSubSystemId, m_uiAsicRev, m_uiPcbRev;
    char m_szProductName[64], m_szSerialNumber[64], m_szPcbNumber[64], m_szFirmwareVersion[64];
    XBOOL m_bSysProcessorOnBoard, m_bSysProcessorOnPrimaryBus, m_bExtProcessorAvailable;
    uint32_t m_uiLocalMemorySize, m_uiSystemMemorySize, m_uiMaxApertureSize, m_uiChipCount, m_uiChipIndex;
    char m_szPinsReleaseDate[12];
    uint32_t m_uiVinCount, m_uiVinPassthroughCount, m_uiVoutCount, m_uiOnBoardVoutCount;
    uint32_t m_uiAinCount, m_uiAoutCount, m_uiThermometerCount;
    Xmsl_ThermometerInfo m_aoThermoInfo[8];
} Xmsl_DeviceInfo;

typedef struct { int32_t m_eType; uint32_t m_flSupportedFormats; } Xmsl_AudioIoInfo;
typedef struct { int32_t m_eType; Xmsl_AudioIoInfo m_oAudio; } Xmsl_IoInfo;
typedef struct {
    uint32_t m_uiMinVolume, m_uiMaxVolume, m_uiCurVolume;
    XBOOL m_bMuted;
    int32_t m_iMinVolumeGainDb, m_iMaxVolumeGainDb, m_iCurVolumeGainDb; /* hundredths of a dB */
} Xmsl_AudioVolumeInfo;
typedef struct { int32_t m_eVoutType; uint32_t m_uiVoutIndex; } Xmsl_VoutId;
typedef struct { uint32_t m_uiVinIndex; Xmsl_VoutId m_oVoutId; } Xmsl_VinPassthroughInfo;
typedef struct { XBOOL m_bIsConnected; uint32_t m_uiEdidSize; XBOOL m_bEdidOverrideSupported; uint32_t m_uiEdidOverrideSize; } Xmsl_MonitorInfo;
typedef struct { uint64_t m_uiTimeUsec, m_uiBufferCount, m_uiByteCount; } Xmsl_ModuleStats;
typedef struct { int32_t m_eStyle, m_eCharmap; XBOOL m_bFixedWidth; char m_szName[80]; } Xmsl_FontFace;

/* Module parameters: every one starts with this header. */
typedef struct { int32_t m_eType; void *m_pvPrivateData; } Xmsl_ModuleParamHdr;
typedef struct { Xmsl_ModuleParamHdr m_oParamHdr; uint32_t m_uiPortIndex; uint32_t m_oPixFmt; } Xmsl_CaptureParam;
typedef struct { Xmsl_ModuleParamHdr m_oParamHdr; uint32_t m_uiPortIndex; } Xmsl_AudioPlaybackParam;
typedef struct { Xmsl_ModuleParamHdr m_oParamHdr; Xmsl_Size m_oFrameSize; uint32_t m_oPixFmt; Xmsl_FrameRate m_oFrameRate; Xmsl_ArgbPixel m_oBkColor; } Xmsl_CompositorParam;
typedef struct { Xmsl_ModuleParamHdr m_oParamHdr; Xmsl_Size m_oFrameSize; Xmsl_FrameRate m_oFrameRate; } Xmsl_DrawingParam;
typedef struct { Xmsl_ModuleParamHdr m_oParamHdr; Xmsl_Size m_oFrameSize; uint32_t m_oPixelFormatAndColorSpace; Xmsl_FrameRate m_oFrameRate; void *m_pfnNextBufferCb; void *m_pvUserDataCb; } Xmsl_ExternalParam;
typedef struct {
    Xmsl_ModuleParamHdr m_oParamHdr; Xmsl_Size m_oFrameSize; uint32_t m_oPixFmt; int32_t m_eProtocol;
    uint16_t m_uiBasePort, m_uiRtspPort; char m_szPath[92];
} Xmsl_NetServerParam; /* leading part */
typedef struct { Xmsl_ModuleParamHdr m_oParamHdr; Xmsl_Size m_oFrameSize; uint32_t m_oPixFmt; char m_szDir[120]; char m_szBaseName[20]; } Xmsl_WriteFileParam; /* leading part */

/* Events (data passed to the event callback) */
typedef struct { uint32_t m_uiPortIndex; XBOOL m_bValidSignal; Xmsl_VideoParameters m_oVideoParams; uint32_t m_uiEventPairUid; } Xmsl_VideoInModeChangedEvent;
typedef struct { uint32_t m_uiPortIndex; XBOOL m_bValidSignal; Xmsl_AudioParameters m_oAudioParams; uint32_t m_uiEventPairUid; } Xmsl_AudioInModeChangedEvent;
typedef struct { uint64_t m_hNetServerModule; XBOOL m_bIsReady; char m_szUrl[128]; char m_szSdp[512]; } Xmsl_NetServerReadyEvent;
typedef struct { Xmsl_VoutId m_oVoutId; XBOOL m_bPlugged; } Xmsl_MonitorHotPlugDetectedEvent;

typedef void (*Xmsl_EventNotifyCb)(void *hSession, int32_t eEventID, void *poEventData, void *pvUserData);
typedef void *(*Xmsl_NextBufferCb)(void *pvUserData, void *hBuffer, void *puiTsUsec, XBOOL bEos);

/* libLiberatus */
enum { LStatus_INVALID_PARAM = -2, LStatus_FAIL = -1, LStatus_OK = 0 };
enum {
    GetWakeOnLanEnableState = 25, SetWakeOnLanEnableState = 26,
    GetPowerDownButtonEnableState = 27, SetPowerDownButtonEnableState = 28,
    GetAutoRestartBehaviorState = 29, SetAutoRestartBehaviorState = 30,
};
typedef struct { uint32_t uiValue; } LBoard_Date;
typedef struct {
    uint32_t uiSize; uint16_t ui16DevID, ui16VendorID; uint32_t uiSubSystemID, uiAsicRev, uiPcbRev;
    char szProductName[64], szSerialNumber[64], szPcbNumber[64], szFirmwareVersion[64];
    uint32_t boardInfoFlags, uiLocalMemorySize, uiSystemMemorySize, uiMaxApertureSize;
    uint64_t uiMemAddress, uiRegAddress;
    uint32_t uiBusNumber, uiDeviceNumber, uiFunctionNumber, uiSlotNumber, uiChipCount, uiChipIndex;
    LBoard_Date oPInSReleaseDate;
    uint16_t uiPCIeLinkWidth, uiPCIeLinkSpeed;
    uint32_t uiEncoderLimit, uiDecoderLimit;
} LBoard_Info;

#endif
