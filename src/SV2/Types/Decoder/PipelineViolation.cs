/*
 * Describes pipeline rule violations and carries a set of them as an exception.
 * PipelineViolationsException turns a sequence of violations into a multi-line message. It keeps
 * them through binary serialization and converts them into a ServiceStack ResponseStatus with one
 * error per violation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using ServiceStack;
using ServiceStack.Model;

namespace SV2.Types.Decoder
{
    [DataContract]
    [Serializable]
    [Api(Description = "Pipeline violation.")]
    public class PipelineViolation
    {
        /// <summary>
        /// Starts as an empty list, so a violation with no modules prints as "msg: modules = {}".
        /// </summary>
        [DataMember(IsRequired = true)]
        [ApiMember(Name = nameof(ModuleIDs), Description = "The collection of the modules linked to the violation.", IsRequired = true)]
        public IEnumerable<Guid> ModuleIDs { get; set; } = new List<Guid>();

        [DataMember(IsRequired = true)]
        [ApiMember(Name = nameof(Message), Description = "The violation message.", IsRequired = true)]
        public string Message { get; set; }

        public override string ToString()
        {
            // For example, Message "Loop" with two IDs gives "Loop: modules = {id1, id2}". A null
            // Message leaves just ": modules = {...}".
            return Message + ": modules = {" + string.Join(", ", ModuleIDs) + "}";
        }
    }

    [Serializable]
    public class PipelineViolationsException : ArgumentException, IResponseStatusConvertible
    {
        #region ctors

        /// <summary>
        /// The message is "Pipeline violations:" followed by one JSON line per violation. The
        /// sequence is enumerated here and again in GetObjectData and ToResponseStatus, so a lazy
        /// sequence runs each time.
        /// </summary>
        public PipelineViolationsException(IEnumerable<PipelineViolation> violations)
            : base(string.Join(Environment.NewLine, new[] { "Pipeline violations:" }.Concat(violations.Select(p => p.ToSafeJson()))))
        {
            this.violations = violations;
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected PipelineViolationsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The violations are read back from what GetObjectData wrote, so a deserialized
            // exception keeps them.
            violations = (List<PipelineViolation>)info.GetValue(nameof(violations), typeof(List<PipelineViolation>));
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored as a List because the deserializing constructor casts the value back to
            // List<PipelineViolation>.
            info.AddValue(nameof(violations), violations.ToList());
        }

        #endregion // ctors

        #region IResponseStatusConvertible

        private IEnumerable<PipelineViolation> violations = new List<PipelineViolation>();

        /// <summary>
        /// ErrorCode is the runtime class name. Each violation becomes a ResponseError whose code
        /// is its Message and whose text is its ToString.
        /// </summary>
        public ResponseStatus ToResponseStatus()
        {
            return new ResponseStatus
            {
                ErrorCode = GetType().Name,
                Message = Message,
                Errors = violations.Select(p => new ResponseError
                {
                    ErrorCode = p.Message,
                    Message = p.ToString(),
                }).ToList(),
            };
        }

        #endregion // IResponseStatusConvertible
    }
}
