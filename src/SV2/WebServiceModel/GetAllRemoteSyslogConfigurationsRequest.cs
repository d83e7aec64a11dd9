/*
 * Declares a parameterless GET request answered with a sequence of RemoteSyslogConfiguration
 * entries.
 */
using System.Collections.Generic;
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/command/syslog/remote/processes", "GET")]
    public class GetAllRemoteSyslogConfigurationsRequest : IReturn<IEnumerable<RemoteSyslogConfiguration>>
    {
    }
}
