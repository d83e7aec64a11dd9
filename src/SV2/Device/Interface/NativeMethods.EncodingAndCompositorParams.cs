/*
 * Managed mirrors of native encoder, compositor, display, network-server and audio-capture
 * parameter structures, each given value equality, hashing and a readable ToString. Several
 * structs carry an active-parameters flag field, and their Equals, GetHashCode and ToString
 * consult it so that only fields marked active take part. RateControl has extra overloads that
 * take the enclosing encoding flags, and Xmsl_EncodingParam passes its own flags down to them.
 * Every == operator delegates to Equals(object). Every hash is built the same way: shift the
 * running value left two bits, OR in its top two bits, then add the next field's hash.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SV2.Device.Interface
{
	public partial class NativeMethods
	{
		public partial struct Xmsl_CompositorParam
		{
			/// <summary>
			/// Builds one diagnostic line from the header, frame size, pixel format, frame rate and
			/// background color, relying on each member's own ToString. The invariant culture keeps
			/// the outer formatting independent of the user's locale.
			/// </summary>
			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Frame size = {1}, Pixel format = {2}, Frame rate = {3}, Background color = {4}", m_oParamHdr, m_oFrameSize, m_oPixFmt, m_oFrameRate, m_oBkColor);
			}
		}

		/// <summary>
		/// Extra compositor settings that Xmsl_CompositorParamEx uses when its low-latency flag is
		/// set; equality and hash depend only on the slice count.
		/// </summary>
		public struct Xmsl_CompositorExLowLatency
		{
			public uint m_uiSliceCount;

			/// <summary>
			/// Delegates to Equals(object), which boxes the right operand, so the type check there
			/// always matches for this pair and only the slice counts decide.
			/// </summary>
			public static bool operator ==(Xmsl_CompositorExLowLatency value1, Xmsl_CompositorExLowLatency value2)
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// Defined as the negation of ==, so the two operators cannot disagree.
			/// </summary>
			public static bool operator !=(Xmsl_CompositorExLowLatency value1, Xmsl_CompositorExLowLatency value2)
			{
				return !(value1 == value2);
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}
				// A boxed value of any other type, even one with the same layout, is reported
				// unequal instead of being cast, which keeps the cast on the next line from
				// throwing.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_CompositorExLowLatency xmsl_CompositorExLowLatency = (Xmsl_CompositorExLowLatency)obj;
				return m_uiSliceCount == xmsl_CompositorExLowLatency.m_uiSliceCount;
			}

			public override int GetHashCode()
			{
				return m_uiSliceCount.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Slice count = {0}", m_uiSliceCount);
			}
		}

		/// <summary>
		/// Extended compositor parameters whose m_uiActiveParams flags say which sub-blocks are
		/// meaningful; the low-latency block is the only gated block here.
		/// </summary>
		public struct Xmsl_CompositorParamEx
		{
			/// <summary>
			/// Bit flags; m_oLowLatency counts only while its flag is set, and its contents are
			/// ignored otherwise.
			/// </summary>
			public CompositorExActiveParams m_uiActiveParams;

			public Xmsl_CompositorExLowLatency m_oLowLatency;

			public static bool operator ==(Xmsl_CompositorParamEx value1, Xmsl_CompositorParamEx value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_CompositorParamEx value1, Xmsl_CompositorParamEx value2)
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
				Xmsl_CompositorParamEx xmsl_CompositorParamEx = (Xmsl_CompositorParamEx)obj;
				bool isEqual = m_uiActiveParams == xmsl_CompositorParamEx.m_uiActiveParams;
				// The flags must match first, and the slice counts are compared only when the
				// low-latency flag is set. For example, two values with no flags but slice counts
				// 4 and 8 are equal, while the same pair with the flag set on both is not.
				if (isEqual && m_uiActiveParams.HasFlag(CompositorExActiveParams.m_bLowLatency))
				{
					isEqual = m_oLowLatency == xmsl_CompositorParamEx.m_oLowLatency;
				}
				return isEqual;
			}

			public override int GetHashCode()
			{
				int hash = m_uiActiveParams.GetHashCode();
				// Mirrors Equals: the slice count is mixed in only under the same flag, so values
				// that Equals treats as equal hash alike. Example: a flags hash of 1 and slice
				// count 4 give (1 << 2 | 1 >> 30) + 4 = 8.
				if (m_uiActiveParams.HasFlag(CompositorExActiveParams.m_bLowLatency))
				{
					hash = (hash << 2 | hash >> 30) + m_oLowLatency.GetHashCode();
				}
				return hash;
			}

			public override string ToString()
			{
				// Without the low-latency flag there is no block to show, so a fixed message is
				// returned instead.
				if (m_uiActiveParams.HasFlag(CompositorExActiveParams.m_bLowLatency))
				{
					return string.Format(CultureInfo.InvariantCulture, "Low Latency = [{0}]", m_oLowLatency);
				}
				return "No extended compositor parameters specified";
			}
		}

		/// <summary>
		/// Header naming a module type together with an opaque native pointer.
		/// </summary>
		public struct Xmsl_ModuleParamHdr
		{
			public Xmsl_ModuleType m_eType;

			/// <summary>
			/// Raw native pointer. Equality and hashing use its address, not the memory it points
			/// to, so two headers pointing at separate but identical data are unequal.
			/// </summary>
			public IntPtr m_pvPrivateData;

			public static bool operator ==(Xmsl_ModuleParamHdr value1, Xmsl_ModuleParamHdr value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ModuleParamHdr value1, Xmsl_ModuleParamHdr value2)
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
				Xmsl_ModuleParamHdr xmsl_ModuleParamHdr = (Xmsl_ModuleParamHdr)obj;
				if (m_eType == xmsl_ModuleParamHdr.m_eType)
				{
					return m_pvPrivateData == xmsl_ModuleParamHdr.m_pvPrivateData;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_eType.GetHashCode();
				// Example: a type hash of 3 and a pointer hash of 16 give (3 << 2 | 3 >> 30) + 16
				// = 12 + 16 = 28.
				return (hash << 2 | hash >> 30) + m_pvPrivateData.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, Private data = {1}", m_eType, m_pvPrivateData);
			}
		}

		public struct GOP
		{
			public uint m_uiIFrameInterval;

			public uint m_uiPFrameInterval;

			public static bool operator ==(GOP value1, GOP value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(GOP value1, GOP value2)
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
				GOP gOP = (GOP)obj;
				if (m_uiIFrameInterval == gOP.m_uiIFrameInterval)
				{
					return m_uiPFrameInterval == gOP.m_uiPFrameInterval;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_uiIFrameInterval.GetHashCode();
				// Order matters, so swapping the intervals usually changes the hash: I = 2, P = 1
				// gives 8 + 1 = 9, while I = 1, P = 2 gives 4 + 2 = 6.
				return (hash << 2 | hash >> 30) + m_uiPFrameInterval.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "I frame interval = {0}, P frame interval = {1}", m_uiIFrameInterval, m_uiPFrameInterval);
			}
		}

		/// <summary>
		/// Rate-control settings whose relevant fields depend on context. The parameterless Equals,
		/// GetHashCode and ToString look at the struct alone, while the overloads taking
		/// VideoEncodingActiveParams also consult the enclosing encoding flags.
		/// </summary>
		public struct RateControl
		{
			public Xmsl_EncodeMode m_eMode;

			public uint m_uiQpMin;

			public uint m_uiQpMax;

			/// <summary>
			/// Marshalled as a four-byte Win32 BOOL rather than a one-byte value, so the native
			/// layout has a 32-bit field here.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bSkipFrame;

			public uint m_uiMaxBitRate;

			/// <summary>
			/// Only counted in XmslEncMode_RateCtlHiQuality mode; every comparison and hash in this
			/// struct skips it in other modes.
			/// </summary>
			public uint m_uiMaxLatency;

			public static bool operator ==(RateControl value1, RateControl value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(RateControl value1, RateControl value2)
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
				RateControl rateControl = (RateControl)obj;
				// Without outside flags, max bitrate always counts and max latency counts only in
				// the high-quality mode. For example, two otherwise equal values in another mode
				// with latencies 10 and 50 are equal.
				bool isEqual = m_eMode == rateControl.m_eMode && m_uiQpMin == rateControl.m_uiQpMin && m_uiQpMax == rateControl.m_uiQpMax && m_bSkipFrame == rateControl.m_bSkipFrame && m_uiMaxBitRate == rateControl.m_uiMaxBitRate;
				if (isEqual && m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality)
				{
					isEqual = m_uiMaxLatency == rateControl.m_uiMaxLatency;
				}
				return isEqual;
			}

			/// <summary>
			/// Flag-aware comparison called by Xmsl_EncodingParam with its own flags. It returns
			/// false unless obj is a boxed RateControl.
			/// </summary>
			public bool Equals(object obj, VideoEncodingActiveParams encodingActiveParams)
			{
				if (obj == null)
				{
					return false;
				}
				if (GetType() != obj.GetType())
				{
					return false;
				}
				RateControl rateControl = (RateControl)obj;
				bool isEqual = m_eMode == rateControl.m_eMode && m_uiQpMin == rateControl.m_uiQpMin && m_uiQpMax == rateControl.m_uiQpMax && m_bSkipFrame == rateControl.m_bSkipFrame;
				// Max bitrate is compared only when m_bMaxBitRate is set and m_bCbr is not, so
				// with m_bCbr set, differing max bitrates still compare equal.
				if (isEqual && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) && !encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
				{
					isEqual = m_uiMaxBitRate == rateControl.m_uiMaxBitRate;
				}
				// Max latency needs both the high-quality mode and the m_bMaxLatency flag; with
				// the flag set but another mode it is ignored.
				if (isEqual && m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
				{
					isEqual = m_uiMaxLatency == rateControl.m_uiMaxLatency;
				}
				return isEqual;
			}

			public override int GetHashCode()
			{
				int hash = m_eMode.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiQpMin.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiQpMax.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_bSkipFrame.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiMaxBitRate.GetHashCode();
				// Mirrors the parameterless Equals, so latency enters the hash only in the mode
				// where Equals compares it.
				if (m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality)
				{
					hash = (hash << 2 | hash >> 30) + m_uiMaxLatency.GetHashCode();
				}
				return hash;
			}

			/// <summary>
			/// Must skip exactly the fields the flag-aware Equals skips under the same flags;
			/// otherwise two values that compare equal could hash differently.
			/// </summary>
			public int GetHashCode(VideoEncodingActiveParams encodingActiveParams)
			{
				int hash = m_eMode.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiQpMin.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiQpMax.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_bSkipFrame.GetHashCode();
				if (encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) && !encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
				{
					hash = (hash << 2 | hash >> 30) + m_uiMaxBitRate.GetHashCode();
				}
				if (m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
				{
					hash = (hash << 2 | hash >> 30) + m_uiMaxLatency.GetHashCode();
				}
				return hash;
			}

			/// <summary>
			/// Lists max bitrate but never max latency, even in the high-quality mode.
			/// </summary>
			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Rate control mode = {0}, QP min = {1}, QP max = {2}, Skip frames = {3}, Max bitrate = {4}", m_eMode, m_uiQpMin, m_uiQpMax, m_bSkipFrame, m_uiMaxBitRate);
			}

			/// <summary>
			/// Builds the base text, then appends max bitrate and max latency under the same
			/// conditions the flag-aware Equals uses, so the text shows exactly the fields that
			/// take part in comparison.
			/// </summary>
			public string ToString(VideoEncodingActiveParams encodingActiveParams)
			{
				string text = string.Format(CultureInfo.InvariantCulture, "Rate control mode = {0}, QP min = {1}, QP max = {2}, Skip frames = {3}", m_eMode, m_uiQpMin, m_uiQpMax, m_bSkipFrame);
				if (encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) && !encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
				{
					text = text + ", Max bitrate = " + m_uiMaxBitRate;
				}
				if (m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
				{
					text = text + ", Max latency = " + m_uiMaxLatency;
				}
				return text;
			}
		}

		/// <summary>
		/// Pairs a module type with an extended display block. The type is compared first, and the
		/// block is compared only if the types match, using the block's own == operator.
		/// </summary>
		public struct Xmsl_DisplayParamExTyped
		{
			public Xmsl_ModuleType m_eType;

			public Xmsl_DisplayParamEx m_oDisplayParamEx;

			public static bool operator ==(Xmsl_DisplayParamExTyped value1, Xmsl_DisplayParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DisplayParamExTyped value1, Xmsl_DisplayParamExTyped value2)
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
				Xmsl_DisplayParamExTyped xmsl_DisplayParamExTyped = (Xmsl_DisplayParamExTyped)obj;
				if (m_eType == xmsl_DisplayParamExTyped.m_eType)
				{
					return m_oDisplayParamEx == xmsl_DisplayParamExTyped.m_oDisplayParamEx;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_eType.GetHashCode();
				// Combines the type and block hashes with one shift-and-OR step, so a change in
				// either one normally changes the result.
				return (hash << 2 | hash >> 30) + m_oDisplayParamEx.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]", m_eType, m_oDisplayParamEx);
			}
		}

		/// <summary>
		/// Same pairing for compositor blocks; block equality follows Xmsl_CompositorParamEx, so
		/// low-latency data counts only when flagged.
		/// </summary>
		public struct Xmsl_CompositorParamExTyped
		{
			public Xmsl_ModuleType m_eType;

			public Xmsl_CompositorParamEx m_oCompositorParamEx;

			public static bool operator ==(Xmsl_CompositorParamExTyped value1, Xmsl_CompositorParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_CompositorParamExTyped value1, Xmsl_CompositorParamExTyped value2)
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
				Xmsl_CompositorParamExTyped xmsl_CompositorParamExTyped = (Xmsl_CompositorParamExTyped)obj;
				if (m_eType == xmsl_CompositorParamExTyped.m_eType)
				{
					return m_oCompositorParamEx == xmsl_CompositorParamExTyped.m_oCompositorParamEx;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_eType.GetHashCode();
				return (hash << 2 | hash >> 30) + m_oCompositorParamEx.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]", m_eType, m_oCompositorParamEx);
			}
		}

		/// <summary>
		/// Same pairing for network-server blocks; the result rests on Xmsl_NetServerParamEx's ==
		/// operator once the types agree.
		/// </summary>
		public struct Xmsl_NetServerParamExTyped
		{
			public Xmsl_ModuleType m_eType;

			public Xmsl_NetServerParamEx m_oNetServerParamEx;

			public static bool operator ==(Xmsl_NetServerParamExTyped value1, Xmsl_NetServerParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_NetServerParamExTyped value1, Xmsl_NetServerParamExTyped value2)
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
				Xmsl_NetServerParamExTyped xmsl_NetServerParamExTyped = (Xmsl_NetServerParamExTyped)obj;
				if (m_eType == xmsl_NetServerParamExTyped.m_eType)
				{
					return m_oNetServerParamEx == xmsl_NetServerParamExTyped.m_oNetServerParamEx;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_eType.GetHashCode();
				return (hash << 2 | hash >> 30) + m_oNetServerParamEx.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]", m_eType, m_oNetServerParamEx);
			}
		}

		/// <summary>
		/// Same pairing for audio-capture blocks; a type mismatch returns false without comparing
		/// the blocks.
		/// </summary>
		public struct Xmsl_AudioCaptureParamExTyped
		{
			public Xmsl_ModuleType m_eType;

			public Xmsl_AudioCaptureParamEx m_oAudioCaptureParamEx;

			public static bool operator ==(Xmsl_AudioCaptureParamExTyped value1, Xmsl_AudioCaptureParamExTyped value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_AudioCaptureParamExTyped value1, Xmsl_AudioCaptureParamExTyped value2)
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
				Xmsl_AudioCaptureParamExTyped xmsl_AudioCaptureParamExTyped = (Xmsl_AudioCaptureParamExTyped)obj;
				if (m_eType == xmsl_AudioCaptureParamExTyped.m_eType)
				{
					return m_oAudioCaptureParamEx == xmsl_AudioCaptureParamExTyped.m_oAudioCaptureParamEx;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_eType.GetHashCode();
				return (hash << 2 | hash >> 30) + m_oAudioCaptureParamEx.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Type = {0}, [{1}]", m_eType, m_oAudioCaptureParamEx);
			}
		}

		/// <summary>
		/// Encoder settings in which m_uiActiveParams decides which fields are meaningful; Equals,
		/// GetHashCode and ToString each test the same flags and skip inactive fields.
		/// </summary>
		public struct Xmsl_EncodingParam
		{
			/// <summary>
			/// Also carries flags that have no field of their own, such as m_bForceCavlc, and flags
			/// that only RateControl reads, such as m_bMaxBitRate, m_bCbr and m_bMaxLatency.
			/// </summary>
			public VideoEncodingActiveParams m_uiActiveParams;

			public uint m_uiTargetBitRate;

			public Xmsl_EncodeProfile m_eProfile;

			public GOP m_oGop;

			public RateControl m_oRateCtl;

			public Xmsl_EncodeLevel m_eMinimumLevel;

			public uint m_uiNetRateMultiplier;

			public static bool operator ==(Xmsl_EncodingParam value1, Xmsl_EncodingParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_EncodingParam value1, Xmsl_EncodingParam value2)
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
				Xmsl_EncodingParam xmsl_EncodingParam = (Xmsl_EncodingParam)obj;
				// The flag sets must be identical before any field is compared. Values that differ
				// only in an inactive field are therefore equal, but the same data under different
				// flags is not.
				bool isEqual = m_uiActiveParams == xmsl_EncodingParam.m_uiActiveParams;
				if (isEqual && m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))
				{
					// Passes the flags down so RateControl can drop max bitrate when m_bCbr is set
					// and max latency outside its conditions.
					isEqual = m_oRateCtl.Equals(xmsl_EncodingParam.m_oRateCtl, m_uiActiveParams);
				}
				if (isEqual && m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))
				{
					isEqual = m_uiTargetBitRate == xmsl_EncodingParam.m_uiTargetBitRate;
				}
				if (isEqual && m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))
				{
					isEqual = m_eProfile == xmsl_EncodingParam.m_eProfile;
				}
				if (isEqual && m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))
				{
					isEqual = m_oGop == xmsl_EncodingParam.m_oGop;
				}
				if (isEqual && m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))
				{
					isEqual = m_eMinimumLevel == xmsl_EncodingParam.m_eMinimumLevel;
				}
				if (isEqual && m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bNetRateMultiplier))
				{
					isEqual = m_uiNetRateMultiplier == xmsl_EncodingParam.m_uiNetRateMultiplier;
				}
				return isEqual;
			}

			public override int GetHashCode()
			{
				// Each flagged field adds one shift-and-OR step. The order differs from Equals,
				// which is harmless because equal values share flags and so take the same steps.
				// Example: with only m_bTargetBitRate set, a flags hash f and bitrate 5000 give (f
				// << 2 | f >> 30) + 5000.
				int hash = m_uiActiveParams.GetHashCode();
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))
				{
					hash = (hash << 2 | hash >> 30) + m_oRateCtl.GetHashCode(m_uiActiveParams);
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))
				{
					hash = (hash << 2 | hash >> 30) + m_uiTargetBitRate.GetHashCode();
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))
				{
					hash = (hash << 2 | hash >> 30) + m_oGop.GetHashCode();
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))
				{
					hash = (hash << 2 | hash >> 30) + m_eProfile.GetHashCode();
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))
				{
					hash = (hash << 2 | hash >> 30) + m_eMinimumLevel.GetHashCode();
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bNetRateMultiplier))
				{
					hash = (hash << 2 | hash >> 30) + m_uiNetRateMultiplier.GetHashCode();
				}
				return hash;
			}

			public override string ToString()
			{
				// Starts empty so the first active field gets no leading separator; each later
				// field checks the length before adding a comma.
				string text = string.Empty;
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bRateCtl))
				{
					text = "Rate control = [" + m_oRateCtl.ToString(m_uiActiveParams) + "]";
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bTargetBitRate))
				{
					if (text.Length > 0)
					{
						text += ", ";
					}
					text = text + "Target bitrate = " + m_uiTargetBitRate;
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bProfile))
				{
					if (text.Length > 0)
					{
						text += ", ";
					}
					text = text + "Profile = " + m_eProfile;
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bGop))
				{
					if (text.Length > 0)
					{
						text += ", ";
					}
					text = text + "GOP = [" + m_oGop.ToString() + "]";
				}
				// Written for every value, preceded by a space rather than the comma separator,
				// and shown as True or False from the m_bForceCavlc flag. With only rate control
				// active, the text reads "Rate control = [...] Force CAVLC = False". After this
				// step the text is never empty, so later fields always get a comma.
				text = text + " Force CAVLC = " + m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bForceCavlc);
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bMinimumLevel))
				{
					if (text.Length > 0)
					{
						text += ", ";
					}
					text = text + "Minimum level = [" + m_eMinimumLevel.ToString() + "]";
				}
				if (m_uiActiveParams.HasFlag(VideoEncodingActiveParams.m_bNetRateMultiplier))
				{
					if (text.Length > 0)
					{
						text += ", ";
					}
					text = text + "Net Rate Multiplier = [" + m_uiNetRateMultiplier.ToString() + "]";
				}
				return text;
			}
		}

		/// <summary>
		/// A smaller flag-gated encoding block with GOP, QP-only rate control and target bitrate,
		/// following the same rule that flags must match before fields are compared.
		/// </summary>
		public struct Xmsl_DynEncodingParam
		{
			public DynEncodingActiveParams m_uiActiveParams;

			public uint m_uiTargetBitRate;

			public GOP m_oGop;

			public DynamicRateControl m_oRateCtl;

			public static bool operator ==(Xmsl_DynEncodingParam value1, Xmsl_DynEncodingParam value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_DynEncodingParam value1, Xmsl_DynEncodingParam value2)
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
				Xmsl_DynEncodingParam xmsl_DynEncodingParam = (Xmsl_DynEncodingParam)obj;
				bool isEqual = m_uiActiveParams == xmsl_DynEncodingParam.m_uiActiveParams;
				if (isEqual && m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop))
				{
					isEqual = m_oGop == xmsl_DynEncodingParam.m_oGop;
				}
				if (isEqual && m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl))
				{
					isEqual = m_oRateCtl == xmsl_DynEncodingParam.m_oRateCtl;
				}
				if (isEqual && m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate))
				{
					isEqual = m_uiTargetBitRate == xmsl_DynEncodingParam.m_uiTargetBitRate;
				}
				return isEqual;
			}

			public override int GetHashCode()
			{
				int hash = m_uiActiveParams.GetHashCode();
				// Unlike Xmsl_EncodingParam, every field contributes a step and adds 0 when
				// inactive, so there are always three mixing steps after the flags. Example: a
				// flags hash of 2 with no fields active becomes 8, then 32, then 128.
				hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop) ? m_oGop.GetHashCode() : 0);
				hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl) ? m_oRateCtl.GetHashCode() : 0);
				return (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate) ? m_uiTargetBitRate.GetHashCode() : 0);
			}

			public override string ToString()
			{
				// Always begins with the enum text of the flag set, so even an empty set gives a
				// non-empty string; the target bitrate is labelled in kb/s.
				string text = string.Format(CultureInfo.InvariantCulture, "Enabled flags = {0}", m_uiActiveParams);
				if (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bGop))
				{
					text = text + ", GOP = [" + m_oGop.ToString() + "]";
				}
				if (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bRateCtl))
				{
					text = text + ", Rate control = [" + m_oRateCtl.ToString() + "]";
				}
				if (m_uiActiveParams.HasFlag(DynEncodingActiveParams.m_bTargetBitRate))
				{
					text = text + ", Target bitrate = " + m_uiTargetBitRate + " kb/s";
				}
				return text;
			}
		}

		/// <summary>
		/// Rate control for Xmsl_DynEncodingParam that holds only the QP bounds; equality compares
		/// both, and the hash mixes min, then max.
		/// </summary>
		public struct DynamicRateControl
		{
			public uint m_uiQpMin;

			public uint m_uiQpMax;

			public static bool operator ==(DynamicRateControl value1, DynamicRateControl value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(DynamicRateControl value1, DynamicRateControl value2)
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
				DynamicRateControl dynamicRateControl = (DynamicRateControl)obj;
				if (m_uiQpMin == dynamicRateControl.m_uiQpMin)
				{
					return m_uiQpMax == dynamicRateControl.m_uiQpMax;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_uiQpMin.GetHashCode();
				return (hash << 2 | hash >> 30) + m_uiQpMax.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "QP min = {0}, QP max = {1}", m_uiQpMin, m_uiQpMax);
			}
		}

		/// <summary>
		/// Picture adjustment values. Equality and hashing take hue first, then brightness,
		/// contrast and saturation, while ToString lists brightness, contrast, hue and saturation.
		/// </summary>
		public struct Xmsl_ProcAmp
		{
			public uint m_uiBrightness;

			public uint m_uiContrast;

			public uint m_uiSaturation;

			public uint m_uiHue;

			public static bool operator ==(Xmsl_ProcAmp value1, Xmsl_ProcAmp value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ProcAmp value1, Xmsl_ProcAmp value2)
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
				Xmsl_ProcAmp xmsl_ProcAmp = (Xmsl_ProcAmp)obj;
				if (m_uiHue == xmsl_ProcAmp.m_uiHue && m_uiBrightness == xmsl_ProcAmp.m_uiBrightness && m_uiContrast == xmsl_ProcAmp.m_uiContrast)
				{
					return m_uiSaturation == xmsl_ProcAmp.m_uiSaturation;
				}
				return false;
			}

			public override int GetHashCode()
			{
				int hash = m_uiHue.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiBrightness.GetHashCode();
				hash = (hash << 2 | hash >> 30) + m_uiContrast.GetHashCode();
				return (hash << 2 | hash >> 30) + m_uiSaturation.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "Brightness = {0}, Contrast = {1}, Hue = {2}, Saturation = {3}", m_uiBrightness, m_uiContrast, m_uiHue, m_uiSaturation);
			}
		}

		[StructLayout(LayoutKind.Explicit)]
		public partial struct Xmsl_ColorKey
		{
			/// <summary>
			/// The explicit layout overlays two views on the same eight bytes. Offsets 2, 4 and 6
			/// hold red, green and blue, or Y, Cb and Cr, so writing m_uiY also changes m_uiRed.
			/// Alpha at offset 0 is shared by both views.
			/// </summary>
			[FieldOffset(0)]
			public ushort m_uiAlpha;

			[FieldOffset(2)]
			public ushort m_uiRed;

			[FieldOffset(2)]
			public ushort m_uiY;

			[FieldOffset(4)]
			public ushort m_uiGreen;

			[FieldOffset(4)]
			public ushort m_uiCb;

			[FieldOffset(6)]
			public ushort m_uiBlue;

			[FieldOffset(6)]
			public ushort m_uiCr;

			/// <summary>
			/// Delegates to Equals(object) with the right operand boxed. Because the fields
			/// overlap, a key set through m_uiY, m_uiCb and m_uiCr holds the same bytes as one set
			/// through red, green and blue with those numbers.
			/// </summary>
			public static bool operator ==(Xmsl_ColorKey value1, Xmsl_ColorKey value2)
			{
				return value1.Equals(value2);
			}

			public static bool operator !=(Xmsl_ColorKey value1, Xmsl_ColorKey value2)
			{
				return !(value1 == value2);
			}
		}
	}
}
