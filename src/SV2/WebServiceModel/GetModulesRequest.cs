/*
 * Declares a parameterless GET request answered with a list of modules typed by the IModule
 * interface.
 */
using ServiceStack;
using SV2.Types;
using System.Collections.Generic;

namespace SV2.WebServiceModel
{
    public class GetModulesResponse
    {
        public List<IModule> Modules { get; set; }
    }

    [Route("/api/context/settings/modules", "GET")]
    public class GetModulesRequest : IReturn<GetModulesResponse>
    {
    }
}
