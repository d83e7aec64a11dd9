/*
 * Holds a fixed table of display timing modes and looks them up by position. GetVidParam scans the
 * table in order, keeps rows whose width, height and refresh rate match the non-zero filters and
 * whose reduced-blanking flag suits the requested list type, and stops at the uiIndex-th such row,
 * counting from zero. ConvertVidParam then copies that row into a VidParamTiming, decoding
 * flAttributes bits into sync polarities, interlace and the DMT or DMT_RB family. Callers can list
 * matching modes by raising uiIndex until the call returns false; a null target only tests whether
 * that index exists.
 */
using System.Collections.Generic;
namespace EdidParser
{
    public class VidParamDmt
    {
        /// <summary>
        /// One table row of plain unsigned values; nothing is derived or checked when a row is
        /// built.
        /// </summary>
        public struct SDmtVidParam
        {
            /// <summary>
            /// Arguments map to fields in declaration order, which is also the column order of the
            /// table rows.
            /// </summary>
            public SDmtVidParam(uint uiHActive, uint uiVActive, uint uiVRate_Hz, uint uiPixClock_kHz,
                uint uiHFPorch, uint uiHSync, uint uiHBPorch, uint uiVFPorch, uint uiVSync, uint uiVBPorch,
                uint flAttributes)
            {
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

            public uint uiHActive;
            public uint uiVActive;
            /// <summary>
            /// Refresh rate in whole Hz, used both as a lookup filter and as the stored vertical
            /// rate.
            /// </summary>
            public uint uiVRate_Hz;
            public uint uiPixClock_kHz;	// Pixel clock in kHz
            public uint uiHFPorch;
            public uint uiHSync;
            public uint uiHBPorch;
            public uint uiVFPorch;
            public uint uiVSync;
            public uint uiVBPorch;
            /// <summary>
            /// Bits read by this class: 0 interlaced, 2 positive horizontal sync, 3 positive
            /// vertical sync, 7 reduced blanking. So 12 means both syncs positive, 8 vertical only,
            /// 0 both negative, 132 reduced blanking with positive horizontal sync, 140 reduced
            /// blanking with both positive.
            /// </summary>
            public uint flAttributes;	// Horizontal and vertical sync polarities, interlaced, double rate, continuous frequency display.	
        };

        /// <summary>
        /// Selects which rows GetVidParam counts; a row counts as reduced-blanking when bit 7 of
        /// flAttributes is set. LIST_INVALID and LIST_FORCE_32_BITS pass no row, so lookups with
        /// them return false.
        /// </summary>
        public enum EModeListType
        {
            LIST_INVALID = 0,	// No list - Invalid 
            LIST_ALL_MODE,		// List all modes (Normal modes + CVT-RB modes)
            LIST_NORMAL_MODE,	// List only normal modes.
            LIST_RB_MODE,		// List only CVT-RB modes.
            LIST_FORCE_32_BITS = 0x7FFFFFFF
        };

        /// <summary>
        /// Rows are counted in this order, so inserting, removing or reordering entries changes
        /// which mode each index returns. Several sizes appear twice at 60 Hz, once with bit 7 and
        /// once without. Only the 1024x768 at 43 Hz row, with flags 13, has bit 0 set.
        /// </summary>
        public static SDmtVidParam[] g_aoDmtTableV10Rev11 =
        {
           new SDmtVidParam( 640,  350,  85,  31500,  32,   64,   96, 32,  3,  60,  4),
           new SDmtVidParam(640,  400,  85,  31500,  32,   64,   96,   1,  3,  41,  8),
           new SDmtVidParam(720,  400,  85,  35500,  36,   72,  108,   1,  3,  42,  8),
           new SDmtVidParam(640,  480,  60,  25175,  16,   96,   48,  10,  2,  33,  0),
           new SDmtVidParam(640,  480,  72,  31500,  24,   40,  128,   9,  3,  28,  0),
           new SDmtVidParam(640,  480,  75,  31500,  16,   64,  120,   1,  3,  16,  0),
           new SDmtVidParam(640,  480,  85,  36000,  56,   56,   80,   1,  3,  25,  0),
           new SDmtVidParam(800,  600,  56,  36000,  24,   72,  128,   1,  2,  22, 12),
           new SDmtVidParam(800,  600,  60,  40000,  40,  128,   88,   1,  4,  23, 12),
           new SDmtVidParam(800,  600,  72,  50000,  56,  120,   64,  37,  6,  23, 12),
           new SDmtVidParam(800,  600,  75,  49500,  16,   80,  160,   1,  3,  21, 12),
           new SDmtVidParam(800,  600,  85,  56250,  32,   64,  152,   1,  3,  27, 12),
           new SDmtVidParam(800,  600, 120,  73250,  48,   32,   80,   3,  4,  29, 132),
           new SDmtVidParam(848,  480,  60,  33750,  16,  112,  112,   6,  8,  23, 12),
           new SDmtVidParam(1024,  768,  43,  44900,   8,  176,   56,   0,  4,  20, 13),
           new SDmtVidParam(1024,  768,  60,  65000,  24,  136,  160,   3,  6,  29, 0),
           new SDmtVidParam(1024,  768,  70,  75000,  24,  136,  144,   3,  6,  29, 0),
           new SDmtVidParam(1024,  768,  75,  78750,  16,   96,  176,   1,  3,  28, 12),
           new SDmtVidParam(1024,  768,  85,  94500,  48,   96,  208,   1,  3,  36, 12),
           new SDmtVidParam(1024,  768, 120, 115500,  48,   32,   80,   3,  4,  38, 132),
           new SDmtVidParam(1152,  864,  75, 108000,  64,  128,  256,   1,  3,  32, 12),
           new SDmtVidParam(1280,  768,  60,  68250,  48,   32,   80,   3,  7,  12, 132),
           new SDmtVidParam(1280,  768,  60,  79500,  64,  128,  192,   3,  7,  20,  8),
           new SDmtVidParam(1280,  768,  75, 102250,  80,  128,  208,   3,  7,  27,  8),
           new SDmtVidParam(1280,  768,  85, 117500,  80,  136,  216,   3,  7,  31,  8),
           new SDmtVidParam(1280,  768, 120, 140250,  48,   32,   80,   3,  7,  35, 132),
           new SDmtVidParam(1280,  800,  60,  71000,  48,   32,   80,   3,  6,  14, 132),
           new SDmtVidParam(1280,  800,  60,  83500,  72,  128,  200,   3,  6,  22,  8),
           new SDmtVidParam(1280,  800,  75, 106500,  80,  128,  208,   3,  6,  29,  8),
           new SDmtVidParam(1280,  800,  85, 122500,  80,  136,  216,   3,  6,  34,  8),
           new SDmtVidParam(1280,  800, 120, 146250,  48,   32,   80,   3,  6,  38, 132),
           new SDmtVidParam(1280,  960,  60, 108000,  96,  112,  312,   1,  3,  36, 12),
           new SDmtVidParam(1280,  960,  85, 148500,  64,  160,  224,   1,  3,  47, 12),
           new SDmtVidParam(1280,  960, 120, 175500,  48,   32,   80,   3,  4,  50, 132),
           new SDmtVidParam(1280, 1024,  60, 108000,  48,  112,  248,   1,  3,  38, 12),
           new SDmtVidParam(1280, 1024,  75, 135000,  16,  144,  248,   1,  3,  38, 12),
           new SDmtVidParam(1280, 1024,  85, 157500,  64,  160,  224,   1,  3,  44, 12),
           new SDmtVidParam(1280, 1024, 120, 187250,  48,   32,   80,   3,  7,  50, 132),
           new SDmtVidParam(1360,  768,  60,  85500,  64,  112,  256,   3,  6,  18, 12),
           new SDmtVidParam(1360,  768, 120, 148250,  48,   32,   80,   3,  5,  37, 132),
           new SDmtVidParam(1400, 1050,  60, 101000,  48,   32,   80,   3,  4,  23, 132), 
           new SDmtVidParam(1400, 1050,  60, 121750,  88,  144,  232,   3,  4,  32,  8),
           new SDmtVidParam(1400, 1050,  75, 156000, 104,  144,  248,   3,  4,  42,  8), 
           new SDmtVidParam(1400, 1050,  85, 179500, 104,  152,  256,   3,  4,  48,  8),
           new SDmtVidParam(1400, 1050, 120, 208000,  48,   32,   80,   3,  4,  55, 132),
           new SDmtVidParam(1440,  900,  60,  88750,  48,   32,   80,   3,  6,  17, 132),
           new SDmtVidParam(1440,  900,  60, 106500,  80,  152,  232,   3,  6,  25,  8),
           new SDmtVidParam(1440,  900,  75, 136750,  96,  152,  248,   3,  6,  33,  8),
           new SDmtVidParam(1440,  900,  85, 157000, 104,  152,  256,   3,  6,  39,  8),
           new SDmtVidParam(1440,  900, 120, 182750,  48,   32,   80,   3,  6,  44, 132),
           new SDmtVidParam(1600, 1200,  60, 162000,  64,  192,  304,   1,  3,  46, 12),
           new SDmtVidParam(1600, 1200,  65, 175500,  64,  192,  304,   1,  3,  46, 12),
           new SDmtVidParam(1600, 1200,  70, 189000,  64,  192,  304,   1,  3,  46, 12),
           new SDmtVidParam(1600, 1200,  75, 202500,  64,  192,  304,   1,  3,  46, 12),
           new SDmtVidParam(1600, 1200,  85, 229500,  64,  192,  304,   1,  3,  46, 12),
           new SDmtVidParam(1600, 1200, 120, 268250,  48,   32,   80,   3,  4,  64, 132),
           new SDmtVidParam(1680, 1050,  60, 119000,  48,   32,   80,   3,  6,  21, 132),
           new SDmtVidParam(1680, 1050,  60, 146250, 104,  176,  280,   3,  6,  30,  8),
           new SDmtVidParam(1680, 1050,  75, 187000, 120,  176,  296,   3,  6,  40,  8),
           new SDmtVidParam(1680, 1050,  85, 214750, 128,  176,  304,   3,  6,  46,  8),
           new SDmtVidParam(1680, 1050, 120, 254500,  48,   32,   80,   3,  6,  53, 132),
           new SDmtVidParam(1792, 1344,  60, 204750, 128,  200,  328,   1,  3,  46,  8),
           new SDmtVidParam(1792, 1344,  75, 261000,  96,  216,  352,   1,  3,  69,  8),
           new SDmtVidParam(1792, 1344, 120, 333250,  48,   32,   80,   3,  4,  72, 132),
           new SDmtVidParam(1856, 1392,  60, 218250,  96,  224,  352,   1,  3,  43,  8),
           new SDmtVidParam(1856, 1392,  75, 288000, 128,  224,  352,   1,  3, 104,  8),
           new SDmtVidParam(1856, 1392, 120, 356500,  48,   32,   80,   3,  4,  75, 132),
           new SDmtVidParam(1920, 1200,  60, 154000,  48,   32,   80,   3,  6,  26, 132),
           new SDmtVidParam(1920, 1200,  60, 193250, 136,  200,  336,   3,  6,  36,  8),
           new SDmtVidParam(1920, 1200,  75, 245250, 136,  208,  344,   3,  6,  46,  8),
           new SDmtVidParam(1920, 1200,  85, 281250, 144,  208,  352,   3,  6,  53,  8),
           new SDmtVidParam(1920, 1200, 120, 317000,  48,   32,   80,   3,  6,  62, 132),
           new SDmtVidParam(1920, 1440,  60, 234000, 128,  208,  344,   1,  3,  56,  8),
           new SDmtVidParam(1920, 1440,  75, 297000, 144,  224,  352,   1,  3,  56,  8),
           new SDmtVidParam(1920, 1440, 120, 380500,  48,   32,   80,   3,  4,  78, 132),
           new SDmtVidParam(2560, 1600,  60, 268500,  48,   32,   80,   3,  6,  37, 132),
           new SDmtVidParam(2560, 1600,  60, 348500, 192,  280,  472,   3,  6,  49,  8),
           new SDmtVidParam(2560, 1600,  75, 443250, 208,  280,  488,   3,  6,  63,  8),
           new SDmtVidParam(2560, 1600,  85, 505250, 208,  280,  488,   3,  6,  73,  8),
           new SDmtVidParam(2560, 1600, 120, 552750,  48,   32,   80,   3,  6,  85, 132),
           // HDMI messages
           new SDmtVidParam(1366,	768,	60, 85500,	70,	 143,	213,   3,	3,	24,	12),
           new SDmtVidParam(1920,	1080,	60, 148500,	88,	 44,	148,   4,	5,	36,	12),
           new SDmtVidParam(1280,	720,	60, 74250,	110, 40,	220,   5,	5,	20,	12),
           // HDMI 2.0 messages
           new SDmtVidParam(1366,	768,	60,	72000,	14,	 56,	64,    1,	3,	28,	140),
           new SDmtVidParam(1600,	900,	60,	108000,	24 , 80,	96,	   1,	3,	96,	140),
           new SDmtVidParam(2048,	1152,	60,	156750,	48,	 32,	80,	   3,	5,	25,	140),
           new SDmtVidParam(4096,	2160,	60,	556744,	8,	 32,	40,	   48,	8,	6,	132),
           new SDmtVidParam(4096,	2160,	59,	556188,	8,	 32,	40,	   48,	8,	6,	132)
        };


        /// <summary>
        /// Gets the Video Parameters of the DMT timing.
        /// </summary>
        /// <param name="uiIndex"> Mode index.</param>
        /// <param name="poVidParam"> Pointer to the VideoParameters object.</param>
        /// <returns>True if successfully, false otherwise.</returns>
        public static bool GetVidParam(uint uiIndex, VidParamTiming poVidParam, uint uiHActive = 0, uint uiVActive = 0, uint uiVRateInHz = 0, EModeListType eModeListType = EModeListType.LIST_ALL_MODE)
        {
            // Zero filters act as wildcards; with all three zero, uiIndex walks the whole table or
            // just its normal or reduced-blanking rows.
            uint uiTotalCount = (uint)g_aoDmtTableV10Rev11.Length;
            bool bResult = false;
            uint uiSearchIndex = 0;
            uint uiCount = 0;
            // The loop ends once the indexed match is found; if the table runs out first the
            // result stays false and poVidParam is not touched.
            for (; ((bResult == false) && (uiSearchIndex < uiTotalCount)); uiSearchIndex++)
            {
                // Assigning a struct row copies it, so the ref passed to ConvertVidParam refers to
                // this local rather than the table entry.
                SDmtVidParam oDmtVidParam = g_aoDmtTableV10Rev11[uiSearchIndex];
                bool bIsRBModes = ((oDmtVidParam.flAttributes & (1 << 7)) == (1 << 7));

                // E.g. 1280, 768, 60 with LIST_ALL_MODE matches two rows: index 0 is the 68,250
                // kHz reduced-blanking row and index 1 the 79,500 kHz normal row; LIST_NORMAL_MODE
                // returns the 79,500 kHz row at index 0.
                if ((uiHActive == 0 || uiHActive == (uint)oDmtVidParam.uiHActive) && (uiVActive == 0 || uiVActive == (uint)oDmtVidParam.uiVActive) && (uiVRateInHz == 0 || uiVRateInHz == (uint)oDmtVidParam.uiVRate_Hz))
                {
                    //Check if the video mode is acceptable on the list type
                    if (eModeListType == EModeListType.LIST_ALL_MODE ||
                             (eModeListType == EModeListType.LIST_NORMAL_MODE && bIsRBModes == false) ||
                             (eModeListType == EModeListType.LIST_RB_MODE & bIsRBModes == true))
                    {
                        // uiCount advances only for rows that passed both filters, so uiIndex is a
                        // position among matches, not a table position.
                        if (uiCount == uiIndex)
                        {
                            bResult = true;

                            if (poVidParam != null)
                            {
                                ConvertVidParam(ref oDmtVidParam, poVidParam);
                            }
                        }

                        uiCount++;
                    }
                }
            }

            return bResult;
        }

        /**
         * Converts the Vendor's mode into VideoParameters object. 
         *
         * @param roDmtVidParam the mode for given index
         * @param roVidParam the converted VideoParameters
         */
        static void ConvertVidParam(ref SDmtVidParam roDmtVidParam, VidParamTiming roVidParam)
        {
            // First clear the data
            roVidParam.ClearData();

            // ACTIVE
            roVidParam.SetHorizontalActive(roDmtVidParam.uiHActive);

            // HORIZONTAL
            roVidParam.SetHorizontalFrontPorch(roDmtVidParam.uiHFPorch);
            // Porch and sync widths are copied from the row unchanged.
            roVidParam.SetHorizontalSync(roDmtVidParam.uiHSync);
            roVidParam.SetHorizontalBackPorch(roDmtVidParam.uiHBPorch);

            // VERTICAL
            roVidParam.SetVerticalActive(roDmtVidParam.uiVActive);
            roVidParam.SetVerticalFrontPorch(roDmtVidParam.uiVFPorch);
            roVidParam.SetVerticalSync(roDmtVidParam.uiVSync);
            roVidParam.SetVerticalBackPorch(roDmtVidParam.uiVBPorch);

            // TIMING
            roVidParam.SetPixelClockInKiloHz(roDmtVidParam.uiPixClock_kHz);
            // The rate is stored as given. The horizontal rate on the next step is requested from
            // the target only after clock, active, porch and sync fields are all written, so these
            // setters must stay ahead of it.
            roVidParam.SetVerticalRateInHz(roDmtVidParam.uiVRate_Hz);
            // Now calculate the Horizontal Rate
            roVidParam.SetHorizontalRateInHz(roVidParam.ComputeHorizontalRateInHz());

            // Horizontal polarity
            bool isPositive = ((roDmtVidParam.flAttributes & (1 << 2)) == (1 << 2));
            // Bit 2 gives positive horizontal sync; flags 4, 12, 13, 132 and 140 have it, while 0
            // and 8 do not.
            roVidParam.SetHorizontalPolarityPositive(isPositive);

            // Vertical polarity
            isPositive = ((roDmtVidParam.flAttributes & (1 << 3)) == (1 << 3));
            // Bit 3 gives positive vertical sync; flags 8, 12, 13 and 140 have it, while 0, 4 and
            // 132 do not.
            roVidParam.SetVerticalPolarityPositive(isPositive);

            // TYPE
            bool isInterlaced = ((roDmtVidParam.flAttributes & (1 << 0)) == (1 << 0));
            roVidParam.SetInterlaced(isInterlaced);

            // DMT or DMT_RB
            bool isDMT_RB = ((roDmtVidParam.flAttributes & (1 << 7)) == (1 << 7));
            // Same bit 7 test as the list filter in GetVidParam, so an LIST_RB_MODE lookup only
            // yields VIDPARAM_TYPE_DMT_RB timings.
            if (isDMT_RB == true)
            {
                roVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_DMT_RB);
            }
            else
            {
                roVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_DMT);
            }
        }
    }
}
