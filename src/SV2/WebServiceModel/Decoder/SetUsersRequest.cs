using System.Collections.Generic;
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the SetUsersRequest request: the result of each edition and the users after them.
    /// </summary>
    public class SetUsersResponse
    {
        public AggregateResult Result { get; set; }

        public List<User> Users { get; set; }
    }

    /// <summary>
    ///     Adds or changes the decoder's users.
    /// </summary>
    [Route("/api/users", "PUT", Summary = "Adds or changes the decoder's users.")]
    [Tag("User management")]
    public class SetUsersRequest : IReturn<SetUsersResponse>
    {
        public List<UserEdition> Users { get; set; }
    }
}
