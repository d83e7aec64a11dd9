using ServiceStack;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to the CreateFileUploadSessionRequest request.
    /// </summary>
    public class CreateFileUploadSessionResponse
    {
        /// <summary>
        ///     Identifies the session: each part (header "SessionId") and the final patch carry it.
        /// </summary>
        public string SessionId { get; set; }
    }

    /// <summary>
    ///     Opens an upload session for a new file of the local storage. The parts then go with PUT
    ///     to /api/decoder/localStorage/{Filename}/{Part} (zero-based), each with the headers
    ///     SessionId and Content-MD5 (the MD5 of the part as dash-separated hex, answered by
    ///     PutNewUploadPartResponse), and PatchPartsToCreateFileRequest makes the file of them.
    /// </summary>
    [Route("/api/decoder/localStorage/{Filename}", "POST", Summary = "Opens an upload session for a new file.")]
    [Tag("Local storage")]
    public class CreateFileUploadSessionRequest : IReturn<CreateFileUploadSessionResponse>
    {
        public string Filename { get; set; }
    }
}
