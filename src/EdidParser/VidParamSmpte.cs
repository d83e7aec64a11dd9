/*
 * Holds a fixed list of ten 2048x1080 timings at frame rates from 23 to 60 Hz and looks them up by
 * position among the entries that pass optional width, height and rate filters. A matching entry
 * is copied field by field into a caller-supplied VidParamTiming. That target is cleared first and
 * given the entry's counts and pixel clock. Its horizontal rate is then computed from those
 * values, and its sync polarities, interlace flag and SMPTE family tag are set.
 */
namespace EdidParser
{
    public class VidParamSmpte
    {
        /// <summary>
        /// One table row: counts in pixels or lines, vertical rate in whole hertz, pixel clock in
        /// kilohertz, and EVidParamAttribute bits in flAttributes.
        /// </summary>
        public struct SSmpteVidParam
        {

            public uint uiIndex;
            public uint uiHActive, uiVActive;
            public uint uiVRate_Hz, uiPixClock_kHz;
            public uint uiHFPorch, uiHSync, uiHBPorch;
            public uint uiVFPorch, uiVSync, uiVBPorch;
            public uint flAttributes;

            public SSmpteVidParam(uint uiIndex, uint uiHActive, uint uiVActive, uint uiVRate_Hz, uint uiPixClock_kHz, uint uiHFPorch, uint uiHSync, uint uiHBPorch, uint uiVFPorch, uint uiVSync, uint uiVBPorch, uint flAttributes)
            {
                this.uiIndex = uiIndex;
                this.uiHActive = uiHActive;
                this.uiVActive = uiVActive;
                this.uiVRate_Hz = uiVRate_Hz;
                this.uiPixClock_kHz = uiPixClock_kHz;
                this.uiHFPorch = uiHFPorch;
                this.uiHSync = uiHSync;
                this.uiHBPorch = uiHBPorch;
                this.uiVFPorch = uiVFPorch;
                this.uiVSync = uiVSync;
                this.uiVBPorch = uiVBPorch;
                this.flAttributes = flAttributes;
            }
        }

        /// <summary>
        /// Rows are searched in array order, so this order defines what each index passed to
        /// GetVidParam refers to; the uiIndex value stored in a row is not read by the lookup.
        /// Every row sets both positive-sync bits and none sets the interlaced bit.
        /// </summary>
        public static SSmpteVidParam[] g_aoSmpteTable = {
    /*UiIdx,UiHAct    UiVAct   UiVRate_Hz   UiPixClock_kHz   UiHFP UiHSync UiHBP  UiVFP UiVSync UiVBP  FlAttr*/
new SSmpteVidParam(1, 2048,    1080,    60,          148500,         24  , 44  , 84   ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(2, 2048,    1080,    59,          148350,         24  , 44  , 84   ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(3, 2048,    1080,    50,          148500,         24  , 44  , 524  ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(4, 2048,    1080,    48,          148500,         24  , 44  , 634  ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(5, 2048,    1080,    47,          148350,         24  , 44  , 634  ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(6, 2048,    1080,    30,           74250,         24  , 44  , 84   ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(7, 2048,    1080,    29,           74175,         24  , 44  , 84   ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(8, 2048,    1080,    25,           74250,         24  , 44  , 524  ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(9, 2048,    1080,    24,           74250,         24  , 44  , 634  ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)),
new SSmpteVidParam(10, 2048,   1080,    23,           74175,         24  , 44  , 634  ,4   ,5   ,36 , (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK | VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)), 
 }; /*UiIdx,UiHAct    UiVAct   UiVRate_Hz   UiPixClock_kHz  UiHFP UiHSync UiHBP  UiVFP UiVSync UiVBP  FlAttr*/

        /// <summary>
        /// Returns whether a match exists at position uiIndex, counting from 0, among rows passing
        /// every nonzero filter, and fills poVidParam from that row when it is not null. A filter
        /// of 0 matches anything. For example, width 2048, height 1080 and rate 50 match only the
        /// third row, so index 0 returns true and index 1 false. With all filters at 0, indexes 0
        /// to 9 reach the ten rows in order and 10 returns false.
        /// </summary>
        public static bool GetVidParam(uint uiIndex, VidParamTiming poVidParam, uint uiHActive = 0, uint uiVActive = 0, uint uiVRateInHz = 0)
        {
            uint i, uiLastIdx = ((uint)g_aoSmpteTable.Length);
            bool bFound = false;
            uint uiCurrentIdx = 0;
            SSmpteVidParam stVidParam;

            // The condition tests bFound, so the loop ends right after the matching row instead of
            // scanning the rest.
            for (i = 0; (!bFound) && (i < uiLastIdx); i++)
            {
                stVidParam = g_aoSmpteTable[i];
                if ((uiHActive != 0) && (uiHActive != stVidParam.uiHActive))
                {
                    continue;
                }
                if ((uiVActive != 0) && (uiVActive != stVidParam.uiVActive))
                {
                    continue;
                }
                if ((uiVRateInHz != 0) && (uiVRateInHz != stVidParam.uiVRate_Hz))
                {
                    continue;
                }
                // uiCurrentIdx counts only rows that survived the filters, so uiIndex is a
                // position in the filtered list, not in the table.
                if (uiCurrentIdx == uiIndex)
                {
                    bFound = true;
                    // With a null target the call only reports whether the indexed match exists.
                    if (poVidParam != null)
                    {
                        ConvertVidParam(ref stVidParam, poVidParam);
                    }
                }
                uiCurrentIdx++;
            }
            return (bFound);
        }

        static void ConvertVidParam(ref SSmpteVidParam roSmpteVidParam,
                                   VidParamTiming roVidParam)
        {

            // Clearing first puts every field this method does not set into the cleared state
            // rather than leaving values from an earlier timing in the target.
            roVidParam.ClearData();

            roVidParam.SetHorizontalActive(roSmpteVidParam.uiHActive);
            roVidParam.SetHorizontalFrontPorch(roSmpteVidParam.uiHFPorch);
            roVidParam.SetHorizontalSync(roSmpteVidParam.uiHSync);
            roVidParam.SetHorizontalBackPorch(roSmpteVidParam.uiHBPorch);

            roVidParam.SetVerticalActive(roSmpteVidParam.uiVActive);
            roVidParam.SetVerticalFrontPorch(roSmpteVidParam.uiVFPorch);
            roVidParam.SetVerticalSync(roSmpteVidParam.uiVSync);
            roVidParam.SetVerticalBackPorch(roSmpteVidParam.uiVBPorch);

            roVidParam.SetPixelClockInKiloHz(roSmpteVidParam.uiPixClock_kHz);
            roVidParam.SetVerticalRateInHz(roSmpteVidParam.uiVRate_Hz);
            // Has to come after the horizontal counts and pixel clock are set, because it divides
            // the pixel clock in hertz by the horizontal total. For the first row with no
            // overscan, 148,500 kHz over 2048+24+44+84 = 2200 pixels gives 67,500 Hz.
            roVidParam.SetHorizontalRateInHz(roVidParam.ComputeHorizontalRateInHz());

            bool bAttr;
            // Each flag is true only when all bits of its mask are present in flAttributes.
            bAttr = ((roSmpteVidParam.flAttributes & (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK)) == (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK));
            roVidParam.SetHorizontalPolarityPositive(bAttr);
            bAttr = ((roSmpteVidParam.flAttributes & (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK)) == (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK));
            roVidParam.SetVerticalPolarityPositive(bAttr);
            bAttr = ((roSmpteVidParam.flAttributes & (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_INTERLACED_MASK)) == (uint)(VidParamTiming.EVidParamAttribute.VIDPARAM_ATTRIB_INTERLACED_MASK));
            roVidParam.SetInterlaced(bAttr);

            // FindVideoFamilyType reads this tag back from the filled object to report the family.
            roVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_SMPTE);
        }
    }
}
