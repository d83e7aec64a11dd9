/*
 * Three GET requests share the startables route, each taking a module Guid from the path: the bare
 * route answers with a UserAction, while the /stop and /start suffixes answer with a Stopped or a
 * Started flag. Every response type creates its Result in the constructor rather than leaving it
 * null.
 */
using ServiceStack;
using SV2.Types;
using System;

namespace SV2.WebServiceModel
{
    public class GetUserActionModuleIDResponse
    {
        public GetUserActionModuleIDResponse()
        {
            // Starting from a fresh Result means a handler that only sets the payload still
            // returns a non-null Result.
            Result = new Result();
        }

        public Result Result { get; set; }
        public UserAction UserAction { get; set; }
    }

    [Route("/api/context/settings/modules/startables/{ModuleID}", "GET")]
    public class GetUserActionModuleIDRequest : IReturn<GetUserActionModuleIDResponse>
    {
        public Guid ModuleID { get; set; }
    }

    public class GetUserActionStoppedResponse
    {
        public GetUserActionStoppedResponse()
        {
            Result = new Result();
        }

        public Result Result { get; set; }
        public bool Stopped { get; set; }
    }

    public class GetUserActionStartedResponse
    {
        public GetUserActionStartedResponse()
        {
            Result = new Result();
        }

        public Result Result { get; set; }
        public bool Started { get; set; }
    }

    /// <summary>
    /// Reads the Stopped flag for the module named in the path; it is a GET even though the route
    /// ends in stop.
    /// </summary>
    [Route("/api/context/settings/modules/startables/{ModuleID}/stop", "GET")]
    public class GetUserActionStoppedRequest : IReturn<GetUserActionStoppedResponse>
    {
        public Guid ModuleID { get; set; }
    }

    [Route("/api/context/settings/modules/startables/{ModuleID}/start", "GET")]
    public class GetUserActionStartedRequest : IReturn<GetUserActionStartedResponse>
    {
        public Guid ModuleID { get; set; }
    }
}
