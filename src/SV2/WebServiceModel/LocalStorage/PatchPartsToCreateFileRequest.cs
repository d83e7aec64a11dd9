using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to the PatchPartsToCreateFileRequest request.
    /// </summary>
    public class PatchPartsToCreateFileResponse
    {
        public Result Result { get; set; }
    }

    /// <summary>
    ///     Makes the file of the parts uploaded in a session.
    /// </summary>
    [Route("/api/decoder/localStorage/{Filename}", "PATCH", Summary = "Makes the file of the parts uploaded in a session.")]
    [Tag("Local storage")]
    public class PatchPartsToCreateFileRequest : IReturn<PatchPartsToCreateFileResponse>
    {
        public string Filename { get; set; }

        public string SessionId { get; set; }
    }
}
