using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Response to a part sent with PUT to /api/decoder/localStorage/{Filename}/{Part}.
    /// </summary>
    public class PutNewUploadPartResponse
    {
        public Result Result { get; set; }
    }
}
