/*
 * Pairs a log line with its time; equality, hashing and copying all go through both members.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// A line of the unit log and its time.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LogMessage : IEquatable<LogMessage>, IDeepCloneable
    {
        [DataMember]
        public SystemTime Time { get; set; }
        [DataMember]
        public string Message { get; set; }

        public override bool Equals(object obj) => Equals(obj as LogMessage);

        public bool Equals(LogMessage other) => other is not null && Equals(Time, other.Time) && Message == other.Message;

        public override int GetHashCode() => HashCode.Combine(Time, Message);

        /// <summary>
        /// Gives the time's own text, a colon and the message, such as "&lt;time&gt;: Disk full".
        /// </summary>
        public override string ToString() => $"{Time}: {Message}";

        /// <summary>
        /// The message string is shared, which is enough since strings cannot change; the time is
        /// cloned.
        /// </summary>
        public object DeepClone() => new LogMessage { Time = Time?.DeepClone() as SystemTime, Message = Message };
    }
}
