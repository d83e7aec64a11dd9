using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SV2.Device.Core;

namespace EdidParser
{
    public static class EdidUtils
    {
        /// <summary>
        /// Raw 18-byte detailed timing descriptor laid over the descriptor bytes. Fields that share
        /// an offset read the same byte. The public properties mask and shift out each field's own
        /// bits, so the private fields must not be read directly.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 18)]
        public struct SEdidDetailedRaw
        {
            [FieldOffset(0)]
            private UInt16 uiPixelClock;                  // 0 * Pixel Clock LS Byte
            [FieldOffset(2)]
            private byte uiHActiveLow;                  // 2 * Hactive LS Byte
            [FieldOffset(3)]
            private byte uiHBlankingLow;                // 3 * HBlanking LS Byte
            [FieldOffset(4)]
            private byte uiHBlankingHigh;               // 4 * HBlanking MS Nibble
            [FieldOffset(4)]
            private byte uiHActiveHigh;                 // 4 * Hactive MS Nibble
            [FieldOffset(5)]
            private byte uiVActiveLow;                  // 5 * Vactive LS Byte
            [FieldOffset(6)]
            private byte uiVBlankingLow;                // 6 * Vblanking LS Byte
            [FieldOffset(7)]
            private byte uiVBlankingHigh;               // 7 * Vblanking MS Nibble
            [FieldOffset(7)]
            private byte uiVActiveHigh;                 // 7 * Vactive MS Nibble
            [FieldOffset(8)]
            private byte uiHSyncOffsetLow;              // 8 * HSync Offset LS Byte
            [FieldOffset(9)]
            private byte uiHSyncWidthLow;               // 9 * HSync Width LS Byte
            [FieldOffset(10)]
            private byte uiVSyncWidthLow;               // 10 * Vsync Width LS Nibble
            [FieldOffset(10)]
            private byte uiVSyncOffsetLow;              // 10 * Vsync Offset LS Nibble
            [FieldOffset(11)]
            private byte uiVSyncWidthHigh;              // 11 * Vsync Width MS Bits
            [FieldOffset(11)]
            private byte uiVSyncOffsetHigh;             // 11 * Vsync Offset MS Bits
            [FieldOffset(11)]
            private byte uiHSyncWidthHigh;              // 11 * HSync Width MS Bits
            [FieldOffset(11)]
            private byte uiHSyncOffsetHigh;             // 11 * HSync Offset MS Bits
            [FieldOffset(12)]
            private byte uiHImageSizeLow;               // 12 * Hor Image Size LS Byte
            [FieldOffset(13)]
            private byte uiVImageSizeLow;               // 13 * Ver Image Size LS Byte
            [FieldOffset(14)]
            private byte uiVImageSizeHigh;              // 14 * Ver Image Size MS Nibble
            [FieldOffset(14)]
            private byte uiHImageSizeHigh;              // 14 * Hor Image Size MS Nibble
            [FieldOffset(15)]
            private byte uiHBorder;                     // 15 * Hor Border (Pixel)
            [FieldOffset(16)]
            private byte uiVBorder;                     // 16 * Ver Border (Line)
            [FieldOffset(17)]
            private byte uiStereoModeLow;               // 17 * bit b0
            [FieldOffset(17)]
            private byte uiSyncSignalSyncOnGreenOrHSyncPol;     // 17 * Bit[1:2] : Sync on green (for Analog Schemes) or Hsync polarity (for Digital schemes)
            [FieldOffset(17)]
            private byte uiSyncSignalSerrateOrVSyncPol;         // 17 * Bit[2:4] : Serrate (for Analog Schemes) or Vsync polarity (for Digital schemes)
            [FieldOffset(17)]
            private byte uiSyncSignalScheme;            // 17 * Bit[3:5] : Vsync Signal scheme
            [FieldOffset(17)]
            private byte uiStereoModeHigh;              // 17 * Bit[5:7] High Stereo Mode (Used in combination with StereoModeLow to make a 3 bits value. See previous enumerate for meaning of values 
            [FieldOffset(17)]
            private byte uiInterlaced;                  // Bit[7]: Interlaced = 1/Non-interlaced = 0 

            /// <summary>
            /// Example: if byte 4 is 0x7A, this gives 0x0A and UiHActiveHigh gives 0x07.
            /// </summary>
            public byte UiHBlankingHigh => (byte)(this.uiHBlankingHigh & 0x0f);
            public byte UiHActiveHigh => (byte)(this.uiHActiveHigh >> 4);
            public byte UiVBlankingHigh => (byte)(this.uiVBlankingHigh & 0x0f);
            public byte UiVActiveHigh => (byte)(this.uiVActiveHigh >> 4);
            public byte UiVSyncWidthLow => (byte)(this.uiVSyncWidthLow & 0x0f);
            public byte UiVSyncOffsetLow => (byte)(this.uiVSyncOffsetLow >> 4);
            /// <summary>
            /// Byte 11 packs four 2-bit fields. Vsync width uses bits 0-1, vsync offset bits 2-3,
            /// hsync width bits 4-5 and hsync offset bits 6-7.
            /// </summary>
            public byte UiVSyncWidthHigh => (byte)(this.uiVSyncWidthHigh & 3);
            public byte UiVSyncOffsetHigh => (byte)((this.uiVSyncOffsetHigh & 12) >> 2);
            public byte UiHSyncWidthHigh => (byte)((this.uiHSyncWidthHigh & 48) >> 4);
            public byte UiHSyncOffsetHigh => (byte)(this.uiHSyncOffsetHigh >> 6);
            public byte UiVImageSizeHigh => (byte)(this.uiVImageSizeHigh & 0x0f);
            public byte UiHImageSizeHigh => (byte)(this.uiHImageSizeHigh >> 4);
            /// <summary>
            /// Byte 17 packs stereo low (bit 0), two sync flags (bits 1 and 2), the sync scheme
            /// (bits 3-4), stereo high (bits 5-6) and interlaced (bit 7).
            /// </summary>
            public byte UiStereoModeLow => (byte)(this.uiStereoModeLow & 1);
            public byte UiSyncSignalSyncOnGreenOrHSyncPol => (byte)((this.uiSyncSignalSyncOnGreenOrHSyncPol & 2) >> 1);
            public byte UiSyncSignalSerrateOrVSyncPol => (byte)((this.uiSyncSignalSerrateOrVSyncPol & 4) >> 2);
            public byte UiSyncSignalScheme => (byte)((this.uiSyncSignalScheme & 24) >> 3);
            public byte UiStereoModeHigh => (byte)((this.uiStereoModeHigh & 96) >> 5);
            public byte UiInterlaced => (byte)(this.uiInterlaced >> 7);
            /// <summary>
            /// Read as a little-endian 16-bit value in units of 10 kHz.
            /// </summary>
            public UInt16 UiPixelClock { get { return this.uiPixelClock; } }
            public byte UiHActiveLow { get { return this.uiHActiveLow; } }
            public byte UiHBlankingLow { get { return this.uiHBlankingLow;  } }
            public byte UiVActiveLow { get { return this.uiVActiveLow; } }
            public byte UiVBlankingLow { get { return this.uiVBlankingLow; } }
            public byte UiHSyncOffsetLow { get { return this.uiHSyncOffsetLow; } }
            public byte UiHSyncWidthLow { get { return this.uiHSyncWidthLow; } }
            public byte UiHImageSizeLow { get { return this.uiHImageSizeLow; } }
            public byte UiVImageSizeLow { get { return this.uiVImageSizeLow; } }
            public byte UiHBorder { get { return this.uiHBorder; } }
            public byte UiVBorder { get { return this.uiVBorder; } }
        };


        /// <summary>
        /// The sync scheme values and the stereo values overlap, since both start at 0. Compare
        /// only within one group.
        /// </summary>
        private enum EDetailedTiming
        {
            DETAILED_SYNC_SIGNAL_SCHEME_ANALOG_COMPOSITE = 0,
            DETAILED_SYNC_SIGNAL_SCHEME_BIPOLAR_ANALOG_COMPOSITE,
            DETAILED_SYNC_SIGNAL_SCHEME_DIGITAL_COMPOSITE,
            DETAILED_SYNC_SIGNAL_SCHEME_DIGITAL_SEPARATE,

            DETAILED_STEREO_MODE_NO_STEREO = 0,
            DETAILED_STEREO_MODE_STEREO_FIELD_SEQUENTIAL_RIGHT_IMAGE = 0x02,
            DETAILED_STEREO_MODE_STEREO_FIELD_SEQUENTIAL_LEFT_IMAGE = 0x04,

            DETAILED_STEREO_MODE_STEREO_2WAY_INTERLEAVED_RIGHT_IMAGE = 0x03,
            DETAILED_STEREO_MODE_STEREO_2WAY_INTERLEAVED_LEFT_IMAGE = 0x05,

            DETAILED_STEREO_MODE_STEREO_4WAY_INTERLEAVED = 0x06,
            DETAILED_STEREO_MODE_STEREO_SIDE_BY_SIDE_INTERLEAVED = 0x07
        };   

        /// <summary>
        /// Decoded descriptor with every field widened to 32 bits. outerUnion holds analog flags
        /// (analogSync) or digital-separate polarities (digitalSeparateSync) in the same memory,
        /// chosen by uiSyncSignalScheme.
        /// </summary>
        private struct SDetailed
        {
            public UInt32 uiPixelClock;                       // Pixel Clock in 10 kiloHz
            public UInt32 uiHActive;                          // Hactive Pixels AA
            public UInt32 uiHBlanking;                        // Hblanking Pixels BB
            public UInt32 uiVActive;                          // Vactive Lines DD
            public UInt32 uiVBlanking;                        // Vblanking Lines EE
            public UInt32 uiHSyncOffset;                      // Hsync Offset Pixels GG
            public UInt32 uiHSyncWidth;                       // Hsync Pulse Width Pixels HH
            public UInt32 uiVSyncOffset;                      // Vsync Offset Lines II
            public UInt32 uiVSyncWidth;                       // Vsync Pulse Width Lines JJ
            public UInt32 uiHImageSize;                       // Horizontal size of Image LL
            public UInt32 uiVImageSize;                       // Vertical size of Image MM
            public UInt32 uiHBorder;                          // Hor Border (Pixel) NN
            public UInt32 uiVBorder;                          // Ver Border (Line) OO
            public UInt32 uiStereoMode;
            public UInt32 uiSyncSignalScheme;                 // Vsync Signal scheme
            [StructLayout(LayoutKind.Explicit)]
            public struct OuterUnion
            {
                [FieldOffset(0)]
                public AnalogSync analogSync;
                [FieldOffset(0)]
                public DigitalSeparateSync digitalSeparateSync;

                public struct AnalogSync
                {
                    [StructLayout(LayoutKind.Explicit)]
                    public struct InnerUnion
                    {
                        [FieldOffset(0)]
                        public bool bSyncOnGreen;                         // Sync on Green
                        [FieldOffset(0)]
                        public UInt32 uiCompositePolarity;
                    };
                    public bool bSerration;                           // Serration on Analog Schemes
                    public InnerUnion innerUnion;
                };
                public struct DigitalSeparateSync
                {
                    public UInt32 uiHSyncPolarity;                    // H and VSync polarities
                    public UInt32 uiVSyncPolarity;                    // H and VSync polarities
                };
            };
            public OuterUnion outerUnion;
            public bool bInterlaced;                          // Scans interlaced (True) or non-interlaced (False)
        };

        /// <summary>
        /// The data is valid when all bytes, including the stored checksum byte, add to zero modulo
        /// 256. A null array gives false. uiDataSize must not exceed the array length.
        /// </summary>
        public static bool Is8BitsChecksumValid(uint uiDataSize, ref byte[] paui8Data)
        {

            bool bReply = false;

            if (paui8Data != null)
            {
                byte ui8Sum = 0;
                for (uint ui = 0; ui < uiDataSize; ui++)
                {
                    ui8Sum += paui8Data[ui];
                }
                bReply = (ui8Sum == 0);
            }

            return bReply;
        }

        /// <summary>
        /// Returns the byte that makes the sum of the data plus that byte equal zero modulo 256.
        /// Example: a sum of 0x37 gives 0xC9. A null array gives 0.
        /// </summary>
        public static byte Compute8BitsChecksum(uint uiDataSize, ref byte[] paui8Data)
        {

            byte ui8Checksum = 0;

            if (paui8Data != null)
            {
                byte ui8Sum = 0;
                for (uint ui = 0; ui < uiDataSize; ui++)
                {
                    ui8Sum += paui8Data[ui];
                }
                ui8Checksum = (byte)(-ui8Sum);
                byte check = (byte)(ui8Sum + ui8Checksum);
                if (check != 0)
                    return 0;
            }

            return ui8Checksum;
        }

        /// <summary>
        /// Decodes a raw descriptor into poVidParam. It returns true only when active width, active
        /// height and pixel clock are all non-zero. A null poVidParam still gets that validity
        /// result, with nothing filled in.
        /// </summary>
        public static bool ConvertDetailedDescriptorToVidParam(ref SEdidDetailedRaw roRawData, ref VidParamTiming poVidParam)
        {
            bool bSuccess = false;

            SDetailed oData = default;

            oData.uiPixelClock = roRawData.UiPixelClock;                                                                                             // Pixel Clock in 10 kiloHz
            // Joins the 4-bit high part and the 8-bit low byte. Example: high 7 and low 0x80 give
            // 0x780, which is 1920.
            oData.uiHActive = (uint)((roRawData.UiHActiveLow & 0xff) | ((uint)roRawData.UiHActiveHigh << 8));   // Hactive Pixels Low 8 bits
            oData.uiHBlanking = (uint)((roRawData.UiHBlankingLow & 0xff) | ((uint)roRawData.UiHBlankingHigh << 8));   // Hblanking Pixels Low 8 bits 
            oData.uiVActive = (uint)((roRawData.UiVActiveLow & 0xff) | ((uint)roRawData.UiVActiveHigh << 8));   // Vactive Lines Low 8 bits
            oData.uiVBlanking = (uint)((roRawData.UiVBlankingLow & 0xff) | ((uint)roRawData.UiVBlankingHigh << 8));   // Vblanking Lines Low 8 bits
            oData.uiHSyncOffset = (uint)((roRawData.UiHSyncOffsetLow & 0xff) | ((uint)roRawData.UiHSyncOffsetHigh << 8));  // Hsync Offset Pixels Low 8 bits
            oData.uiHSyncWidth = (uint)((roRawData.UiHSyncWidthLow & 0xff) | ((uint)roRawData.UiHSyncWidthHigh << 8));  // Hsync Pulse Width Pixels Low 8 bits
            oData.uiVSyncOffset = (uint)((roRawData.UiVSyncOffsetLow & 0xff) | ((uint)roRawData.UiVSyncOffsetHigh << 4));  // Vsync Offset Lines Low 8 bits
            oData.uiVSyncWidth = (uint)((roRawData.UiVSyncWidthLow & 0xff) | ((uint)roRawData.UiVSyncWidthHigh << 4));  // Vsync Pulse Width Lines Low 8 bits
            oData.uiHImageSize = (uint)((roRawData.UiHImageSizeLow & 0xff) | ((uint)roRawData.UiHImageSizeHigh << 8));  // Horizontal size of Image in mm 8 bits Low
            oData.uiVImageSize = (uint)((roRawData.UiVImageSizeLow & 0xff) | ((uint)roRawData.UiVImageSizeHigh << 8));  // Vertical size of Image in mm 8 bits Low
            oData.uiHBorder = roRawData.UiHBorder;                                                                                          // Hor Border (Pixel)
            oData.uiVBorder = roRawData.UiVBorder;                                                                                          // Ver Border (Line) 
            // The high stereo bits are shifted by 8 rather than placed next to bit 0, so this
            // value does not line up with the EDetailedTiming stereo values.
            oData.uiStereoMode = (uint)((roRawData.UiStereoModeLow & 0xff) | ((uint)roRawData.UiStereoModeHigh << 8)); // Stereo Mode
            oData.bInterlaced = Convert.ToBoolean(roRawData.UiInterlaced);                                                                // Interlaced boolean
            // Cleared first because analogSync and digitalSeparateSync share memory. Any scheme that
            // is not digital separate writes only part of it.
            oData.outerUnion.digitalSeparateSync.uiHSyncPolarity = 0;
            oData.outerUnion.digitalSeparateSync.uiVSyncPolarity = 0;
            oData.uiSyncSignalScheme = roRawData.UiSyncSignalScheme;                                                                    // Synchronization signal scheme
            // Only the digital separate scheme stores real H/V polarities. The other schemes reuse
            // the same two bits as serration and sync-on-green or composite polarity flags.
            if (oData.uiSyncSignalScheme != (uint)EDetailedTiming.DETAILED_SYNC_SIGNAL_SCHEME_DIGITAL_SEPARATE)
            {
                oData.outerUnion.analogSync.bSerration = Convert.ToBoolean(roRawData.UiSyncSignalSerrateOrVSyncPol);              // Serration (not used: the detailed mode indicates whether monitor uses serrated sync or not) 
                if (oData.uiSyncSignalScheme != (uint)EDetailedTiming.DETAILED_SYNC_SIGNAL_SCHEME_DIGITAL_COMPOSITE)
                {
                    oData.outerUnion.analogSync.innerUnion.uiCompositePolarity = roRawData.UiSyncSignalSyncOnGreenOrHSyncPol;   // Bipolar Analog composite polarity 
                }
                else
                {
                    oData.outerUnion.analogSync.innerUnion.bSyncOnGreen = Convert.ToBoolean(roRawData.UiSyncSignalSyncOnGreenOrHSyncPol);
                }
            }
            else
            {
                oData.outerUnion.digitalSeparateSync.uiHSyncPolarity = roRawData.UiSyncSignalSyncOnGreenOrHSyncPol;                       // Hsync Polarity for Digital Separate Scheme 
                oData.outerUnion.digitalSeparateSync.uiVSyncPolarity = roRawData.UiSyncSignalSerrateOrVSyncPol;                           // Vsync Polarity for Digital Separate Scheme 
            }

            if (oData.bInterlaced)
            {
                // For interlaced modes the descriptor gives lines per field. Doubling gives the
                // frame height and must happen before the zero check and before SetVerticalActive.
                oData.uiVActive *= 2;                                                                 // Interlaced: height is double
            }
            if (oData.uiHActive != 0 && oData.uiVActive != 0 && oData.uiPixelClock != 0)
            {
                if (poVidParam != null)
                {
                    poVidParam.ClearData();
                    // Converts 10 kHz units to kHz. Example: 14850 gives 148500 kHz.
                    poVidParam.SetPixelClockInKiloHz(oData.uiPixelClock * 10);
                    poVidParam.SetInterlaced(oData.bInterlaced);
                    poVidParam.SetHorizontalActive(oData.uiHActive);
                    poVidParam.SetHorizontalFrontPorch(oData.uiHSyncOffset);
                    poVidParam.SetHorizontalSync(oData.uiHSyncWidth);
                    // Back porch is whatever blanking is left after the sync and front porch, so
                    // those two must be set first. Example: 280 - 44 - 88 = 148. Unsigned maths
                    // wraps if sync plus offset is larger than the blanking.
                    poVidParam.SetHorizontalBackPorch(oData.uiHBlanking - poVidParam.GetHorizontalSync() - poVidParam.GetHorizontalFrontPorch());
                    // Polarity is set only for digital separate sync. Otherwise whatever ClearData
                    // leaves is kept.
                    if (oData.uiSyncSignalScheme == (uint)EDetailedTiming.DETAILED_SYNC_SIGNAL_SCHEME_DIGITAL_SEPARATE)
                    {
                        poVidParam.SetHorizontalPolarityPositive(Convert.ToBoolean(oData.outerUnion.digitalSeparateSync.uiHSyncPolarity));
                    }                    
                    poVidParam.SetVerticalActive(oData.uiVActive);
                    poVidParam.SetVerticalFrontPorch(oData.uiVSyncOffset);
                    poVidParam.SetVerticalSync(oData.uiVSyncWidth);
                    poVidParam.SetVerticalBackPorch(oData.uiVBlanking - poVidParam.GetVerticalSync() - poVidParam.GetVerticalFrontPorch());
                    if (oData.uiSyncSignalScheme == (uint)EDetailedTiming.DETAILED_SYNC_SIGNAL_SCHEME_DIGITAL_SEPARATE)
                    {
                        poVidParam.SetVerticalPolarityPositive(Convert.ToBoolean(oData.outerUnion.digitalSeparateSync.uiVSyncPolarity));
                    }
                    // The rates are computed after every timing field is set, since they come from
                    // the values stored in poVidParam.
                    uint uiHorRate = poVidParam.ComputeHorizontalRateInHz();
                    poVidParam.SetHorizontalRateInHz(uiHorRate);
                    uint uiVRate = poVidParam.ComputeVerticalRateInHz();
                    poVidParam.SetVerticalRateInHz(uiVRate);
                    poVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_DDC);
                }
                bSuccess = true;
            }
            return bSuccess;
        }

        /// <summary>
        /// Fills the list with a hex table of ten bytes per row, each row labelled with its
        /// starting offset. The list is cleared only after both input checks pass. A null prefix
        /// means no prefix.
        /// </summary>
        public static bool GetFormatedEdidDataStrings(uint uiEDIDRawDataSize, ref byte[] paui8EDIDRawData, ref List<string> roFormatedEdidDataStings, ref char[] pszPrefix)
        {
            if (uiEDIDRawDataSize == 0)
                return false;
            if (paui8EDIDRawData == null)
                return false;
            roFormatedEdidDataStings.Clear();

            string prefix = pszPrefix != null ? new string(pszPrefix) : string.Empty;

            roFormatedEdidDataStings.Add(prefix + "128 BYTES OF EDID CODE:");
            roFormatedEdidDataStings.Add(prefix + "       0  1  2  3  4  5  6  7  8  9");
            roFormatedEdidDataStings.Add(prefix + "     ______________________________");

            uint i = 0;
            // The strict "<" leaves the last row to the tail loop even when the size is a multiple
            // of 10. Example: 128 bytes give twelve full rows and a tail row at offset 120 with 8
            // bytes. 20 bytes give one full row and a full tail row at offset 10.
            while (i + 10 < uiEDIDRawDataSize)
            {
                var sData = string.Format(@"{0:D3} | {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2} {8:X2} {9:X2} {10:X2}", i, paui8EDIDRawData[i], paui8EDIDRawData[i + 1], paui8EDIDRawData[i + 2], paui8EDIDRawData[i + 3], paui8EDIDRawData[i + 4], paui8EDIDRawData[i + 5], paui8EDIDRawData[i + 6], paui8EDIDRawData[i + 7], paui8EDIDRawData[i + 8], paui8EDIDRawData[i + 9]);
                roFormatedEdidDataStings.Add(prefix + sData);

                i += 10;
            }

            if (i < uiEDIDRawDataSize)
            {
                var szData = string.Format(@"{0:D3} |", i);
                while (i < uiEDIDRawDataSize)
                {
                    string szToAdd = string.Format(@" {0:X2}", paui8EDIDRawData[i]);
                    ++i;
                    szData += szToAdd;
                }
                roFormatedEdidDataStings.Add(prefix + szData);
            }

            // An empty line with just the prefix separates the table from the size line.
            roFormatedEdidDataStings.Add(prefix);
            {
                var szData = string.Format("Real Buffer Size: {0:d} Bytes", uiEDIDRawDataSize);
                roFormatedEdidDataStings.Add(prefix + szData);
            }

            return true;
        }
    }
}
