/*
 * Carries the outcome of an operation as a value, an optional source name and optional details,
 * described by ServiceStack API metadata. The setters are protected, so the fields are set by
 * constructors or subclasses. Implicit conversions let a result be used directly as a bool or as
 * its value.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    [Api(Description = "A result to store an operation status.")]
    public class Result
    {
        public Result()
        {
        }

        public Result(ResultValue value)
        {
            Value = value;
        }

        public Result(ResultValue value, string source)
        {
            Value = value;
            Source = source;
        }

        /// <summary>
        /// The chained constructor assigns value and source before details are checked. Null or
        /// whitespace-only details throw, so a result built with this overload always carries text.
        /// </summary>
        public Result(ResultValue value, string source, string details)
            : this(value, source)
        {
            if (details == null)
                throw new ArgumentNullException("details");

            if (string.IsNullOrWhiteSpace(details))
                throw new ArgumentException("String can't be empty; supply details or use other constructor", "details");

            Details = details;
        }

        /// <summary>
        /// Copies all three fields from another result, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public Result(Result result)
        {
            Value = result.Value;
            Source = result.Source;
            Details = result.Details;
        }

        [ApiMember(Name = "IsSuccess", Description = "A boolean value indicating whether or not the operation was a success.")]
        [DataMember]
        public virtual bool IsSuccess
        {
            // Zero and negative values count as success, and positive ones as failure.
            get { return Value <= 0; }
        }

        [ApiMember(Name = "Source", Description = "The name of the source from which the result originates.")]
        [DataMember]
        public string Source { get; protected set; }

        [ApiMember(Name = "Value", Description = "The result value.")]
        [ApiAllowableValues("Value", typeof (ResultValue))]
        [DataMember]
        public ResultValue Value { get; protected set; }

        [ApiMember(Name = "Details", Description = "A detailed message describing the result.")]
        [DataMember]
        public string Details { get; protected set; }

        public static implicit operator bool(Result result)
        {
            return result.IsSuccess;
        }

        public static implicit operator ResultValue(Result result)
        {
            return result.Value;
        }

        /// <summary>
        /// Fills in missing parts, so a null Source and an empty Details give "&lt;Value&gt; (from
        /// Unknown source): No details".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} (from {1}): {2}", Value,
                (string.IsNullOrWhiteSpace(Source)) ? "Unknown source" : Source,
                (string.IsNullOrWhiteSpace(Details)) ? "No details" : Details);
        }
    }
}
