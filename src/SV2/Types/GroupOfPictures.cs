using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types {
	[Serializable]
	[DataContract]
	public class GroupOfPictures : IEquatable< GroupOfPictures >, IDeepCloneable {

		/// <summary>
		/// The initializer and the constructor both give 0, so a new instance starts in frame-count
		/// mode.
		/// </summary>
		[DataMember]
		public int TemporalIFrameInterval { get; set; } = 0;
		
		public GroupOfPictures() {

			IFrameInterval = 90;
			PFrameInterval = 1;
			TemporalIFrameInterval = 0;
		}

		[DataMember]
		public int IFrameInterval { get; set; }

		[DataMember]
		public int PFrameInterval { get; set; }

		public static bool operator ==(GroupOfPictures left, GroupOfPictures right) {

			if(ReferenceEquals(left, right)) {
				return true;
			}

			if(left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(GroupOfPictures left, GroupOfPictures right) => !(left == right);

		public override bool Equals(object obj) => Equals(obj as GroupOfPictures);

		public bool Equals(GroupOfPictures other) {

			if(other is null) {
				return false;
			}

			if(ReferenceEquals(this, other)) {
				return true;
			}

			if(GetType() != other.GetType()) {
				return false;
			}

			bool result =  
				TemporalIFrameInterval == other.TemporalIFrameInterval
			;

			if(result && TemporalIFrameInterval == 0) {
				result = IFrameInterval == other.IFrameInterval &&
						PFrameInterval == other.PFrameInterval
				;
			}

			return result;
		}

		public override int GetHashCode() {

			// Adds the frame-count intervals only when they take part in Equals, so ignored counts
			// cannot change the hash.
			var hash = TemporalIFrameInterval.GetHashCode();

            if (TemporalIFrameInterval == 0)
            {
				hash = (hash << 2) | (hash >> (32 - 2)); hash += PFrameInterval.GetHashCode();
				hash = (hash << 2) | (hash >> (32 - 2)); hash += IFrameInterval.GetHashCode();
			}

            return hash;
		}

		public override string ToString() {

			if(TemporalIFrameInterval > 0) {

				return string.Format(CultureInfo.InvariantCulture, "Temporal I frame interval = {0}", TemporalIFrameInterval);
			}


			return string.Format(CultureInfo.InvariantCulture, "I frame interval = {0}, P frame interval = {1}", IFrameInterval, PFrameInterval);
		}

		/// <summary>
		/// Sets all three values explicitly, overwriting the constructor defaults.
		/// </summary>
		public virtual object DeepClone() {
			var result = new GroupOfPictures() {
				IFrameInterval = IFrameInterval,
				PFrameInterval = PFrameInterval,
				TemporalIFrameInterval = TemporalIFrameInterval
			};

			return result;
		}
	}
}
