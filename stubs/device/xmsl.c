/*
 * Stand-in for libxmsl, the media device's native library (see README.md, "Stand-ins").
 *
 * One device: two HDMI inputs (video 0-1, their audio on audio inputs 0-1), two analog audio
 * inputs (2-3), a microphone (4); a pass-through HDMI output for input 0 with a monitor and its
 * EDID, an on-board DisplayPort output, and audio outputs (HDMI, DisplayPort, analog). It keeps
 * sessions, module handles and links, raises the device's events on its own thread through the
 * session's callback (an input-signal event for each input once a session starts), counts
 * statistics from the time a module runs, reports temperatures, writes a small blank image
 * where a frame grab asks for one, and hands an external (tap) module one blank ARGB frame through
 * its buffer callback, on the event thread, once a source is linked to it. It does no media
 * work: nothing is captured, encoded or sent.
 * Entry points and struct layouts follow NativeMethods*.cs; return codes follow
 * SV2.Types.LowLevelReturnCode.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#include "xmsl_types.h"
#include "image.h"

#define VIN_COUNT 2
#define AIN_COUNT 5
#define AOUT_COUNT 3
#define MAX_MODULES 256
#define MAX_LINKS 512
#define EDID_SIZE 128

typedef struct
{
    int in_use;
    uint64_t handle;
    struct session *session;
    int type;
    uint32_t port;
    Xmsl_Size size;
    Xmsl_FrameRate rate;
    int started;
    uint64_t run_since_usec;
    Xmsl_NextBufferCb next_buffer;
    void *next_buffer_user;
} module_t;

typedef struct { int in_use; uint64_t src, dst; uint32_t input; } link_t;

typedef struct event
{
    struct event *next;
    int32_t id;
    uint8_t data[1040];
} event_t;

typedef struct session
{
    uint32_t device;
    Xmsl_EventNotifyCb callback;
    void *user_data;
    pthread_t thread;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    event_t *head, *tail;
    int stopping;
} session_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static session_t *g_session;
static module_t g_modules[MAX_MODULES];
static link_t g_links[MAX_LINKS];
static uint64_t g_next_handle = 0x1000;
static uint32_t g_next_pair_uid = 1;
static uint32_t g_log_level;
static XBOOL g_log_to_file;

/* Audio volume state: inputs 0..AIN_COUNT-1, outputs 0..AOUT_COUNT-1. */
static Xmsl_AudioVolumeInfo g_input_volume[AIN_COUNT];
static Xmsl_AudioVolumeInfo g_output_volume[AOUT_COUNT];
static int g_volume_initialised;

uint64_t Xmsl_GetMonotonicTimeUsec(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000000u + (uint64_t)ts.tv_nsec / 1000u;
}

static void fill_device_info(Xmsl_DeviceInfo *info)
{
    memset(info, 0, sizeof(*info));
    info->m_uiDeviceId = 0x0001;
    info->m_uiVendorId = 0x0001;
    info->m_uiSubSystemId = 0x0001;
    info->m_uiAsicRev = 2;
    info->m_uiPcbRev = 1;
    strcpy(info->m_szProductName, "SV2 encoder (stand-in)");
    strcpy(info->m_szSerialNumber, "SV2SIM000001");
    strcpy(info->m_szPcbNumber, "PCB-SV2-SIM");
    strcpy(info->m_szFirmwareVersion, "1.75.0-standin");
    info->m_bSysProcessorOnBoard = 1;
    info->m_bSysProcessorOnPrimaryBus = 1;
    info->m_bExtProcessorAvailable = 0;
    info->m_uiLocalMemorySize = 2048;
    info->m_uiSystemMemorySize = 4096;
    info->m_uiMaxApertureSize = 256;
    info->m_uiChipCount = 1;
    info->m_uiChipIndex = 0;
    strcpy(info->m_szPinsReleaseDate, "2024-01-15");
    info->m_uiVinCount = VIN_COUNT;
    info->m_uiVinPassthroughCount = 1;
    info->m_uiVoutCount = 2;
    info->m_uiOnBoardVoutCount = 1;
    info->m_uiAinCount = AIN_COUNT;
    info->m_uiAoutCount = AOUT_COUNT;
    info->m_uiThermometerCount = 2;
    info->m_aoThermoInfo[0].m_eSubDeviceType = XmslSubDevType_Sv2Chip;
    info->m_aoThermoInfo[0].m_uiThermometerId = 0;
    strcpy(info->m_aoThermoInfo[0].m_szName, "Encoder chip");
    info->m_aoThermoInfo[1].m_eSubDeviceType = XmslSubDevType_Fpga;
    info->m_aoThermoInfo[1].m_uiThermometerId = 1;
    strcpy(info->m_aoThermoInfo[1].m_szName, "FPGA");
}

/* The signal present on each HDMI input: 1080p60 on input 0, 720p60 on input 1 (CEA timings). */
static void input_signal(uint32_t port, Xmsl_VideoParameters *p)
{
    memset(p, 0, sizeof(*p));
    p->m_oMode.m_oFrameRate.m_uiNumerator = 60;
    p->m_oMode.m_oFrameRate.m_uiDenominator = 1;
    p->m_bHorzSyncPolarity = 1;
    p->m_bVertSyncPolarity = 1;
    if (port == 0)
    {
        p->m_oMode.m_oFrameSize.m_uiWidth = 1920;
        p->m_oMode.m_oFrameSize.m_uiHeight = 1080;
        p->m_uiPixelClock = 148500;
        p->m_uiHorzFrontPorch = 88; p->m_uiHorzSync = 44; p->m_uiHorzBackPorch = 148;
        p->m_uiVertFrontPorch = 4; p->m_uiVertSync = 5; p->m_uiVertBackPorch = 36;
    }
    else
    {
        p->m_oMode.m_oFrameSize.m_uiWidth = 1280;
        p->m_oMode.m_oFrameSize.m_uiHeight = 720;
        p->m_uiPixelClock = 74250;
        p->m_uiHorzFrontPorch = 110; p->m_uiHorzSync = 40; p->m_uiHorzBackPorch = 220;
        p->m_uiVertFrontPorch = 5; p->m_uiVertSync = 5; p->m_uiVertBackPorch = 20;
    }
}

static void input_audio(Xmsl_AudioParameters *a)
{
    a->m_uiSampleRate = 48000;
    a->m_uiSampleSize = 16;
    a->m_uiNbChannels = 2;
    a->m_bIsPcm = 1;
}

/* EDID 1.3 of the monitor on the pass-through output: "DEL", model "SV2 Monitor", 1080p60 preferred. */
static void monitor_edid(uint8_t *b)
{
    static const uint8_t dtd[18] = { 0x02, 0x3A, 0x80, 0x18, 0x71, 0x38, 0x2D, 0x40, 0x58, 0x2C,
                                     0x45, 0x00, 0x35, 0x1E, 0x21, 0x00, 0x00, 0x1E };
    static const uint8_t header[8] = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
    const char *name = "SV2 Monitor\n ";
    uint8_t sum = 0;
    int i;

    memset(b, 0, EDID_SIZE);
    memcpy(b, header, 8);
    b[8] = 0x10; b[9] = 0xAC;          /* manufacturer ID "DEL" */
    b[10] = 0x01; b[11] = 0xA0;        /* product code */
    b[16] = 10; b[17] = 32;            /* week 10 of 2022 */
    b[18] = 1; b[19] = 3;              /* EDID 1.3 */
    b[20] = 0x80;                      /* digital input */
    b[21] = 53; b[22] = 30; b[23] = 120;
    b[24] = 0x0A;                      /* RGB, preferred timing in the first descriptor */
    for (i = 38; i < 54; i++)
        b[i] = 0x01;                   /* no standard timings */
    memcpy(b + 54, dtd, sizeof(dtd));
    b[75] = 0xFC;                      /* monitor name descriptor */
    memcpy(b + 77, name, 13);
    b[93] = 0x10;                      /* dummy descriptors */
    b[111] = 0x10;
    for (i = 0; i < 127; i++)
        sum += b[i];
    b[127] = (uint8_t)(0x100 - sum);
}

static void init_volumes(void)
{
    int i;
    if (g_volume_initialised)
        return;
    /* HDMI inputs have no gain control (one step, 0 dB). Analog inputs: steps 0..100 map
     * -12.00..+12.00 dB (0 dB at 50); the microphone: 0..100 map 0..+40.00 dB (+20 dB at 50). */
    for (i = VIN_COUNT; i < AIN_COUNT; i++)
    {
        g_input_volume[i].m_uiMaxVolume = 100;
        g_input_volume[i].m_uiCurVolume = 50;
        g_input_volume[i].m_iMinVolumeGainDb = i == AIN_COUNT - 1 ? 0 : -1200;
        g_input_volume[i].m_iMaxVolumeGainDb = i == AIN_COUNT - 1 ? 4000 : 1200;
    }
    for (i = 0; i < AOUT_COUNT; i++)
    {
        /* Volume steps 0..100 map -60.00..0 dB. */
        g_output_volume[i].m_uiMinVolume = 0;
        g_output_volume[i].m_uiMaxVolume = 100;
        g_output_volume[i].m_uiCurVolume = 100;
        g_output_volume[i].m_iMinVolumeGainDb = -6000;
        g_output_volume[i].m_iMaxVolumeGainDb = 0;
    }
    g_volume_initialised = 1;
}

static void update_gain_db(Xmsl_AudioVolumeInfo *v)
{
    int32_t span = v->m_iMaxVolumeGainDb - v->m_iMinVolumeGainDb;
    uint32_t steps = v->m_uiMaxVolume - v->m_uiMinVolume;
    v->m_iCurVolumeGainDb = steps == 0 ? v->m_iMinVolumeGainDb
                                       : v->m_iMinVolumeGainDb + (int32_t)((int64_t)span * (v->m_uiCurVolume - v->m_uiMinVolume) / steps);
}

/* ---------------------------------------------------------------- events */

static void post_event(session_t *s, int32_t id, const void *data, size_t size)
{
    event_t *e = calloc(1, sizeof(event_t));
    if (e == NULL)
        return;
    e->id = id;
    memcpy(e->data, data, size);
    pthread_mutex_lock(&s->lock);
    if (s->tail)
        s->tail->next = e;
    else
        s->head = e;
    s->tail = e;
    pthread_cond_signal(&s->wake);
    pthread_mutex_unlock(&s->lock);
}

/* Not a device event: a frame for the external module whose handle is the event's data. */
#define FRAME_EVENT (-1)

static module_t *find_module(uint64_t hModule);

/* A black ARGB buffer of the external module's size, handed to its buffer callback. */
static void deliver_frame(uint64_t hModule)
{
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    Xmsl_NextBufferCb cb = m ? m->next_buffer : NULL;
    void *user = m ? m->next_buffer_user : NULL;
    Xmsl_Size size = m ? m->size : (Xmsl_Size){ 0, 0 };
    pthread_mutex_unlock(&g_lock);
    if (cb == NULL)
        return;
    void *frame = calloc((size_t)size.m_uiWidth * size.m_uiHeight + 1, 4);
    uint64_t ts = Xmsl_GetMonotonicTimeUsec();
    if (frame == NULL)
        return;
    cb(user, frame, &ts, 0);
    free(frame);
}

static void *event_thread(void *arg)
{
    session_t *s = arg;
    pthread_mutex_lock(&s->lock);
    for (;;)
    {
        while (s->head == NULL && !s->stopping)
            pthread_cond_wait(&s->wake, &s->lock);
        if (s->stopping)
            break;
        event_t *e = s->head;
        s->head = e->next;
        if (s->head == NULL)
            s->tail = NULL;
        pthread_mutex_unlock(&s->lock);
        if (e->id == FRAME_EVENT)
            deliver_frame(*(uint64_t *)e->data);
        else if (s->callback)
            s->callback(s, e->id, e->data, s->user_data);
        free(e);
        pthread_mutex_lock(&s->lock);
    }
    while (s->head)
    {
        event_t *e = s->head;
        s->head = e->next;
        free(e);
    }
    pthread_mutex_unlock(&s->lock);
    return NULL;
}

/* Input detection: each HDMI input reports its video and audio as one pair, then each analog
 * input and the microphone report their audio. */
static void post_input_detection(session_t *s)
{
    uint32_t port;
    for (port = 0; port < VIN_COUNT; port++)
    {
        Xmsl_VideoInModeChangedEvent v = { 0 };
        Xmsl_AudioInModeChangedEvent a = { 0 };
        uint32_t uid = g_next_pair_uid++;
        v.m_uiPortIndex = port;
        v.m_bValidSignal = 1;
        input_signal(port, &v.m_oVideoParams);
        v.m_uiEventPairUid = uid;
        a.m_uiPortIndex = port;
        a.m_bValidSignal = 1;
        input_audio(&a.m_oAudioParams);
        a.m_uiEventPairUid = uid;
        post_event(s, XmslEvent_VideoInModeChanged, &v, sizeof(v));
        post_event(s, XmslEvent_AudioInModeChanged, &a, sizeof(a));
    }
    for (port = VIN_COUNT; port < AIN_COUNT; port++)
    {
        Xmsl_AudioInModeChangedEvent a = { 0 };
        a.m_uiPortIndex = port;
        a.m_bValidSignal = 1;
        input_audio(&a.m_oAudioParams);
        post_event(s, XmslEvent_AudioInModeChanged, &a, sizeof(a));
    }
}

/* ---------------------------------------------------------------- device */

Xmsl_Version Xmsl_GetVersion(void)
{
    Xmsl_Version v = { 0, 75, 1 };
    return v;
}

uint32_t Xmsl_GetDeviceCount(void)
{
    return 1;
}

int32_t Xmsl_GetDeviceInfo(uint32_t uiDeviceIndex, Xmsl_DeviceInfo *poDevInfo)
{
    if (uiDeviceIndex != 0 || poDevInfo == NULL)
        return XmslRc_ParameterInvalid;
    fill_device_info(poDevInfo);
    return XmslRc_Success;
}

int32_t Xmsl_GetDeviceTemperature(uint32_t uiDeviceIndex, uint32_t uiThermometerId, uint32_t *puiTempCelsius10x)
{
    if (uiDeviceIndex != 0 || uiThermometerId > 1 || puiTempCelsius10x == NULL)
        return XmslRc_ParameterInvalid;
    /* A slow drift of up to 2 degrees around 52 C (chip) and 44 C (FPGA). */
    uint32_t drift = (uint32_t)((Xmsl_GetMonotonicTimeUsec() / 1000000u) % 40u);
    *puiTempCelsius10x = (uiThermometerId == 0 ? 510u : 430u) + (drift < 20u ? drift : 40u - drift);
    return XmslRc_Success;
}

void Xmsl_SetMsgLogOptions(uint32_t uiLevel, XBOOL bLogToFile)
{
    g_log_level = uiLevel;
    g_log_to_file = bLogToFile;
}

/* ---------------------------------------------------------------- session */

static session_t *live_session(void *hSession)
{
    return (hSession != NULL && hSession == g_session) ? g_session : NULL;
}

int32_t Xmsl_CreateSession(void **phSession, uint32_t uiDeviceIndex, Xmsl_EventNotifyCb pfnEventNotifyCallback, void *pvUserData)
{
    if (phSession == NULL || uiDeviceIndex != 0)
        return XmslRc_ParameterInvalid;
    pthread_mutex_lock(&g_lock);
    if (g_session != NULL)
    {
        /* One session per device. */
        pthread_mutex_unlock(&g_lock);
        return XmslRc_InvalidModuleState;
    }
    session_t *s = calloc(1, sizeof(session_t));
    if (s == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_NoMemory;
    }
    s->device = uiDeviceIndex;
    s->callback = pfnEventNotifyCallback;
    s->user_data = pvUserData;
    pthread_mutex_init(&s->lock, NULL);
    pthread_cond_init(&s->wake, NULL);
    if (pthread_create(&s->thread, NULL, event_thread, s) != 0)
    {
        free(s);
        pthread_mutex_unlock(&g_lock);
        return XmslRc_Fail;
    }
    init_volumes();
    g_session = s;
    post_input_detection(s);
    pthread_mutex_unlock(&g_lock);
    *phSession = s;
    return XmslRc_Success;
}

int32_t Xmsl_DestroySession(void *hSession)
{
    int i;
    pthread_mutex_lock(&g_lock);
    session_t *s = live_session(hSession);
    if (s == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_InvalidHandle;
    }
    g_session = NULL;
    for (i = 0; i < MAX_MODULES; i++)
        if (g_modules[i].in_use && g_modules[i].session == s)
            g_modules[i].in_use = 0;
    memset(g_links, 0, sizeof(g_links));
    pthread_mutex_unlock(&g_lock);

    pthread_mutex_lock(&s->lock);
    s->stopping = 1;
    pthread_cond_signal(&s->wake);
    pthread_mutex_unlock(&s->lock);
    pthread_join(s->thread, NULL);
    pthread_mutex_destroy(&s->lock);
    pthread_cond_destroy(&s->wake);
    free(s);
    return XmslRc_Success;
}

int32_t Xmsl_GetVinPassthroughInfo(void *hSession, uint32_t uiVinPasstroughIndex, Xmsl_VinPassthroughInfo *poInfo)
{
    if (live_session(hSession) == NULL)
        return XmslRc_InvalidHandle;
    if (uiVinPasstroughIndex != 0 || poInfo == NULL)
        return XmslRc_ParameterInvalid;
    poInfo->m_uiVinIndex = 0;
    poInfo->m_oVoutId.m_eVoutType = XmslVoutType_VinPasstrough;
    poInfo->m_oVoutId.m_uiVoutIndex = 0;
    return XmslRc_Success;
}

/* The pass-through output 0 has a monitor; the on-board DisplayPort has none. */
static int vout_known(const Xmsl_VoutId *id, int *has_monitor)
{
    if (id == NULL || id->m_uiVoutIndex != 0)
        return 0;
    if (id->m_eVoutType == XmslVoutType_VinPasstrough)
        *has_monitor = 1;
    else if (id->m_eVoutType == XmslVoutType_OnBoard)
        *has_monitor = 0;
    else
        return 0;
    return 1;
}

int32_t Xmsl_GetMonitorInfo(void *hSession, const Xmsl_VoutId *poVoutId, Xmsl_MonitorInfo *poMonitorInfo)
{
    int has_monitor;
    if (live_session(hSession) == NULL)
        return XmslRc_InvalidHandle;
    if (!vout_known(poVoutId, &has_monitor) || poMonitorInfo == NULL)
        return XmslRc_ParameterInvalid;
    poMonitorInfo->m_bIsConnected = has_monitor;
    poMonitorInfo->m_uiEdidSize = has_monitor ? EDID_SIZE : 0;
    poMonitorInfo->m_bEdidOverrideSupported = 0;
    poMonitorInfo->m_uiEdidOverrideSize = 0;
    return XmslRc_Success;
}

int32_t Xmsl_GetMonitorEdid(void *hSession, const Xmsl_VoutId *poVoutId, XBOOL bGetOverride, uint32_t uiSizeBytes, uint8_t *puiEdid)
{
    int has_monitor;
    if (live_session(hSession) == NULL)
        return XmslRc_InvalidHandle;
    if (!vout_known(poVoutId, &has_monitor) || bGetOverride)
        return XmslRc_ParameterInvalid;
    if (!has_monitor)
        return XmslRc_NoStream;
    if (puiEdid == NULL)
        return XmslRc_BufferNull;
    if (uiSizeBytes < EDID_SIZE)
        return XmslRc_ParameterInvalid;
    monitor_edid(puiEdid);
    return XmslRc_Success;
}

int32_t Xmsl_GetIoInfo(void *hSession, uint32_t uiIoIndex, Xmsl_IoInfo *poIoInfo)
{
    if (live_session(hSession) == NULL)
        return XmslRc_InvalidHandle;
    if (poIoInfo == NULL)
        return XmslRc_BufferNull;
    if (poIoInfo->m_eType == XmslIoInfoType_AudioIn)
    {
        if (uiIoIndex >= AIN_COUNT)
            return XmslRc_ParameterInvalid;
        if (uiIoIndex < VIN_COUNT)
        {
            poIoInfo->m_oAudio.m_eType = XmslAudioIoType_Digital;
            poIoInfo->m_oAudio.m_flSupportedFormats = XmslAudioFormat_16BitStereo32000Hz | XmslAudioFormat_16BitStereo44100Hz | XmslAudioFormat_16BitStereo48000Hz;
        }
        else if (uiIoIndex < AIN_COUNT - 1)
        {
            poIoInfo->m_oAudio.m_eType = XmslAudioIoType_Analog;
            poIoInfo->m_oAudio.m_flSupportedFormats = XmslAudioFormat_16BitStereo44100Hz | XmslAudioFormat_16BitStereo48000Hz;
        }
        else
        {
            poIoInfo->m_oAudio.m_eType = XmslAudioIoType_Analog;
            poIoInfo->m_oAudio.m_flSupportedFormats = XmslAudioFormat_16BitStereo22050Hz | XmslAudioFormat_16BitStereo44100Hz | XmslAudioFormat_16BitStereo48000Hz | XmslAudioFormat_16BitStereo96000Hz;
        }
        return XmslRc_Success;
    }
    if (poIoInfo->m_eType == XmslIoInfoType_AudioOut)
    {
        static const int32_t types[AOUT_COUNT] = { XmslAudioIoType_Digital, XmslAudioIoType_DisplayPort, XmslAudioIoType_Analog };
        if (uiIoIndex >= AOUT_COUNT)
            return XmslRc_ParameterInvalid;
        poIoInfo->m_oAudio.m_eType = types[uiIoIndex];
        poIoInfo->m_oAudio.m_flSupportedFormats = XmslAudioFormat_16BitStereo48000Hz;
        return XmslRc_Success;
    }
    return XmslRc_ParameterInvalid;
}

static Xmsl_AudioVolumeInfo *volume_of(void *hSession, XBOOL bInput, uint32_t uiDeviceIndex, int32_t *rc)
{
    if (live_session(hSession) == NULL)
    {
        *rc = XmslRc_InvalidHandle;
        return NULL;
    }
    if (bInput ? uiDeviceIndex >= AIN_COUNT : uiDeviceIndex >= AOUT_COUNT)
    {
        *rc = XmslRc_ParameterInvalid;
        return NULL;
    }
    *rc = XmslRc_Success;
    return bInput ? &g_input_volume[uiDeviceIndex] : &g_output_volume[uiDeviceIndex];
}

int32_t Xmsl_GetAudioVolume(void *hSession, XBOOL bInput, uint32_t uiDeviceIndex, Xmsl_AudioVolumeInfo *poInfo)
{
    int32_t rc;
    pthread_mutex_lock(&g_lock);
    Xmsl_AudioVolumeInfo *v = volume_of(hSession, bInput, uiDeviceIndex, &rc);
    if (v != NULL && poInfo != NULL)
    {
        update_gain_db(v);
        *poInfo = *v;
    }
    pthread_mutex_unlock(&g_lock);
    return (v != NULL && poInfo == NULL) ? XmslRc_BufferNull : rc;
}

int32_t Xmsl_SetAudioVolume(void *hSession, XBOOL bInput, uint32_t uiDeviceIndex, uint32_t uiVolume)
{
    int32_t rc;
    pthread_mutex_lock(&g_lock);
    Xmsl_AudioVolumeInfo *v = volume_of(hSession, bInput, uiDeviceIndex, &rc);
    if (v != NULL)
    {
        if (uiVolume < v->m_uiMinVolume || uiVolume > v->m_uiMaxVolume)
            rc = XmslRc_ParameterInvalid;
        else
            v->m_uiCurVolume = uiVolume;
    }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

int32_t Xmsl_MuteAudio(void *hSession, XBOOL bInput, uint32_t uiDeviceIndex, XBOOL bMute)
{
    int32_t rc;
    pthread_mutex_lock(&g_lock);
    Xmsl_AudioVolumeInfo *v = volume_of(hSession, bInput, uiDeviceIndex, &rc);
    if (v != NULL)
        v->m_bMuted = bMute ? 1 : 0;
    pthread_mutex_unlock(&g_lock);
    return rc;
}

/* ---------------------------------------------------------------- modules */

static module_t *find_module(uint64_t hModule)
{
    int i;
    for (i = 0; i < MAX_MODULES; i++)
        if (g_modules[i].in_use && g_modules[i].handle == hModule)
            return &g_modules[i];
    return NULL;
}

static int is_source(int type)
{
    return type == Src_Capture || type == Src_NetClient || type == Src_ReadFile || type == Src_Drawing ||
           type == Src_External || type == Src_AudioCapture || type == Src_XDisplay || type == Src_ExternalAudio;
}

static int is_audio(int type)
{
    return type == Src_AudioCapture || type == Dst_AudioPlayback || type == Src_ExternalAudio || type == Dst_ExternalAudio;
}

/* A compositor or drawing surface needs a frame size and a frame rate. */
static int set_picture(module_t *m, Xmsl_Size size, Xmsl_FrameRate rate)
{
    if (size.m_uiWidth == 0 || size.m_uiHeight == 0 || rate.m_uiDenominator == 0)
        return 0;
    m->size = size;
    m->rate = rate;
    return 1;
}

int32_t Xmsl_CreateModule(void *hSession, const void *poParam, uint64_t *phModule)
{
    const Xmsl_ModuleParamHdr *hdr = poParam;
    module_t m = { 0 };
    int i;

    if (poParam == NULL || phModule == NULL)
        return XmslRc_BufferNull;
    pthread_mutex_lock(&g_lock);
    session_t *s = live_session(hSession);
    if (s == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_InvalidHandle;
    }
    m.type = hdr->m_eType;
    m.rate.m_uiNumerator = 60;
    m.rate.m_uiDenominator = 1;
    switch (m.type)
    {
    case Src_Capture:
    {
        const Xmsl_CaptureParam *p = poParam;
        Xmsl_VideoParameters vp;
        if (p->m_uiPortIndex >= VIN_COUNT)
            goto invalid;
        m.port = p->m_uiPortIndex;
        input_signal(m.port, &vp);
        m.size = vp.m_oMode.m_oFrameSize;
        m.rate = vp.m_oMode.m_oFrameRate;
        break;
    }
    case Src_AudioCapture:
    case Dst_AudioPlayback:
        /* Both parameter blocks hold the port index right after the header. */
        m.port = ((const Xmsl_AudioPlaybackParam *)poParam)->m_uiPortIndex;
        if (m.port >= (m.type == Src_AudioCapture ? AIN_COUNT : AOUT_COUNT))
            goto invalid;
        break;
    case Compositor:
        if (!set_picture(&m, ((const Xmsl_CompositorParam *)poParam)->m_oFrameSize, ((const Xmsl_CompositorParam *)poParam)->m_oFrameRate))
            goto invalid;
        break;
    case Src_Drawing:
        if (!set_picture(&m, ((const Xmsl_DrawingParam *)poParam)->m_oFrameSize, ((const Xmsl_DrawingParam *)poParam)->m_oFrameRate))
            goto invalid;
        break;
    case Dst_External:
    {
        const Xmsl_ExternalParam *p = poParam;
        m.size = p->m_oFrameSize;
        if (p->m_oFrameRate.m_uiDenominator != 0)
            m.rate = p->m_oFrameRate;
        m.next_buffer = (Xmsl_NextBufferCb)p->m_pfnNextBufferCb;
        m.next_buffer_user = p->m_pvUserDataCb;
        break;
    }
    case Dst_NetServer:
    {
        const Xmsl_NetServerParam *p = poParam;
        m.size = p->m_oFrameSize;
        m.port = p->m_uiRtspPort;
        break;
    }
    case Dst_WriteFile:
    {
        const Xmsl_WriteFileParam *p = poParam;
        m.size = p->m_oFrameSize;
        break;
    }
    default:
        if (m.type < 0 || m.type >= ModuleTypeCount)
            goto invalid;
        break;
    }
    for (i = 0; i < MAX_MODULES && g_modules[i].in_use; i++)
        ;
    if (i == MAX_MODULES)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_NoMemory;
    }
    m.in_use = 1;
    m.session = s;
    m.handle = g_next_handle++;
    m.run_since_usec = is_source(m.type) ? 0 : Xmsl_GetMonotonicTimeUsec();
    g_modules[i] = m;
    *phModule = m.handle;
    pthread_mutex_unlock(&g_lock);
    return XmslRc_Success;

invalid:
    pthread_mutex_unlock(&g_lock);
    return XmslRc_ParameterInvalid;
}

int32_t Xmsl_DestroyModule(uint64_t hModule)
{
    int i;
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    if (m == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_InvalidHandle;
    }
    for (i = 0; i < MAX_LINKS; i++)
        if (g_links[i].in_use && (g_links[i].src == hModule || g_links[i].dst == hModule))
            g_links[i].in_use = 0;
    m->in_use = 0;
    pthread_mutex_unlock(&g_lock);
    return XmslRc_Success;
}

int32_t Xmsl_SetModuleParamEx(uint64_t hModule, const void *poParamExTyped)
{
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    pthread_mutex_unlock(&g_lock);
    if (m == NULL)
        return XmslRc_InvalidHandle;
    return poParamExTyped == NULL ? XmslRc_BufferNull : XmslRc_Success;
}

int32_t Xmsl_ConnectModule(uint64_t hSrcModule, uint64_t hDstModule, uint32_t uiInputIndex, const void *poLinkParam, const void *poTransitParam)
{
    int i, free_slot = -1;
    (void)poTransitParam;
    if (poLinkParam == NULL)
        return XmslRc_BufferNull;
    pthread_mutex_lock(&g_lock);
    module_t *src = find_module(hSrcModule);
    module_t *dst = find_module(hDstModule);
    if (src == NULL || dst == NULL || src == dst)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_InvalidHandle;
    }
    for (i = 0; i < MAX_LINKS; i++)
    {
        if (g_links[i].in_use && g_links[i].dst == hDstModule && g_links[i].input == uiInputIndex &&
            is_audio(find_module(g_links[i].src)->type) == is_audio(src->type))
        {
            /* That input of the destination is already fed. */
            pthread_mutex_unlock(&g_lock);
            return XmslRc_InvalidModuleState;
        }
        if (!g_links[i].in_use && free_slot < 0)
            free_slot = i;
    }
    if (free_slot < 0)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_NoMemory;
    }
    g_links[free_slot].in_use = 1;
    g_links[free_slot].src = hSrcModule;
    g_links[free_slot].dst = hDstModule;
    g_links[free_slot].input = uiInputIndex;
    if (dst->type == Dst_NetServer)
    {
        Xmsl_NetServerReadyEvent e = { 0 };
        e.m_hNetServerModule = hDstModule;
        e.m_bIsReady = 1;
        snprintf(e.m_szUrl, sizeof(e.m_szUrl), "rtsp://127.0.0.1:%u/", dst->port);
        post_event(dst->session, XmslEvent_NetServerReady, &e, sizeof(e));
    }
    if (dst->type == Dst_External && dst->next_buffer != NULL)
        post_event(dst->session, FRAME_EVENT, &hDstModule, sizeof(hDstModule));
    pthread_mutex_unlock(&g_lock);
    return XmslRc_Success;
}

int32_t Xmsl_DisconnectModule(uint64_t hSrcModule, uint64_t hDstModule, uint32_t uiInputIndex)
{
    int i;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_LINKS; i++)
    {
        if (g_links[i].in_use && g_links[i].src == hSrcModule && g_links[i].dst == hDstModule && g_links[i].input == uiInputIndex)
        {
            g_links[i].in_use = 0;
            pthread_mutex_unlock(&g_lock);
            return XmslRc_Success;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return (find_module(hSrcModule) && find_module(hDstModule)) ? XmslRc_ParameterInvalid : XmslRc_InvalidHandle;
}

static int32_t set_started(uint64_t hModule, int start)
{
    int32_t rc = XmslRc_Success;
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    if (m == NULL)
        rc = XmslRc_InvalidHandle;
    else if (!is_source(m->type))
        rc = XmslRc_InvalidModuleState;
    else if (start && !m->started)
    {
        m->started = 1;
        m->run_since_usec = Xmsl_GetMonotonicTimeUsec();
    }
    else if (!start)
    {
        m->started = 0;
        m->run_since_usec = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

int32_t Xmsl_StartSource(uint64_t hSrcModule)
{
    return set_started(hSrcModule, 1);
}

int32_t Xmsl_StopSource(uint64_t hSrcModule)
{
    return set_started(hSrcModule, 0);
}

int32_t Xmsl_GetModuleStats(uint64_t hModule, Xmsl_ModuleStats *poModuleStats)
{
    if (poModuleStats == NULL)
        return XmslRc_BufferNull;
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    if (m == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return XmslRc_InvalidHandle;
    }
    memset(poModuleStats, 0, sizeof(*poModuleStats));
    if (m->run_since_usec != 0)
    {
        uint64_t elapsed = Xmsl_GetMonotonicTimeUsec() - m->run_since_usec;
        uint64_t per_buffer;
        poModuleStats->m_uiTimeUsec = elapsed;
        if (is_audio(m->type))
        {
            /* 1024-sample buffers of 48 kHz 16-bit stereo. */
            poModuleStats->m_uiBufferCount = elapsed * 48000u / 1024u / 1000000u;
            per_buffer = 1024u * 4u;
        }
        else
        {
            poModuleStats->m_uiBufferCount = elapsed * m->rate.m_uiNumerator / (m->rate.m_uiDenominator ? m->rate.m_uiDenominator : 1) / 1000000u;
            /* Raw 4:2:0 frames; encoded streams and files at about 8 Mbit/s. */
            per_buffer = (m->type == Dst_NetServer || m->type == Dst_WriteFile)
                             ? 8000000u / 8u / (m->rate.m_uiNumerator ? m->rate.m_uiNumerator : 60u)
                             : (uint64_t)m->size.m_uiWidth * m->size.m_uiHeight * 3u / 2u;
        }
        poModuleStats->m_uiByteCount = poModuleStats->m_uiBufferCount * per_buffer;
    }
    pthread_mutex_unlock(&g_lock);
    return XmslRc_Success;
}

/* The picture size and rate of a video module. */
static int32_t video_picture(uint64_t hModule, Xmsl_Size *size, Xmsl_FrameRate *rate)
{
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    int32_t rc = XmslRc_Success;
    if (m == NULL)
        rc = XmslRc_InvalidHandle;
    else if (is_audio(m->type) || m->size.m_uiWidth == 0)
        rc = XmslRc_NoVideo;
    else
    {
        *size = m->size;
        *rate = m->rate;
    }
    pthread_mutex_unlock(&g_lock);
    return rc;
}

int32_t Xmsl_GetVideoFrameInfo(uint64_t hModule, Xmsl_Size *poFrameSize, Xmsl_FrameRate *poFrameRate, int32_t *pePixelFormat)
{
    if (poFrameSize == NULL || poFrameRate == NULL || pePixelFormat == NULL)
        return XmslRc_BufferNull;
    int32_t rc = video_picture(hModule, poFrameSize, poFrameRate);
    if (rc == XmslRc_Success)
        *pePixelFormat = XmslPixFmt_YUV420_8;
    return rc;
}

int32_t Xmsl_GetAudioParameters(uint64_t hModule, Xmsl_AudioParameters *poAudioParams)
{
    if (poAudioParams == NULL)
        return XmslRc_BufferNull;
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    int32_t rc = XmslRc_Success;
    if (m == NULL)
        rc = XmslRc_InvalidHandle;
    else if (!is_audio(m->type))
        rc = XmslRc_NoStream;
    else
        input_audio(poAudioParams);
    pthread_mutex_unlock(&g_lock);
    return rc;
}

/* A frame grab writes a small blank image of the module's picture (160 pixels wide, its aspect kept). */
int32_t Xmsl_WriteNextFrameToImageFile(uint64_t hModule, const char *szFilePath, int32_t eImageFileformat, XBOOL bWaitCompletion)
{
    uint32_t width = 160, height = 90;
    (void)bWaitCompletion;
    if (szFilePath == NULL)
        return XmslRc_BufferNull;
    if (eImageFileformat != XmslImageFileFormat_PNG && eImageFileformat != XmslImageFileFormat_JPEG)
        return XmslRc_ParameterInvalid;
    Xmsl_Size size;
    Xmsl_FrameRate rate;
    int32_t rc = video_picture(hModule, &size, &rate);
    if (rc != XmslRc_Success)
        return rc;
    height = (uint32_t)((uint64_t)width * size.m_uiHeight / size.m_uiWidth);
    if (height == 0)
        height = 1;
    int ok = eImageFileformat == XmslImageFileFormat_PNG ? write_blank_png(szFilePath, width, height)
                                                         : write_blank_jpeg(szFilePath, width, height);
    return ok ? XmslRc_Success : XmslRc_Fail;
}

int32_t Xmsl_GetXWindowScreenSize(uint32_t uiDisplayIndex, uint32_t uiScreenIndex, Xmsl_Size *poScreenSize)
{
    if (uiDisplayIndex != 0 || uiScreenIndex != 0 || poScreenSize == NULL)
        return XmslRc_ParameterInvalid;
    poScreenSize->m_uiWidth = 1920;
    poScreenSize->m_uiHeight = 1080;
    return XmslRc_Success;
}

/* ---------------------------------------------------------------- drawing */

static int32_t drawing_module(uint64_t hModule)
{
    pthread_mutex_lock(&g_lock);
    module_t *m = find_module(hModule);
    int32_t rc = m == NULL ? XmslRc_InvalidHandle : (m->type == Src_Drawing ? XmslRc_Success : XmslRc_InvalidModuleState);
    pthread_mutex_unlock(&g_lock);
    return rc;
}

int32_t Xmsl_EnumerateFontFaces(uint64_t hModule, uint32_t uiIndex, Xmsl_FontFace *poFontFace)
{
    static const char *names[] = { "DejaVu Sans", "DejaVu Sans Mono" };
    int32_t rc = drawing_module(hModule);
    if (rc != XmslRc_Success)
        return rc;
    if (poFontFace == NULL)
        return XmslRc_BufferNull;
    if (uiIndex >= 2)
        return XmslRc_ParameterInvalid;
    memset(poFontFace, 0, sizeof(*poFontFace));
    poFontFace->m_bFixedWidth = uiIndex == 1;
    strcpy(poFontFace->m_szName, names[uiIndex]);
    return XmslRc_Success;
}

int32_t Xmsl_SelectFontFace(uint64_t hModule, const Xmsl_FontFace *poFontFace)
{
    int32_t rc = drawing_module(hModule);
    return rc != XmslRc_Success ? rc : (poFontFace == NULL ? XmslRc_BufferNull : XmslRc_Success);
}

int32_t Xmsl_GetTextSize(uint64_t hModule, const char *szString, uint32_t uiFontHeightPixels, Xmsl_Size *poSize, Xmsl_Pos *poOrigin, Xmsl_Pos *poAdvance)
{
    int32_t rc = drawing_module(hModule);
    if (rc != XmslRc_Success)
        return rc;
    if (szString == NULL || poSize == NULL || poOrigin == NULL || poAdvance == NULL)
        return XmslRc_BufferNull;
    /* Glyphs are taken as 0.6 of the font height wide. */
    uint32_t width = (uint32_t)strlen(szString) * uiFontHeightPixels * 3u / 5u;
    poSize->m_uiWidth = width;
    poSize->m_uiHeight = uiFontHeightPixels;
    poOrigin->m_iX = 0;
    poOrigin->m_iY = (int32_t)(uiFontHeightPixels * 4u / 5u);
    poAdvance->m_iX = (int32_t)width;
    poAdvance->m_iY = 0;
    return XmslRc_Success;
}

int32_t Xmsl_DrawText(uint64_t hModule, const char *szString, uint32_t uiFontHeightPixels, const Xmsl_Pos *poPosition, const Xmsl_ArgbPixel *poColor, const Xmsl_Rect *poClipRect, XBOOL bDoTransparency)
{
    (void)uiFontHeightPixels; (void)poClipRect; (void)bDoTransparency;
    int32_t rc = drawing_module(hModule);
    return rc != XmslRc_Success ? rc : ((szString == NULL || poPosition == NULL || poColor == NULL) ? XmslRc_BufferNull : XmslRc_Success);
}

int32_t Xmsl_DrawSolidRectangle(uint64_t hModule, const Xmsl_Rect *poRect, const Xmsl_ArgbPixel *poColor)
{
    int32_t rc = drawing_module(hModule);
    return rc != XmslRc_Success ? rc : ((poRect == NULL || poColor == NULL) ? XmslRc_BufferNull : XmslRc_Success);
}

int32_t Xmsl_DrawSolidRectangleEx(uint64_t hModule, const Xmsl_Rect *poRect, const Xmsl_ArgbPixel *poColor, const Xmsl_ArgbPixel *poPlnWrMsk)
{
    return poPlnWrMsk == NULL ? XmslRc_BufferNull : Xmsl_DrawSolidRectangle(hModule, poRect, poColor);
}

int32_t Xmsl_FlushDrawing(uint64_t hModule)
{
    return drawing_module(hModule);
}
