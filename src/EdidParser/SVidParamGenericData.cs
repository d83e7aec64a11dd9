/*
 * Mirrors a fixed 52-byte binary layout of one video timing: eleven 32-bit counts and rates at
 * offsets 0 to 40, a shared 32-bit flag word at offset 44, and the family type at offset 48. The
 * seven flag fields all overlay offset 44, so they name the same word and each property reads or
 * writes a single bit of it. The bits are: 0 interlaced, 1 bottom field first, 2 positive
 * horizontal sync, 3 positive vertical sync, 4 4:2:0, 5 3D, and bits 6 and up reserved. The plain
 * properties pass values through unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace EdidParser
{

    /// <summary>
    /// Explicit offsets fix each field's byte position regardless of declaration order, which the
    /// overlapping offset-44 fields depend on; moving an offset changes which bytes every property
    /// reads.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SVidParamGenericData
    {
        [FieldOffset(0)]
        UInt32 uiHActive;
        [FieldOffset(4)]
        UInt32 uiVActive;
        [FieldOffset(8)]
        UInt32 uiVRate_Hz;
        [FieldOffset(12)]
        UInt32 uiHRate_Hz;
        [FieldOffset(16)]
        UInt32 uiPixelClock_Hz;
        [FieldOffset(20)]
        UInt32 uiHFPorch;
        [FieldOffset(24)]
        UInt32 uiHSync;
        [FieldOffset(28)]
        UInt32 uiHBPorch;
        [FieldOffset(32)]
        UInt32 uiVFPorch;
        [FieldOffset(36)]
        UInt32 uiVSync;
        [FieldOffset(40)]
        UInt32 uiVBPorch;

        /// <summary>
        /// Every flag field from here to the reserved one shares this word, and each setter masks
        /// only its own bit, so setting one flag leaves what the others read unchanged.
        /// </summary>
        [FieldOffset(44)]
        UInt32 bInterlaced;
        [FieldOffset(44)]
        UInt32 bBottomFieldFirst;
        [FieldOffset(44)]
        UInt32 bHorizontalSyncPositive;
        [FieldOffset(44)]
        UInt32 bVerticalSyncPositive;
        [FieldOffset(44)]
        UInt32 b420ColorSpace;
        [FieldOffset(44)]
        UInt32 b3D;
        [FieldOffset(44)]
        UInt32 uiReserved1;

        [FieldOffset(48)]
        VidParamTiming.EVidParamType eType;

        public UInt32 UiHActive { get => uiHActive; set => uiHActive = value; }
        public UInt32 UiVActive { get => uiVActive; set => uiVActive = value; }
        public UInt32 UiVRate_Hz { get => uiVRate_Hz; set => uiVRate_Hz = value; }
        public UInt32 UiHRate_Hz { get => uiHRate_Hz; set => uiHRate_Hz = value; }
        public UInt32 UiPixelClock_Hz { get => uiPixelClock_Hz; set => uiPixelClock_Hz = value; }
        public UInt32 UiHFPorch { get => uiHFPorch; set => uiHFPorch = value; }
        public UInt32 UiHSync { get => uiHSync; set => uiHSync = value; }
        public UInt32 UiHBPorch { get => uiHBPorch; set => uiHBPorch = value; }
        public UInt32 UiVFPorch { get => uiVFPorch; set => uiVFPorch = value; }
        public UInt32 UiVSync { get => uiVSync; set => uiVSync = value; }
        public UInt32 UiVBPorch { get => uiVBPorch; set => uiVBPorch = value; }

        public UInt32 BInterlaced
        {
            get
            {
                return (bInterlaced & 0b_1);
            }
            set
            {
                // Any nonzero value counts as true: zero clears bit 0 with the mask 0xFFFFFFFE,
                // anything else sets it, and bits 1 to 31 stay as they were.
                if (value == 0)
                {
                    this.bInterlaced &= 0xFFFFFFFE;
                    return;
                }
                this.bInterlaced |= 0x1;
            }
        }

        public UInt32 BBottomFieldFirst
        {
            get
            {
                // Isolates bit 1 and shifts it down so the result is 0 or 1; a word of 0b0110
                // gives 1.
                return (bBottomFieldFirst & 0b_10) >> 1;
            }
            set
            {
                if (value == 0)
                {
                    this.bBottomFieldFirst &= 0xFFFFFFFD;
                    return;
                }
                this.bBottomFieldFirst |= 0x2;
            }
        }

        public UInt32 BHorizontalSyncPositive
        {
            get
            {
                return (bHorizontalSyncPositive & 0b_100) >> 2;
            }
            set
            {
                if (value == 0)
                {
                    this.bHorizontalSyncPositive &= 0xFFFFFFFB;
                    return;
                }
                this.bHorizontalSyncPositive |= 0x4;
            }
        }

        public UInt32 BVerticalSyncPositive
        {
            get
            {
                // Same pattern one bit higher: a word of 0b1000 gives 1, while 0b0111 gives 0.
                return (bVerticalSyncPositive & 0b_1000) >> 3;
            }
            set
            {
                if (value == 0)
                {
                    this.bVerticalSyncPositive &= 0xFFFFFFF7;
                    return;
                }
                this.bVerticalSyncPositive |= 0x8;
            }
        }

        public UInt32 B420ColorSpace
        {
            get
            {
                return (b420ColorSpace & 0b_10000) >> 4;
            }
            set
            {
                if (value == 0)
                {
                    this.b420ColorSpace &= 0xFFFFFFEF;
                    return;
                }
                this.b420ColorSpace |= 0x10;
            }
        }

        public UInt32 B3D
        {
            get
            {
                return (b3D & 0b_100000) >> 5;
            }
            set
            {
                if (value == 0)
                {
                    this.b3D &= 0xFFFFFFDF;
                    return;
                }
                this.b3D |= 0x20;
            }
        }

        public UInt32 UiReserved1
        {
            get
            {
                // Returns bits 6 to 31 shifted down to start at bit 0, so the six flag bits never
                // show in this value; a word of 0x1C5 keeps 0x1C0 and gives 7.
                return (uiReserved1 & 0xFFFFFFC0) >> 6;
            }
            set
            {
                this.uiReserved1 |= value << 6;
            }
        }

        public VidParamTiming.EVidParamType EType { get => eType; set => eType = value; }
    }
}
