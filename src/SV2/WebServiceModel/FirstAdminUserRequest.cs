using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    /// <summary>
    ///     Request to create the first non-default admin user.
    /// </summary>
    [Route("/api/users/firstadmin", "PUT", Summary = "Request to create the first non-default admin user.")]
    [Tag("User management")]
    public class FirstAdminUserRequest : IReturn<AggregateResult>
    {
        /// <summary>
        ///     Name of the new user.
        /// </summary>
        [ApiMember(Name = "UserName", IsRequired = true, Description = "Name of the new user.",
            ParameterType = "model")]
        public string UserName { get; set; }

        /// <summary>
        ///     Password of the new user
        /// </summary>
        [ApiMember(Name = "Password", IsRequired = true, Description = "Password of the new user",
            ParameterType = "model")]
        public string Password { get; set; }
    }
}
