/*
 * Carries five integer load figures as a data contract, one each for video processing, the
 * compositor, the copy engine, the video codec and the graphics engine. Equality compares all five
 * exactly. The hash mixes them in declaration order with the same rotate-and-add step used by the
 * other settings types. ToString prints short labels, and DeepClone copies each value into a new
 * instance.
 */
using SV2.Types;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types {
	[Serializable]
	[DataContract]
	public class EngineLoad : IEquatable<EngineLoad>, IDeepCloneable {

		[DataMember]
		public int VideoProcessingEngine { get; set; }

		[DataMember]
		public int VideoProcessingCompositor { get; set; }

		[DataMember]
		public int CopyEngine { get; set; }

		[DataMember]
		public int VideoCodec { get; set; }

		[DataMember]
		public int GraphicsEngine { get; set; }

		/// <summary>
		/// Reference check first, so null == null is true and a single null is false, without
		/// calling Equals on null.
		/// </summary>
		public static bool operator ==(EngineLoad left, EngineLoad right) {

			if(ReferenceEquals(left, right)) {
				return true;
			}

			if(left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(EngineLoad left, EngineLoad right) => !(left == right);

		public override bool Equals(object obj) => Equals(obj as EngineLoad);

		public bool Equals(EngineLoad other) {

			if(other is null) {
				return false;
			}

			if(ReferenceEquals(this, other)) {
				return true;
			}

			// An exact type match is required, so a derived instance never equals a base instance.
			if(GetType() != other.GetType()) {
				return false;
			}

			return (VideoProcessingEngine == other.VideoProcessingEngine &&
				VideoProcessingCompositor == other.VideoProcessingCompositor &&
				CopyEngine == other.CopyEngine &&
				VideoCodec == other.VideoCodec &&
				GraphicsEngine == other.GraphicsEngine);
		}

		/// <summary>
		/// Example: VideoProcessingEngine 1 with every other value 0 shifts through 4, 16 and 64 to
		/// end at 256.
		/// </summary>
		public override int GetHashCode() {

			var hash = VideoProcessingEngine.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += VideoProcessingCompositor.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += CopyEngine.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += VideoCodec.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += GraphicsEngine.GetHashCode();

			return hash;
		}

		/// <summary>
		/// The output order puts VC before CE, which differs from the property order, and each
		/// value is printed without a unit.
		/// </summary>
		public override string ToString() {

			return String.Format(CultureInfo.InvariantCulture, "VPE = {0}, VPC = {1}, VC = {2}, CE = {3}, GPU = {4}",
				VideoProcessingEngine,
				VideoProcessingCompositor,
				VideoCodec,
				CopyEngine,
				GraphicsEngine);
		}

		/// <summary>
		/// Every member is an int, so copying the values gives a fully independent instance.
		/// </summary>
		public object DeepClone() {

			var result = new EngineLoad {
				VideoProcessingEngine = this.VideoProcessingEngine,
				VideoProcessingCompositor = this.VideoProcessingCompositor,
				VideoCodec = this.VideoCodec,
				CopyEngine = this.CopyEngine,
				GraphicsEngine = this.GraphicsEngine
			};

			return result;
		}
	}
}
