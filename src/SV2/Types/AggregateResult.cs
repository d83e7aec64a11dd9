/*
 * Combines several Result values into one Result that can travel over the service. The list
 * constructor picks the first failing entry, or a new success when there is none, and passes it to
 * the base copy constructor; it then keeps every entry in Results. The single-result constructor
 * does the same with its one entry. The other constructors and the static factories build an
 * aggregate whose Results list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// A result made of several results. Built from a list, it takes the value, source and details
    /// of the first failure, or is a success when all are.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "A result made of several operation results.")]
    public class AggregateResult : Result
    {
        public AggregateResult()
        {
        }

        public AggregateResult(ResultValue value, string source)
            : base(value, source)
        {
        }

        public AggregateResult(ResultValue value, string source, string details)
            : base(value, source, details)
        {
        }

        public AggregateResult(Result result)
            : base(result)
        {
            Results.Add(result);
        }

        /// <summary>
        /// The sequence is enumerated twice, once to find the first failure and once to copy it, so
        /// a lazy sequence must yield the same items both times. An empty sequence gives a success
        /// with no entries, and with [success, failure A, failure B] the aggregate takes failure A.
        /// </summary>
        public AggregateResult(IEnumerable<Result> results)
            : base(results.FirstOrDefault(p => !p.IsSuccess) ?? new Result(ResultValue.Success))
        {
            Results.AddRange(results);
        }

        [ApiMember(Name = "Results", Description = "The results this result is made of.")]
        [DataMember]
        public List<Result> Results { get; set; } = new List<Result>();

        /// <summary>
        /// An empty sequence gives true, because All holds when there is nothing to test.
        /// </summary>
        public static bool AreAllSuccess(IEnumerable<Result> results) => results.All(p => p.IsSuccess);

        public static AggregateResult Success(string source) => new AggregateResult(ResultValue.Success, source);

        public static AggregateResult Failure(ResultValue value, string source) => new AggregateResult(value, source);

        public static new AggregateResult Failure(ResultValue value, string source, string details) => new AggregateResult(value, source, details);
    }
}
