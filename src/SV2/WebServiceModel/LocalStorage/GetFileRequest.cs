using ServiceStack;
using SV2.Types.Decoder.ContextDetails;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to the GetFileRequest request.
    /// </summary>
    public class GetFileResponse
    {
        public MediaInformationLocalStorage File { get; set; }
    }

    /// <summary>
    ///     Reads the description of a file of the local storage.
    /// </summary>
    [Route("/api/decoder/localStorage/{Filename}", "GET", Summary = "Reads the description of a file of the local storage.")]
    [Tag("Local storage")]
    public class GetFileRequest : IReturn<GetFileResponse>
    {
        public string Filename { get; set; }
    }
}
