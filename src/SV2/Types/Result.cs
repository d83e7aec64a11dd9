/*
 * Describes the outcome of an operation as a ResultValue, the name of its source and optional
 * details, and turns that value into a success flag. Factory methods build success, warning and
 * failure results, and implicit conversions let a result stand where a bool or a ResultValue is
 * expected.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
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

        public Result(ResultValue value, string source, string details)
            : this(value, source)
        {
            // The two-argument constructor runs first, so value and source are set before the
            // details.
            Details = details;
        }

        /// <summary>
        /// Copy constructor.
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
            // Any value at or below zero counts as success, so IsSuccess can never disagree with
            // Value.
            get { return Value <= 0; }
            // Derived from Value; the setter only lets deserialization run.
            protected set { }
        }

        [ApiMember(Name = "Source", Description = "The name of the source from which the result originates.")]
        [DataMember]
        public string Source { get; protected set; }

        [ApiMember(Name = "Value", Description = "The result value.")]
        [ApiAllowableValues("Value", typeof(ResultValue))]
        [DataMember]
        public ResultValue Value { get; protected set; }

        [ApiMember(Name = "Details", Description = "A detailed message describing the result.")]
        [DataMember]
        public string Details { get; protected set; }

        public static Result Success(string source, string details = null) => new Result(ResultValue.Success, source, details);

        public static Result Warning(string source, string details = null) => new Result(ResultValue.Warning, source, details);

        /// <summary>
        /// The caller chooses which value to report.
        /// </summary>
        public static Result Failure(ResultValue value, string source, string details = null) => new Result(value, source, details);

        /// <summary>
        /// Lets a result be tested directly, as in if (result), through IsSuccess.
        /// </summary>
        public static implicit operator bool(Result result)
        {
            return result.IsSuccess;
        }

        public static implicit operator ResultValue(Result result)
        {
            return result.Value;
        }

        public override string ToString()
        {
            // Blank or whitespace source and details are replaced, so a result with only a value
            // prints as "<value> (from Unknown source): No details".
            return string.Format("{0} (from {1}): {2}", Value,
                (string.IsNullOrWhiteSpace(Source)) ? "Unknown source" : Source,
                (string.IsNullOrWhiteSpace(Details)) ? "No details" : Details);
        }
    }
}
