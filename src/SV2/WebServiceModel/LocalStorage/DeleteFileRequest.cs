using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to the DeleteFileRequest request.
    /// </summary>
    public class DeleteFileResponse
    {
        public Result Result { get; set; }
    }

    /// <summary>
    ///     Deletes a file of the local storage, complete or still uploading.
    /// </summary>
    [Route("/api/decoder/localStorage/{Filename}", "DELETE", Summary = "Deletes a file of the local storage.")]
    [Tag("Local storage")]
    public class DeleteFileRequest : IReturn<DeleteFileResponse>
    {
        public string Filename { get; set; }
    }
}
