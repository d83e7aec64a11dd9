/*
 * Gives value equality in two stages. Eight fields are always compared. The frame-size group is
 * compared only when UseFrameSize is set, and PixelFormat only when UsePixelFormat is set.
 * GetHashCode follows the same gating, so objects that compare equal hash equally.
 */
namespace SV2.Types {
	public partial class EncoderVideoSettings {

		public override bool Equals(object obj) => Equals(obj as EncoderVideoSettings);

		public bool Equals(EncoderVideoSettings other) {

			if(other is null) {
				return false;
			}

			if(ReferenceEquals(this, other)) {
				return true;
			}

			// An exact type match is required, so an instance of a derived type never equals a
			// plain EncoderVideoSettings.
			if(this.GetType() != other.GetType()) {
				return false;
			}

			// GOP and RateControl use their own == operators, so they are compared by value rather
			// than by reference.
			var equals = 
					UseFrameSize == other.UseFrameSize &&
					UsePixelFormat == other.UsePixelFormat &&
					TargetBitrate == other.TargetBitrate &&
					ForceCAVLC == other.ForceCAVLC &&
					Profile == other.Profile &&
					GOP == other.GOP &&
					RateControl == other.RateControl &&
					FrameRateDivider == other.FrameRateDivider;

			// By the time this runs, UseFrameSize already matches on both sides, so testing only
			// this side is enough. Example: both false, with sizes 1920x1080 and 1280x720, still
			// compare equal.
			if(equals && this.UseFrameSize) {

				equals = 
					FrameSize == other.FrameSize &&
					ScalingType == other.ScalingType &&							
					Pivot == other.Pivot &&
					Flip == other.Flip;
			}

			if(equals && this.UsePixelFormat) {

				equals =
					PixelFormat == other.PixelFormat;
			}

			return equals;
		}

		public override int GetHashCode() {

			// Each step shifts the running hash left by 2, ORs in its top two bits, then adds the
			// next field. Example: UseFrameSize true gives 1, which becomes 4 before
			// UsePixelFormat is added.
			var hash = UseFrameSize.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += UsePixelFormat.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += TargetBitrate.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += ForceCAVLC.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += Profile.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += (GOP?.GetHashCode() ?? 0);
			hash = (hash << 2) | (hash >> (32 - 2)); hash += (RateControl?.GetHashCode() ?? 0);
			hash = (hash << 2) | (hash >> (32 - 2)); hash += FrameRateDivider.GetHashCode();

			// Mixes in only the fields that Equals compares under the same flags, so ignored
			// values cannot make equal objects hash differently.
			if(UseFrameSize) {
				hash = (hash << 2) | (hash >> (32 - 2)); hash += (FrameSize?.GetHashCode() ?? 0);
				hash = (hash << 2) | (hash >> (32 - 2)); hash += ScalingType.GetHashCode();
				hash = (hash << 2) | (hash >> (32 - 2)); hash += Pivot.GetHashCode();
				hash = (hash << 2) | (hash >> (32 - 2)); hash += Flip.GetHashCode();
			}

			if(UsePixelFormat) {
				hash = (hash << 2) | (hash >> (32 - 2)); hash += PixelFormat.GetHashCode();				
			}

			return hash;
		}
	}
}
