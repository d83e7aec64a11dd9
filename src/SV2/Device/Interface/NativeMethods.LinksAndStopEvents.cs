/*
 * Gives the interop structures for color keys, module-link audio and video parameters, engine
 * load, and module stop and net-server events value equality, hashing and readable text. Each
 * Equals override rejects null and any other runtime type before unboxing. Every == operator here
 * boxes both operands and defers to Equals, and every != negates ==, so operators and methods
 * always agree. Hashes fold fields in a fixed order with one shift-and-add step. In the two
 * link-parameter structures a flags field is the key: only fields whose flag is set count toward
 * equality, hash and text, so values left in unflagged fields are ignored.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;

namespace SV2.Device.Interface {
	/// <summary>Declaration class for SV2 Native Methods and Types. This class assembly is based on definitions in MediaLink.h</summary>
	public partial class NativeMethods
	{
		/// <summary>Xmsl_ColorKey structure</summary>
		public partial struct Xmsl_ColorKey
		{
            /// <summary>
            /// Two color keys are equal only when alpha, red, green and blue all match. A key boxed
            /// as object compares through this method, and the nested keys inside
            /// Xmsl_ColorKeyParam are compared channel by channel.
            /// </summary>
            public override bool Equals(object obj)
            {
                // A null argument can never equal a value type, so the method returns false here
                // instead of reaching the unboxing cast below.
                if (obj == null)
                {
                    return false;
                }
                // The exact runtime type must match. A boxed value of another struct with the same
                // field names is never equal, and this guarantees the cast below cannot throw.
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_ColorKey value = (Xmsl_ColorKey)obj;
                // Comparison short-circuits at the first channel that differs, in the order alpha,
                // red, green, blue.
                return (m_uiAlpha == value.m_uiAlpha) &&
                    (m_uiRed == value.m_uiRed) &&
                    (m_uiGreen == value.m_uiGreen) &&
                    (m_uiBlue == value.m_uiBlue);
            }

            public override int GetHashCode()
            {
                // Worked trace: alpha 1, red 2, green 3, blue 0 gives 1, then (1<<2)+2 = 6, then
                // (6<<2)+3 = 27, then (27<<2)+0 = 108, because a 32-bit unsigned value hashes to
                // its own bits.
                int hashcode = m_uiAlpha.GetHashCode();

                // The value shifts left two bits and ORs in its old top two bits moved down, which
                // is a two-bit rotation while the running value is non-negative. The next
                // channel's hash is then added. In the default unchecked context the sum wraps
                // instead of throwing.
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiRed.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiGreen.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiBlue.GetHashCode();

                return hashcode;
            }

            public override string ToString()
            {
                // The invariant culture keeps the digits the same whatever the thread culture is.
                // Each label names both the RGB and the Y/Cb/Cr reading of a channel, because the
                // same field holds either.
                return string.Format(CultureInfo.InvariantCulture, "Alpha = {0}, Red/Y = {1}, Green/Cb = {2}, Blue/Cr = {3}",
                    m_uiAlpha, m_uiRed, m_uiGreen, m_uiBlue);
            }
        }

        /// <summary>Xmsl_ColorKeyParam structure</summary>
        public struct Xmsl_ColorKeyParam
		{
			/// <summary>10-bit mode is activated (ignored so always true)</summary>
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.Bool)]
			public bool m_b10Bits;

			/// <summary>Lower color key value</summary>
			public Xmsl_ColorKey m_oLowerColorKey;

			/// <summary>Upper color key value</summary>
			public Xmsl_ColorKey m_oUpperColorKey;

			/// <summary>Operation done to fill in the color key (scaling, cropping, or resizing)</summary>
			public Xmsl_ColorKeyOperation m_eInOperation;

			/// <summary>Operation done to scan out the color key (strecth, center, or fit)</summary>
			public Xmsl_ColorKeyOperation m_eOutOperation;

            /// <summary>
            /// Boxes both parameter sets and calls Equals, so == applies the same field-by-field
            /// rule, including the nested color-key comparison.
            /// </summary>
            public static bool operator ==(Xmsl_ColorKeyParam value1, Xmsl_ColorKeyParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ColorKeyParam value1, Xmsl_ColorKeyParam value2)
            {
                // Defined as the negation of ==, so the two operators can never disagree.
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_ColorKeyParam value = (Xmsl_ColorKeyParam)obj;
                // All five fields must match. The lower and upper keys are compared with the key
                // type's ==, so each must agree on all four channels. The operation enums compare
                // by underlying value.
                return (m_b10Bits == value.m_b10Bits) &&
                    (m_oLowerColorKey == value.m_oLowerColorKey) &&
                    (m_oUpperColorKey == value.m_oUpperColorKey) &&
                    (m_eInOperation == value.m_eInOperation) &&
                    (m_eOutOperation == value.m_eOutOperation);
            }

            public override int GetHashCode()
            {
                // A bool hashes to 1 for true and 0 for false. The two keys then fold in through
                // their own channel hashes, followed by the two operation enums.
                int hashcode = m_b10Bits.GetHashCode();

                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_oLowerColorKey.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_oUpperColorKey.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_eInOperation.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_eOutOperation.GetHashCode();

                return hashcode;
            }

            public override string ToString()
            {
                // Each nested key prints through its own ToString inside square brackets, and the
                // operation enums print by name.
                return string.Format(CultureInfo.InvariantCulture, "Use 10-bit alpha = {0}, Lower color key = [{1}], Upper color key = [{2}], IN operation = {3}, OUT operation = {4}",
                    m_b10Bits, m_oLowerColorKey, m_oUpperColorKey, m_eInOperation, m_eOutOperation);
            }
        }

        /// <summary>Xmsl_ModLinkAudioParam structure</summary>
        public struct Xmsl_ModLinkAudioParam
        {
            /// <summary>Structure header</summary>
            public Xmsl_ModLinkParamHdr m_oHdr;

            /// <summary>The active parameters</summary>
            public ModLinkAudioActiveParams m_uiActiveParams;

            /// <summary>Encoding parameters for stream (when m_uiActiveParams::m_bEncodingParam is set)</summary>
            public Xmsl_AudioEncodingParam m_oEncodingParam;

            /// <summary>Identifier for audio synchronization group (when m_uiActiveParams::m_bSyncGroupId is set but not m_uiActiveParams::m_bLowLatencyVout)</summary>
            public System.UInt32 m_uiSyncGroupId;

            /// <summary>VOut MediaLink port index (when m_uiActiveParams::m_bLowLatencyVout is set).
            /// The conditions must be simultanated met:
            /// -The destination is a module v_out_me4.
            /// -The destination MediaLink port of that execution has its low-latency mode enabled.
            /// -The destination MediaLink port operation resolution for the OCT audio stream is 48kHz.
            /// -Presence of ancillary OCT audio data is disabled on this MediaLink port.
            /// </summary>
            public System.UInt32 m_uiLowLatencyVout;

            /// <summary>
            /// Boxes both values and defers to Equals, so == ignores any field whose flag is clear.
            /// </summary>
            public static bool operator ==(Xmsl_ModLinkAudioParam value1, Xmsl_ModLinkAudioParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModLinkAudioParam value1, Xmsl_ModLinkAudioParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// The header m_oHdr takes no part in equality. Only the active-parameter flags and the
            /// fields they select are compared.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_ModLinkAudioParam value = (Xmsl_ModLinkAudioParam)obj;
                // The flag sets must match exactly first. After that, both sides share one flag
                // set and each optional field is checked only when its flag is set. Example: two
                // values flagged only for encoding, with equal encodings but sync group IDs 1 and
                // 5, are equal.
                if (m_uiActiveParams != value.m_uiActiveParams)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam))
                {
                    // Encoding parameters are compared with the != operator of
                    // Xmsl_AudioEncodingParam.
                    if (m_oEncodingParam != value.m_oEncodingParam)
                    {
                        return false;
                    }
                }
                // The low-latency VOut flag takes precedence over the sync group. When it is set,
                // m_uiSyncGroupId is ignored even if m_bSyncGroupId is also set. Example: flags
                // SyncGroupId|LowLatencyVout, both with port index 3 but groups 1 and 2, compare
                // equal.
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                {
                    if (m_uiLowLatencyVout != value.m_uiLowLatencyVout)
                    {
                        return false;
                    }
                }
                else if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId))
                {
                    if (m_uiSyncGroupId != value.m_uiSyncGroupId)
                    {
                        return false;
                    }
                }
                // This point is reached only when every field selected by the shared flags
                // matched.
                return true;
            }

            public override int GetHashCode()
            {
                // Hashing mirrors Equals. A field contributes its hash only under the condition
                // where Equals compares it, and 0 otherwise, so values that Equals treats as equal
                // get equal hashes.
                int hashcode = m_uiActiveParams.GetHashCode();

                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam) ? m_oEncodingParam.GetHashCode() : 0);
                // Uses the same sync-group condition as Equals: set, with the low-latency flag
                // clear.
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + ((m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) && !m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout)) ? m_uiSyncGroupId.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout) ? m_uiLowLatencyVout.GetHashCode() : 0);

                return hashcode;
            }

            public override string ToString()
            {
                // The result starts empty and stays empty when none of the three flags is set.
                // Segments are appended in the order encoding, sync group, low-latency port.
                string strRetStr = string.Empty;

                // The cast is to the field's own type. String concatenation calls its ToString,
                // and the result is wrapped in square brackets.
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bEncodingParam))
                    strRetStr = "Encoding params = [" + (Xmsl_AudioEncodingParam)m_oEncodingParam + "]";
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bSyncGroupId) && !m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                {
                    // The comma separator goes in only once a segment already exists, so the text
                    // never starts with ", ".
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Sync group ID = " + m_uiSyncGroupId.ToString();
                }
                // When this flag is set, the sync group ID was skipped above, so the text shows
                // exactly one of the two.
                if (m_uiActiveParams.HasFlag(ModLinkAudioActiveParams.m_bLowLatencyVout))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Low-latency VOut port index = " + m_uiLowLatencyVout.ToString();
                }
                return strRetStr;
            }
        }

        /// <summary>Xmsl_ModLinkVideoParam structure</summary>
        public struct Xmsl_ModLinkVideoParam
        {
            /// <summary>Structure header</summary>
            public Xmsl_ModLinkParamHdr m_oHdr;

            /// <summary>The active parameters</summary>
            public ModLinkVideoActiveParams m_uiActiveParams;

            /// <summary>Source rectangle (when m_uiActiveParams::m_bSrcRect is set)</summary>
            public Xmsl_Rect m_oSrcRect;

            /// <summary>Destination rectangle (when m_uiActiveParams::m_bDstRect is set)</summary>
            public Xmsl_Rect m_oDstRect;

            /// <summary>Clipping rectangle (when m_uiActiveParams::m_bClipRect is set)</summary>
            public Xmsl_Rect m_oClipRect;

            /// <summary>Type of scaling (when m_uiActiveParams::m_bScaleType is set)</summary>
            public Xmsl_ScaleType m_eScaleType;

            /// <summary>FPS divisor (when m_uiActiveParams::m_bFpsDivisor is set)</summary>
            public System.UInt32 m_uiFpsDivisor;

            /// <summary>Alpha transaparency value (when m_uiActiveParams::m_bTransparency is set)</summary>
            public System.UInt32 m_uiTransparency;

            /// <summary>Pivot operation (when m_uiActiveParams::m_bPivot is set)</summary>
            public Xmsl_Pivot m_ePivot;

            /// <summary>Flip operation (when m_uiActiveParams::m_bFlip is set)</summary>
            public Xmsl_Flip m_eFlip;

            /// <summary>H264 encoding information to be applied (when m_uiActiveParams::m_bH264Encoding is set)</summary>
            public Xmsl_EncodingParam m_oH264Encoding;

            /// <summary>Z-order (when m_uiActiveParams::m_bZOrder is set)</summary>
            public System.UInt32 m_uiZOrder;

            /// <summary>Ident for synchro group (when m_uiActiveParams::m_bSyncGroupId is set)</summary>
            public System.UInt32 m_uiSyncGroupId;

            /// <summary>Proc amp applied to video (when m_uiActiveParams::m_bProcAmp is set)</summary>
            public Xmsl_ProcAmp m_oProcAmp;

            /// <summary>Color key applied to produced video (when m_uiActiveParams::m_bColorKey is set)</summary>
            public Xmsl_ColorKeyParam m_oColorKeyParam;

            /// <summary>
            /// Boxes both values and defers to Equals, so == compares only the fields selected by
            /// the active flags.
            /// </summary>
            public static bool operator ==(Xmsl_ModLinkVideoParam value1, Xmsl_ModLinkVideoParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ModLinkVideoParam value1, Xmsl_ModLinkVideoParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// The header m_oHdr takes no part in equality. Comparison runs over the flags and then
            /// each flagged field, in declaration order.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_ModLinkVideoParam value = (Xmsl_ModLinkVideoParam)obj;
                // The whole flag sets must match. Flags such as m_bSrcTransparency and
                // m_bNoTransitOutOnDisconnect have no field of their own, so they affect equality
                // only through this comparison.
                if (m_uiActiveParams != value.m_uiActiveParams)
                {
                    return false;
                }
                // The flag sets already match at this point, so each paired HasFlag test agrees.
                // The field comparison beneath it is what decides.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                {
                    // The rectangles are compared with the != operator of Xmsl_Rect, and only when
                    // both sides flag a source rectangle.
                    if (m_oSrcRect != value.m_oSrcRect)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                {
                    if (m_oDstRect != value.m_oDstRect)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                {
                    if (m_oClipRect != value.m_oClipRect)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                {
                    // The scaling type is an enum, so it compares by underlying value.
                    if (m_eScaleType != value.m_eScaleType)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                {
                    // Plain unsigned compare. A divisor of 0 is compared like any other value.
                    if (m_uiFpsDivisor != value.m_uiFpsDivisor)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                {
                    if (m_uiTransparency != value.m_uiTransparency)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                {
                    if (m_ePivot != value.m_ePivot)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                {
                    if (m_eFlip != value.m_eFlip)
                    {
                        return false;
                    }
                }
				if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                {
                    return false;
                }
				if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                {
					// H264 encoding settings are compared with the != operator of
					// Xmsl_EncodingParam, so that type's own rules decide.
					if (m_oH264Encoding != value.m_oH264Encoding)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                {
                    if (m_uiZOrder != value.m_uiZOrder)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                {
                    if (m_uiSyncGroupId != value.m_uiSyncGroupId)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bProcAmp))
                {
                    // Proc amp settings are compared with the != operator of Xmsl_ProcAmp.
                    if (m_oProcAmp != value.m_oProcAmp)
                    {
                        return false;
                    }
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) != value.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                {
                    // This uses the Xmsl_ColorKeyParam != defined above, which negates its Equals.
                    // It therefore compares the 10-bit flag, both keys and both operations.
                    if (m_oColorKeyParam != value.m_oColorKeyParam)
                    {
                        return false;
                    }
                }
                // Example: both values flagged only for Z-order, with Z-order 2 and different
                // source rectangles, are equal because the rectangles are never examined.
                return true;
            }

            public override int GetHashCode()
            {
                // Each following line adds the flagged field's hash, or 0 when its flag is clear,
                // so data left in inactive fields cannot change the hash.
                int hashcode = m_uiActiveParams.GetHashCode();

                // This is the same shift-left-two, OR-top-bits and add step used by every hash
                // here, applied to the source rectangle when it is flagged.
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect) ? m_oSrcRect.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect) ? m_oDstRect.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect) ? m_oClipRect.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType) ? m_eScaleType.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor) ? m_uiFpsDivisor.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency) ? m_uiTransparency.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot) ? m_ePivot.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip) ? m_eFlip.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding) ? m_oH264Encoding.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder) ? m_uiZOrder.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId) ? m_uiSyncGroupId.GetHashCode() : 0);
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey) ? m_oColorKeyParam.GetHashCode() : 0);

                return hashcode;
            }

            public override string ToString()
            {
                // The result starts empty. It stays empty if no recognised flag is set, and
                // otherwise collects comma-separated segments in a fixed order.
                string strRetStr =  string.Empty;

                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcRect))
                    strRetStr = "Source rect = [" + (Xmsl_Rect)m_oSrcRect + "]";
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bDstRect))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Dest rect = [" + (Xmsl_Rect)m_oDstRect + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bClipRect))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Clip rect = [" + (Xmsl_Rect)m_oClipRect + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bScaleType))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Scaling type = " + ((Xmsl_ScaleType)m_eScaleType).ToString();
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFpsDivisor))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "FPS Divisor = " + m_uiFpsDivisor.ToString();
                }
                // This flag has no field of its own, so it adds only a fixed phrase.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSrcTransparency))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Use source transparency";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bTransparency))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Transparency = " + m_uiTransparency.ToString();
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bPivot))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Pivot = " + ((Xmsl_Pivot)m_ePivot).ToString();
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bFlip))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Flip = " + ((Xmsl_Flip)m_eFlip).ToString();
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bH264Encoding))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    // The encoding settings print through their own ToString inside square
                    // brackets.
                    strRetStr += "H264 Encoding = [" + (Xmsl_EncodingParam)m_oH264Encoding + "]";
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bZOrder))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Z Order = " + m_uiZOrder.ToString();
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bSyncGroupId))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "Sync group = " + m_uiSyncGroupId.ToString();
                }
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bColorKey))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    // The color key text is appended without the square brackets used for the
                    // rectangles and the encoding settings.
                    strRetStr += "Color key = " + (Xmsl_ColorKeyParam)m_oColorKeyParam;
                }
                // This is another flag with no field, shown only as a fixed phrase.
                if (m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.m_bNoTransitOutOnDisconnect))
                {
                    if (strRetStr.Length > 0)
                        strRetStr += ", ";
                    strRetStr += "No transition on disconnect";
                }
                // For example, flags SrcRect and ZOrder produce "Source rect = [...], Z Order =
                // 4".
                return strRetStr;
            }
        }

        /// <summary>Structure to store the current engine <b>Xmsl_EngineLoad</b> value</summary>
        public struct Xmsl_EngineLoad
		{
			/// <summary>VPE engine load</summary>
			public System.UInt32 m_uiVpe;

			/// <summary>VPC engine load</summary>
			public System.UInt32 m_uiVpc;

			/// <summary>CE engine load</summary>
			public System.UInt32 m_uiCe;

			/// <summary>VC engine load</summary>
			public System.UInt32 m_uiVc;

			/// <summary>GPU engine load</summary>
			public System.UInt32 m_uiGpu;

            /// <summary>
            /// Boxes both load snapshots and defers to Equals.
            /// </summary>
            public static bool operator ==(Xmsl_EngineLoad value1, Xmsl_EngineLoad value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_EngineLoad value1, Xmsl_EngineLoad value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_EngineLoad value = (Xmsl_EngineLoad)obj;
                // All five engine loads must match. Comparing VC before CE differs from the
                // declaration order but not the result.
                return (m_uiVpe == value.m_uiVpe) &&
                    (m_uiVpc == value.m_uiVpc) &&
                    (m_uiVc == value.m_uiVc) &&
                    (m_uiCe == value.m_uiCe) &&
                    (m_uiGpu == value.m_uiGpu);
            }

            public override int GetHashCode()
            {
                // The hash folds the loads in the order VPE, VPC, VC, CE, GPU, the same order
                // ToString prints. An all-zero snapshot hashes to 0.
                int hashcode = m_uiVpe.GetHashCode();

                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiVpc.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiVc.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiCe.GetHashCode();
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_uiGpu.GetHashCode();

                return hashcode;
            }
            public override string ToString()
            {
                // The invariant culture keeps the numbers identical across thread cultures.
                return string.Format(CultureInfo.InvariantCulture, "VPE = {0}, VPC = {1}, VC = {2}, CE = {3}, GPU = {4}",
                    m_uiVpe, m_uiVpc, m_uiVc, m_uiCe, m_uiGpu);
            }
        }


		/// <summary>Xmsl_StoppedOnFailureEvent strucure: Events sent to application when a module is stopped due to a failure or when it has the end of stream</summary>
		public struct Xmsl_StoppedOnFailureEvent
		{
			/// <summary>Module handle</summary>
			public System.UInt64 m_hModule;

			/// <summary>Low level error code (SV2_XMSL_RET_CODE_MODULE_NO_OUTPUT_PORT_READER if the stop is due to a lack of client or if lack of network bandwidth in send mode)</summary>
			public SV2.Types.LowLevelReturnCode m_eErrorCode;

            /// <summary>
            /// Boxes both events and defers to Equals, so == needs the same module and the same
            /// error code.
            /// </summary>
            public static bool operator ==(Xmsl_StoppedOnFailureEvent value1, Xmsl_StoppedOnFailureEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_StoppedOnFailureEvent value1, Xmsl_StoppedOnFailureEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_StoppedOnFailureEvent value = (Xmsl_StoppedOnFailureEvent)obj;
                // The same module stopping with two different error codes gives two unequal
                // events.
                return (m_hModule == value.m_hModule) &&
                    (m_eErrorCode == value.m_eErrorCode);
            }

            public override int GetHashCode()
            {
                // The 64-bit handle's hash starts the value, and the error code's enum hash is
                // folded in with one shift-and-add step.
                int hashcode = m_hModule.GetHashCode();

                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_eErrorCode.GetHashCode();

                return hashcode;
            }
            public override string ToString()
            {
                // The handle prints as a decimal number and the error code prints as its enum
                // name, or as its number when no name matches.
                return string.Format(CultureInfo.InvariantCulture, "Module handle = {0}, Error code = {1}",
                    m_hModule, m_eErrorCode);
            }
        }

        /// <summary>Xmsl_StoppedOnEosEvent strucure: Events sent to application when a module is stopped in case of end of stream</summary>
        public struct Xmsl_StoppedOnEosEvent
        {
            /// <summary>Module handle</summary>
            public System.UInt64 m_hModule;

            /// <summary>
            /// Boxes both events and defers to Equals.
            /// </summary>
            public static bool operator ==(Xmsl_StoppedOnEosEvent value1, Xmsl_StoppedOnEosEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_StoppedOnEosEvent value1, Xmsl_StoppedOnEosEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_StoppedOnEosEvent value = (Xmsl_StoppedOnEosEvent)obj;
                // The handle is the only field, so two end-of-stream events are equal exactly when
                // they name the same module.
                return (m_hModule == value.m_hModule);
            }

            public override int GetHashCode()
            {
                // No folding is needed with a single field, so the hash is the handle's own hash.
                return m_hModule.GetHashCode();
            }
            public override string ToString()
            {
                // The handle prints as a decimal number under the invariant culture.
                return string.Format(CultureInfo.InvariantCulture, "Module handle = {0}",
                    m_hModule);
            }
        }

        /// <summary>Xmsl_NetServerReadyEvent strucure: Events sent to application for a net_sv_me4 instance to indicate when the server is ready for streaming or has gone down</summary>
        public struct Xmsl_NetServerReadyEvent
        {
            /// <summary>Net server module handle</summary>
            public System.UInt64 m_hNetServerModule;

            /// <summary>Flag indicating whether the server is in ready to stream state (True) or is reinitializing/has gone down (False)</summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsReady;

            /// <summary>URL that can be used to open a streaming client session, without terminating "/"</summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szUrl;

            /// <summary>Path to the SDP file for streaming clients use, without beginning RTSP:// and terminating "/SDP_FILE"</summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szSdp;

            /// <summary>
            /// Boxes both events and defers to Equals, so == also compares the URL and SDP strings.
            /// </summary>
            public static bool operator ==(Xmsl_NetServerReadyEvent value1, Xmsl_NetServerReadyEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetServerReadyEvent value1, Xmsl_NetServerReadyEvent value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_NetServerReadyEvent value = (Xmsl_NetServerReadyEvent)obj;
                // String == is an ordinal, case-sensitive comparison, and null equals only null.
                // URLs that differ only in letter case make the events unequal.
                return (m_hNetServerModule == value.m_hNetServerModule) &&
                    (m_bIsReady == value.m_bIsReady) &&
                    (m_szUrl == value.m_szUrl) &&
                    (m_szSdp == value.m_szSdp);
            }

            public override int GetHashCode()
            {
                // The handle starts the hash. The ready flag adds 1 or 0, and then the two strings
                // fold in.
                int hashcode = m_hNetServerModule.GetHashCode();

                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + m_bIsReady.GetHashCode();
                // A default-initialised struct holds null strings, so a null string contributes 0
                // instead of calling GetHashCode on null.
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_szUrl == null ? 0 : m_szUrl.GetHashCode());
                hashcode = ((hashcode << 2) | (hashcode >> (32 - 2))) + (m_szSdp == null ? 0 : m_szSdp.GetHashCode());

                return hashcode;
            }
            public override string ToString()
            {
                // A null URL or SDP path formats as an empty string, so a default event prints
                // with blank values.
                return string.Format(CultureInfo.InvariantCulture, "Net server module = {0}, IsReady = {1}. URL = {2}, SDP = {3}",
                    m_hNetServerModule, m_bIsReady, m_szUrl, m_szSdp);
            }
        }

        /// <summary>Xmsl_NetServerReadyLongUrlEvent strucure: Events sent to application for a net_sv_me4 instance to indicate when the server is ready for streaming or has gone down, with long URL support</summary>
        public partial struct Xmsl_NetServerReadyLongUrlEvent
        {
            /// <summary>Net server module handle</summary>
            public System.UInt64 m_hNetServerModule;

            /// <summary>Flag indicating whether the server is in ready to stream state (True) or is reinitializing/has gone down (False)</summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsReady;

            /// <summary>URL that can be used to open a streaming client session.<br />
            /// Format is rtsp://host/uniqueChar/port</summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szUrl;

            /// <summary>Path to the SDP file for streaming clients use, without beginning RTSP:// and terminating "/SDP_FILE"</summary>
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szSdp;

            /// <summary>
            /// Boxes both events and defers to Equals on the boxed value, so == follows whatever
            /// equality that Equals applies.
            /// </summary>
            public static bool operator ==(Xmsl_NetServerReadyLongUrlEvent value1, Xmsl_NetServerReadyLongUrlEvent value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_NetServerReadyLongUrlEvent value1, Xmsl_NetServerReadyLongUrlEvent value2)
            {
                // Defined as the negation of ==, so the two operators always give opposite
                // results.
                return !(value1 == value2);
            }
        }
    }
}
