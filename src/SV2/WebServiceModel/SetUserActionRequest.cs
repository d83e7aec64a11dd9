/*
 * PUTs a UserAction for a module, with both values taken from the route path; the response carries
 * a UserAction and starts with a fresh Result from its constructor.
 */
using ServiceStack;
using SV2.Types;
using System;

namespace SV2.WebServiceModel
{
    public class SetUserActionResponse
    {
        public SetUserActionResponse()
        {
            Result = new Result();
        }

        public Result Result { get; set; }
        public UserAction UserAction { get; set; }
    }

    [Route("/api/context/settings/modules/startables/{ModuleID}/{UserAction}", "PUT")]
    public class SetUserActionRequest : IReturn<SetUserActionResponse>
    {
        public Guid ModuleID { get; set; }
        public UserAction UserAction { get; set; }
    }
}
