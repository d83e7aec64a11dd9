using SV2.Types;

namespace SV2.WebServiceModel
{
    /// <summary>
    /// Response of the updater requests that only report how they went.
    /// </summary>
    public class UpdateResponse
    {
        public Result Result { get; set; }
    }
}
