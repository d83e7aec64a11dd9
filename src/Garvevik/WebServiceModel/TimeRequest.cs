/*
 * Carries a SystemTime as the body of a PUT to the unit's time path, which the unit answers with a
 * Result.
 */
using Garvevik.Types;
using ProtoBuf;
using ServiceStack;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// Sets the unit's clock.
    /// </summary>
    [ProtoContract]
    [Route("/api/context/general/time", HttpMethods.Put)]
    public class TimeRequest : IReturn<Result>
    {
        /// <summary>
        /// Used by the serializer, so that callers must supply a time.
        /// </summary>
        private TimeRequest()
        {
        }

        public TimeRequest(SystemTime time)
        {
            Time = time;
        }

        [ProtoMember(1)]
        public SystemTime Time { get; set; }
    }
}
