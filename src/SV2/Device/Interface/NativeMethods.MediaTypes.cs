/*
 * Defines value types laid out for native interop that describe pixels, positions, sizes, frame
 * rates, video modes and timings, audio formats, encoder settings, thermometers and device
 * information, plus two helpers that pack a pixel format and a colour space into one int and split
 * it again. Data nests by containment: a rectangle holds a position and a size, a video mode holds
 * a size and a frame rate, video parameters hold a mode, and device info holds a fixed array of
 * thermometer records. Booleans are marshalled as 4-byte BOOLs, and strings and the thermometer
 * array are marshalled as fixed inline buffers. Every type's == and != route to its
 * Equals(object), which rejects null and other runtime types before comparing fields, and the
 * GetHashCode overrides chain field hashes with a shift-left-by-two-and-add step. Size, frame rate
 * and video mode also define < and > orderings under which unequal values can be neither less nor
 * greater.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Globalization;

namespace SV2.Device.Interface
{
    public partial class NativeMethods
    {
        /// <summary>
        /// Packs two enum values into one int: the pixel format fills the low 16 bits and the
        /// colour space is shifted into the bits above. For example, a pixel format with value 0x12
        /// and a colour space with value 3 give 0x00030012. Pixel format bits above the low 16 are
        /// dropped, so only values up to 0xFFFF come back unchanged from
        /// ExtractPixelFormatAndColorSpaceFromCombined.
        /// </summary>
        public static int CombinePixelFormatAndColorSpace(Xmsl_PixelFormat pixelFormat, Xmsl_ColorSpace colorSpace)
        {
            return ((int)pixelFormat & 0xffff) | ((int)colorSpace << 16);
        }

        /// <summary>
        /// Reverses CombinePixelFormatAndColorSpace: masking with 0xFFFF recovers the pixel format,
        /// and a right shift by 16 recovers the colour space. Tracing 0x00030012 gives pixel format
        /// 0x12 and colour space 3. Neither result is checked against the defined enum members, so
        /// any int yields some enum value.
        /// </summary>
        public static void ExtractPixelFormatAndColorSpaceFromCombined(int combined, out Xmsl_PixelFormat pixelFormat, out Xmsl_ColorSpace colorSpace)
        {
            pixelFormat = (Xmsl_PixelFormat)(combined & 0xffff);
            colorSpace = (Xmsl_ColorSpace)(combined >> 16);
        }

        #region XmultiSDK wrapper structures
        /// <summary>
        /// Explicit offsets pin the channels to bytes 0 to 3 in blue, green, red, alpha order, so
        /// the struct is exactly four bytes. On a little-endian machine, reading those bytes as a
        /// uint gives 0xAARRGGBB.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Xmsl_ArgbPixel
        {
            [FieldOffset(0)]
            public byte Blue;
            [FieldOffset(1)]
            public byte Green;
            [FieldOffset(2)]
            public byte Red;
            [FieldOffset(3)]
            public byte Alpha;

            /// <summary>
            /// Equality goes through Equals(object), so each comparison boxes the right-hand value;
            /// two pixels are equal only when all four bytes match.
            /// </summary>
            public static bool operator ==(Xmsl_ArgbPixel value1, Xmsl_ArgbPixel value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ArgbPixel value1, Xmsl_ArgbPixel value2)
            {
                return !(value1 == value2);
            }
            /// <summary>
            /// Returns false for null and for any object whose runtime type is not exactly this
            /// struct, so a boxed uint holding the same four bytes never compares equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ArgbPixel value = (Xmsl_ArgbPixel)obj;

                return ((Blue == value.Blue) &&
                        (Green == value.Green) &&
                        (Red == value.Red) &&
                        (Alpha == value.Alpha));
            }
            /// <summary>
            /// Seeds with the blue byte, then for each further channel shifts the running value
            /// left two bits, ORs in its top bits shifted down, and adds that channel's hash. Byte
            /// hashes are the byte values, so blue 1, green 2, red 3, alpha 4 give 1, then 4+2=6,
            /// then 24+3=27, then 108+4=112.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = Blue.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + Green.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + Red.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + Alpha.GetHashCode();
                return hash;
            }
            /// <summary>
            /// Prints channels in alpha, red, green, blue order, the reverse of their memory order.
            /// For example, alpha 255, red 10, green 20 and blue 30 print as ArgbPixel = [255, 10,
            /// 20, 30].
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "ArgbPixel = [{0}, {1}, {2}, {3}]", Alpha, Red, Green, Blue);
            }
        }

        /// <summary>
        /// Signed coordinates allow negative offsets; this type defines equality but no ordering.
        /// </summary>
        public struct Xmsl_Pos
        {
            public int m_iX;
            public int m_iY;

            public Xmsl_Pos(int x, int y)
            {
                m_iX = x;
                m_iY = y;
            }

            public static bool operator ==(Xmsl_Pos value1, Xmsl_Pos value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_Pos value1, Xmsl_Pos value2)
            {
                return !(value1 == value2);
            }
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_Pos value = (Xmsl_Pos)obj;

                return ((m_iX == value.m_iX) &&
                        (m_iY == value.m_iY));
            }
            /// <summary>
            /// Uses the same shift-and-add chain seeded with X. Because X and Y enter at different
            /// shifts, (1, 2) hashes to 6 while (2, 1) hashes to 9.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_iX.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_iY.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "({0}, {1})", m_iX, m_iY);
            }
        }

        /// <summary>
        /// Equality needs both unsigned dimensions to match, while &lt; and &gt; look only at the
        /// area.
        /// </summary>
        public struct Xmsl_Size
        {
            public uint m_uiWidth;
            public uint m_uiHeight;

            public Xmsl_Size(uint width, uint height)
            {
                m_uiWidth = width;
                m_uiHeight = height;
            }

            public static bool operator ==(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_Size value1, Xmsl_Size value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Orders by area, with width times height computed in uint. For example, 1280 x 720
            /// (921600) is less than 1920 x 1080 (2073600). Sizes with equal area but a different
            /// shape, such as 1920 x 1080 and 1080 x 1920, are neither less nor greater, yet ==
            /// reports them unequal.
            /// </summary>
            public static bool operator <(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.m_uiWidth * value1.m_uiHeight < value2.m_uiWidth * value2.m_uiHeight;
            }

            /// <summary>
            /// Mirrors &lt; with the comparison reversed, so the same equal-area behaviour applies.
            /// </summary>
            public static bool operator >(Xmsl_Size value1, Xmsl_Size value2)
            {
                return value1.m_uiWidth * value1.m_uiHeight > value2.m_uiWidth * value2.m_uiHeight;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_Size value = (Xmsl_Size)obj;

                return ((m_uiHeight == value.m_uiHeight) &&
                        (m_uiWidth == value.m_uiWidth));
            }
            /// <summary>
            /// Seeds with height rather than width. For 1920 x 1080 this gives 1080 shifted left
            /// two bits (4320) plus 1920, which is 6240.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiHeight.GetHashCode();

                hash = ((hash << 2) | (hash >> 30)) + m_uiWidth.GetHashCode();

                return hash;
            }

            /// <summary>
            /// Formats as width x height, for example 1920 x 1080; Xmsl_Rect and Xmsl_VideoMode
            /// embed this text in their own output.
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0} x {1}", m_uiWidth, m_uiHeight);
            }
        }

        /// <summary>
        /// A rectangle as a position plus a size; a default instance is a 0 x 0 rectangle at (0,
        /// 0).
        /// </summary>
        public struct Xmsl_Rect
        {
            public Xmsl_Pos m_oPos;
            public Xmsl_Size m_oSize;

            public static bool operator ==(Xmsl_Rect value1, Xmsl_Rect value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_Rect value1, Xmsl_Rect value2)
            {
                return !(value1 == value2);
            }
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_Rect value = (Xmsl_Rect)obj;

                // Compares the nested position and size through their own == operators, which in
                // turn call their Equals.
                return ((m_oPos == value.m_oPos) &&
                       (m_oSize == value.m_oSize));
            }
            public override int GetHashCode()
            {
                int hash = m_oPos.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_oSize.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Puts the size first and the position second, for example 1920 x 1080 @ (0, 0).
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0} @ {1}", m_oSize, m_oPos);
            }
        }

        /// <summary>
        /// Holds an unsigned fraction that is never reduced, so 30000/1001 and 60000/2002 differ
        /// for equality and hashing even though neither is less or greater than the other.
        /// </summary>
        public struct Xmsl_FrameRate
        {
            public uint m_uiNumerator;
            public uint m_uiDenominator;

            /// <summary>
            /// Stores the fraction as given, without reducing it or rejecting a zero denominator.
            /// </summary>
            public Xmsl_FrameRate(uint numerator, uint denominator)
            {
                m_uiNumerator = numerator;
                m_uiDenominator = denominator;
            }

            public static bool operator ==(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Compares the rates as doubles after division; for example, 30000/1001 (about 29.97)
            /// &lt; 30/1 is true. A zero denominator is handled before any division. Such a rate
            /// sorts above every rate with a nonzero denominator, and when both denominators are
            /// zero this returns false.
            /// </summary>
            public static bool operator <(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                if (value1.m_uiDenominator == 0) return false;
                if (value2.m_uiDenominator == 0) return true;
                return (((double)value1.m_uiNumerator / (double)value1.m_uiDenominator) < ((double)value2.m_uiNumerator / (double)value2.m_uiDenominator));
            }

            /// <summary>
            /// Mirrors &lt; with the zero-denominator cases swapped, so a zero-denominator rate is
            /// still the largest. It returns true whenever the left operand has a zero denominator,
            /// including when both do.
            /// </summary>
            public static bool operator >(Xmsl_FrameRate value1, Xmsl_FrameRate value2)
            {
                if (value1.m_uiDenominator == 0) return true;
                if (value2.m_uiDenominator == 0) return false;
                return (((double)value1.m_uiNumerator / (double)value1.m_uiDenominator) > ((double)value2.m_uiNumerator / (double)value2.m_uiDenominator));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_FrameRate value = (Xmsl_FrameRate)obj;

                return ((m_uiNumerator == value.m_uiNumerator) &&
                        (m_uiDenominator == value.m_uiDenominator));
            }
            public override int GetHashCode()
            {
                int hash = m_uiNumerator.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiDenominator.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Prints the quotient with two decimals in invariant number format. For example,
            /// 30000/1001 gives 29.97, 120/1 gives 120.00 and 1000/1 gives 1,000.00. A zero
            /// denominator prints NaN instead.
            /// </summary>
            public override string ToString()
            {
                if (m_uiDenominator == 0)
                    return "NaN";
                else
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "{0:N2}", (double)m_uiNumerator / (double)m_uiDenominator);
            }
        }

        /// <summary>
        /// The interlaced flag is marshalled as a 4-byte Win32 BOOL; it takes part in equality and
        /// hashing but not in either ordering operator.
        /// </summary>
        public struct Xmsl_VideoMode
        {
            public Xmsl_Size m_oFrameSize;
            public Xmsl_FrameRate m_oFrameRate;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bInterlaced;

            public static bool operator ==(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Orders lexicographically: width first, then height, then frame rate. For example,
            /// 1280 x 1080 &lt; 1920 x 720 is true because the widths differ, so the heights are
            /// never looked at.
            /// </summary>
            public static bool operator <(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                if (value1.m_oFrameSize.m_uiWidth == value2.m_oFrameSize.m_uiWidth)
                {
                    if (value1.m_oFrameSize.m_uiHeight == value2.m_oFrameSize.m_uiHeight)
                    {
                        // When width and height match, the frame rates are compared by integer
                        // quotient, so 30000/1001 counts as 29 and 30/1 as 30. Rates that truncate
                        // to the same integer are neither less nor greater. A zero denominator
                        // here is ordered as the frame rate operators order it.
                        if (value1.m_oFrameRate.m_uiDenominator == 0 || value2.m_oFrameRate.m_uiDenominator == 0)
                            return value1.m_oFrameRate < value2.m_oFrameRate;
                        return (value1.m_oFrameRate.m_uiNumerator / value1.m_oFrameRate.m_uiDenominator) <
                            (value2.m_oFrameRate.m_uiNumerator / value2.m_oFrameRate.m_uiDenominator);
                    }
                    else
                    {
                        return value1.m_oFrameSize.m_uiHeight < value2.m_oFrameSize.m_uiHeight;
                    }
                }
                else
                {
                    return value1.m_oFrameSize.m_uiWidth < value2.m_oFrameSize.m_uiWidth;
                }
            }

            /// <summary>
            /// Mirrors &lt; with the same width, height and rate precedence, falling back to the
            /// frame rate &gt; operator when a denominator is zero. The interlaced flag is ignored,
            /// so interlaced and progressive 1920 x 1080 at 25/1 are neither greater nor less, yet
            /// they are not equal.
            /// </summary>
            public static bool operator >(Xmsl_VideoMode value1, Xmsl_VideoMode value2)
            {
                if (value1.m_oFrameSize.m_uiWidth == value2.m_oFrameSize.m_uiWidth)
                {
                    if (value1.m_oFrameSize.m_uiHeight == value2.m_oFrameSize.m_uiHeight)
                    {
                        if (value1.m_oFrameRate.m_uiDenominator == 0 || value2.m_oFrameRate.m_uiDenominator == 0)
                            return value1.m_oFrameRate > value2.m_oFrameRate;
                        return (value1.m_oFrameRate.m_uiNumerator / value1.m_oFrameRate.m_uiDenominator) >
                            (value2.m_oFrameRate.m_uiNumerator / value2.m_oFrameRate.m_uiDenominator);
                    }
                    else
                    {
                        return value1.m_oFrameSize.m_uiHeight > value2.m_oFrameSize.m_uiHeight;
                    }
                }
                else
                {
                    return value1.m_oFrameSize.m_uiWidth > value2.m_oFrameSize.m_uiWidth;
                }
            }
            /// <summary>
            /// Needs an exact match of all three fields. So 30000/1001 and 29/1, which the ordering
            /// treats as neither less nor greater, still make two otherwise identical modes unequal
            /// here.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_VideoMode value = (Xmsl_VideoMode)obj;

                return ((m_oFrameSize == value.m_oFrameSize) &&
                        (m_oFrameRate == value.m_oFrameRate) &&
                        (m_bInterlaced == value.m_bInterlaced));
            }
            public override int GetHashCode()
            {
                int hash = m_oFrameSize.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_oFrameRate.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_bInterlaced.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Nests the size and frame rate text, for example Frame size = 1920 x 1080, Frame rate
            /// = 29.97 interlaced = False.
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Frame size = {0}, Frame rate = {1} interlaced = {2}",
                    m_oFrameSize, m_oFrameRate, m_bInterlaced);
            }
        }

        /// <summary>
        /// Holds full video timing: the mode plus the pixel clock, the porch and sync widths for
        /// each axis, and the sync polarities as 4-byte BOOLs. It defines equality but no ordering.
        /// </summary>
        public struct Xmsl_VideoParameters
        {
            public Xmsl_VideoMode m_oMode;
            public uint m_uiPixelClock;
            public uint m_uiHorzFrontPorch;
            public uint m_uiHorzBackPorch;
            public uint m_uiHorzSync;
            public uint m_uiVertFrontPorch;
            public uint m_uiVertBackPorch;
            public uint m_uiVertSync;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bHorzSyncPolarity;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bVertSyncPolarity;

            public static bool operator ==(Xmsl_VideoParameters value1, Xmsl_VideoParameters value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_VideoParameters value1, Xmsl_VideoParameters value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_VideoParameters value = (Xmsl_VideoParameters)obj;

                // All ten fields must match. The nested mode uses its own equality, so the
                // interlaced flag counts too.
                return ((m_oMode == value.m_oMode) &&
                      (m_uiPixelClock == value.m_uiPixelClock) &&
                      (m_uiHorzFrontPorch == value.m_uiHorzFrontPorch) &&
                      (m_uiHorzBackPorch == value.m_uiHorzBackPorch) &&
                      (m_uiHorzSync == value.m_uiHorzSync) &&
                      (m_uiVertFrontPorch == value.m_uiVertFrontPorch) &&
                      (m_uiVertBackPorch == value.m_uiVertBackPorch) &&
                      (m_uiVertSync == value.m_uiVertSync) &&
                      (m_bHorzSyncPolarity == value.m_bHorzSyncPolarity) &&
                      (m_bVertSyncPolarity == value.m_bVertSyncPolarity));
            }
            /// <summary>
            /// Chains the mode hash and then the nine remaining fields in declaration order with
            /// the shared shift-and-add step. Every field compared in Equals feeds in, so equal
            /// values hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_oMode.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiPixelClock.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiHorzFrontPorch.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiHorzBackPorch.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiHorzSync.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiVertFrontPorch.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiVertBackPorch.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiVertSync.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_bHorzSyncPolarity.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_bVertSyncPolarity.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Polarity flags print as positive for true and negative for false rather than as True
            /// or False; the other values print as numbers or nested ToString text.
            /// </summary>
            public override string ToString()
            {
                string str = "Mode = {0}, PixelClock = {1}, Horizontal front porch = {2}, Horizontal back porch = {3}, " +
                    "Horizontal sync = {4}, Vertical front porch = {5}, Vertical back porch = {6}, Vertical sync = {7}, " +
                    "Horizontal Sync Polarity = {8}, Vertical Sync Polarity = {9}";
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    str, m_oMode, m_uiPixelClock, m_uiHorzFrontPorch, m_uiHorzBackPorch,
                    m_uiHorzSync, m_uiVertFrontPorch, m_uiVertBackPorch, m_uiVertSync,
                    m_bHorzSyncPolarity ? "positive" : "negative", m_bVertSyncPolarity ? "positive" : "negative");
            }
        }

        /// <summary>
        /// Serializable audio format description; the PCM flag is a 4-byte BOOL when marshalled.
        /// </summary>
        [Serializable]
        public struct Xmsl_AudioParameters
        {
            public uint m_uiSampleRate;
            public uint m_uiSampleSize;
            public uint m_uiNbChannels;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsPcm;

            #region Overrides
            public static bool operator ==(Xmsl_AudioParameters value1, Xmsl_AudioParameters value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioParameters value1, Xmsl_AudioParameters value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioParameters value = (Xmsl_AudioParameters)obj;

                return ((m_uiSampleRate == value.m_uiSampleRate) &&
                      (m_uiSampleSize == value.m_uiSampleSize) &&
                      (m_uiNbChannels == value.m_uiNbChannels) &&
                      (m_bIsPcm == value.m_bIsPcm));
            }

            /// <summary>
            /// Chains the sample rate, sample size, channel count and PCM flag in that order, with
            /// bool hashing to 1 or 0. For example, 48000, 16, 2 and true give 48000, then 192016,
            /// then 768066, then 3072265.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiSampleRate.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiSampleSize.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_uiNbChannels.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + m_bIsPcm.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Prints every field with invariant formatting, for example Sample rate = 48000,
            /// Sample size = 16, Number of channels = 2, Is PCM = True.
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Sample rate = {0}, Sample size = {1}, Number of channels = {2}, Is PCM = {3}",
                    m_uiSampleRate, m_uiSampleSize, m_uiNbChannels, m_bIsPcm);
            }
            #endregion
        }

        /// <summary>
        /// Encoder settings where m_uiActiveParams marks which of the other fields carry a value.
        /// Equality and hashing look only at fields whose flag is set, while ToString prints all of
        /// them.
        /// </summary>
        [Serializable]
        public struct Xmsl_AudioEncodingParam
        {
            /// <summary>
            /// A flag set of active settings; each flag gates the field with the matching name in
            /// Equals and GetHashCode.
            /// </summary>
            public AudioEncodingActiveParams m_uiActiveParams;
            public uint m_uiBitRate;
            public Xmsl_AacProfile m_eProfile;
            public Xmsl_AacStreamFormat m_eStreamFormat;
            public Xmsl_AacQualityLevel m_eQualityLevel;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bUseTns;
            public uint m_uiMaxLatency;

            #region Overrides
            public static bool operator ==(Xmsl_AudioEncodingParam value1, Xmsl_AudioEncodingParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioEncodingParam value1, Xmsl_AudioEncodingParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioEncodingParam value = (Xmsl_AudioEncodingParam)obj;

                // For each of the six settings, both sides must agree on whether its flag is set,
                // and the values must match only when it is set; a value held in an inactive field
                // is ignored. For example, two instances with only the bitrate flag and bitrate
                // 128000 are equal even if their profiles differ.
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) != value.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) && m_uiBitRate != value.m_uiBitRate)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) != value.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) && m_eProfile != value.m_eProfile)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) != value.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) && m_eQualityLevel != value.m_eQualityLevel)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) != value.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) && m_eStreamFormat != value.m_eStreamFormat)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) != value.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) && m_bUseTns != value.m_bUseTns)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) != value.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) && m_uiMaxLatency != value.m_uiMaxLatency)
                {
                    return false;
                }

                // Reached only when all six settings agree on their flag and, where flagged, on
                // their value.
                return true;
            }

            public override int GetHashCode()
            {
                // Seeds the hash with the flag set itself, so which settings are active feeds into
                // the result.
                int hash = m_uiActiveParams.GetHashCode();
                // An inactive setting adds 0 instead of its value's hash, so whatever an unused
                // field holds leaves the hash unchanged, in line with Equals.
                hash = ((hash << 2) | (hash >> 30)) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) ? m_uiBitRate.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) ? m_eProfile.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) ? m_eQualityLevel.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) ? m_eStreamFormat.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) ? m_bUseTns.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) ? m_uiMaxLatency.GetHashCode() : 0);
                return hash;
            }

            /// <summary>
            /// Prints every field whether active or not, so the text can show values that Equals
            /// ignores.
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Bitrate = {0}, Profile = {1}, Quality = {2}, StreamFormat = {3}, UseTNS = {4}, MaxLatency = {5}",
                    m_uiBitRate, m_eProfile, m_eQualityLevel, m_eStreamFormat, m_bUseTns, m_uiMaxLatency);
            }
            #endregion
        }

        /// <summary>
        /// A thermometer record, stored inside the device info struct's fixed inline array.
        /// </summary>
        [Serializable]
        public struct Xmsl_ThermometerInfo
        {
            public Xmsl_SubDeviceType m_eSubDeviceType;
            public uint m_uiThermometerId;
            /// <summary>
            /// Marshalled as a fixed 16-character buffer inline in the struct. ByValTStr keeps one
            /// of those characters for the terminating null, so names longer than 15 characters are
            /// cut short on the way to native memory.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string m_szName;

            public static bool operator ==(Xmsl_ThermometerInfo value1, Xmsl_ThermometerInfo value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ThermometerInfo value1, Xmsl_ThermometerInfo value2)
            {
                return !(value1 == value2);
            }
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ThermometerInfo value = (Xmsl_ThermometerInfo)obj;

                // The name compares by string value, and two null names are equal because string
                // == accepts null.
                return ((m_eSubDeviceType == value.m_eSubDeviceType) &&
                      (m_uiThermometerId == value.m_uiThermometerId) &&
                      (m_szName == value.m_szName));
            }
            /// <summary>
            /// A null name adds 0. The hash takes the name before the id, a different order from
            /// Equals, which does not affect consistency. String hashes are not guaranteed to stay
            /// the same across processes, so these hashes are not fit for storage.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_eSubDeviceType.GetHashCode();
                hash = ((hash << 2) | (hash >> 30)) + (m_szName != null ? m_szName.GetHashCode() : 0);
                hash = ((hash << 2) | (hash >> 30)) + m_uiThermometerId.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Prints the id first, then the sub-device type's enum name, then the name.
            /// </summary>
            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Thermometer ID = {0}, Type = {1}, Name = {2}",
                    m_uiThermometerId, m_eSubDeviceType, m_szName);
            }
        }

        [Serializable]
        public partial struct Xmsl_DeviceInfo
        {
            /// <summary>
            /// With sequential layout, these two 16-bit identifiers share one 4-byte slot ahead of
            /// the uint fields that follow.
            /// </summary>
            public UInt16 m_uiDeviceId;
            public UInt16 m_uiVendorId;
            public uint m_uiSubSystemId;
            public uint m_uiAsicRev;
            public uint m_uiPcbRev;
            /// <summary>
            /// Each of these four strings is a fixed 64-character inline buffer, so at most 63
            /// characters plus the terminator pass to or from native memory.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szProductName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szPcbNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szFirmwareVersion;
            /// <summary>
            /// Each of the next three flags is a 4-byte BOOL in the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bSysProcessorOnBoard;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bSysProcessorOnPrimaryBus;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bExtProcessorAvailable;
            public uint m_uiLocalMemorySize;
            public uint m_uiSystemMemorySize;
            public uint m_uiMaxApertureSize;
            public uint m_uiChipCount;
            public uint m_uiChipIndex;
            /// <summary>
            /// A fixed 12-character inline buffer, leaving 11 usable characters before the
            /// terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string m_szPinsReleaseDate;
            public uint m_uiVinCount;
            public uint m_uiVinPassthroughCount;
            public uint m_uiVoutCount;
            public uint m_uiOnBoardVoutCount;
            public uint m_uiAinCount;
            public uint m_uiAoutCount;
            /// <summary>
            /// The number of meaningful entries in m_aoThermoInfo; Equals compares only that many
            /// entries.
            /// </summary>
            public uint m_uiThermometerCount;
            /// <summary>
            /// Marshalled as exactly 8 inline thermometer records; entries at or past
            /// m_uiThermometerCount play no part in Equals.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Xmsl_ThermometerInfo[] m_aoThermoInfo;

            public static bool operator ==(Xmsl_DeviceInfo value1, Xmsl_DeviceInfo value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_DeviceInfo value1, Xmsl_DeviceInfo value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_DeviceInfo value = (Xmsl_DeviceInfo)obj;
                // Compares every scalar and string field first. The thermometer count is among
                // them, so both sides agree on how many entries to check before the loop indexes
                // either array.
                bool equals = ((m_uiDeviceId == value.m_uiDeviceId) &&
                  (m_uiVendorId == value.m_uiVendorId) &&
                  (m_uiSubSystemId == value.m_uiSubSystemId) &&
                  (m_uiAsicRev == value.m_uiAsicRev) &&
                  (m_uiPcbRev == value.m_uiPcbRev) &&
                  (m_szProductName == value.m_szProductName) &&
                  (m_szSerialNumber == value.m_szSerialNumber) &&
                  (m_szPcbNumber == value.m_szPcbNumber) &&
                  (m_szFirmwareVersion == value.m_szFirmwareVersion) &&
                  (m_bSysProcessorOnBoard == value.m_bSysProcessorOnBoard) &&
                  (m_bSysProcessorOnPrimaryBus == value.m_bSysProcessorOnPrimaryBus) &&
                  (m_bExtProcessorAvailable == value.m_bExtProcessorAvailable) &&
                  (m_uiLocalMemorySize == value.m_uiLocalMemorySize) &&
                  (m_uiSystemMemorySize == value.m_uiSystemMemorySize) &&
                  (m_uiMaxApertureSize == value.m_uiMaxApertureSize) &&
                  (m_uiChipCount == value.m_uiChipCount) &&
                  (m_uiChipIndex == value.m_uiChipIndex) &&
                  (m_szPinsReleaseDate == value.m_szPinsReleaseDate) &&
                  (m_uiVinCount == value.m_uiVinCount) &&
                  (m_uiVinPassthroughCount == value.m_uiVinPassthroughCount) &&
                  (m_uiVoutCount == value.m_uiVoutCount) &&
                  (m_uiOnBoardVoutCount == value.m_uiOnBoardVoutCount) &&
                  (m_uiAinCount == value.m_uiAinCount) &&
                  (m_uiAoutCount == value.m_uiAoutCount) &&
                  (m_uiThermometerCount == value.m_uiThermometerCount));
                // Walks entries 0 to count-1 using the thermometer record's ==, and stops at the
                // first mismatch because the loop condition also tests equals. A count of 0 skips
                // the arrays entirely, so they are never read in that case.
                if (equals && m_uiThermometerCount > 0)
                {
                    for (int i = 0; equals && i < m_uiThermometerCount; ++i)
                    {
                        equals = m_aoThermoInfo[i] == value.m_aoThermoInfo[i];
                    }
                }
                return equals;
            }
        }
    }
    #endregion    
}
