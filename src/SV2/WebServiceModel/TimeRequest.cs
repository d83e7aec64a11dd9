/*
 * Carries one SystemTime in a PUT, and the reply is a bare Result.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    /// <summary>
    /// Sets the unit's clock (UTC).
    /// </summary>
    [Route("/api/context/general/time", "PUT")]
    public class TimeRequest : IReturn<Result>
    {
        /// <summary>
        /// Lets the request be built empty, as deserialization needs.
        /// </summary>
        public TimeRequest()
        {
        }

        public TimeRequest(SystemTime time)
        {
            Time = time;
        }

        public SystemTime Time { get; set; }
    }
}
