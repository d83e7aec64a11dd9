using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// StreamScheduler module. To provide an EPG for a continuous stream.
    /// Implements the <see cref="IOutModule" />
    /// </summary>
    /// <seealso cref="IOutModule" />
    /// <seealso cref="System.IEquatable{T}" />
    [Serializable]
    [DataContract]
    [Api(Description = "The StreamScheduler Pipeline module.")]
    public class StreamScheduler : ModuleBase<StreamSchedulerSettings>, IOutModule, IEquatable<StreamScheduler>, IStream
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamScheduler"/> class.
        /// </summary>
        public StreamScheduler()
        {
            // Starts as an empty list, so Equals, GetHashCode, ToString and DeepClone on a new
            // instance never meet a null ScheduleList.
            ScheduleList = new List<ScheduleItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the schedule list.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ScheduleList),
            AllowMultiple = true,
            Description = "A collection of ScheduleItem that this stream scheduler should schedule."
        )]
        public List<ScheduleItem> ScheduleList { get; set; }

        /// <summary>
        /// Gets or sets the endpoint module attached to the output of this instance. Can be null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Out),
            Description = "The module connected at the output of this module. The StreamScheduler.Out can only be a Decoder module."
        )]
        public IModule Out { get; set; }
        #endregion

        #region Equatable

        /// <summary>
        /// Performs an equality comparison on two <see cref="StreamScheduler"/> objects.
        /// </summary>
        /// <param name="left">A first object to be compared.</param>
        /// <param name="right">The second object to be compared.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator ==(StreamScheduler left, StreamScheduler right)
        {
            if (ReferenceEquals(left, right))
                return true;

            // Exactly one null operand makes the pair unequal.
            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Performs an inequality comparison on two <see cref="StreamScheduler"/> objects.
        /// </summary>
        /// <param name="left">A first value to compare.</param>
        /// <param name="right">The second value to compare.</param>
        /// <returns>
        /// YES if the objects are equal, NO otherwise.
        /// </returns>
        public static bool operator !=(StreamScheduler left, StreamScheduler right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified object, is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => Equals(obj as StreamScheduler);

        /// <summary>
        /// Determines whether the specified IModule, is equal to this instance.
        /// </summary>
        /// <param name="other">The IModule to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(IModule other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only an exactly matching runtime type compares equal. A type derived from
            // StreamScheduler never equals a StreamScheduler.
            if (GetType() != other.GetType())
                return false;

            // Delegates to the typed overload, which repeats these checks and then compares the
            // fields.
            return Equals(other as StreamScheduler);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StreamScheduler"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="StreamScheduler"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="StreamScheduler"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(StreamScheduler other)
        {
            // If this is null, then obj is not set to the instance of this class
            if (other is null)
                return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
                return true;

            // If run-time types are not exactly the same then return false.
            if (GetType() != other.GetType())
                return false;

            // Items must match pairwise and in the same order, using ScheduleItem equality. Out is
            // not compared, so schedulers wired to different modules can still be equal.
            return base.Equals(other)
            && ScheduleList.SequenceEqual(other.ScheduleList);
        }

        /// <summary>
        /// Hashes the current instance.
        /// </summary>
        /// <returns>Hash of instance.</returns>
        public override int GetHashCode()
        {
            HashCodeBuilder hash = new HashCodeBuilder(base.GetHashCode());
            hash.Add(ScheduleList);

            return hash;
        }

        #endregion

        #region ToString
        /// <summary>
        /// To the detailed string.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // A missing Out prints as "None". ScheduleList is printed with List's own ToString.
            return base.ToString() + string.Format(CultureInfo.InvariantCulture,
                ", Output = {0}, ScheduleList = {1}",
                Out?.ModuleID.ToString() ?? "None",
                ScheduleList.ToString());
        }
        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Deeps the clone the object to create an exact copy of the object. Derived classes should
        /// override this method to handle their object deep cloning.
        /// </summary>
        /// <returns>
        /// Returns an exact copy of the object.
        /// </returns>
        public override object DeepClone()
        {
            // The typed overload fills this fresh instance. Its constructor-made list is replaced
            // there.
            return DeepClone(new StreamScheduler());
        }

        /// <summary>
        /// Only the Out endpoint accepts a module. In and every other endpoint refuse.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.Out:
                    // This is an exact type match, so a type derived from Decoder is rejected.
                    return moduleType == typeof(Decoder);
                case ModuleEndpoint.In:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Deeps the clone the specified object.
        /// </summary>
        /// <param name="obj">The object to clone.</param>
        /// <returns>
        /// Returns an exact deep copy of the object. Derived classes should implement this to clone themselves.
        /// </returns>
        protected StreamScheduler DeepClone(StreamScheduler obj)
        {
            if (obj == null)
                return null;

            // Call the base
            base.DeepClone(obj);

            // A new list rather than the source's, so changes to either scheduler's list stay
            // separate. Out is not assigned in this method.
            obj.ScheduleList = new List<ScheduleItem>();

            foreach (var item in ScheduleList)
            {
                // Each item is cloned separately. A null item throws here, and the "as" cast
                // yields null if a clone is not a ScheduleItem.
                obj.ScheduleList.Add(item.DeepClone() as ScheduleItem);
            }

            return obj;
        }
        #endregion
    }
}
