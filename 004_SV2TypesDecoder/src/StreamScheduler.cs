using ServiceStack;
using SV2.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The StreamScheduler Pipeline module.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The StreamScheduler Pipeline module.")]
    public class StreamScheduler : ModuleBase<StreamSchedulerSettings>, IOutModule, IEquatable<StreamScheduler>, IStream
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamScheduler" /> class.
        /// </summary>
        public StreamScheduler()
        {
            // Initialize an empty schedule list.
            ScheduleList = new List<ScheduleItem>();
        }

        /// <summary>
        /// <inheritdoc cref="IOutModule.Out" />
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Out), Description = "The module connected at the output of this module. The StreamScheduler.Out can only be a Decoder module.")]
        public IModule Out { get; set; }

        /// <summary>
        /// A collection of ScheduleItem that this stream scheduler should schedule.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ScheduleList", Description = "A collection of ScheduleItem that this stream scheduler should schedule.", AllowMultiple = true)]
        public List<ScheduleItem> ScheduleList { get; set; }

        #region IEquatable

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(StreamScheduler left, StreamScheduler right)
        {
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Not of ==.</returns>
        public static bool operator !=(StreamScheduler left, StreamScheduler right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as StreamScheduler);
        }

        /// <summary>
        /// Determines whether the specified <see cref="IModule" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="IModule" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="IModule" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(IModule other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return Equals(other as StreamScheduler);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StreamScheduler"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="StreamScheduler"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="StreamScheduler"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(StreamScheduler other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return
                base.Equals(other) &&
                ScheduleList.SequenceEqual(other.ScheduleList);
        }
        #endregion

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            HashCodeBuilder hashCodeBuilder = new(base.GetHashCode());
            // The list reference is hashed rather than each item, so whether this agrees with
            // SequenceEqual depends on HashCodeBuilder.
            hashCodeBuilder.Add(ScheduleList);
            return hashCodeBuilder;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return
                base.ToString() +
                string.Format(CultureInfo.InvariantCulture, ", Output = {0}, ScheduleList = {1}", Out?.ModuleID.ToString() ?? "None", ScheduleList.ToString());
        }

        #region IDeepCloneable
        /// <inheritdoc/>
        public override object DeepClone()
        {
            return DeepClone(new StreamScheduler());
        }

        /// <inheritdoc/>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // A scheduler can only feed a Decoder through its Out endpoint.
            if (endPoint == ModuleEndpoint.Out && moduleType == typeof(Decoder))
                return true;

            return false;
        }

        /// <summary>
        /// Clones to the specified object.
        /// </summary>
        /// <param name="obj">The object to clone to.</param>
        protected StreamScheduler DeepClone(StreamScheduler obj)
        {
            if (obj is null)
            {
                return null;
            }

            // Out is never assigned in this method, so a clone keeps only what base.DeepClone
            // copies.
            base.DeepClone(obj);

            // Deep clone the schedule items.
            obj.ScheduleList = new List<ScheduleItem>();
            foreach (ScheduleItem entry in ScheduleList)
            {
                // Items are cloned one by one so the two schedules never share ScheduleItem
                // instances.
                obj.ScheduleList.Add(entry.DeepClone() as ScheduleItem);
            }

            return obj;
        }
        #endregion
    }
}
