using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    /// <summary>
    ///     Response to the ConfigureDebugControlRequest request.
    /// </summary>
    [Api(Description = "Response to the ConfigureDebugControlRequest request.")]
    public class ConfigureDebugControlResponse
    {
        /// <summary>
        ///     Result of the operation.
        /// </summary>
        [ApiMember(Name = "Result", IsRequired = true, Description = "Result of the operation.")]
        public Result Result { get; set; }
    }

    /// <summary>
    ///     Apply a debug control command request.
    /// </summary>
    [Route("/api/command/DebugControlString", "POST", Summary = "Apply a debug control command request.")]
    [Tag("Commands")]
    public class ConfigureDebugControlRequest : IReturn<ConfigureDebugControlResponse>
    {
        /// <summary>
        ///     Debug control string.
        /// </summary>
        [ApiMember(Name = "ControlString", Description = "Debug control string.", IsRequired = true,
            ParameterType = "body")]
        public string ControlString { get; set; }
    }
}
