/*
 * Computes CVT display timings for a requested width, height and refresh rate, in standard or
 * reduced-blanking form, using unsigned integer arithmetic in scaled units (nanoseconds, tens of
 * kHz, thousandths of a percent). GetVidParam first gets the vertical sync width from
 * GetVSyncLines, which matches the width against common aspect ratios of the height. It then
 * estimates the line period, derives blanking, sync and porches, and cuts the pixel clock to 250
 * kHz steps. The standard path ends with a check on the porch layout, while the reduced path
 * always succeeds. On success the results go into the given VidParamTiming after ClearData; a null
 * target still gets the boolean result.
 */
using System;

namespace EdidParser
{
    public class VidParamCvt
    {
        /* Declaration of constant values*/
        static uint msc_uiClockStep = 25;
        /// <summary>
        /// Fixed total horizontal blank of the reduced path in pixels; the shared code later splits
        /// it into an 80-pixel back porch, the 32-pixel sync and a 48-pixel front porch.
        /// </summary>
        static uint msc_uiRbHBlank = 160;
        static uint msc_uiRbHSync = 32;
        /// <summary>
        /// Minimum reduced-path vertical blank in microseconds; times 1000 it is compared with
        /// frame periods held in nanoseconds.
        /// </summary>
        static uint msc_uiRbMinVBlank = 460;
        static uint msc_uiRbVFPorch = 3;
        /// <summary>
        /// Minimum vertical back porch in lines, added to the sync width by both paths as a lower
        /// bound.
        /// </summary>
        static uint msc_uiRbMinVBPorch = 6;
        static uint msc_uiMinVPorch = 3;
        /// <summary>
        /// Minimum standard-path vertical sync plus back porch in microseconds.
        /// </summary>
        static uint msc_uiMinVSyncBp = 550;
        /// <summary>
        /// Character-cell width in pixels; active width, margins and sync are kept multiples of it,
        /// and horizontal blanking multiples of twice it.
        /// </summary>
        static uint msc_uiCellGranRnd = 8;
        static uint msc_uiMarginPer = 18;
        /// <summary>
        /// Horizontal sync width in tenths of a percent of the total line (80 means 8%).
        /// </summary>
        static uint msc_uiHSyncPer = 80;
        /// <summary>
        /// Gradient and offset of the standard path's duty-cycle line, combined as (30 * 1,000,000
        /// - 300 * linePeriodNs) / 1000 into thousandths of a percent.
        /// </summary>
        static uint msc_uiMp = 300;
        static uint msc_uiCp = 30;

        /// <summary>
        /// Get video parameters from Coordinated Video Timing equations.
        /// </summary>
        /// <param name="uiHActive"> Horizontal active period in pixels.</param>
        /// <param name="uiVActive"> Vertical active period in lines.</param>
        /// <param name="uiVRateInHz"> Vertical refresh rate in Hz.</param>
        /// <param name="bReducedTimings"> Indicates whether to compute timing using standard or reduced blanking.</param>
        /// <param name="poVidParam"> The video parameters of requested mode.</param>
        /// <returns> True if video parameters are calculated successfully, false otherwise.</returns>
        public static bool GetVidParam(uint uiHActive, uint uiVActive, uint uiVRateInHz, bool bReducedTimings, VidParamTiming poVidParam)
        {
            bool bResult = false;
            uint uiRefreshRateTmp = uiVRateInHz;
            uint uiHActiveTmp = uiHActive;
            uint uiVActiveTmp = uiVActive;

            // Width is brought to whole 8-pixel cells before any sums, but the timing written out
            // still reports the caller's uiHActive.
            uiHActiveTmp = Utils.SolvitraTools_RoundedDivision(uiHActiveTmp, msc_uiCellGranRnd) * msc_uiCellGranRnd;

            bool altFormat = false;
            if (altFormat)
            {
                uiVActiveTmp = Utils.SolvitraTools_RoundedDownDivision(uiVActiveTmp, 2);
                uiRefreshRateTmp = uiVRateInHz * 2;
            }

            uint uiInterlaced;
            // Sync width comes from the caller's unrounded sizes, e.g. 1920x1080 gives 5 lines and
            // 1366x768 gives 10.
            uint uiVSyncLines = GetVSyncLines(uiHActive, uiVActive);
            if (altFormat)
            {
                uiInterlaced = 5;
            }
            else
            {
                uiInterlaced = 0;
            }

            bool bMargins = false;
            uint uiTopMarginInLines;
            uint uiBottomMarginInLines;
            uint uiLeftMarginInPixels = 0;
            uint uiRightMarginInPixels = 0;


            if (bMargins)
            {
                uiTopMarginInLines = Utils.SolvitraTools_RoundedDownDivision(msc_uiMarginPer * uiVActiveTmp, 1000);
                uiBottomMarginInLines = uiTopMarginInLines;
            }
            else
            {
                uiTopMarginInLines = 0;
                uiBottomMarginInLines = 0;
            }

            if (bMargins)
            {
                uiLeftMarginInPixels = Utils.SolvitraTools_RoundedDownDivision(uiHActiveTmp * msc_uiMarginPer, 1000 * msc_uiCellGranRnd) * msc_uiCellGranRnd;
                uiRightMarginInPixels = uiLeftMarginInPixels;
            }

            uint uiHSyncInPixels = 0;
            uint uiVertRate = 0;
            uint uiTotalPixels = 0;
            uint uiPixelClockIn10KHz = 0;
            uint uiVerticalFrequency = 0;
            uint uiVsyncAndBpLines = 0;
            uint uiHTotalPixels = 0;
            uint uiH2FBackPorch = 0;

            uint uiHBPorchInPixels;
            uint uiVBPorchInLines;
            uint uiHRateInKHz;
            uint uiVFPorchInLines;
            uint uiHFPorchInPixels;
            uint uiVBackPorchInLines;
            bool bVPolarityPositive;
            bool bHPolarityPositive;


            if (bReducedTimings)
            {

                // Frame period in ns less the 460 µs minimum blank: about 16,666,667 - 460,000 =
                // 16,206,667 at 60 Hz.
                uint uiFrequencyTemp = Utils.SolvitraTools_RoundedDivision(1000000000, uiRefreshRateTmp) - msc_uiRbMinVBlank * 1000;
                uiVerticalFrequency = uiVActiveTmp + uiTopMarginInLines + uiBottomMarginInLines;
                // Despite its name uiVertRate holds the estimated line period in ns here:
                // 16,206,667 over 1080 lines is about 15,006.
                uiVertRate = Utils.SolvitraTools_RoundedDivision(uiFrequencyTemp, uiVerticalFrequency);

                uint uiTemp = Utils.SolvitraTools_RoundedDownDivision(msc_uiRbMinVBlank * 1000, uiVertRate) + 1;
                uint uiVsyncAndBpOption1 = msc_uiRbVFPorch + uiVSyncLines + msc_uiRbMinVBPorch;
                // The blank must also fit front porch, sync and minimum back porch (3 + 5 + 6 = 14
                // for 1080p), so the larger count wins; 460,000 / 15,006 ≈ 30.7 gives about 31.
                uint uiVsyncAndBpLinesValue = Math.Max(uiVsyncAndBpOption1, uiTemp);

                // Despite the name this is the vertical total in lines, 31 + 1080 = 1111 in the
                // example; the horizontal total is active plus the fixed blank, 2080.
                uiTotalPixels = uiVsyncAndBpLinesValue + uiVActiveTmp + uiTopMarginInLines + uiBottomMarginInLines + uiInterlaced;
                uiHTotalPixels = uiHActiveTmp + uiLeftMarginInPixels + uiRightMarginInPixels + msc_uiRbHBlank;
                // Pixel clock in 10 kHz units: 60 * 1111 * 2080 = 138,652,800 Hz, /10000 ≈ 13,865,
                // then cut to a multiple of 25. The product must fit in a uint.
                uiPixelClockIn10KHz = Utils.SolvitraTools_RoundedDownDivision(Utils.SolvitraTools_RoundedDivision(uiRefreshRateTmp * uiTotalPixels * uiHTotalPixels, 10000), msc_uiClockStep) * msc_uiClockStep;
                uiHRateInKHz = Utils.SolvitraTools_RoundedDivision(10 * uiPixelClockIn10KHz, uiHTotalPixels);

                // The whole horizontal blank is parked in uiHBPorchInPixels and the whole vertical
                // blank in uiVBPorchInLines; the shared code after the branch splits them into
                // porches and sync.
                uiHBPorchInPixels = msc_uiRbHBlank;
                uiVBPorchInLines = uiVsyncAndBpLinesValue;
                uiHSyncInPixels = msc_uiRbHSync;
                uiVFPorchInLines = msc_uiRbVFPorch;
                bVPolarityPositive = false;
                bHPolarityPositive = true;
                // The reported vertical rate is the caller's request, not one recomputed from the
                // cut clock.
                uiVertRate = uiVRateInHz;
            }
            else
            {
                // Frame period in ns less the 550 µs minimum sync plus back porch; about
                // 16,116,667 at 60 Hz.
                uiVsyncAndBpLines = Utils.SolvitraTools_RoundedDownDivision(1000000000, uiRefreshRateTmp) - msc_uiMinVSyncBp * 1000;
                uiVerticalFrequency = uiVActiveTmp + (2 * uiTopMarginInLines) + msc_uiRbVFPorch + uiInterlaced;
                // Line period estimate in ns over active plus 3 front-porch lines: 16,116,667 /
                // 1083 ≈ 14,882.
                uiVertRate = Utils.SolvitraTools_RoundedDivision(uiVsyncAndBpLines, uiVerticalFrequency);

                uint uiTemp = Utils.SolvitraTools_RoundedDownDivision(msc_uiMinVSyncBp * 1000, uiVertRate) + 1;
                uint uiTemp1 = uiVSyncLines + msc_uiRbMinVBPorch;
                // Sync plus back porch covering 550 µs, plus one: 550,000 / 14,882 ≈ 37, against a
                // floor of 5 + 6 = 11.
                uiVsyncAndBpLines = Math.Max(uiTemp, uiTemp1);

                // Vertical total in lines: 1080 + 37 + 3 = 1120.
                uiTotalPixels = uiVActiveTmp + uiTopMarginInLines + uiBottomMarginInLines + uiVsyncAndBpLines + msc_uiMinVPorch + uiInterlaced;

                uint uiTemp2 = uiHActiveTmp + uiLeftMarginInPixels + uiRightMarginInPixels;
                // Ideal blanking duty cycle in thousandths of a percent: (30,000,000 - 300 *
                // 14,882) / 1000 = 25,535, kept at no less than 20%.
                uint uiTemp3 = ((msc_uiCp * 1000000) - (msc_uiMp * uiVertRate)) / 1000;
                uiTemp3 = Math.Max(uiTemp3, 20000);
                uint uiTemp4 = uiTemp2 * uiTemp3;
                uint uiTemp5 = (100000 - uiTemp3) * 2 * msc_uiCellGranRnd;
                // Blank is a multiple of 16 so it halves into whole cells: 1920 * 25,535 / (74,465
                // * 16) ≈ 41.1, giving 41 * 16 = 656 and a total of 2576.
                uiHBPorchInPixels = (Utils.SolvitraTools_RoundedDownDivision(uiTemp4, uiTemp5) * (2 * msc_uiCellGranRnd));
                uiHTotalPixels = uiTemp2 + uiHBPorchInPixels;
                uint HTotalPixelsTemp = 0;
                // When the caller's width is not a multiple of 8, only the clock below uses a
                // total one cell wider.
                if ((uiHActive % msc_uiCellGranRnd) == 0)
                {
                    HTotalPixelsTemp = uiHTotalPixels;
                }
                else
                {
                    HTotalPixelsTemp = (uiHTotalPixels + msc_uiCellGranRnd);
                }

                // Sync is 8% of the total cut down to whole cells: 80 * 2576 / 1000 = 206, then
                // 200.
                uiHSyncInPixels = Utils.SolvitraTools_RoundedDownDivision(Utils.SolvitraTools_RoundedDownDivision(msc_uiHSyncPer * uiHTotalPixels, 1000), msc_uiCellGranRnd) * msc_uiCellGranRnd;

                // Pixel clock in 10 kHz units, total over line period: 257,600,000 / 14,882 ≈
                // 17,309, cut to 17,300 (173 MHz).
                uiTemp5 = Utils.SolvitraTools_RoundedDownDivision(Utils.SolvitraTools_RoundedDownDivision(100000 * HTotalPixelsTemp, uiVertRate), msc_uiClockStep);
                uiPixelClockIn10KHz = uiTemp5 * msc_uiClockStep;
                // Line rate is held in 10 Hz units here (≈ 6716) so the refresh rate can be
                // recovered as 67,160 / 1120 ≈ 60; only afterwards is it divided by 100 into kHz.
                uiHRateInKHz = Utils.SolvitraTools_RoundedDivision(1000 * uiPixelClockIn10KHz, uiHTotalPixels);
                uiVertRate = Utils.SolvitraTools_RoundedDivision(10 * uiHRateInKHz, uiTotalPixels);
                uiVertRate = Utils.SolvitraTools_RoundedDivision(uiVertRate, 1);
                uiHRateInKHz = (uiHRateInKHz / 100);
                uiVBPorchInLines = uiVsyncAndBpLines + msc_uiRbVFPorch;
                uiVFPorchInLines = msc_uiRbVFPorch;
                bVPolarityPositive = true;
                bHPolarityPositive = false;
            }

            // Back porch takes half the horizontal blank and the front porch what is left after
            // sync: 656 gives 328, 200 and 128; the reduced 160 gives 80, 32 and 48.
            uiH2FBackPorch = uiHBPorchInPixels / 2;

            uiHFPorchInPixels = uiHBPorchInPixels - uiH2FBackPorch - uiHSyncInPixels;
            // Vertical back porch is the blank minus front porch and sync: 40 - 3 - 5 = 32 for
            // standard 1080p60, 31 - 3 - 5 = 23 for the reduced example.
            uiVBackPorchInLines = uiVBPorchInLines - uiVFPorchInLines - uiVSyncLines;

            if (bReducedTimings == false)
            {

                uint uiTemp0 = (uiTotalPixels);
                uint uiTemp1 = (uiH2FBackPorch + uiHSyncInPixels);
                uint uiTemp2 = (uiHTotalPixels - uiTemp1);
                uint uiTemp3 = (uiHTotalPixels - uiH2FBackPorch);
                uint uiTemp4 = (uiTemp0 - uiVsyncAndBpLines);
                uint uiTemp5 = (uiTemp0 - uiVBackPorchInLines);

                // Active plus front porch must end before sync ends on both axes and cover the
                // requested size: 2048 < 2248 and 1083 < 1088, with 2048 ≥ 1920 and 1083 ≥ 1080.
                if (uiTemp2 < uiTemp3 && uiTemp4 < uiTemp5)
                    if (uiTemp2 >= uiHActive && uiTemp4 >= uiVActive)
                    {
                        bResult = true;
                    }
            }
            else
            {
                bResult = true;
            }

            if (bResult == true && poVidParam != null)
            {
                poVidParam.ClearData();

                poVidParam.SetHorizontalRateInKiloHz(uiHRateInKHz);
                poVidParam.SetPixelClockInKiloHz(10 * uiPixelClockIn10KHz);
                poVidParam.SetVerticalRateInHz(uiVertRate);
                poVidParam.SetHorizontalFrontPorch(uiHFPorchInPixels);
                poVidParam.SetHorizontalSync(uiHSyncInPixels);
                // The back porch written is the half-blank value, not uiHBPorchInPixels, which
                // held the whole blank.
                poVidParam.SetHorizontalBackPorch(uiH2FBackPorch);
                poVidParam.SetHorizontalActive(uiHActive);
                poVidParam.SetVerticalFrontPorch(uiVFPorchInLines);
                poVidParam.SetVerticalSync(uiVSyncLines);
                poVidParam.SetVerticalBackPorch(uiVBackPorchInLines);
                poVidParam.SetVerticalActive(uiVActive);
                poVidParam.SetVerticalPolarityPositive(bVPolarityPositive);
                poVidParam.SetHorizontalPolarityPositive(bHPolarityPositive);
                poVidParam.SetInterlaced(false);

                if (bReducedTimings)
                {
                    poVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_CVT_RB);
                }
                else
                {
                    poVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_CVT);
                }
            }

            return bResult;
        }
        /// <summary>
        /// Picks sync lines by testing whether uiWidth equals the width uiHeight implies for 4:3,
        /// 16:9, 16:10, 5:4 and 15:9, cut down to whole 8-pixel cells; the first match wins, other
        /// shapes get 10, and zero height gets 0.
        /// </summary>
        private static uint GetVSyncLines(uint uiWidth, uint uiHeight)
        {
            uint uiLineNumberProposed = 0;

            if (uiHeight != 0)
            {

                // E.g. 1024x768: 768 * 4 / 3 = 1024, already whole cells, so 4 lines.
                if (uiWidth == (msc_uiCellGranRnd * ((uiHeight * 4 / 3) / msc_uiCellGranRnd)))
                {

                    uiLineNumberProposed = 4;
                }

                else if (uiWidth == (msc_uiCellGranRnd * ((uiHeight * 16 / 9) / msc_uiCellGranRnd)))
                {

                    uiLineNumberProposed = 5;
                }

                else if (uiWidth == (msc_uiCellGranRnd * ((uiHeight * 16 / 10) / msc_uiCellGranRnd)))
                {

                    // E.g. 1920x1200 fails 4:3 (1600) and 16:9 (2128) but matches 16:10 exactly,
                    // giving 6.
                    uiLineNumberProposed = 6;
                }

                else if (uiWidth == (msc_uiCellGranRnd * ((uiHeight * 5 / 4) / msc_uiCellGranRnd)))
                {

                    uiLineNumberProposed = 7;
                }

                else if (uiWidth == (msc_uiCellGranRnd * ((uiHeight * 15 / 9) / msc_uiCellGranRnd)))
                {

                    uiLineNumberProposed = 7;
                }

                else
                {

                    // E.g. 1366x768 lands here: 16:9 yields 1365, cut to 1360, and no other ratio
                    // matches.
                    uiLineNumberProposed = 10;
                }
            }

            return uiLineNumberProposed;
        }
    }
}
