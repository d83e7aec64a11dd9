/*
 * Declares a parameterless GET returning a StartableModuleInfo list, which has no default value
 * and so may be null.
 */
using ServiceStack;
using SV2.Types;
using System.Collections.Generic;

namespace SV2.WebServiceModel
{
    public class GetStartableModulesInfoResponse
    {
        public List<StartableModuleInfo> StartableModulesInfo { get; set; }
    }

    [Route("/api/context/settings/modules/startables", "GET")]
    public class GetStartableModulesInfoRequest : IReturn<GetStartableModulesInfoResponse>
    {
    }
}
