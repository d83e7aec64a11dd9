using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to the DeleteLocalStorageRequest request.
    /// </summary>
    public class DeleteLocalStorageResponse
    {
        public Result Result { get; set; }
    }

    /// <summary>
    ///     Deletes every file of the local storage.
    /// </summary>
    [Route("/api/decoder/localStorage", "DELETE", Summary = "Deletes every file of the local storage.")]
    [Tag("Local storage")]
    public class DeleteLocalStorageRequest : IReturn<DeleteLocalStorageResponse>
    {
    }
}
