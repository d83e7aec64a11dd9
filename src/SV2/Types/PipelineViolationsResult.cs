using System.Collections.Generic;
using SV2.Types.Decoder;

namespace SV2.Types
{
    /// <summary>
    /// A pipeline refused because it breaks the pipeline rules; the details list each violation.
    /// </summary>
    public class PipelineViolationsResult : Result
    {
        public PipelineViolationsResult(List<PipelineViolation> violations, string source)
            : base(ResultValue.NotValid, source, string.Join("; ", violations))
        {
            Violations = violations;
        }

        public List<PipelineViolation> Violations { get; }
    }
}
