/*
 * Records which rule was broken and the IDs of the modules that break it, and prints them on one
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// A pipeline rule that modules break.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Pipeline violation.")]
    public class PipelineViolation
    {
        public PipelineViolation(PipelineRule rule, params Guid[] moduleIDs)
        {
            Rule = rule;
            // The params array becomes a new list; called with no IDs, the list is empty rather
            // than null.
            ModuleIDs = moduleIDs.ToList();
        }

        [DataMember]
        [ApiMember(Name = "Rule", Description = "The rule broken.")]
        public PipelineRule Rule { get; set; }

        [DataMember]
        [ApiMember(Name = "ModuleIDs", Description = "The modules that break the rule.")]
        public List<Guid> ModuleIDs { get; set; }

        /// <summary>
        /// Gives, for example, "NeedsEncoder: modules = {id1, id2}", with the IDs in list order.
        /// </summary>
        public override string ToString() => Rule + ": modules = {" + string.Join(", ", ModuleIDs) + "}";
    }
}
