/*
 * Declares a parameterless GET on an internal route whose response holds only a ResponseStatus, so
 * that status carries the answer.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/internal/api/can_update", "GET", Summary = "Request whether the user is authorized to update the device's firmware.")]
    public class GetCanUpdateRequest : IReturn<GetCanUpdateResponse>
    {
    }

    public class GetCanUpdateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
