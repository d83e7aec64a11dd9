using System.Collections.Generic;
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel.Decoder
{
    /// <summary>
    ///     Response to the UserAccessRequest request: the roles and permissions of the signed-in user.
    /// </summary>
    public class UserAccessResponse
    {
        public bool IsAdmin { get; set; }

        public bool IsDefaultAdmin { get; set; }

        public List<UserPermissions> Permissions { get; set; }
    }

    /// <summary>
    ///     Reads the roles and permissions of the user the request is signed in as.
    /// </summary>
    [Route("/api/users/access", "GET", Summary = "Reads the roles and permissions of the signed-in user.")]
    [Tag("User management")]
    public class UserAccessRequest : IReturn<UserAccessResponse>
    {
    }
}
