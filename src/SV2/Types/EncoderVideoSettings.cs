/*
 * Holds the video encoder settings as a data contract. These cover frame size with scaling, pivot
 * and flip, pixel format, bitrate, profile, GOP, rate control and a frame-rate divider. The
 * constructor fills in defaults. UseFrameSize and UsePixelFormat decide whether their dependent
 * fields count in the equality, hashing and text members of this partial class.
 * GetSupportedPixelFormats is a static lookup that maps an encoding profile to the pixel formats
 * accepted with it.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;


namespace SV2.Types {
	[Serializable]
	[DataContract]
	public partial class EncoderVideoSettings : IEquatable<EncoderVideoSettings>, IDeepCloneable {

		/// <summary>
		/// The initializer gives 1 for objects built in code; the OnDeserializing hook sets the
		/// same value for objects read back from serialized data.
		/// </summary>
		[DataMember]
		public int FrameRateDivider { get; set; } = 1;

		public EncoderVideoSettings() {
			UseFrameSize = false;
			FrameSize = new Size { Width = 1920, Height = 1080 };
			ScalingType = ScalingType.ScaleToFitAllContent;
			UsePixelFormat = false;
			PixelFormat = PixelFormat.YUV420_8bits;
			TargetBitrate = 15000;
			Profile = VideoEncodingProfile.High;
			GOP = new GroupOfPictures { IFrameInterval = 90, PFrameInterval = 1 };
			RateControl = new VideoRateControl();
			ForceCAVLC = false;
		}

		/// <summary>
		/// When false, FrameSize, ScalingType, Pivot and Flip are left out of Equals and
		/// GetHashCode, and ToString prints them as "n/a".
		/// </summary>
		[DataMember]
		public bool UseFrameSize { get; set; }

		[DataMember]
		public Size FrameSize { get; set; }

		[DataMember]
		public ScalingType ScalingType { get; set; }

		[DataMember]
		public Pivot Pivot { get; set; }

		[DataMember]
		public Flip Flip { get; set; }

		/// <summary>
		/// When false, PixelFormat is left out of Equals and GetHashCode, and ToString prints "not
		/// specified".
		/// </summary>
		[DataMember]
		public bool UsePixelFormat { get; set; }

		[DataMember]
		public PixelFormat PixelFormat { get; set; }

		/// <summary>
		/// Not read by Equals, GetHashCode or ToString, and not copied by DeepClone.
		/// </summary>
		[DataMember]
		[Obsolete("Lossless encoding isn't supported. Property is ignored")]
		public bool UseLosslessEncoding { get; set; }

		/// <summary>
		/// IsRequired = false lets data that lacks this member still deserialize.
		/// </summary>
		[DataMember(IsRequired = false)]
		public bool ForceCAVLC { get; set; }

		[DataMember]
		public int TargetBitrate { get; set; }

		[DataMember]
		public VideoEncodingProfile Profile { get; set; }

		/// <summary>
		/// The private setter means GOP and RateControl are replaced only by the constructor,
		/// DeepClone or deserialization; callers change them through the returned object.
		/// </summary>
		[DataMember]
		public GroupOfPictures GOP { get; private set; }

		[DataMember]
		public VideoRateControl RateControl { get; private set; }

		/// <summary>
		/// The reference check runs first, so two null operands compare equal and only one null
		/// compares unequal.
		/// </summary>
		public static bool operator ==(EncoderVideoSettings left, EncoderVideoSettings right) {

			if(ReferenceEquals(left, right)) {
				return true;
			}

			if(left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(EncoderVideoSettings left, EncoderVideoSettings right) => !(left == right);

		/// <summary>
		/// Each call returns a new array, so callers may change it freely. A profile not listed
		/// gets an empty array, for example a value cast from an unknown integer.
		/// </summary>
		public static PixelFormat[] GetSupportedPixelFormats(VideoEncodingProfile profile) => profile switch {
			VideoEncodingProfile.Baseline => new PixelFormat[]  {
				PixelFormat.YUV420_8bits  
			},
			VideoEncodingProfile.Main => new PixelFormat[]  {
				PixelFormat.YUV420_8bits
			},
			VideoEncodingProfile.High => new PixelFormat[]  {
				PixelFormat.YUV400_8bits,
				PixelFormat.YUV420_8bits
			},
			VideoEncodingProfile.High10 => new PixelFormat[]  {
				PixelFormat.YUV400_8bits,
				PixelFormat.YUV420_8bits,
				PixelFormat.YUV400_10bits,
				PixelFormat.YUV420_10bits
			},
			VideoEncodingProfile.High422 => new PixelFormat[]  {
				PixelFormat.YUV400_8bits,
				PixelFormat.YUV420_8bits,
				PixelFormat.YUV422_8bits,
				PixelFormat.YUV400_10bits,
				PixelFormat.YUV420_10bits
			},
			VideoEncodingProfile.High444 => new PixelFormat[]  {
				PixelFormat.YUV400_8bits,
				PixelFormat.YUV420_8bits,
				PixelFormat.YUV422_8bits,
				PixelFormat.YUV444_8bits,
				PixelFormat.YUV400_10bits,
				PixelFormat.YUV420_10bits
			},
			VideoEncodingProfile.Cavlc444Intra => new PixelFormat[]  {
				PixelFormat.YUV400_8bits,
				PixelFormat.YUV420_8bits,
				PixelFormat.YUV422_8bits,
				PixelFormat.YUV444_8bits,
				PixelFormat.YUV400_10bits,
				PixelFormat.YUV420_10bits
			},
			_ => (new PixelFormat[0])
		};
	}
}
