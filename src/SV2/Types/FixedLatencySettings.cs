using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Forced latency of a decoder video layout.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FixedLatencySettings : IEquatable<FixedLatencySettings>, IDeepCloneable
    {
        /// <summary>
        /// A new instance each time, so no caller shares it.
        /// </summary>
        public static FixedLatencySettings DefaultSettings => new FixedLatencySettings();

        public override bool Equals(object obj) => Equals(obj as FixedLatencySettings);

        public bool Equals(FixedLatencySettings other) => other is not null;

        public override int GetHashCode() => 0;

        public object DeepClone() => new FixedLatencySettings();
    }
}
