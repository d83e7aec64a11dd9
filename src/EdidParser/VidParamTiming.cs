/*
 * Defines the abstract description of one video timing that each family-specific lookup fills in.
 * Subclasses store the counts, rates and flags behind the get and set methods, and this base
 * derives totals, rates and effective pixel clocks from them. Equality is tolerant: pixel and line
 * counts, vertical rate and the interlace, 4:2:0 and 3D flags must match exactly. The horizontal
 * rate in kilohertz may differ by one, and pixel clocks need only agree within a percentage band.
 * The hash mixes only the exact-match fields, so timings equal under the tolerant test still hash
 * alike.
 */
using System;

namespace EdidParser
{
    /** The Final Video Mode Specification */
    public abstract class VidParamTiming
    {

        /// <summary>
        /// Single-bit masks meant to be ORed into a uint attribute word and tested with (word &amp;
        /// mask) == mask.
        /// </summary>
        public enum EVidParamAttribute
        {
            VIDPARAM_ATTRIB_INTERLACED_MASK = 1,
            VIDPARAM_ATTRIB_OVERSCAN_MASK = 2,
            VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK = 4,
            VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK = 8,
            VIDPARAM_ATTRIB_REDUCED_BLANKING_MASK = 128,
            VIDPARAM_ATTRIB_SPECIAL_DVI_OUTPUTFORMAT = 0x10000000
        }

        /// <summary>
        /// uint copies of three masks, usable where a uint constant is needed without a cast.
        /// </summary>
        public const uint AttrInterlaced = (uint)EVidParamAttribute.VIDPARAM_ATTRIB_INTERLACED_MASK;
        public const uint AttrHSyncPos = (uint)EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_HSYNC_MASK;
        public const uint AttrVSyncPos = (uint)EVidParamAttribute.VIDPARAM_ATTRIB_POSITIVE_VSYNC_MASK;

        /// <summary>
        /// Family of a timing; CUSTOM is 0, so a zeroed value reads as custom, and NOTVALID is 255.
        /// </summary>
        public enum EVidParamType
        {
            VIDPARAM_TYPE_CUSTOM,
            VIDPARAM_TYPE_DMT,
            VIDPARAM_TYPE_DMT_RB,
            VIDPARAM_TYPE_CVT,
            VIDPARAM_TYPE_CVT_RB,
            VIDPARAM_TYPE_GTF,
            VIDPARAM_TYPE_CEA,
            VIDPARAM_TYPE_SMPTE = 16,
            VIDPARAM_TYPE_DDC = 32,
            VIDPARAM_TYPE_NOTVALID = 255
        }

        // Destructor
        ~VidParamTiming()
        {
        }

        //Mandatory fonctions
        /** Reset to invalid data. */
        public abstract void ClearData();

        public abstract UInt32 GetHorizontalActive();
        public abstract UInt32 GetVerticalActive();

        public abstract bool IsInterlaced();
        public abstract bool Is420ColorSpace();
        public abstract bool Is3D();

        public abstract UInt32 GetPixelClockInHz();
        public abstract UInt32 GetPixelClockInKiloHz();

        public abstract UInt32 GetHorizontalRateInHz();
        public abstract UInt32 GetHorizontalRateInKiloHz();

        public abstract UInt32 GetHorizontalFrontPorch();
        public abstract UInt32 GetHorizontalSync();
        public abstract UInt32 GetHorizontalBackPorch();
        public abstract UInt32 GetHorizontalOverscan();

        /// <summary>
        /// 4:2:0 alone halves the clock, 3D alone doubles it, and both or neither leave it
        /// unchanged. For 148,500,000 Hz, 4:2:0 gives 74,250,000 and 3D gives 297,000,000; halving
        /// by shift drops an odd last hertz.
        /// </summary>
        public UInt32 GetEffectivePixelClockInHz()
        {
            UInt32 uiPixclock = GetPixelClockInHz();

            if (Is3D() == false && Is420ColorSpace() == true)
            {
                uiPixclock >>= 1;
            }
            else
            if (Is3D() == true && Is420ColorSpace() == false)
            {
                uiPixclock <<= 1;
            }

            return uiPixclock;
        }

        /// <summary>
        /// Same rule as the hertz version applied to the kilohertz value; the two branches are
        /// tested in the other order but cannot both hold, so the result follows the same rule.
        /// </summary>
        public UInt32 GetEffectivePixelClockInKiloHz()
        {
            UInt32 uiPixclockInKHz = GetPixelClockInKiloHz();

            if (Is3D() == true && Is420ColorSpace() == false)
            {
                uiPixclockInKHz <<= 1;
            }
            else
            if (Is3D() == false && Is420ColorSpace() == true)
            {
                uiPixclockInKHz >>= 1;
            }

            return uiPixclockInKHz;
        }

        public abstract bool IsHorizontalPolarityPositive();

        public abstract UInt32 GetVerticalRateInHz();
        public abstract UInt32 GetVerticalFrontPorch();
        public abstract UInt32 GetVerticalSync();
        public abstract UInt32 GetVerticalBackPorch();

        public abstract bool IsVerticalPolarityPositive();

        public abstract UInt32 GetVerticalOverscan();

        public abstract EVidParamType GetVideoFamilyType();


        public abstract void SetHorizontalActive(UInt32 uiHorizontalActive);
        public abstract void SetVerticalActive(UInt32 uiVerticalActive);

        public abstract void SetPixelClockInHz(UInt32 uiPixelClockInHz);
        public abstract void SetPixelClockInKiloHz(UInt32 uiPixelClockInKiloHz);

        public abstract void SetHorizontalRateInHz(UInt32 uiHRateInHz);
        public abstract void SetHorizontalRateInKiloHz(UInt32 uiHRateInKiloHz);

        public abstract void SetHorizontalFrontPorch(UInt32 uiHFrontPorch);
        public abstract void SetHorizontalSync(UInt32 uiHSync);
        public abstract void SetHorizontalBackPorch(UInt32 uiHBackPorch);

        public abstract void SetHorizontalPolarityPositive(bool bHPolarityPositive);

        public abstract void SetVerticalRateInHz(UInt32 uiVRateInHz);
        public abstract void SetVerticalFrontPorch(UInt32 uiVFrontPorch);
        public abstract void SetVerticalSync(UInt32 uiVSync);
        public abstract void SetVerticalBackPorch(UInt32 uiVBackPorch);

        public abstract void SetVerticalPolarityPositive(bool bVPolarityPositive);

        public abstract void SetInterlaced(bool bInterlaced);
        public abstract void Set420ColorSpace(bool b420ColorSpace);
        public abstract void Set3D(bool b3D);

        public abstract void SetVideoFamilyType(EVidParamType eVidParamType);

        //Computed fonctions
        public UInt32 ComputeHorizontalTotalPixel()
        {
            return ComputeHorizontalTotalPixel(GetHorizontalActive(), GetHorizontalSync(), GetHorizontalFrontPorch(), GetHorizontalBackPorch(), GetHorizontalOverscan());
        }

        public UInt32 ComputeVerticalTotalLine()
        {
            return ComputeVerticalTotalLine(GetVerticalActive(), GetVerticalFrontPorch(), GetVerticalSync(), GetVerticalBackPorch(), GetVerticalOverscan(), IsInterlaced());
        }

        /// <summary>
        /// Uses the stored pixel clock in hertz, so the horizontal fields and clock must already be
        /// set, as ConvertVidParam in VidParamSmpte arranges before calling this.
        /// </summary>
        public UInt32 ComputeHorizontalRateInHz()
        {
            return ComputeHorizontalRateInHz(ComputeHorizontalTotalPixel(), GetPixelClockInHz());
        }

        public UInt32 ComputeHorizontalRateInKiloHz()
        {
            return ComputeHorizontalRateInKiloHz(ComputeHorizontalTotalPixel(), GetPixelClockInKiloHz());
        }

        /// <summary>
        /// Refresh rate from the whole frame: pixel clock divided by horizontal total times
        /// vertical total, the latter including the interlaced adjustment.
        /// </summary>
        public UInt32 ComputeVerticalRateInHz()
        {
            return ComputeVerticalRateInHz(ComputeHorizontalTotalPixel(), ComputeVerticalTotalLine(), GetPixelClockInHz());
        }

        //Support fonctions
        public static UInt32 ComputeHorizontalTotalPixel(UInt32 uiHActive, UInt32 uiHFrontPorch, UInt32 uiHSync,
                                                   UInt32 uiHBackPorch, UInt32 uiHOverscan)
        {
            // Plain sum of the horizontal parts; for the first SMPTE row, 2048 + 24 + 44 + 84 + 0
            // = 2200 pixels.
            return (uiHActive + uiHFrontPorch + uiHSync + uiHBackPorch + uiHOverscan);
        }

        static UInt32 ComputeVerticalTotalLine(UInt32 uiVActive, UInt32 uiVFrontPorch, UInt32 uiVSync,
                                                 UInt32 uiVBackPorch, UInt32 uiVOverscan, bool bInterlaced)
        {
            UInt32 uiVTotal = 0;

            // For interlaced timings every blanking part and the overscan are doubled and one line
            // added, while the active count is taken as is. For example, 1080 active with front
            // porch 2, sync 5, back porch 15 and no overscan gives 1080 + 4 + 10 + 30 + 1 = 1125
            // lines. Progressive timings use the plain sum.
            if (bInterlaced == true)
            {
                uiVTotal = (uiVActive + (uiVFrontPorch << 1) + (uiVSync << 1) + (uiVBackPorch << 1) + (uiVOverscan << 1) + 1);
            }
            else
            {
                uiVTotal = (uiVActive + uiVFrontPorch + uiVSync + uiVBackPorch + uiVOverscan);
            }

            return uiVTotal;
        }

        static UInt32 ComputeHorizontalRateInHz(UInt32 uiHTotal, UInt32 uiPixelClockInHz)
        {
            return Utils.SolvitraTools_RoundedDivision(uiPixelClockInHz, (uiHTotal));
        }

        static UInt32 ComputeHorizontalRateInKiloHz(UInt32 uiHTotal, UInt32 uiPixelClockInKiloHz)
        {
            return Utils.SolvitraTools_RoundedDivision(uiPixelClockInKiloHz, (uiHTotal));
        }

        static UInt32 ComputeVerticalRateInHz(UInt32 uiHTotal, UInt32 uiVTotal, UInt32 uiPixelClockInHz)
        {
            // The clock is divided by the pixels in one frame: 148,500,000 / (2200 × 1125) = 60
            // Hz.
            return Utils.SolvitraTools_RoundedDivision(uiPixelClockInHz, (uiVTotal * uiHTotal));
        }

        public static bool operator ==(VidParamTiming left, VidParamTiming right)
        {
            // The reference check covers the same object and two nulls; after it, a single null is
            // unequal and everything else goes to Equals.
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(VidParamTiming left, VidParamTiming right)
        {
            return !(right == left);
        }

        public override bool Equals(object? obj)
        {
            // An object that is not a VidParamTiming becomes null through as, which the typed
            // overload treats as unequal.
            return Equals(obj as VidParamTiming);
        }

        public bool Equals(VidParamTiming? other)
        {
            // Basic parameter.
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Different concrete classes are never equal, even with identical values.
            if (GetType() != other.GetType())
                return false;

            // These fields must match exactly; overscan, sync polarity, family type and the
            // horizontal rate in hertz take no part in the comparison.
            if ((GetHorizontalActive() != other.GetHorizontalActive())
                 || (GetVerticalActive() != other.GetVerticalActive())
                 || (IsInterlaced() != other.IsInterlaced())
                 || (GetHorizontalFrontPorch() != other.GetHorizontalFrontPorch())
                 || (GetHorizontalSync() != other.GetHorizontalSync())
                 || (GetHorizontalBackPorch() != other.GetHorizontalBackPorch())
                 || (GetVerticalRateInHz() != other.GetVerticalRateInHz())
                 || (GetVerticalFrontPorch() != other.GetVerticalFrontPorch())
                 || (GetVerticalSync() != other.GetVerticalSync())
                 || (GetVerticalBackPorch() != other.GetVerticalBackPorch())
                 || (Is420ColorSpace() != other.Is420ColorSpace())
                 || (Is3D() != other.Is3D())
                )
            {
                return false;
            }

            // Match KHz rates with small tolerance.
            if (GetHorizontalRateInKiloHz() != other.GetHorizontalRateInKiloHz())
            {
                // The kilohertz rates may differ by at most one either way: 67 against 68 passes,
                // 66 against 68 returns false.
                int diff = (int)GetHorizontalRateInKiloHz() - (int)other.GetHorizontalRateInKiloHz();

                // we only accept +1 or -1.
                if (diff > 0)
                {
                    if (diff > 1)
                    {
                        return false;
                    }
                }
                else
                {
                    if (diff < -1)
                    {
                        return false;
                    }
                }
            }

            // Match pixel rates with specific tolerance.
            if (!IsPixelClockInHzEquivalent(other.GetPixelClockInHz()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each step shifts the running value two bits left, ORs in its bits from position 30 up,
        /// then adds the next field. It covers only the fields Equals compares exactly, so two
        /// timings Equals accepts within tolerance still get the same hash. The long is truncated
        /// to int at the end.
        /// </summary>
        public override int GetHashCode()
        {
            long lHashCode = GetHorizontalActive();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetVerticalActive();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + IsInterlaced().GetHashCode();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetHorizontalFrontPorch();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetHorizontalSync();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetHorizontalBackPorch();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetVerticalRateInHz();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetVerticalFrontPorch();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetVerticalSync();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + GetVerticalBackPorch();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + Is420ColorSpace().GetHashCode();
            lHashCode = ((lHashCode << 2) | (lHashCode >> 30)) + Is3D().GetHashCode();

            return (int)lHashCode;
        }

        /// <summary>
        /// Before compare, must have the swap
        /// </summary>
        public bool IsPixelClockInHzEquivalent(UInt32 uiSourcePixelClockInHz)
        {
            // Truncates the source to whole kilohertz, so 148,351,648 Hz becomes 148,351.
            UInt32 uiSourcePixelInKHz = uiSourcePixelClockInHz / 1000;

            // On travaill en Khz
            if ((GetPixelClockInKiloHz() != 0) && (uiSourcePixelClockInHz != 0))
            {
                // Tolerance is in hundredths of a percent of the larger clock: 50 (0.5%) when this
                // object's clock is above 75,000 kHz, otherwise 10 (0.1%).
                int tolerance = 0;
                if (GetPixelClockInKiloHz() > 75 * 1000)
                {
                    tolerance = 50;
                }
                else
                {
                    tolerance = 10;
                }

                // compute the difference between target pixel clock and search one.
                int iDiff = (int)GetPixelClockInKiloHz() - (int)uiSourcePixelInKHz;

                // A positive difference means this clock is larger and is the divisor; a negative
                // one makes the source the divisor. For example, 148,500 against 148,351 kHz gives
                // 149 × 10000 / 148,500 = 10, within 50. And 74,250 against 74,175 gives 750,000 /
                // 74,250 = 10, which still passes because only values above the tolerance fail.
                if (iDiff != 0)
                {
                    long iPixelClock = iDiff;
                    if (iPixelClock > 0)
                    {
                        iPixelClock = iPixelClock * 10000; // iPixelClock * 1000 for the frequency in KHz as distinction and * 10 for percentage
                        iPixelClock = iPixelClock / (long)GetPixelClockInKiloHz();

                        // compute the delta between CEA pixel clock and search pixel clock and return it normalized.    
                    }
                    else
                    {
                        iPixelClock = -iPixelClock * 10000; // -iPixelClock * 1000 for the frequency in KHz as distinction and * 10 for percentage
                        iPixelClock = iPixelClock / (long)uiSourcePixelInKHz;
                    }

                    // A ratio that does not fit in uint is rejected before the tolerance test.
                    if (iPixelClock >= (long)UInt32.MaxValue)
                    {
                        return false;
                    }

                    if (iPixelClock > tolerance)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // When either side reads zero in the kilohertz test, the clocks must match exactly
                // in hertz instead.
                if (GetPixelClockInHz() != uiSourcePixelClockInHz)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Multiplies its argument by 1000 and reuses the hertz test, so the argument is read as
        /// kilohertz.
        /// </summary>
        bool IsPixelClockInKiloHzEquivalent(UInt32 uiSourcePixelClockInHz)
        {
            return IsPixelClockInHzEquivalent(uiSourcePixelClockInHz * 1000);
        }
    }
}
