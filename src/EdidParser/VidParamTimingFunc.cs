/*
 * Identifies which standard family a timing belongs to and fetches a timing by family.
 * FindVideoFamilyType takes the timing's width, height and vertical rate and asks each family in
 * turn for candidates with those values. The order is DMT across every list, CVT, CVT with reduced
 * blanking, GTF, CEA and SMPTE. It returns the family tag of the first candidate equal to the
 * input under VidParamTiming's tolerant equality, or CUSTOM if none is. GetTiming instead takes
 * the family from the caller and fills the target with the first match; the other methods forward
 * to each family's GetVidParam.
 */
using System;
using SV2.Device.Core;

namespace EdidParser
{
    class VidParamTimingFunc
    {
        /// <summary>
        /// A later family is tried only while nothing has matched, so this order decides the result
        /// when several families produce equivalent timings; the one scratch object is overwritten
        /// by every lookup.
        /// </summary>
        public static VidParamTiming.EVidParamType FindVideoFamilyType<VidParamSpecific>(VidParamSpecific roVidParam) where VidParamSpecific : VidParamTiming
        {
            UInt32 uiIndex = 0;
            VidParamTiming.EVidParamType eVidParamType = VidParamTiming.EVidParamType.VIDPARAM_TYPE_CUSTOM;//by default CUSTOM
            bool bFound = false;

            UInt32 uiHActive = roVidParam.GetHorizontalActive();
            UInt32 uiVActive = roVidParam.GetVerticalActive();
            UInt32 uiVRateHz = roVidParam.GetVerticalRateInHz();

            // poVidParam is filled by each lookup below and then compared with roVidParam.
            VidParamTiming? poVidParam = new VidParamTimingGeneric();
            bool bFoundIt = true;

            //DMT and DMT_RB
            do
            {
                // Each pass asks for the next DMT entry passing the width, height and rate
                // filters; the loop ends on a match or when the lookup returns false because the
                // filtered list is exhausted.
                bFoundIt = VidParamTimingFunc.GetDmtTiming((uiIndex)/*In*/, poVidParam /*Out*/, uiHActive, uiVActive, uiVRateHz);

                // The cast makes the VidParamTiming operator apply, which calls the tolerant
                // Equals; since that also requires the same concrete type, only an input whose
                // runtime type is VidParamTimingGeneric can match the scratch object.
                if ((bFoundIt == true) && ((VidParamTiming)roVidParam == poVidParam))
                {
                    eVidParamType = poVidParam.GetVideoFamilyType();
                    bFound = true;

                    break;
                }

                uiIndex++;
            }
            while ((bFoundIt == true) && (bFound == false));

            //CVT
            if ((bFound == false)
                && (VidParamTimingFunc.ComputeCvt(uiHActive, uiVActive, uiVRateHz, false, poVidParam) == true)
                &&((VidParamTiming)roVidParam == poVidParam))
            {
                eVidParamType = poVidParam.GetVideoFamilyType();
                bFound = true;
            }

            //CVT_RB
            if ((bFound == false)
                && (VidParamTimingFunc.ComputeCvt(uiHActive, uiVActive, uiVRateHz, true, poVidParam) == true)
                && ((VidParamTiming)roVidParam == poVidParam))
            {
                eVidParamType = poVidParam.GetVideoFamilyType();
                bFound = true;
            }

            //GFT
            if ((bFound == false)
                && (VidParamTimingFunc.ComputeGft(uiHActive, uiVActive, uiVRateHz, poVidParam) == true)
                && ((VidParamTiming)roVidParam == poVidParam))
            {
                eVidParamType = poVidParam.GetVideoFamilyType();
                bFound = true;
            }

            //CEA
            uiIndex = 0;
            bFoundIt = false;
            if (bFound == false)
            {
                do
                {
                    // CEA entries are walked like DMT, index by index over the filtered list,
                    // until the lookup fails or one matches.
                    bFoundIt = VidParamTimingFunc.GetCeaTiming((uiIndex)/*In*/, poVidParam /*Out*/, uiHActive, uiVActive, uiVRateHz);

                    if ((bFoundIt == true) && ((VidParamTiming)roVidParam == poVidParam))
                    {
                        eVidParamType = poVidParam.GetVideoFamilyType();
                        bFound = true;
                        break;
                    }

                    uiIndex++;
                }
                while ((bFoundIt == true) && (bFound == false));
            }

            //SMPTE
            uiIndex = 0;
            bFoundIt = false;
            if (bFound == false)
            {
                do
                {
                    // SMPTE is tried last in the same way, so its tag is returned only when no
                    // earlier family produced an equal timing.
                    bFoundIt = VidParamTimingFunc.GetSmpteTiming((uiIndex)/*In*/, poVidParam /*Out*/, uiHActive, uiVActive, uiVRateHz);

                    if ((bFoundIt == true) && ((VidParamTiming)roVidParam == poVidParam))
                    {
                        eVidParamType = poVidParam.GetVideoFamilyType();
                        bFound = true;

                        break;
                    }

                    uiIndex++;
                }
                while ((bFoundIt == true) && (bFound == false));
            }

            return eVidParamType;
        }

        public static bool ComputeCvt(UInt32 uiWidth, UInt32 uiHeight, UInt32 uiRefreshRate, bool bReduceBlanking, VidParamTiming? poVidParam)
        {
            return VidParamCvt.GetVidParam(uiWidth, uiHeight, uiRefreshRate, bReduceBlanking, poVidParam);
        }

        public static bool ComputeGft(UInt32 uiWidth, UInt32 uiHeight, UInt32 uiRefreshRate, VidParamTiming? poVidParam)
        {
            return VidParamGtf.GetVidParam(uiWidth, uiHeight, uiRefreshRate, poVidParam);
        }

        public static bool GetCeaTiming(UInt32 uiIndex, VidParamTiming? poVidParam, UInt32 uiWidth = 0, UInt32 uiHeight = 0, UInt32 uiVRateInHz = 0)
        {
            return VidParamCea.GetVidParam(uiIndex, poVidParam, uiWidth, uiHeight, uiVRateInHz, VidParamCea.EScanType.ScanType_Invalid);
        }

        public static bool GetDmtTiming(UInt32 uiIndex, VidParamTiming? poVidParam, UInt32 uiWidth = 0, UInt32 uiHeight = 0, UInt32 uiVRateInHz = 0)
        {
            return VidParamDmt.GetVidParam(uiIndex, poVidParam, uiWidth, uiHeight, uiVRateInHz, VidParamDmt.EModeListType.LIST_ALL_MODE);
        }

        public static bool GetSmpteTiming(UInt32 uiIndex, VidParamTiming? poVidParam, UInt32 uiWidth = 0, UInt32 uiHeight = 0, UInt32 uiVRateInHz = 0)
        {
            return VidParamSmpte.GetVidParam(uiIndex, poVidParam, uiWidth, uiHeight, uiVRateInHz);
        }

        /// <summary>
        /// Index 0 picks the first entry matching the size and rate. DMT here searches only its
        /// normal or its reduced-blanking list, unlike the all-modes search in FindVideoFamilyType.
        /// </summary>
        public static bool GetTiming(UInt32 uiWidth, UInt32 uiHeight, UInt32 uiVRateInHz,  VidParamTiming.EVidParamType eVidParamType, VidParamTiming? roVidParam)
        {
            switch (eVidParamType)
            {
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_DMT:
                    if (VidParamDmt.GetVidParam(0, roVidParam, uiWidth, uiHeight, uiVRateInHz, VidParamDmt.EModeListType.LIST_NORMAL_MODE) == false)
                        return false;
                    break;
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_DMT_RB:
                    if (VidParamDmt.GetVidParam(0, roVidParam, uiWidth, uiHeight, uiVRateInHz, VidParamDmt.EModeListType.LIST_RB_MODE) == false)
                        return false;
                    break;
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_CVT:
                    if (VidParamTimingFunc.ComputeCvt(uiWidth, uiHeight, uiVRateInHz, false, roVidParam) == false)
                        return false;
                    break;
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_CVT_RB:
                    if (VidParamTimingFunc.ComputeCvt(uiWidth, uiHeight, uiVRateInHz, true, roVidParam) == false)
                        return false;
                    break;
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_GTF:
                    if (VidParamTimingFunc.ComputeGft(uiWidth, uiHeight, uiVRateInHz, roVidParam) == false)
                        return false;
                    break;
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_CEA:
                    if (VidParamTimingFunc.GetCeaTiming(0, roVidParam, uiWidth, uiHeight, uiVRateInHz) == false)
                        return false;
                    break;
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_SMPTE:
                    if (VidParamTimingFunc.GetSmpteTiming(0, roVidParam, uiWidth, uiHeight, uiVRateInHz) == false)
                        return false;
                    break;
                // CUSTOM reports success without touching roVidParam, so the target keeps whatever
                // it already holds.
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_CUSTOM:
                    break;

                // DDC, NOTVALID and any other value have no lookup and report failure.
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_DDC:
                case VidParamTiming.EVidParamType.VIDPARAM_TYPE_NOTVALID:
                default:
                    return false;
            }
            return true;
        }
    }
}
