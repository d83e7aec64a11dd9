/*
 * Declares a parameterless GET answered with a serializable progress record: a Status string,
 * current and total stage numbers, the current stage type, and a percent value.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/provider/v1/status", "GET")]
    public class ProviderUpdateStatusRequest : IReturn<ProviderUpdateStatusResponse>
    {
    }

    [Serializable]
    [DataContract]
    public class ProviderUpdateStatusResponse
    {
        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public int CurrentStage { get; set; }

        [DataMember]
        public int TotalStages { get; set; }

        [DataMember]
        public string CurrentStageType { get; set; }

        [DataMember]
        public int PercentComplete { get; set; }
    }
}
