/*
 * Implements the VidParamTiming accessors over the single SVidParamGenericData held in data. Each
 * getter reads one field and each setter writes one. The kilohertz variants convert to and from
 * the stored hertz, and booleans are stored as 1 or 0. ClearData replaces the held instance,
 * discarding every value set before it.
 */
using System;
using EdidParser;

namespace SV2.Device.Core
{
    /// <summary>
    /// The concrete timing: every value lives in an <see cref="SVidParamGenericData"/>. Rates and
    /// clocks are kept in Hz; the overscan is always 0.
    /// </summary>
    public class VidParamTimingGeneric : VidParamTiming
    {
        /// <summary>
        /// Holds all the timing state. ClearData is the only code here that assigns it.
        /// </summary>
        private SVidParamGenericData data;

        public override void ClearData()
        {
            data = new SVidParamGenericData();
        }

        public override UInt32 GetHorizontalActive() => data.UiHActive;
        public override UInt32 GetVerticalActive() => data.UiVActive;
        /// <summary>
        /// A flag reads as true for any nonzero value, whether that is the 1 written by a setter or
        /// any other nonzero value stored in the field.
        /// </summary>
        public override bool IsInterlaced() => data.BInterlaced != 0;
        public override bool Is420ColorSpace() => data.B420ColorSpace != 0;
        public override bool Is3D() => data.B3D != 0;
        public override UInt32 GetPixelClockInHz() => data.UiPixelClock_Hz;
        /// <summary>
        /// Integer division truncates: 148_500_000 Hz gives 148500 kHz, and 1_234_567 Hz gives 1234
        /// kHz, dropping 567 Hz.
        /// </summary>
        public override UInt32 GetPixelClockInKiloHz() => data.UiPixelClock_Hz / 1000;
        public override UInt32 GetHorizontalRateInHz() => data.UiHRate_Hz;
        public override UInt32 GetHorizontalRateInKiloHz() => data.UiHRate_Hz / 1000;
        public override UInt32 GetHorizontalFrontPorch() => data.UiHFPorch;
        public override UInt32 GetHorizontalSync() => data.UiHSync;
        public override UInt32 GetHorizontalBackPorch() => data.UiHBPorch;
        public override UInt32 GetHorizontalOverscan() => 0;
        public override bool IsHorizontalPolarityPositive() => data.BHorizontalSyncPositive != 0;
        public override UInt32 GetVerticalRateInHz() => data.UiVRate_Hz;
        public override UInt32 GetVerticalFrontPorch() => data.UiVFPorch;
        public override UInt32 GetVerticalSync() => data.UiVSync;
        public override UInt32 GetVerticalBackPorch() => data.UiVBPorch;
        public override bool IsVerticalPolarityPositive() => data.BVerticalSyncPositive != 0;
        public override UInt32 GetVerticalOverscan() => 0;
        public override EVidParamType GetVideoFamilyType() => data.EType;

        /// <summary>
        /// Active sizes, porches and syncs are stored as given, with no check that they fit
        /// together.
        /// </summary>
        public override void SetHorizontalActive(UInt32 uiHorizontalActive) => data.UiHActive = uiHorizontalActive;
        public override void SetVerticalActive(UInt32 uiVerticalActive) => data.UiVActive = uiVerticalActive;
        public override void SetPixelClockInHz(UInt32 uiPixelClockInHz) => data.UiPixelClock_Hz = uiPixelClockInHz;
        /// <summary>
        /// The multiplication is done in UInt32, so in the default unchecked context any input
        /// above 4_294_967 kHz wraps. A kilohertz set followed by a hertz get returns the value
        /// times 1000, but a hertz set followed by a kilohertz get loses the remainder.
        /// </summary>
        public override void SetPixelClockInKiloHz(UInt32 uiPixelClockInKiloHz) => data.UiPixelClock_Hz = uiPixelClockInKiloHz * 1000;
        public override void SetHorizontalRateInHz(UInt32 uiHRateInHz) => data.UiHRate_Hz = uiHRateInHz;
        public override void SetHorizontalRateInKiloHz(UInt32 uiHRateInKiloHz) => data.UiHRate_Hz = uiHRateInKiloHz * 1000;
        public override void SetHorizontalFrontPorch(UInt32 uiHFrontPorch) => data.UiHFPorch = uiHFrontPorch;
        public override void SetHorizontalSync(UInt32 uiHSync) => data.UiHSync = uiHSync;
        public override void SetHorizontalBackPorch(UInt32 uiHBackPorch) => data.UiHBPorch = uiHBackPorch;
        /// <summary>
        /// Stores 1u or 0u, the encoding that the matching Is getter tests against zero.
        /// </summary>
        public override void SetHorizontalPolarityPositive(bool bHPolarityPositive) => data.BHorizontalSyncPositive = bHPolarityPositive ? 1u : 0u;
        public override void SetVerticalRateInHz(UInt32 uiVRateInHz) => data.UiVRate_Hz = uiVRateInHz;
        public override void SetVerticalFrontPorch(UInt32 uiVFrontPorch) => data.UiVFPorch = uiVFrontPorch;
        public override void SetVerticalSync(UInt32 uiVSync) => data.UiVSync = uiVSync;
        public override void SetVerticalBackPorch(UInt32 uiVBackPorch) => data.UiVBPorch = uiVBackPorch;
        public override void SetVerticalPolarityPositive(bool bVPolarityPositive) => data.BVerticalSyncPositive = bVPolarityPositive ? 1u : 0u;
        public override void SetInterlaced(bool bInterlaced) => data.BInterlaced = bInterlaced ? 1u : 0u;
        public override void Set420ColorSpace(bool b420ColorSpace) => data.B420ColorSpace = b420ColorSpace ? 1u : 0u;
        public override void Set3D(bool b3D) => data.B3D = b3D ? 1u : 0u;
        /// <summary>
        /// The family type is stored and returned without any conversion.
        /// </summary>
        public override void SetVideoFamilyType(EVidParamType eVidParamType) => data.EType = eVidParamType;
    }
}
