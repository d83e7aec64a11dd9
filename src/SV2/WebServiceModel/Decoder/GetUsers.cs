using System.Collections.Generic;
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the GetUsers request.
    /// </summary>
    public class GetUsersResponse
    {
        public List<User> Users { get; set; }
    }

    /// <summary>
    ///     Lists the decoder's users.
    /// </summary>
    [Route("/api/users", "GET", Summary = "Lists the decoder's users.")]
    [Tag("User management")]
    public class GetUsers : IReturn<GetUsersResponse>
    {
    }
}
