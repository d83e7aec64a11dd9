/*
 * An exception type that records the command line of a failed external process and an optional
 * error message, and carries both through binary serialization. The serialization constructor
 * reads the same two keys that GetObjectData writes, so the key names must stay in step.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SV2.Types
{
    #region Exceptions

    /// <summary>An exception thrown when an external process fails.</summary>
    [Serializable()]
    public class ExternalProcessException : Exception
    {
        /// <summary>
        /// The first four constructors set the command line to an empty string rather than null;
        /// ErrorMessage stays null unless the five-argument form is used.
        /// </summary>
        public ExternalProcessException() : base()                                      { this.ExternalProcessCommandLine = string.Empty; }
        public ExternalProcessException(string message) : base(message)                 { this.ExternalProcessCommandLine = string.Empty; }
        public ExternalProcessException(string message, Exception innerException) : base (message, innerException) { this.ExternalProcessCommandLine = string.Empty; }
        public ExternalProcessException(string message, string externalProcessCommandLine) : base(message)                 { this.ExternalProcessCommandLine = externalProcessCommandLine; }
        public ExternalProcessException(string message, string externalProcessCommandLine, string errorMessage) : base(message) { this.ExternalProcessCommandLine = externalProcessCommandLine; this.ErrorMessage = errorMessage; }

        protected ExternalProcessException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These keys must match the names written in GetObjectData below, or deserialization
            // fails.
            this.ExternalProcessCommandLine = info.GetString("ExternalProcessCommandLine");
            this.ErrorMessage = info.GetString("ErrorMessage");
        }

        /// <summary>
        /// Data-contract serializers carry both properties through GetObjectData as well.
        /// </summary>
        [DataMember]
        public string ExternalProcessCommandLine  { get; set; }
        [DataMember]
        public string ErrorMessage                { get; set; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
        {
            // The base call comes first so the message, inner exception and stack data survive
            // serialization alongside the two added values.
            base.GetObjectData(info, context);
            info.AddValue("ExternalProcessCommandLine", this.ExternalProcessCommandLine);
            info.AddValue("ErrorMessage", this.ErrorMessage);
        }
    }

    #endregion
}
