/*
 * Stand-in for libLiberatus, the media device's board library (see README.md, "Stand-ins").
 * One board: it must be loaded before its device handle is handed out, answers the board
 * information query and keeps the board settings reached through LBoard_CustomCall (wake on
 * LAN, power-down button, restart behaviour after a power loss) for the life of the process.
 */
#include <pthread.h>
#include <string.h>

#include "xmsl_types.h"

typedef struct { int id; } board_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static board_t g_board = { 0 };
static int g_load_count;
static int32_t g_wake_on_lan = 1;
static int32_t g_power_button = 1;
static int32_t g_auto_restart = 2; /* GoToLastRecordedState */

void Liberatus_Load(void)
{
    pthread_mutex_lock(&g_lock);
    g_load_count++;
    pthread_mutex_unlock(&g_lock);
}

void Liberatus_UnLoad(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_load_count > 0)
        g_load_count--;
    pthread_mutex_unlock(&g_lock);
}

uint32_t Liberatus_GetDeviceCount(void)
{
    return 1;
}

void *Liberatus_GetDevice(uint32_t uiDeviceIndex)
{
    pthread_mutex_lock(&g_lock);
    void *device = (g_load_count > 0 && uiDeviceIndex == 0) ? &g_board : NULL;
    pthread_mutex_unlock(&g_lock);
    return device;
}

int32_t LBoard_GetBoardInformation(void *hDevice, LBoard_Info *poBoardInfo)
{
    if (hDevice != &g_board || poBoardInfo == NULL || poBoardInfo->uiSize != sizeof(LBoard_Info))
        return LStatus_INVALID_PARAM;
    memset(poBoardInfo, 0, sizeof(*poBoardInfo));
    poBoardInfo->uiSize = sizeof(LBoard_Info);
    poBoardInfo->ui16DevID = 0x0001;
    poBoardInfo->ui16VendorID = 0x0001;
    poBoardInfo->uiSubSystemID = 0x0001;
    poBoardInfo->uiAsicRev = 2;
    poBoardInfo->uiPcbRev = 1;
    strcpy(poBoardInfo->szProductName, "SV2 encoder (stand-in)");
    strcpy(poBoardInfo->szSerialNumber, "SV2SIM000001");
    strcpy(poBoardInfo->szPcbNumber, "PCB-SV2-SIM");
    strcpy(poBoardInfo->szFirmwareVersion, "1.75.0-standin");
    poBoardInfo->uiLocalMemorySize = 2048;
    poBoardInfo->uiSystemMemorySize = 4096;
    poBoardInfo->uiMaxApertureSize = 256;
    poBoardInfo->uiChipCount = 1;
    poBoardInfo->uiPCIeLinkWidth = 4;
    poBoardInfo->uiPCIeLinkSpeed = 3;
    poBoardInfo->uiEncoderLimit = 8;
    poBoardInfo->uiDecoderLimit = 4;
    return LStatus_OK;
}

/* Every custom call carries one 4-byte value: read into pvOutData, or written from pvInData. */
int32_t LBoard_CustomCall(void *hDevice, int32_t eCustomCallId, void *pvInData, uint32_t uiInDataSize, void *pvOutData, uint32_t uiOutDataSize)
{
    int32_t *setting;
    int get;
    if (hDevice != &g_board)
        return LStatus_INVALID_PARAM;
    switch (eCustomCallId)
    {
    case GetWakeOnLanEnableState: setting = &g_wake_on_lan; get = 1; break;
    case SetWakeOnLanEnableState: setting = &g_wake_on_lan; get = 0; break;
    case GetPowerDownButtonEnableState: setting = &g_power_button; get = 1; break;
    case SetPowerDownButtonEnableState: setting = &g_power_button; get = 0; break;
    case GetAutoRestartBehaviorState: setting = &g_auto_restart; get = 1; break;
    case SetAutoRestartBehaviorState: setting = &g_auto_restart; get = 0; break;
    default: return LStatus_INVALID_PARAM;
    }
    pthread_mutex_lock(&g_lock);
    int32_t status = LStatus_OK;
    if (get && pvOutData != NULL && uiOutDataSize == sizeof(int32_t))
        memcpy(pvOutData, setting, sizeof(int32_t));
    else if (!get && pvInData != NULL && uiInDataSize == sizeof(int32_t))
    {
        int32_t value;
        memcpy(&value, pvInData, sizeof(int32_t));
        if (eCustomCallId == SetAutoRestartBehaviorState && (value < 0 || value > 3))
            status = LStatus_INVALID_PARAM;
        else
            *setting = value;
    }
    else
        status = LStatus_INVALID_PARAM;
    pthread_mutex_unlock(&g_lock);
    return status;
}
