using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Normal status of unit.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Device Performance Stats.")]
    public class Statistics : IDeepCloneable, IEquatable<Statistics>
    {
        /// <summary>
        /// Gets or sets the time of the device unit.
        /// </summary>
        /// <value>
        /// The time of the device unit.
        /// </value>
        [ApiMember(Name = "UtcTime", Description = "The time of the device unit."), DataMember(IsRequired = false)]
        public SystemTime UtcTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the time of the unit is NTP synchronized.
        /// </summary>
        /// <value>
        /// Boolean value indicating whether or not the time of the unit is NTP synchronized.
        /// </value>
        [ApiMember(Name = "NtpSynchronized", Description = "Boolean value indicating whether or not the time of the unit is NTP synchronized."), DataMember(IsRequired = false)]
        public bool NtpSynchronized { get; set; }

        /// <summary>
        /// Gets or sets the time zone information (as a UTC offset) of the unit when it created the current context.
        /// </summary>
        /// <value>
        /// Time zone information (as a UTC offset) of the unit when it created the current context.
        /// </value>
        [ApiMember(Name = "UtcOffset", Description = "Time zone information (as a UTC offset) of the unit when it created the current context."), DataMember(IsRequired = false)]
        public TimeSpan UtcOffset { get; set; }

        /// <summary>
        /// Current device CPU usage.
        /// </summary>
        [ApiMember(Name = "CPUUsage", Description = "Device CPU usage."), DataMember(IsRequired = false)]
        public double CPUUsage { get; set; }

        /// <summary>
        /// Current device Video decoding usage.
        /// </summary>
        [ApiMember(Name = "VideoDecoding", Description = "Device Video decoding usage."), DataMember(IsRequired = false)]
        public double VideoDecoding { get; set; }

        /// <summary>
        /// Current device Video Processing usage.
        /// </summary>
        [ApiMember(Name = "VideoProcessing", Description = "Device Video Processing usage."), DataMember(IsRequired = false)]
        public double VideoProcessing { get; set; }

        /// <summary>
        /// Number of available bytes for the CPU (RAM) memory.
        /// </summary>
        [ApiMember(Name = "FreeBytesForCPU", Description = "Number of available bytes for the CPU (RAM)."), DataMember(IsRequired = false)]
        public ulong FreeBytesForCPU { get; set; }

        /// <summary>
        /// Number of available bytes for the Local-Physical-Low heap memory (Video memory).
        /// </summary>
        [ApiMember(Name = "FreeBytesInLocalPhysicalLow", Description = "Number of available bytes in the Local-Physical-Low heap memory (Video memory)."), DataMember(IsRequired = false)]
        public ulong FreeBytesInLocalPhysicalLow { get; set; }

        /// <summary>
        /// Number of available bytes for the Local-Physical-High heap memory (Video memory).
        /// </summary>
        [ApiMember(Name = "FreeBytesInLocalPhysicalHigh", Description = "Number of available bytes in the Local-Physical-High heap memory (Video memory)."), DataMember(IsRequired = false)]
        public ulong FreeBytesInLocalPhysicalHigh { get; set; }

        /// <summary>
        /// Number of available bytes on the disk drive.
        /// </summary>
        [ApiMember(Name = "FreeBytesOnDisk", Description = "Number of available bytes on the disk drive."), DataMember(IsRequired = false)]
        public ulong FreeBytesOnDisk { get; set; }

        /// <summary>
        /// The current thermometer values (Celsius). It maps a thermometer Id to its current thermometer value (Celsius).
        /// If a thermometer is missing, its value did not change.
        /// </summary>
        [ApiMember(Name = "ThermometerTemperatures", Description = "Dictionary of thermometer values. It maps a thermometer Id to its current thermometer value (Celsius). If a thermometer is missing, its value did not change.", AllowMultiple = true), DataMember(IsRequired = false)]
        public Dictionary<int, double> ThermometerTemperatures { get; set; }

        /// <summary>
        /// The current output latencies (in microseconds). It maps an output index to its current latency (in microseconds).
        /// </summary>
        [ApiMember(Name = "Latencies", Description = "Dictionary of output latencies. It maps an output index to its current latency (in microseconds).", AllowMultiple = true), DataMember(IsRequired = false)]
        public Dictionary<uint, uint> Latencies { get; set; }

        /// <summary>
        /// The current fixed latency statuses. It maps an output index to its current fixed latency status.
        /// </summary>
        [ApiMember(Name = "FixedLatencyStatuses", Description = "Dictionary of fixed latency statuses. It maps an output index to its current fixed latency status.", AllowMultiple = true), DataMember(IsRequired = false)]
        public Dictionary<uint, FixedLatencyStatus> FixedLatencyStatuses { get; set; }

        /// <summary>
        /// The current stream uris that have a refused KSV Link.
        /// </summary>
        [ApiMember(Name = "RefusedKSVLinkStreamUris", Description = "The list of URIs of streams that have a refused KSV link.", AllowMultiple = true), DataMember(IsRequired = false)]
        public List<Uri> RefusedKSVLinkStreamUris { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the decoder's video processing engine is being overloaded.
        /// </summary>
        /// <value>
        /// If <c>true</c>, the decoder's video processing engine is being overloaded. If <c>false</c>, the decoder's video processing engine is not being overloaded.
        /// </value>
        [ApiMember(Name = "IsVideoProcessingOverloaded", Description = "Boolean value indicating whether or not the decoder's video processing engine is being overloaded."), DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsVideoProcessingOverloaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a source is running slower than the target frame per second.
        /// </summary>
        /// <value>
        /// If <c>true</c>, a source is running slower than the target frames per second. If <c>false</c>, all sources are running at their frame rate.
        /// </value>
        [ApiMember(Name = "IsSourceSlowerThanRealtime", Description = "Boolean value indicating whether or not a source is running slower than the target frame per second."), DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsSourceSlowerThanRealtime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the decoder's video decoding engine is being overloaded.
        /// </summary>
        /// <value>
        /// If <c>true</c>, the decoder's video decoding engine is being overloaded. If <c>false</c>, the decoder's video decoding engine is not being overloaded.
        /// </value>
        [ApiMember(Name = "IsVideoDecodingOverloaded", Description = "Boolean value indicating whether or not the decoder's video decoding engine is being overloaded."), DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsVideoDecodingOverloaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the pipeline contains a TextLine module that is cropped over its limits.
        /// </summary>
        /// <value>
        /// If <c>true</c>, the pipeline contains a TextLine module that is cropped. If <c>false</c>, the pipeline contains no TextLine module that is cropped.
        /// </value>
        [ApiMember(Name = "IsTextLineCropped", Description = "Boolean value indicating whether or not the pipeline contains a TextLine module that is cropped."), DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsTextLineCropped { get; set; }

        /// <summary>
		/// Gets or sets a value indicating whether or not the failsafe is missing.
		/// </summary>
		/// <value>
		/// If <c>true</c>, the failsafe is missing. If <c>false</c>, the failsafe is not missing.
		/// </value>
        [ApiMember(Name = "IsFailsafeMissing", Description = "Boolean value indicating whether or not the failsafe is missing."), DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IsFailsafeMissing { get; set; }

        /// <summary>
        /// Null-safe equality: when left is null the result is true only if right is also null, so
        /// two null references compare equal without throwing.
        /// </summary>
        public static bool operator ==(Statistics left, Statistics right)
        {
            // Equals(right, null) here resolves to object.Equals, which is a reference check and
            // does not call back into this operator, so there is no recursion.
            return left?.Equals(right) ?? Equals(right, null);
        }

        public static bool operator !=(Statistics left, Statistics right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }

        /// <summary>
        /// Gets a value indicating a deep comparison between this object and the other object.
        /// </summary>
        /// <param name="other">The other object to compare with.</param>
        /// <returns>A value indicating whether or not the values of the object, including the referenced objects, are the same.</returns>
        public bool Equals(Statistics other)
        {
            // Null is checked before the reference test so a null argument returns false rather
            // than reaching the member comparisons.
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

                // Dictionaries are compared after ordering by key, so insertion order does not
                // matter: {1:40.0, 2:55.5} equals {2:55.5, 1:40.0}. A null dictionary equals only
                // another null one; null and empty are not equal.
                var thermometerTemperaturesEquals = ThermometerTemperatures is null ? other.ThermometerTemperatures is null :
                    other.ThermometerTemperatures != null && ThermometerTemperatures.OrderBy(p => p.Key).SequenceEqual(other.ThermometerTemperatures.OrderBy(p => p.Key));

                // Same key-ordered comparison as the temperatures: values must match key for key,
                // and the counts must match too.
                var latenciesEquals = Latencies is null ? other.Latencies is null : other.Latencies != null && Latencies.OrderBy(p => p.Key).SequenceEqual(other.Latencies.OrderBy(p => p.Key));

                // FixedLatencyStatus values are compared with their default equality after
                // ordering by key.
                var fixedLatencyStatusesEquals = FixedLatencyStatuses is null ? other.FixedLatencyStatuses is null : other.FixedLatencyStatuses != null && FixedLatencyStatuses.OrderBy(p => p.Key).SequenceEqual(other.FixedLatencyStatuses.OrderBy(p => p.Key));

                // URIs are compared as strings, sorted, so order is ignored but duplicates count:
                // [a, a, b] differs from [a, b]. Null entries become null strings, and a null
                // string sorts before any other string.
                var refusedKSVLinkStreamUrisEquals = RefusedKSVLinkStreamUris == null ? 
                other.RefusedKSVLinkStreamUris == null : 
                other.RefusedKSVLinkStreamUris != null && RefusedKSVLinkStreamUris.Select(uri => uri?.ToString()).OrderBy(s => s).ToList().SequenceEqual(other.RefusedKSVLinkStreamUris.Select(uri => uri?.ToString()).OrderBy(s => s).ToList());

            // The doubles are compared with exact ==, so two readings that differ only by rounding
            // are unequal, and a NaN reading makes the instance unequal even to a copy of itself
            // unless both are the same reference.
            return
                (UtcTime == other.UtcTime
                    && NtpSynchronized == other.NtpSynchronized
                    && UtcOffset == other.UtcOffset
                    && CPUUsage == other.CPUUsage
                    && VideoDecoding == other.VideoDecoding
                    && VideoProcessing == other.VideoProcessing
                    && FreeBytesForCPU == other.FreeBytesForCPU
                    && FreeBytesInLocalPhysicalLow == other.FreeBytesInLocalPhysicalLow
                    && FreeBytesInLocalPhysicalHigh == other.FreeBytesInLocalPhysicalHigh
                    && FreeBytesOnDisk == other.FreeBytesOnDisk)
                    && thermometerTemperaturesEquals
                    && latenciesEquals
                    && fixedLatencyStatusesEquals
                    && IsVideoProcessingOverloaded == other.IsVideoProcessingOverloaded
                    && IsSourceSlowerThanRealtime == other.IsSourceSlowerThanRealtime
                    && IsVideoDecodingOverloaded == other.IsVideoDecodingOverloaded
                    && IsTextLineCropped == other.IsTextLineCropped
                    && IsFailsafeMissing == other.IsFailsafeMissing
                    && refusedKSVLinkStreamUrisEquals;
        }

        /// <summary>
        /// Returns a value that indicates whether the values of two <see cref="T:System.Object" /> are equal.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if the <paramref name="obj" /> parameter is equal to the value of this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // A non-Statistics object or null becomes null through 'as', which the typed Equals
            // turns into false.
            return Equals(obj as Statistics);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Every member that Equals compares is added here. If a member is added to Equals, it
            // must also be added here or equal instances may hash apart.
            var hashCodeBuilder = new HashCodeBuilder();

            hashCodeBuilder.Add(UtcTime);
            hashCodeBuilder.Add(NtpSynchronized);
            hashCodeBuilder.Add(UtcOffset);
            hashCodeBuilder.Add(CPUUsage);
            hashCodeBuilder.Add(VideoDecoding);
            hashCodeBuilder.Add(VideoProcessing);
            hashCodeBuilder.Add(FreeBytesForCPU);
            hashCodeBuilder.Add(FreeBytesInLocalPhysicalLow);
            hashCodeBuilder.Add(FreeBytesInLocalPhysicalHigh);
            hashCodeBuilder.Add(FreeBytesOnDisk);
            // The collections are passed as references. Whether their contents are hashed depends
            // on HashCodeBuilder; if it does not hash them by content, two equal instances holding
            // separate dictionaries can produce different hash codes.
            hashCodeBuilder.Add(ThermometerTemperatures);
            hashCodeBuilder.Add(Latencies);
            hashCodeBuilder.Add(IsVideoProcessingOverloaded);
            hashCodeBuilder.Add(IsSourceSlowerThanRealtime);
            hashCodeBuilder.Add(IsVideoDecodingOverloaded);
            hashCodeBuilder.Add(FixedLatencyStatuses);
            hashCodeBuilder.Add(IsTextLineCropped);
            hashCodeBuilder.Add(IsFailsafeMissing);
            hashCodeBuilder.Add(RefusedKSVLinkStreamUris);

            // The builder is returned where an int is expected, so it relies on a conversion
            // defined on HashCodeBuilder.
            return hashCodeBuilder;
        }

        /// <summary>
        /// Creates a cloned instance of this instance and all other objects referenced by fields in this instance.
        /// </summary>
        /// <returns>
        /// A deep clone (all objects referenced by fields in this objects are also cloned).
        /// </returns>
        public object DeepClone()
        {
            // The this == null test goes through the overloaded == and is always false on an
            // instance, so a new object is always built.
            return this == null 
                ? null 
                : new Statistics
                {
                    UtcTime = UtcTime,
                    NtpSynchronized = NtpSynchronized,
                    UtcOffset = UtcOffset,
                    CPUUsage = CPUUsage,
                    VideoDecoding = VideoDecoding,
                    VideoProcessing = VideoProcessing,
                    FreeBytesForCPU = FreeBytesForCPU,
                    FreeBytesInLocalPhysicalLow = FreeBytesInLocalPhysicalLow,
                    FreeBytesInLocalPhysicalHigh = FreeBytesInLocalPhysicalHigh,
                    FreeBytesOnDisk = FreeBytesOnDisk,
                    ThermometerTemperatures = ThermometerTemperatures == null ? null : new Dictionary<int, double>(ThermometerTemperatures),
                    Latencies = Latencies == null ? null : new Dictionary<uint, uint>(Latencies),
                    FixedLatencyStatuses = FixedLatencyStatuses == null ? null : new Dictionary<uint, FixedLatencyStatus>(FixedLatencyStatuses),
                    IsVideoProcessingOverloaded = IsVideoProcessingOverloaded,
                    IsSourceSlowerThanRealtime = IsSourceSlowerThanRealtime,
                    IsVideoDecodingOverloaded = IsVideoDecodingOverloaded,
                    IsTextLineCropped = IsTextLineCropped,
                    IsFailsafeMissing = IsFailsafeMissing,
                    RefusedKSVLinkStreamUris = RefusedKSVLinkStreamUris == null ? null : new List<Uri>(RefusedKSVLinkStreamUris)
                };
        }
    }
}
