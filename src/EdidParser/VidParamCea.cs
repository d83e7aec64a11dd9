/*
 * Looks up video timing values in a fixed static table of CEA entries and copies a chosen entry
 * into a caller-supplied VidParamTiming object. There are two lookup paths. GetVidParam walks the
 * table in row order, keeps only rows that pass optional filters on active width, active height,
 * vertical rate and scan type, and picks the Nth survivor, counting from zero. GetVidParamFromVic
 * and IsVicSupported instead go through GetVicTableIndex, which searches by code number. Both
 * paths end in ConvertVidParam, which clears the target and writes every timing value, both sync
 * polarities, the interlace flag and the CEA family tag. The table is shared by all calls and no
 * method here writes to it, so its row order alone sets the order in which GetVidParam yields
 * matches.
 */
using System;

namespace EdidParser
{
    /// <summary>
    /// Gestion des paramètres vidéo des standards vidéo CEA.
    /// </summary>
    public class VidParamCea
    {
        /// <summary>
        /// Sélection des moutures d'écran qui seront retournées par
        /// GetVidParam.
        /// </summary>
        public enum EScanType
        {
            /// <summary>
            /// Default of GetVidParam's scan filter: with this value the scan type of a row is not
            /// checked at all. GetVidParam never classifies a row as this value, because it derives
            /// each row's type from the interlace bit and only ever produces the two members below.
            /// </summary>
            ScanType_Invalid = -1,
            /// <summary>
            /// Given by GetVidParam to every row whose attributes lack
            /// VidParamTiming.AttrInterlaced, including every row whose attributes are 0.
            /// </summary>
            ScanType_Progressif = 1,
            /// <summary>
            /// Given to rows carrying the interlace bit. In the table these are codes 5, 20, 39,
            /// 40, 46, 1005 and 1046, so filtering on this value narrows any search to those seven
            /// rows.
            /// </summary>
            ScanType_Interlaced = 2
        }

        /// <summary>
        /// Structure de description des paramètres d'un standard CEA.
        /// </summary>
        private struct SCeaVidParam
        {
            /// <summary>
            /// Code number matched by GetVicTableIndex. GetVidParam never filters on it, so a row
            /// is reached by number only through GetVidParamFromVic or IsVicSupported. The table
            /// also holds codes above 1000, each sitting 1000 above a lower code with the same
            /// active size but a lower rate and clock. For example, 1004 (59 Hz, 74175 kHz) pairs
            /// with 4 (60 Hz, 74250 kHz). These codes are matched as plain numbers.
            /// </summary>
            public uint uiCea861VicCode;
            /// <summary>
            /// Visible pixels per line. This is also compared by GetVidParam, where a filter value
            /// of 0 accepts any width.
            /// </summary>
            public uint uiHActive;
            /// <summary>
            /// Visible lines exactly as stored in the row and copied unchanged by ConvertVidParam;
            /// interlaced rows such as code 5 also store 1080 here.
            /// </summary>
            public uint uiVActive;
            /// <summary>
            /// Whole-number refresh rate in Hz, compared exactly by GetVidParam. A filter of 60
            /// therefore matches code 4 but not code 1004, which stores 59.
            /// </summary>
            public uint uiVRate_Hz;
            /// <summary>
            /// Pixel clock in kHz; together with the totals it reproduces the rate. For code 16:
            /// 1920+88+44+148 = 2200 pixels per line and 1080+4+5+36 = 1125 lines, and 2200 x 1125
            /// x 60 Hz = 148500000 Hz = 148500 kHz.
            /// </summary>
            public uint uiPixClock_kHz;
            /// <summary>
            /// Horizontal front porch, sync width and back porch (this field and the two after it)
            /// are in pixels. Added to uiHActive they give the line total, e.g. code 1:
            /// 640+16+96+48 = 800.
            /// </summary>
            public uint uiHFPorch;
            public uint uiHSync;
            public uint uiHBPorch;
            /// <summary>
            /// Vertical front porch, sync and back porch (this field and the two after it) are in
            /// lines. With uiVActive, code 1 totals 480+10+2+33 = 525 lines, and 25200 kHz / (800 x
            /// 525) = 60 Hz, matching its uiVRate_Hz.
            /// </summary>
            public uint uiVFPorch;
            public uint uiVSync;
            public uint uiVBPorch;
            /// <summary>
            /// Bit set built from VidParamTiming.AttrInterlaced, AttrHSyncPos and AttrVSyncPos.
            /// GetVidParam and ConvertVidParam test each bit with a mask-equals-mask check, so a
            /// value of 0 reads as progressive with both sync polarities negative.
            /// </summary>
            public uint flAttributes;

            /// <summary>
            /// Takes its values in the same order as the column header above the table, so each
            /// row's numbers must be written in that order. A swapped pair still compiles, since
            /// every parameter is uint.
            /// </summary>
            public SCeaVidParam(
                uint uiCea861VicCode,
                uint uiHActive,
                uint uiVActive,
                uint uiVRate_Hz,
                uint uiPixClock_kHz,
                uint uiHFPorch,
                uint uiHSync,
                uint uiHBPorch,
                uint uiVFPorch,
                uint uiVSync,
                uint uiVBPorch,
                uint flAttributes)
            {
                // Le code du standard CEA
                this.uiCea861VicCode = uiCea861VicCode;

                // Each argument is stored as given, with no range or consistency check, so a row
                // holds exactly the numbers typed in the table.
                this.uiHActive = uiHActive;
                this.uiVActive = uiVActive;
                this.uiVRate_Hz = uiVRate_Hz;
				// Kept in kHz; the clocks in the table run from 25200 up to 594000.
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
        /// Table de valeur qui liste les paramètres des standards CEA
        /// </summary>
        private static SCeaVidParam[] msc_aoCea861FTable = {
			/*    VIC   HActive  VActive  VRate_Hz  PixClk_kHz  HFP  HSync  HBP  VFP  VSync  VBP      Attributes */
            new SCeaVidParam(  1,    640,     480,        60,      25200,  16,    96,  48,  10,    2,   33,                              0), /* Instance 1 */
            new SCeaVidParam(  2,    720,     480,        60,      27027,  16,    62,  60,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(  3,    720,     480,        60,      27027,  16,    62,  60,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(  4,   1280,     720,        60,      74250, 110,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(  5,   1920,    1080,        30,      74250,  88,    44, 148,   2,    5,   15,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 14,   1440,     480,        60,      54054,  32,   124, 120,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam( 15,   1440,     480,        60,      54054,  32,   124, 120,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam( 16,   1920,    1080,        60,     148500,  88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 17,    720,     576,        50,      27000,  12,    64,  68,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 18,    720,     576,        50,      27000,  12,    64,  68,   5,    5,   39,                              0), /* Instance 1 */

            new SCeaVidParam( 19,   1280,     720,        50,      74250, 440,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 20,   1920,    1080,        25,      74250, 528,    44, 148,   2,    5,   15,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 29,   1440,     576,        50,      54000,  24,   128, 136,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 30,   1440,     576,        50,      54000,  24,   128, 136,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 31,   1920,    1080,        50,     148500, 528,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 32,   1920,    1080,        24,      74250, 638,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 33,   1920,    1080,        25,      74250, 528,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 34,   1920,    1080,        30,      74250,  88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 35,   2880,     480,        60,     108000,  64,   248, 240,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam( 36,   2880,     480,        60,     108000,  64,   248, 240,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam( 37,   2880,     576,        50,     108000,  48,   256, 272,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 38,   2880,     576,        50,     108000,  48,   256, 272,   5,    5,   39,                              0), /* Instance 1 */

            new SCeaVidParam( 39,   1920,    1080,        50,      72000,  32,   168, 184,  23,    5,   57,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos), /* Instance 1 */
            new SCeaVidParam( 40,   1920,    1080,       100,     148500, 528,    44, 148,   2,    5,   15,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 41,   1280,     720,       100,     148500, 440,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 42,    720,     576,       100,      54000,  12,    64,  68,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 43,    720,     576,       100,      54000,  12,    64,  68,   5,    5,   39,                              0), /* Instance 1 */

            new SCeaVidParam( 46,   1920,    1080,       120,     148500,  88,    44, 148,   2,    5,   15,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 47,   1280,     720,       120,     148500, 110,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 48,    720,     480,       120,      54000,  16,    62,  60,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam( 49,    720,     480,       120,      54000,  16,    62,  60,   9,    6,   30,                              0), /* Instance 1 */

            new SCeaVidParam( 52,    720,     576,       200,     108000,  12,    64,  68,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 53,    720,     576,       200,     108000,  12,    64,  68,   5,    5,   39,                              0), /* Instance 1 */
            new SCeaVidParam( 56,    720,     480,       240,     108000,  16,    62,  60,   9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam( 57,    720,     480,       240,     108000,  16,    62,  60,   9,    6,   30,                              0), /* Instance 1 */

            new SCeaVidParam( 60,   1280,     720,        24,      59400,1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 61,   1280,     720,        25,      74250,2420,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 62,   1280,     720,        30,      74250,1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 63,   1920,    1080,       120,     297000,  88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 64,   1920,    1080,       100,     297000, 528,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 65,   1280,     720,        24,      59400,1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 66,   1280,     720,        25,      74250,2420,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 67,   1280,     720,        30,      74250,1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 68,   1280,     720,        50,      74250, 440,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 69,   1280,     720,        60,      74250, 110,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 70,   1280,     720,       100,     148500, 440,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 71,   1280,     720,       120,     148500, 110,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 72,   1920,    1080,        24,      74250, 638,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 73,   1920,    1080,        25,      74250, 528,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 74,   1920,    1080,        30,      74250,  88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 75,   1920,    1080,        50,     148500, 528,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 76,   1920,    1080,        60,     148500,  88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 77,   1920,    1080,       100,     297000, 528,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 78,   1920,    1080,       120,     297000,  88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 79,   1680,     720,        24,      59400,1360,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 80,   1680,     720,        25,      59400,1228,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 81,   1680,     720,        30,      59400, 700,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 82,   1680,     720,        50,      82500, 260,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 83,   1680,     720,        60,      99000, 260,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 84,   1680,     720,       100,     165000,  60,    40, 220,   5,    5,   95,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 85,   1680,     720,       120,     198000,  60,    40, 220,   5,    5,   95,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 86,   2560,    1080,        24,      99000, 998,    44, 148,   4,    5,   11,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 87,   2560,    1080,        25,      90000, 448,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 88,   2560,    1080,        30,     118800, 768,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 89,   2560,    1080,        50,     185625, 548,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 90,   2560,    1080,        60,     198000, 248,    44, 148,   4,    5,   11,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 91,   2560,    1080,       100,     371250, 218,    44, 148,   4,    5,  161,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 92,   2560,    1080,       120,     495000, 548,    44, 148,   4,    5,  161,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 93,   3840,    2160,        24,     297000,1276,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 94,   3840,    2160,        25,     297000,1056,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 95,   3840,    2160,        30,     297000, 176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 96,   3840,    2160,        50,     594000,1056,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 97,   3840,    2160,        60,     594000, 176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam( 98,   4096,    2160,        24,     297000,1020,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam( 99,   4096,    2160,        25,     297000, 968,    88, 128,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(100,   4096,    2160,        30,     297000,  88,    88, 128,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(101,   4096,    2160,        50,     594000, 968,    88, 128,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(102,   4096,    2160,        60,     594000,  88,    88, 128,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            new SCeaVidParam(103,   3840,    2160,        24,     297000,1276,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(104,   3840,    2160,        25,     297000,1056,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(105,   3840,    2160,        30,     297000, 176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(106,   3840,    2160,        50,     594000,1056,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(107,   3840,    2160,        60,     594000, 176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */

            // Instance 1 - NTSC Versions Of 60Hz RAV
            new SCeaVidParam(1002,   720,     480,        59,      27000,16,    62,  60,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1004,  1280,     720,        59,      74175,110,   40, 220,  5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1005,  1920,    1080,        29,      74175,88,    44, 148,  2,    5,   15,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1014,  1440,     480,        59,      54000,32,   124, 120,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1015,  1440,     480,        59,      54000,32,   124, 120,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1016,  1920,    1080,        59,     148351,88,    44, 148,  4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1032,  1920,    1080,        23,      74175,638,    44, 148,  4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1034,  1920,    1080,        29,      74175,88,    44, 148,  4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1035,  2880,     480,        59,     107892,64,   248, 240,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1036,  2880,     480,        59,     107892,64,   248, 240,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1046,  1920,    1080,       119,     148351,88,    44, 148,  2,    5,   15,   VidParamTiming.AttrInterlaced | VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1047,  1280,     720,       119,     148351,110,   40, 220,  5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1048,   720,     480,       119,      53946,16,    62,  60,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1049,   720,     480,       119,      53946, 16,    62,  60,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1056,   720,     480,       239,     107892, 16,    62,  60,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1057,   720,     480,       239,     107892, 16,    62,  60,  9,    6,   30,                              0), /* Instance 1 */
            new SCeaVidParam(1060,  1280,     720,        23,      59340,    1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1062,  1280,     720,        29,      74175,    1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1063,  1920,    1080,       119,     296703,88,    44, 148,  4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1065,  1280,     720,        23,      59340,1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1067,  1280,     720,        29,      74175,1760,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1069,  1280,     720,        59,      74175,110,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1071,  1280,     720,       119,     148351,110,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1072,  1920,    1080,        23,      74175,638,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1074,  1920,    1080,        29,      74175,88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1076,  1920,    1080,        59,     148351,88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1078,  1920,    1080,       119,     296703, 88,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1079,  1680,     720,        23,      59340,1360,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1081,  1680,     720,        29,      59340, 700,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1083,  1680,     720,        59,      98901, 260,    40, 220,   5,    5,   20,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1085,  1680,     720,       119,     197802,  60,    40, 220,   5,    5,   95,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1086,  2560,    1080,        23,      98901, 998,    44, 148,   4,    5,   11,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1088,  2560,    1080,        29,     118681, 768,    44, 148,   4,    5,   36,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1090,  2560,    1080,        59,     197802, 248,    44, 148,   4,    5,   11,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1092,  2560,    1080,       119,     494505, 548,    44, 148,   4,    5,  161,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1093,  3840,    2160,        23,     296703,1276,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1095,  3840,    2160,        29,     296703,176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1097,  3840,    2160,        59,     593406,176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1098,  4096,    2160,        23,     296703,1020,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1100,  4096,    2160,        29,     296703, 88,    88, 128,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1102,  4096,    2160,        59,     593406, 88,    88, 128,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1103,  3840,    2160,        23,     296703,1276,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1105,  3840,    2160,        29,     296703,176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos), /* Instance 1 */
            new SCeaVidParam(1107,  3840,    2160,        59,     593406,176,    88, 296,   8,   10,   72,   VidParamTiming.AttrHSyncPos | VidParamTiming.AttrVSyncPos)  /* Instance 1 */
        };

        /// <summary>
        /// Retourne les paramètres d'un standard CEA via l'index.
        /// </summary>
        /// <param name="uiIndex"> Index du standard CEA.</param>
        /// <param name="poVidParam"> Récupère les paramètres du standard CEA.</param>
        /// <param name="uiHActive">
        /// Filtre permettant de retourner uniquement les standards donc le
        /// champ HActive est égal à ce paramètre.
        /// </param>
        /// <param name="uiVActive">
        /// Filtre permettant de retourner uniquement les standards donc le
        /// champ VActive est égal à ce paramètre.
        /// </param>
        /// <param name="uiVRateInHz">
        /// Filtre permettant de retourner uniquement les standards donc le
        /// champ VRate_Hz est égal à ce paramètre.
        /// </param>
        /// <param name="eScanType">
        /// Filtre permettant de retourner uniquement les standards progressif
        /// ou entrelacé.
        /// </param>
        /// <returns>Vrai si l'index est dans le tableau.</returns>
        public static bool GetVidParam(
            uint uiIndex,
            VidParamTiming poVidParam,
            uint uiHActive = 0,
            uint uiVActive = 0,
            uint uiVRateInHz = 0,
            EScanType eScanType = EScanType.ScanType_Invalid)
        {
            // Longueur du tableau
            uint uiTableLength = (uint)msc_aoCea861FTable.Length;

            // Garantie si index valide
            bool bIndexValid = false;

            // Index de parcours du tableau
            uint uiIndexTable = 0;

            // Index de recherche
            uint uiIndexOut = 0;

            // Stops once the requested match is found or after the last row. A row passes only if
            // each filter either holds its neutral value (0 for width, height and rate,
            // ScanType_Invalid for scan) or equals the row's value, and all four must pass
            // together. If the table runs out first, the method returns false and poVidParam is
            // left as the caller passed it, not cleared.
            while ((bIndexValid == false) && (uiIndexTable < uiTableLength))
            {
                // On récupère la structure de paramètre au bon index
                SCeaVidParam oCeaVidParam = msc_aoCea861FTable[uiIndexTable];

                // On initialise avec la valeur de l'énumérateur.
                EScanType eSearchScanType = EScanType.ScanType_Progressif;

                // On corrige la valeur de l'énumérateur s'il y a besoin.
                if ((oCeaVidParam.flAttributes & VidParamTiming.AttrInterlaced) == VidParamTiming.AttrInterlaced)
                {
                    // Only the interlace bit decides the scan type; the sync polarity bits have no
                    // effect on it.
                    eSearchScanType = EScanType.ScanType_Interlaced;
                }

                // l'ordre des comparaison est importantes HActive doit être
                // en premier VActive est en deuxième etc...

                // Le filtre sur HActive d'abord !!!
                if ((uiHActive == 0) || (uiHActive == oCeaVidParam.uiHActive))
                {
                    // Le filtre sur VActive en cas de besoin.
                    if ((uiVActive == 0) || (uiVActive == oCeaVidParam.uiVActive))
                    {
                        // Le filtre sur VRateInHz en cas de besoin.
                        if ((uiVRateInHz == 0) || (uiVRateInHz == oCeaVidParam.uiVRate_Hz))
                        {
                            // Le filtre sur ScanType en cas de besoin.
                            if ((eScanType == EScanType.ScanType_Invalid) || (eScanType == eSearchScanType))
                            {
                                // Si on en est là c'est qu'on a trouvé le
                                // bon !!!
                                if (uiIndexOut == uiIndex)
                                {
                                    // Mise à vrai du booléen
                                    bIndexValid = true;

                                    // On n'alloue rien pour rien !!!
                                    if (poVidParam != null)
                                    {
                                        // Reached only for the uiIndex-th row that passes all
                                        // filters, counting from 0. Example: with width 1280,
                                        // height 720, rate 60 and any scan, code 4 passes first
                                        // (count 0) and code 69 second (count 1). So uiIndex 0
                                        // yields code 4, uiIndex 1 yields code 69, and uiIndex 2
                                        // returns false. Rows with identical timings count
                                        // separately: 720x480 at 60 gives code 2 and then code 3.
                                        // With a null poVidParam, the call only reports whether
                                        // such a row exists.
                                        ConvertVidParam(ref oCeaVidParam, poVidParam);
                                    }
                                }

                                // Pas use une fois mais bien plusieurs fois
                                // !!!
                                uiIndexOut++;
                            }
                        }
                    }
                }

                // On passe à l'instance suivante.
                uiIndexTable++;
            }

            // On retourne la garantie que l'index est valid.
            return bIndexValid;
        }

        /// <summary>
        /// Retourne VRAI si le VIC est supporté.
        /// </summary>
        /// <param name="uiCea861Vic"></param>
        /// <returns></returns>
        public static bool IsVicSupported(uint uiCea861Vic)
        {
            // GetVicTableIndex signals a missing code with uint.MaxValue. The table has far fewer
            // rows than that, so the sentinel never equals a real index.
            bool bVicSupported = (GetVicTableIndex(uiCea861Vic) != uint.MaxValue);

            // Any row counts, including interlaced rows and codes above 1000; no width, height,
            // rate or scan filter applies here.
            return bVicSupported;
        }

        /// <summary>
        /// Fills poVidParam from the first row whose code equals uiCea861Vic and returns true. It
        /// returns false when the target is null or the code is absent. Unlike GetVidParam, it
        /// takes no filters and no position among matches.
        /// </summary>
        public static bool GetVidParamFromVic(uint uiCea861Vic, VidParamTiming poVidParam)
        {
            // A null target returns false before any lookup, so this method cannot test a code's
            // presence alone; IsVicSupported does that.
            if (poVidParam == null)
            {
                return false;
            }

            // Cleared before the lookup, so for an unknown code the caller gets false and an
            // emptied object rather than its previous contents.
            poVidParam.ClearData();

            uint uiVicTableIndex = GetVicTableIndex(uiCea861Vic);
            // uint.MaxValue is GetVicTableIndex's not-found sentinel; the index is only used below
            // once it has been ruled out.
            if (uiVicTableIndex == uint.MaxValue)
            {
                return false;
            }

            // The array element is copied into a local struct value, and ConvertVidParam receives
            // a ref to this copy. The table row itself therefore cannot be changed through the
            // conversion.
            SCeaVidParam oCeaVidParam = msc_aoCea861FTable[uiVicTableIndex];

            ConvertVidParam(ref oCeaVidParam, poVidParam);

            return true;
        }

        /// <summary>
        /// Convertit les valeurs dans un format directement utilisable par les
        /// équipements.
        /// </summary>
        /// <param name="roCeaVidParam">
        /// Récupère les paramètres CEA.
        /// </param>
        /// <param name="roVidParam">
        /// Envoi les paramètres vidéo convertit.
        /// </param>
        private static void ConvertVidParam(ref SCeaVidParam roCeaVidParam, VidParamTiming roVidParam)
        {
            // Cleared first so that values left by an earlier use of the same object do not
            // survive into this result. Each setter below then writes one field from the row.
            roVidParam.ClearData();

            // Horizontal active, front porch, sync and back porch are passed through unchanged, in
            // pixels, with no check that they sum to a sensible total.
            roVidParam.SetHorizontalActive(roCeaVidParam.uiHActive);
            roVidParam.SetHorizontalFrontPorch(roCeaVidParam.uiHFPorch);
            roVidParam.SetHorizontalSync(roCeaVidParam.uiHSync);
            roVidParam.SetHorizontalBackPorch(roCeaVidParam.uiHBPorch);

            // Vertical active, porches and sync are passed through unchanged, in lines, exactly as
            // stored; interlaced rows get no per-field adjustment here.
            roVidParam.SetVerticalActive(roCeaVidParam.uiVActive);
            roVidParam.SetVerticalFrontPorch(roCeaVidParam.uiVFPorch);
            roVidParam.SetVerticalSync(roCeaVidParam.uiVSync);
            roVidParam.SetVerticalBackPorch(roCeaVidParam.uiVBPorch);

            // The pixel clock stays in kHz and the vertical rate in whole Hz; no unit conversion
            // is done at this point.
            roVidParam.SetPixelClockInKiloHz(roCeaVidParam.uiPixClock_kHz);
            roVidParam.SetVerticalRateInHz(roCeaVidParam.uiVRate_Hz);
            // Called only after the horizontal values and the pixel clock have been set on this
            // same object, so any of them it reads already hold this row's values. Moving the call
            // above those setters would have it run against the cleared object instead.
            roVidParam.SetHorizontalRateInHz(roVidParam.ComputeHorizontalRateInHz());

            // Mask-equals-mask test: true only when the positive horizontal sync bit is set. Rows
            // with attributes 0, such as codes 1 to 3, end up with negative horizontal polarity.
            bool bHSyncPositive = ((roCeaVidParam.flAttributes & VidParamTiming.AttrHSyncPos) == VidParamTiming.AttrHSyncPos);
            roVidParam.SetHorizontalPolarityPositive(bHSyncPositive);

            // Same test for the vertical bit. Code 39 sets only the horizontal bit, so it gets
            // positive horizontal and negative vertical sync.
            bool bVSyncPositive = ((roCeaVidParam.flAttributes & VidParamTiming.AttrVSyncPos) == VidParamTiming.AttrVSyncPos);
            roVidParam.SetVerticalPolarityPositive(bVSyncPositive);

            // The interlace flag comes from the same bit GetVidParam uses for its scan filter, so
            // a row found with ScanType_Interlaced always converts with interlacing set.
            bool bInterlaced = ((roCeaVidParam.flAttributes & VidParamTiming.AttrInterlaced) == VidParamTiming.AttrInterlaced);
            roVidParam.SetInterlaced(bInterlaced);

            // Every object filled here is tagged as a CEA timing, whichever public method led to
            // the conversion.
            roVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_CEA);
        }

        /// <summary>
        /// Linear search by code number. It returns the position of the first row whose code equals
        /// uiCea861Vic, or uint.MaxValue when none does. For example, 6 gives uint.MaxValue because
        /// the table jumps from 5 to 14, while 14 gives position 5.
        /// </summary>
        static uint GetVicTableIndex(uint uiCea861Vic)
        {
            // Longueur du tableau
            uint uiTableLength = (uint)msc_aoCea861FTable.Length;

            // Garantie si index valide
            uint uiVicTableIndex = uint.MaxValue;

            // Index de parcours du tableau
            uint uiIndexTable = 0;

            // The loop ends on the first match because the result leaves the sentinel value; any
            // later row with the same code would never be reached.
            while ((uiVicTableIndex == uint.MaxValue) && (uiIndexTable < uiTableLength))
            {
                // On récupère la structure de paramètre au bon index
                SCeaVidParam oCeaVidParam = msc_aoCea861FTable[uiIndexTable];

                // Exact comparison on the stored code only; width, height, rate and attributes
                // play no part in the match.
                if (oCeaVidParam.uiCea861VicCode == uiCea861Vic)
                {
                    uiVicTableIndex = uiIndexTable;
                }

                // On passe à l'instance suivante.
                uiIndexTable++;
            }

            // The result is a table position, not a code, and only has meaning for indexing
            // msc_aoCea861FTable.
            return uiVicTableIndex;
        }
    }
}
