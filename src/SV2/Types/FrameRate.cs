/*
 * Stores a frame rate as an integer fraction, defaulting to 0/1. Equality and hashing compare
 * numerator and denominator exactly, so 30/1 and 60/2 are not equal. The < and > operators compare
 * the divided values as doubles. A zero denominator counts as larger than any other rate. ToString
 * prints the rate to two decimals, or the raw fraction when the denominator is zero.
 */
using SV2.Types;
using ServiceStack;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types {

	[Serializable]
	[DataContract]
	[Api(Description = "Frame rate fractional representation in frames per second.")]
	public class FrameRate : IEquatable<FrameRate>, IDeepCloneable { 

		/// <summary>
		/// A denominator of 1 makes the default 0/1 divide cleanly to 0 in AsDouble and ToString.
		/// </summary>
		public FrameRate() { 
			Numerator = 0;
			Denominator = 1;
		}

		[DataMember]
        [ApiMember(Name = "Numerator", Description = "Numerator part of the frame rate.")]
        public int Numerator { get; set; }

		[DataMember]
        [ApiMember(Name = "Denominator", Description = "Denominator part of the frame rate.")]
        public int Denominator { get; set; }

		public static bool operator ==(FrameRate left, FrameRate right) {
			if(Object.ReferenceEquals(left, right)) {
				return true;
			}

			if(left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(FrameRate left, FrameRate right) => !(left == right);

		/// <summary>
		/// A zero left denominator gives false, and a zero right denominator gives true. Otherwise
		/// 30000/1001 (about 29.97) &lt; 30/1 is true.
		/// </summary>
		public static bool operator <(FrameRate left, FrameRate right) {

			if(left.Denominator == 0) {
				return false;
			}

			if(right.Denominator == 0) {
				return true;
			}

			return (double)left.Numerator / left.Denominator < ((double)right.Numerator / right.Denominator);
		}

		/// <summary>
		/// Mirrors &lt;. When both denominators are zero, &gt; is true while &lt; is false.
		/// </summary>
		public static bool operator >(FrameRate left, FrameRate right) {

			if(left.Denominator == 0) {
				return true;
			}

			if(right.Denominator == 0) {
				return false;
			}

			return (double)left.Numerator / left.Denominator > ((double)right.Numerator / right.Denominator);
		}
		

		public override bool Equals(object obj) => Equals(obj as FrameRate);

		public bool Equals(FrameRate other) {

			if(other is null) {
				return false;
			}

			if(Object.ReferenceEquals(this, other)) {
				return true;
			}

			if(GetType() != other.GetType()) {
				return false;
			}

			// Compares the raw parts, so equal rates written with different fractions, such as
			// 25/1 and 50/2, are unequal.
			return Numerator == other.Numerator &&
				Denominator == other.Denominator;
		}

		/// <summary>
		/// Example: 30/1 shifts 30 to 120, then adds 1, giving 121.
		/// </summary>
		public override int GetHashCode() {
			var hash = Numerator.GetHashCode();
			hash = (hash << 2) | (hash >> (32 - 2)); hash += Denominator.GetHashCode();

			return hash;
		}

		/// <summary>
		/// The zero-denominator branch avoids the division. For example, 5/0 prints "5/0".
		/// </summary>
		public override string ToString() {

			if(Denominator == 0) {
				return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Numerator, Denominator);
			}

			// N2 under the invariant culture gives two decimals with comma grouping: 30000/1001
			// prints "29.97" and 1000/1 prints "1,000.00".
			return string.Format(CultureInfo.InvariantCulture, "{0:N2}", (double)Numerator / Denominator);
		}

		public virtual object DeepClone() {
			var result = new FrameRate() {
				Numerator = Numerator,
				Denominator = Denominator
			};

			return result;
		}

		/// <summary>
		/// Plain double division, so a zero denominator yields infinity, or NaN for 0/0, rather
		/// than an exception.
		/// </summary>
		public double AsDouble() => (double)Numerator / Denominator;
	}
}
