/*
 * Declares a parameterless GET request answered with a sequence of LocalSyslogConfiguration
 * entries.
 */
using System.Collections.Generic;
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/command/syslog/local/processes", "GET")]
    public class GetAllLocalSyslogConfigurationsRequest : IReturn<IEnumerable<LocalSyslogConfiguration>>
    {
    }
}
