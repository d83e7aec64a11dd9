/*
 * Makes an independent copy. The public DeepClone creates a new instance and hands it to the
 * protected overload, which copies every setting and deep-clones FrameSize, GOP and RateControl.
 * Deserialization resets FrameRateDivider to 1 before member values are read.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace SV2.Types {
	public partial class EncoderVideoSettings {

		public virtual object DeepClone() => DeepClone(new EncoderVideoSettings());

		[OnDeserializing]
		// Should have been done in constructor but backwards compatibility...
		public void OnDeserializing(StreamingContext context) { 
			// Runs before the stored members are applied, so data that contains the divider still
			// overwrites this 1.
			FrameRateDivider = 1;
		}

		/// <summary>
		/// Writes into the object it is given so that derived types can reuse it. A null target
		/// gives null. A null or non-matching clone of FrameSize, GOP or RateControl leaves that
		/// member null.
		/// </summary>
		protected EncoderVideoSettings DeepClone(EncoderVideoSettings obj) {

			if(obj == null) {
				return null;
			}

			obj.UseFrameSize = UseFrameSize;
			obj.FrameSize = FrameSize?.DeepClone() as Size;
			obj.ScalingType = ScalingType;
			obj.Pivot = Pivot;
			obj.Flip = Flip;
			obj.UsePixelFormat = UsePixelFormat;
			obj.ForceCAVLC = ForceCAVLC;
			obj.PixelFormat = PixelFormat;
			obj.TargetBitrate = TargetBitrate;
			obj.Profile = Profile;
			obj.GOP = GOP?.DeepClone() as GroupOfPictures;
			obj.RateControl = RateControl?.DeepClone() as VideoRateControl;
			obj.FrameRateDivider = FrameRateDivider;

			return obj;
		}
	}
}
