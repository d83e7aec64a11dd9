using System.Collections.Generic;
using ServiceStack;
using SV2.Types.Decoder.ContextDetails;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to the GetListFilesRequest request: the files in local storage and the room left.
    /// </summary>
    public class GetListFilesResponse
    {
        public List<MediaInformationLocalStorage> Files { get; set; }

        public ulong? TotalSizeAvailable { get; set; }
    }

    /// <summary>
    ///     Lists the files of the decoder's local storage.
    /// </summary>
    [Route("/api/decoder/localStorage", "GET", Summary = "Lists the files of the local storage.")]
    [Tag("Local storage")]
    public class GetListFilesRequest : IReturn<GetListFilesResponse>
    {
    }
}
