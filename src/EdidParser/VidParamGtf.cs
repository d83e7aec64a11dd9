/*
 * Computes GTF display timings for a requested width, height and refresh rate using integer
 * arithmetic in scaled units: line period in tens of nanoseconds, vertical totals and rates in
 * tenths, duty cycle in hundredths of a percent. GetVidParam estimates the line period from the
 * frame period less the minimum sync plus back porch and corrects it against the resulting
 * vertical total. It then derives horizontal blanking from the ideal duty cycle and splits it into
 * a back porch and a sync of 8% of the total. A final porch-layout check decides success; only
 * then is the given VidParamTiming cleared and filled, and a null target still gets the result.
 */
namespace EdidParser
{
    public class VidParamGtf
    {
        /* Declaration of constant values */
        enum EDefaultCoefficient
        {
            GTF_MARGIN_PERCENTAGE = 18,
            GTF_CELL_GRANULARITY = 8,
            GTF_MIN_FRONT_PORCH = 1,
            GTF_VSYNC_WIDTH = 3,
            GTF_HSYNC_WIDTH_PERCENTAGE = 80,
            GTF_MIN_VSYNC_PLUS_BACK_PORCH = 550,
            GTF_M_GRADIENT = 3000,
            GTF_C_OFFSET = 300,
            GTF_K_SCALING_FACTOR = 128,
            GTF_J_SCALING_FACTOR_WEIGHT = 200
        };

        /// <summary>
        /// Calculate video parameters from Generalized Timing Formula.
        /// </summary>
        /// <param name="uiHActive"> Horizontal active period in pixels.</param>
        /// <param name="uiVActive"> Vertical active period in lines.</param>
        /// <param name="uiVRateInHz"> Vertical refresh rate in Hz.</param>
        /// <param name="poVidParam"> The video parameters of requested mode.</param>
        /// <returns> True if video parameters are calculated successfully, false otherwise.</returns>
        public static bool GetVidParam(uint uiHActive, uint uiVActive, uint uiVRateInHz, VidParamTiming poVidParam)
        {
            bool bResult = false;
            uint uiVertRateInHz = uiVRateInHz;
            uint uiActiveHRes = uiHActive;
            uint uiActiveVRes = uiVActive;

            // Width is rounded to whole 8-pixel cells for the calculation; any gap between that
            // and uiHActive ends up in the reported front porch.
            uiActiveHRes = Utils.SolvitraTools_RoundedDivision(uiActiveHRes, (int)EDefaultCoefficient.GTF_CELL_GRANULARITY) * (int)EDefaultCoefficient.GTF_CELL_GRANULARITY;

            bool altFormat = false;
            if (altFormat)
            {
                uiActiveVRes = Utils.SolvitraTools_RoundedDivision(uiActiveVRes, 2);
                uiVertRateInHz = uiVRateInHz * 2;
            }

            uint uiInterlaced;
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
            if (bMargins)
            {
                uiBottomMarginInLines = Utils.SolvitraTools_RoundedDivision((int)EDefaultCoefficient.GTF_MARGIN_PERCENTAGE * uiActiveVRes, 1000);
                uiTopMarginInLines = Utils.SolvitraTools_RoundedDivision((int)EDefaultCoefficient.GTF_MARGIN_PERCENTAGE * uiActiveVRes, 1000);
            }
            else
            {
                uiTopMarginInLines = 0;
                uiBottomMarginInLines = 0;
            }

            uint uiLeftMarginInPixels = 0;
            uint uiRightMarginInPixels = 0;
            if (bMargins)
            {
                uiRightMarginInPixels = Utils.SolvitraTools_RoundedDivision((uiActiveHRes * (uint)EDefaultCoefficient.GTF_MARGIN_PERCENTAGE), 1000 * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY) * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY;
                uiLeftMarginInPixels = Utils.SolvitraTools_RoundedDivision((uiActiveHRes * (uint)EDefaultCoefficient.GTF_MARGIN_PERCENTAGE), 1000 * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY) * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY;
            }

            /* Estimate the horizontal period */
            uint uiTmp0 = Utils.SolvitraTools_RoundedDivision(1000000000, uiVertRateInHz) - ((uint)EDefaultCoefficient.GTF_MIN_VSYNC_PLUS_BACK_PORCH * 1000);
            // The frame period above is in ns less 550 µs, about 16,116,667 at 60 Hz; this total
            // is in tenths of a line, active plus one front-porch line, 10,810 for 1080 lines.
            uint uiVertTotalTmp = (uiActiveVRes + (2 * uiTopMarginInLines) + (uint)EDefaultCoefficient.GTF_MIN_FRONT_PORCH) * 10 + uiInterlaced;
            // Estimated line period in tens of ns: 16,116,667 / 10,810 ≈ 1491, about 14.91 µs.
            uint uiTmp1 = Utils.SolvitraTools_RoundedDivision(uiTmp0, uiVertTotalTmp);

            // Sync plus back porch lines covering 550 µs: 55,000 / 1491 ≈ 37; less the fixed
            // 3-line sync this leaves a back porch of 34.
            uint uiVSyncBPorchInLines = Utils.SolvitraTools_RoundedDivision((uint)EDefaultCoefficient.GTF_MIN_VSYNC_PLUS_BACK_PORCH * 100, uiTmp1);
            uint uiVerticalBackPorch = uiVSyncBPorchInLines - (uint)EDefaultCoefficient.GTF_VSYNC_WIDTH;

            // Vertical total in tenths of a line: (1080 + 37 + 1) * 10 = 11,180.
            uint uiVertTotal = (uiActiveVRes + uiTopMarginInLines + uiBottomMarginInLines + uiVSyncBPorchInLines + (uint)EDefaultCoefficient.GTF_MIN_FRONT_PORCH) * 10 + uiInterlaced;
            uiTmp0 = Utils.SolvitraTools_RoundedDivision(uiTmp1 * uiVertTotal, 10);
            // Field rate in tenths of Hz from a frame of 1491 * 11,180 / 10 ≈ 1,666,938 tens of
            // ns, about 600; the line period is then scaled by field rate over target, and 600 /
            // 600 leaves 1491.
            uint uiFieldRate = Utils.SolvitraTools_RoundedDivision(1000000000, uiTmp0);
            uint uiHPeriod = Utils.SolvitraTools_RoundedDivision(uiTmp1 * uiFieldRate, uiVertRateInHz * 10);
            uiTmp0 = Utils.SolvitraTools_RoundedDivision(uiHPeriod * uiVertTotal, 10);
            uiVertRateInHz = Utils.SolvitraTools_RoundedDivision(1000000000, uiTmp0);

            uint uiTotalActiveHRes = uiActiveHRes + uiLeftMarginInPixels + uiRightMarginInPixels;

            /* Estimate the ideal duty cycle*/
            uint uiIdealDutyCycle = (uint)EDefaultCoefficient.GTF_C_OFFSET * 10 - Utils.SolvitraTools_RoundedDivision((uint)EDefaultCoefficient.GTF_M_GRADIENT * uiHPeriod, 10000);
            // uiIdealDutyCycle is in hundredths of a percent: 3000 - 3000 * 1491 / 10000 ≈ 2553,
            // i.e. 25.53%.
            uint uiTemp0 = uiTotalActiveHRes * uiIdealDutyCycle;
            uint uiTemp1 = (10000 - uiIdealDutyCycle) * 2 * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY;

            /* Estimate the horizontal blanking */
            uint uiHBlankInPixels = Utils.SolvitraTools_RoundedDivision(uiTemp0, uiTemp1) * 2 * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY;
            // The blank above is a multiple of 16: 1920 * 2553 / (7447 * 16) ≈ 41.1, so 656 pixels
            // and a total of 2576.
            uint uiTotalHTotalPixel = uiTotalActiveHRes + uiHBlankInPixels;
            // Back porch is half the blank in whole cells: 328.
            uint uiHBackPorchInPixels = Utils.SolvitraTools_RoundedDivision(uiHBlankInPixels / 2, (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY) * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY;

            /* Estimate the horizontal sync*/
            uiTemp0 = Utils.SolvitraTools_RoundedDivision((uint)EDefaultCoefficient.GTF_HSYNC_WIDTH_PERCENTAGE * uiTotalHTotalPixel, 1000);
            // Sync is 8% of the total cut down to whole cells: 206 becomes 200.
            uint uiHSyncInPixels = uiTemp0 / (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY * (uint)EDefaultCoefficient.GTF_CELL_GRANULARITY;
            uint uiHSyncAndBackPorch = uiHBackPorchInPixels + uiHSyncInPixels;
            // Line rate in Hz from the period in tens of ns: 100,000,000 / 1491 ≈ 67,069, stored
            // as 67 kHz.
            uint uiHFrequency = Utils.SolvitraTools_RoundedDivision(100000000, uiHPeriod);
            // Pixel clock in kHz, not cut to a step: 2576 * 100,000 / 1491 ≈ 172,770. The product
            // fits in a uint only for totals up to 42,949 pixels.
            uint uiPixelClockInKHz = Utils.SolvitraTools_RoundedDivision(uiTotalHTotalPixel * 100000, uiHPeriod);
            uint uiResultVRateInHz;
            if (altFormat)
            {
                uiResultVRateInHz = Utils.SolvitraTools_RoundedDivision(uiVertRateInHz, 20);
            }
            else
            {
                uiResultVRateInHz = Utils.SolvitraTools_RoundedDivision(uiVertRateInHz, 10);
            }

            /* Calculate the result */
            uint uiHActiveAndFrontPorch = uiTotalHTotalPixel - uiHSyncAndBackPorch;
            // Active plus front porch is 2576 - 528 = 2048 and active plus front porch plus sync
            // 2248; vertically 1118 - 37 = 1081 and 1118 - 34 = 1084.
            uint uiHActiveFrontPorchAndSync = uiTotalHTotalPixel - uiHBackPorchInPixels;
            uint uiTotalVLines = Utils.SolvitraTools_RoundedDivision(uiVertTotal, 10);
            uint uiVActiveAndFrontPorch = uiTotalVLines - uiVSyncBPorchInLines;
            uint uiVActiveFrontPorchAndSync = uiTotalVLines - uiVerticalBackPorch;

            // Parameters are written only when this consistency check passes.
            if ((uiHActiveAndFrontPorch < uiHActiveFrontPorchAndSync) &&
                (uiVActiveAndFrontPorch < uiVActiveFrontPorchAndSync) &&
                (uiHActiveAndFrontPorch >= uiHActive) &&
                (uiVActiveAndFrontPorch >= uiVActive))
            {
                bResult = true;
            }
            else
            {
                bResult = false;
            }

            if (bResult == true && poVidParam != null)
            {
                poVidParam.ClearData();

                poVidParam.SetHorizontalActive(uiHActive);
                poVidParam.SetVerticalActive(uiVActive);
                poVidParam.SetVerticalRateInHz(uiResultVRateInHz);
                poVidParam.SetHorizontalRateInKiloHz(uiHFrequency / 1000);
                poVidParam.SetPixelClockInKiloHz(uiPixelClockInKHz);
                // Front porches are what is left past the caller's size: 2048 - 1920 = 128 pixels
                // and 1081 - 1080 = 1 line.
                poVidParam.SetHorizontalFrontPorch(uiHActiveAndFrontPorch - uiHActive);
                poVidParam.SetHorizontalSync(uiHSyncInPixels);
                poVidParam.SetHorizontalBackPorch(uiHBackPorchInPixels);
                poVidParam.SetVerticalFrontPorch(uiVActiveAndFrontPorch - uiVActive);
                // Sync is the same fixed 3 lines that were subtracted when deriving the back
                // porch.
                poVidParam.SetVerticalSync(3);
                poVidParam.SetVerticalBackPorch(uiVerticalBackPorch);
                // Every GTF timing here gets positive vertical and negative horizontal sync and is
                // never interlaced.
                poVidParam.SetVerticalPolarityPositive(true);
                poVidParam.SetHorizontalPolarityPositive(false);
                poVidParam.SetInterlaced(false);

                poVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_GTF);
            }
            return bResult;
        }
    }
}
